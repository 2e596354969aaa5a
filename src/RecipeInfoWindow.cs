/*
 * Shows a resource's recipe: its icon, name, price and production time, plus one slot per
 * ingredient with the owned count. Slots are found once in Awake, inactive ones included, and
 * slots beyond the ingredient count are hidden.
 */
using System;
using LastHero;
using TMPro;
using UnityEngine;
using UnityEngine.UI;


public class RecipeInfoWindow : BaseWindow
{
    public static RecipeInfoWindow Instance;
    public Image ResourceIcon;
    [SerializeField] TextMeshProUGUI _resourceName;
    [SerializeField] TextMeshProUGUI _price;
    [SerializeField] TextMeshProUGUI _craftTimer;

    protected RecipeInfoSlot[] slots;
    /// <summary>
    /// Stays true until the show animation finishes, so Close does nothing before then and does
    /// nothing when called twice.
    /// </summary>
    private bool isClosed = true;
    protected override void Awake()
    {
        base.Awake();
        Instance = this;
        slots = GetComponentsInChildren<RecipeInfoSlot>(true);
    }

    public void Close()
    {
        if(isClosed)
        {
            return;
        }

        isClosed = true;

        CloseWindow();
    }
    public void Show(ResourceItem resource)
    {
        ShowWindow();
        ResourceIcon.sprite = resource.Icon;
        _resourceName.text = TranslationManager.GetTranslation(resource.TranslationKey);
        _price.SetPrice(resource.CalculatedPrice);
        _craftTimer.text = TimeUtils.SecondsToString(resource.ResourceRecipe.productionTime);

        for (int i=0; i< slots.Length; i++)
        {
            RecipeInfoSlot slot = slots[i];

            // e.g. a recipe with 2 ingredients and 4 slots fills slots 0 and 1 and hides 2 and 3;
            // ingredients beyond the slot count are not shown.
            if(i >= resource.ResourceRecipe.resources.Count)
            {
                slot.gameObject.SetActive(false);
            }
            else
            {
                ResourceAmount resourceAmount = resource.ResourceRecipe.resources[i];
                // The wallet count is narrowed to int for the slot.
                int count = (int)Wallet.GetResourceCount(resourceAmount.resource.ResourceId);
                slot.gameObject.SetActive(true);
                slot.Setup(resourceAmount, count);
            }
        }
    }

    protected override void OnAnimationShowComplete()
    {
        base.OnAnimationShowComplete();
        isClosed = false;
    }
}
