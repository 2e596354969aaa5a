/*
 * Shows one purchasable warcamp part, its hero, and the resources and currency it costs. Buying is
 * enabled only when both costs are covered and the part is not yet bought. Three reactive flags
 * hold those conditions; OnEnable combines them into a command bound to the buy button and into
 * the colour of the requirement text, and recomputes them from wallet and warcamp streams. Setup
 * stores the part and callback and runs every check once, and a completed purchase of this part
 * plays a short bump.
 */
using DG.Tweening;
using TMPro;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Network.Data.Warcamp;
using UniRx.Operators;

public class WarcampShopBuilding : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI _buildingName;
    [SerializeField] private TextMeshProUGUI _buildingDesc;
    [SerializeField] private Image           _partIcon;
    [SerializeField] private Image           _heroIcon;
    [SerializeField] private TextMeshProUGUI _requiredText;
    [SerializeField] private WarcampShopRes[] _requiredResources;
    [SerializeField] private BasicButtonBehaviour _buyButton;
    
    /// <summary>
    /// Each of these flags is written by one Check method and read through the combinations built
    /// in OnEnable.
    /// </summary>
    [SerializeField] private BoolReactiveProperty _enoughResources = new BoolReactiveProperty();
    [SerializeField] private BoolReactiveProperty _enoughCurrency  = new BoolReactiveProperty();
    [SerializeField] private BoolReactiveProperty _partBought      = new BoolReactiveProperty();

    private readonly Color _notEnoughColor = new Color(1, 0.35f, 0.35f, 1);
    private readonly Color _enoughColor = new Color(0.42f, 0.7f, 0.13f, 1);
    
    private WarcampPartItem _resource;

    private System.Action<WarcampPartItem> _buyBuildingCallback;

    private void OnEnable()
    {
        // The command can execute only when resources and currency are enough and the part is not
        // bought, e.g. true, true, false allows buying.
        var buyCommand = _enoughResources.CombineLatest(
                _enoughCurrency,
                _partBought,
                (resources, currency, bought) => currency && resources && !bought)
            .ToReactiveCommand();

        buyCommand
            .TakeUntilDisable(this)
            .Subscribe(_ => BuyButtonClick());

        buyCommand.BindTo(_buyButton);

        _enoughResources.CombineLatest(
                _partBought,
                (enough,  bought) => enough || bought)
            .TakeUntilDisable(this)
            .Subscribe(ok => _requiredText.color = ok ? _enoughColor : _notEnoughColor);

        Wallet.OnCurrenciesUpdated
            .TakeUntilDisable(this)
            .Subscribe(_ => CheckCurrency());

        Wallet.ItemsCountStream
            .TakeUntilDisable(this)
            .Subscribe(_ => CheckResources());

        Warcamp.OnUpdated
            .TakeUntilDisable(this)
            .Subscribe(_ => CheckWarcamp());

        Warcamp.OnPartBought
            .TakeUntilDisable(this)
            .Where(IsMyData)
            .Subscribe(_ =>
            {
                Bump();
            });
    }
    
    

    public void Setup(WarcampPartItem resource, System.Action<WarcampPartItem> callback)
    {
        _resource       = resource;
        _buyBuildingCallback = callback;
        
        _buildingName.text = TranslationManager.GetTranslation(resource.TranslationKey);
        _buildingDesc.text = TranslationManager.GetTranslation(resource.TranslationKeyDesc);

        _partIcon.sprite = _resource.Icon;
        _heroIcon.sprite = _resource.Hero.Icon;

        // The checks run here as well because the streams only fire when something changes.
        CheckCurrency();
        CheckWarcamp();
        CheckResources();
    }

    public void BuyButtonClick()
    {
        if (_buyBuildingCallback != null)
        {
            _buyBuildingCallback(_resource);
        }
    }
    
    private void Bump()
    {
        var seq = DOTween.Sequence();
        
        // Y rises to 1.1 in 0.15 s and settles back over 0.3 s; X does the same starting 0.1 s
        // later, giving a wobble.
        var y = DOTween.Sequence()
            .Append(transform.DOScaleY(1.1f, 0.15f).SetEase(Ease.OutSine))
            .Append(transform.DOScaleY(1, 0.3f).SetEase(Ease.OutBack));
        var x = DOTween.Sequence()
            .Append(transform.DOScaleX(1.1f, 0.15f).SetEase(Ease.OutSine))
            .Append(transform.DOScaleX(1, 0.3f).SetEase(Ease.OutBack));
        
        seq.Append(y);
        seq.Insert(0.1f, x);
    }
    
    private void CheckCurrency()
    {
        // False until a part is set, so the command stays disabled before Setup.
        _enoughCurrency.Value = _resource != null && Wallet.Enough(_resource.Price);
    }
    
    private void CheckResources()
    {
        if (_resource == null)
        {
            _enoughResources.Value = false;
            return;
        }
        
        int  i      = 0;
        bool enough = true;

        // Rows and price entries are paired by index, and rows past the last entry are hidden,
        // e.g. three rows and two prices hide the third.
        foreach (var requiredRes in _requiredResources)
        {
            if (i >= _resource.ResourcePrice.Count)
            {
                requiredRes.gameObject.SetActive(false);
            }
            else
            {
                requiredRes.gameObject.SetActive(true);
                var myValue  = Wallet.GetResource(_resource.ResourcePrice[i].resource.ResourceId).amount;
                var reqValue = _resource.ResourcePrice[i];

                requiredRes.Setup(reqValue, myValue);
                // One short resource makes the whole result false.
                if (myValue < reqValue.amount)
                {
                    enough = false;
                }
            }

            i++;
        }
        
        _enoughResources.Value = enough;
    }
    
    private void CheckWarcamp()
    {
        var bought = _resource != null && Warcamp.IsPartBought(_resource.ResourceId);
        
        if (bought)
        {
            _buyButton.SetText(TranslationManager.GetTranslation("warcampshop.button.bought"));
        }
        else
        {
            // Without a part, the button shows CurrencyAmount.Empty.
            _buyButton.SetPrice(_resource != null ? _resource.Price : CurrencyAmount.Empty);
        }

        _partBought.Value = bought;
    }

    private bool IsMyData(WarcampPartData data)
    {
        return _resource != null && _resource.ResourceId == data.partId;
    }
}
