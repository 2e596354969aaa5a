/*
 * Binds a UI button to one in-app product: on click it asks MyIAPManager to buy the product and,
 * on success, bumps the button and announces the first granted currency at the button's position.
 * Price, title and description texts are filled from the manager once the store is connected,
 * either in Start or later when the manager's Loaded event arrives. The count text is set on every
 * enable from the product's first currency amount.
 */
using ExEvent;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UI.Valuables;

namespace IAP
{


    [RequireComponent(typeof(Button))]
	public class MyIAPButton : EventBehaviour
	{

		[SerializeField]
		private MyIAPProduct _product;

		[SerializeField]
		private TextMeshProUGUI _priceText;

		[SerializeField]
		private TextMeshProUGUI _titleText;

		[SerializeField]
		private TextMeshProUGUI _descText;

	    [SerializeField]
	    private TextMeshProUGUI _countText1;

		private Button _button;

		private void Start()
		{
			_button = GetComponent<Button>();
			_button.onClick.AddListener(OnClickPurchase);

			// If the store isn't connected yet, the texts stay as they are until OnManagerLoaded
			// fills them.
			if( MyIAPManager.IsConnectedToStore)
			{
				RefreshTexts();
			}
		}

		void OnClickPurchase()
		{
			if (MyIAPManager.IsPurchasingAvailable)
			{
				MyIAPManager.Instance.Purchase(_product,
				    onSuccess: data =>
				    {
                        transform.BumpTween();
				        // Only the first granted currency is shown; a purchase granting none only
				        // gets the bump.
				        if (data.currencies.Length > 0)
				        {
				            ValuablesEvents.VisCurrency.Call(new CurrencyGained(transform.position, data.currencies[0], SourceCamtype.UI));
				        }
				    });
			}
        }

		void RefreshTexts()
		{
			// Each text field is optional, and unassigned ones are skipped.
			if(_priceText != null)
			{
				_priceText.text = MyIAPManager.Instance.GetProductPrice(_product);
			}

			if(_titleText != null)
			{
				_titleText.text = MyIAPManager.Instance.GetProductTitle(_product);
			}

			if(_descText != null)
			{
				_descText.text = MyIAPManager.Instance.GetProductDesc(_product);
			}
        }

        void OnEnable()
        {
            if (MyIAPManager.IsPurchasingAvailable && _countText1 != null)
            {
                _countText1.text = MyIAPManager.Instance.GetProductCurrencyAmount(_product, 0).amount.ToString();
            }
        }

        [ExEventHandler(typeof(IAPManagerEvents.Loaded))]
		void OnManagerLoaded(BaseEvent e)
		{
			RefreshTexts();
		}
	}
}
