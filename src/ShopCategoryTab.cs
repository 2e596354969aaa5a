/*
 * One shop category tab that swaps its background sprite and its text and icon colors between
 * selected and deselected, and labels itself from translations.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]
[RequireComponent(typeof(Image))]
public class ShopCategoryTab : MonoBehaviour
{
	public Sprite ActiveTabSprite;

	public Sprite DisabledTabSprite;

	public StorageCategoryType Type;

	public Image CategoryIcon;

	public Text CategoryText;

	public Color ActiveTab;

	public Color InactiveTab;

	public Color ActiveIcon;

	public Color InactiveIcon;

	public void Deselect()
	{
		GetComponent<Image>().sprite = DisabledTabSprite;
		CategoryText.color = InactiveTab;
		CategoryIcon.color = InactiveIcon;
	}

	public void Select()
	{
		GetComponent<Image>().sprite = ActiveTabSprite;
		CategoryText.color = ActiveTab;
		CategoryIcon.color = ActiveIcon;
	}

	private void OnEnable()
	{
		// Relabels on every enable; e.g. type Furniture looks up "shop.tab.furniture".
		CategoryText.text = TranslationManager.GetTranslation("shop.tab." + Type.ToString().ToLower());
	}
}
