/*
 * Shows a hero's icon, translated name and description, and one slot for each resource the hero
 * needs to train. isClosed clears only when the show animation finishes, so Close does nothing
 * before that or after it has already run once.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class HeroInfoWindow : BaseWindow
{
	public static HeroInfoWindow Instance;

	public Image HeroIcon;
	public TextMeshProUGUI HeroName;
	public TextMeshProUGUI HeroDescription;
	public Image[] Slots;
	public Image[] SlotsIcons;
	public Color ColorUnnecessary;
	public Sprite UnknownItem;

	private bool isClosed = true;

	protected override void Awake()
	{
		base.Awake();
		Instance = this;
	}

	public void Close()
	{
		if (isClosed)
		{
			return;
		}
		isClosed = true;
		CloseWindow();
	}

	public void Show(HeroItem resource)
	{
		ShowWindow();
		HeroIcon.sprite = resource.Icon;
		HeroName.text = TranslationManager.GetTranslation(resource.TranslationKey);
		HeroDescription.text = TranslationManager.GetTranslation(resource.TranslationKeyDesc);

		// Slots and SlotsIcons are walked in parallel, so SlotsIcons needs at least as many
		// entries as Slots. Slots beyond the hero's resource count hide their icon and take
		// ColorUnnecessary.
		for (int i = 0; i < Slots.Length; i++)
		{
			if (i >= resource.ResourcesToTrain.Count)
			{
				SlotsIcons[i].gameObject.SetActive(false);
				Slots[i].color = ColorUnnecessary;
			}
			else
			{
				ResourceItem resourceToShow = resource.ResourcesToTrain[i].resource;
				SlotsIcons[i].gameObject.SetActive(true);
				SlotsIcons[i].sprite = resourceToShow.Icon;
				Slots[i].color = Color.white;
			}
		}
	}

	protected override void OnAnimationShowComplete()
	{
		base.OnAnimationShowComplete();
		isClosed = false;
	}
}
