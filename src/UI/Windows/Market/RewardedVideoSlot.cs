/*
 * A market slot that offers crystals for watching a rewarded video. Each time the market window
 * opens, the slot shows or hides itself based on ad availability and refreshes the reward amount
 * and button state. A click turns the button off and plays the video. On reward it emits a
 * currency-gain visual at the button's position and refreshes the slot.
 */
using ExEvent;
using UI.Valuables;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Windows.Market {
    public class RewardedVideoSlot : EventBehaviour {
        [SerializeField] BasicButtonBehaviour _videoButton;
        [SerializeField] TMPro.TextMeshProUGUI _videoCryAmount;

        protected override void Awake()
        {
            base.Awake();
            _videoButton.onClick.AddListener(() => {
                _videoButton.SetActive(false);
                Managers.ADSManager.ShowRewardedMarketVideo((CurrencyAmount currency) => {
                    ValuablesEvents.VisCurrency.Call(new CurrencyGained(_videoButton.transform.position, currency, SourceCamtype.UI));
                    RefreshVideo();
                });
            });
        }

        void RefreshVideo() {
            _videoCryAmount.text = Managers.ADSManager.GetCrystalsForVideo().ToString();
            _videoButton.interactable = Managers.ADSManager.CanShowMarket();
        }

        void RefreshAvailability()
        {
            if (Managers.ADSManager.CanShowMarket())
            {
                // Activation and the layout rebuilds happen only when the active state actually
                // changes.
                if (!gameObject.activeSelf)
                {
                    gameObject.SetActive(true);
                    // The parent and grandparent layouts are rebuilt at once so that sibling
                    // elements reflow around the slot appearing or disappearing.
                    LayoutRebuilder.ForceRebuildLayoutImmediate(transform.parent.GetComponent<RectTransform>());
                    LayoutRebuilder.ForceRebuildLayoutImmediate(transform.parent.parent.GetComponent<RectTransform>());
                }
                RefreshVideo();
            }
            else
            {
                if(gameObject.activeSelf)
                {
                    gameObject.SetActive(false);
                    LayoutRebuilder.ForceRebuildLayoutImmediate(transform.parent.GetComponent<RectTransform>());
                    LayoutRebuilder.ForceRebuildLayoutImmediate(transform.parent.parent.GetComponent<RectTransform>());
                }
            }
        }

        /// <summary>
        /// OnlyIfEnabled = false lets this handler run while the slot is inactive, which is how a
        /// hidden slot can show itself again.
        /// </summary>
        [ExEventHandler(typeof(WindowsEvents.WindowIsOpening), OnlyIfEnabled = false)]
        void OnWindowOpening(WindowsEvents.WindowIsOpening e)
        {
            if(e.Type == WindowType.Market)
                RefreshAvailability();
        }
    }
}
