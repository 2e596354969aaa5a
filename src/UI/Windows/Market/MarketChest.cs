/*
 * One chest slot in the market. Setup binds the slot to a chest, shows the chest's icon and price,
 * and listens to wallet changes so the buy button is usable only while the price is affordable.
 * Buying sends one request at a time and, on success, opens the chest-opening window with the
 * reward.
 */
using LastHero.Network;
using Network.Data;
using LastHero.Network.Data;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Windows.Market {
    public class MarketChest : MonoBehaviour {
        public int Id;

        [SerializeField] Image _chestIcon;
        [SerializeField] Button _infoButton;
        [SerializeField] BasicButtonBehaviour _buyButton;

        ChestItem _resource;
        /// <summary>
        /// Set while a buy request is in flight so that extra taps send nothing, and cleared by
        /// both the success and the error callback.
        /// </summary>
        bool _netRequest = false;

        private void Awake() {
            _buyButton.onClick.AddListener(OnBuyClick);
            _infoButton.onClick.AddListener(OnInfoClick);
        }

        public void Setup (ChestItem resource) {
            _resource = resource;
            _chestIcon.sprite = resource.Icon;
            _buyButton.SetPrice(resource.Price);
            Wallet.Currencies.AddKeyUpdateListener(WalletUpdated, true);
        }

        void WalletUpdated(Currency cur) {
            _buyButton.interactable = Wallet.Enough(_resource.Price);
        }

        void OnInfoClick () {
            ChestInfoWindow.Instance.Show(_resource);
        }

        void OnBuyClick () {
            if (!Wallet.Enough(_resource.Price) || _netRequest) {
                return;
            }
            _netRequest = true;
            NetworkManager.Api.BuyChest(_resource.ResourceId, (BuyChestData data) => {
                _netRequest = false;
                ChestOpenWindow.Show(_resource, data.reward);
            }, (int code, ErrorMessage msg) => {
                _netRequest = false;
            });
        }

        private void OnDestroy() {
            // Unsubscribing here keeps later currency changes from reaching a destroyed slot.
            Wallet.Currencies.RemoveKeyUpdateListener(WalletUpdated);

        }
    }
}
