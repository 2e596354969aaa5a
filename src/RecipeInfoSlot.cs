/*
 * Shows one ingredient slot of the recipe window, with the available versus required count, and
 * opens that ingredient's own recipe on click.
 */
using LastHero;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;


public class RecipeInfoSlot : MonoBehaviour, IPointerClickHandler
{
    public Image SlotBG;
    public Image Icon;
    public Text CountText;

    public Sprite SlotBGNormal;
    public Sprite SlotBGRed;

    public Color NormalColor;
    public Color RedColor;

    ResourceItem resource;

    public void Setup(ResourceAmount resAmount, int availableCount)
    {
        // The slot counts as enough when availability meets the amount; e.g. 4 of 3 looks normal,
        // while 2 of 3 uses the red sprite and color.
        bool enough = resAmount.amount <= availableCount;
        SlotBG.sprite = enough ? SlotBGNormal : SlotBGRed;
        Icon.sprite = resAmount.resource.Icon;
        CountText.text = availableCount + "/" + resAmount.amount;
        CountText.color = enough ? NormalColor : RedColor;
        resource = resAmount.resource;
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        // Clicks on basic resources do nothing; any other resource opens the recipe window for
        // that ingredient.
        if(!resource.IsBasic)
        {
            RecipeInfoWindow.Instance.Show(resource);
        }
    }
}
