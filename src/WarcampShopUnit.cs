/*
 * Shows one trainable hero class as a shop row: its name, icon, owned count, an outfitted Spine
 * skeleton and the resources needed to train it. Setup stores the hero and the click callback,
 * then subscribes to the hero count, the wallet and the warcamp with fireNow so the row fills in
 * at once. CheckWarcamp and CheckResources each cache one flag and call RefreshButton, which
 * enables training only when both flags hold and training slots are free. OnDisable removes the
 * listeners that Setup registered.
 */
using System.Collections.Generic;
using System.Linq;
using LastHero.Network;
using MessageWindow = UI.Windows.MessageWindow;
using Spine.Unity;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class WarcampShopUnit : MonoBehaviour
{
	[SerializeField] private SkeletonGraphic _skeleton;
	[SerializeField] private TextMeshProUGUI _heroName;
	[SerializeField] private TextMeshProUGUI _heroCount;
	[SerializeField] private Image _heroIcon;
	[SerializeField] private WarcampShopRes[] _requiredResources;
	[SerializeField] private BasicButtonBehaviour _trainButton;

	private HeroItem _resource;
	private Dictionary<string, string> _outfit;
	private bool _rebuildSkeleton;

	System.Action<WarcampShopUnit, HeroItem> _trainHeroCallback;

	private bool _warcampBought;
	private bool _enoughResources;

	void Start()
	{
		// Only the availability condition is read live here; the other two come from the flags
		// cached by CheckWarcamp and CheckResources.
		Heroes.AvailableForTraining.AddListener(this, _ => RefreshButton());

		_trainButton.onClick.AddListener(() =>
		{
			// A click before Setup has run does nothing, because the callback is still null.
			if (_trainHeroCallback != null)
				_trainHeroCallback(this, _resource);
		});
	}

	void OnDisable()
	{
		// The hero class listener exists only after Setup, so with no resource there is nothing to
		// remove.
		if (_resource != null)
			Heroes.ObserveHeroClass(_resource).RemoveAllListeners(this);

		Wallet.ItemsCount.RemoveAllListeners(this);
		Warcamp.OnWarcampUpdated.RemoveAllListeners(this);
	}

	public void Setup(HeroItem resource, System.Action<WarcampShopUnit, HeroItem> callback)
	{
		_resource = resource;
		_trainHeroCallback = callback;

		_heroName.text = TranslationManager.GetTranslation(resource.TranslationKey);
		_heroIcon.sprite = resource.IconSmall;

		Heroes.ObserveHeroClass(_resource).AddListener(this, c => _heroCount.text = c.ToString(), fireNow: true);
		Wallet.ItemsCount.AddListener(this, _ => CheckResources(), fireNow: true);
		Warcamp.OnWarcampUpdated.AddListener(this, CheckWarcamp, fireNow: true);

		ApplyOutfit();
	}

	void ApplyOutfit()
	{
		GetComponentInChildren<CharacterOutfitApplier>().SetupHeroOutfit(_skeleton, _resource);
		_rebuildSkeleton = false;
	}

	private void CheckWarcamp()
	{
		// Wallet or warcamp events that arrive before Setup assigns a hero are ignored.
		if (!_resource)
			return;

		var defenderPart = UniformItemDatabase.GetWarcampPartByHeroId(_resource.ResourceId);
		// A hero with no warcamp part counts as not bought, so the button shows the buy-part text
		// and stays disabled.
		var taken = defenderPart && Warcamp.IsPartBought(defenderPart.ResourceId);
		_warcampBought = taken;
		_trainButton.SetText(TranslationManager.GetTranslation(taken ? "warcampshop.button.equip" : "warcampshop.button.buywarcamppart"));
		RefreshButton();
	}

	private void CheckResources()
	{
		if (!_resource)
			return;

		var index = 0;
		// Indicator slots beyond the recipe length are hidden; with 4 slots and 2 required
		// resources, slots 2 and 3 are turned off. Recipe entries beyond the slot count get no
		// indicator but still count in the check below.
		foreach (var r in _requiredResources) {
			if (index >= _resource.ResourcesToTrain.Count)
				r.gameObject.SetActive(false);
			else {
				r.gameObject.SetActive(true);
				var current = Wallet.GetResource(_resource.ResourcesToTrain[index].resource.ResourceId, true).amount;
				r.Setup(_resource.ResourcesToTrain[index], current);
			}
			++index;
		}

		// All returns true for an empty recipe, so a hero with no training cost always passes this
		// check.
		_enoughResources = _resource.ResourcesToTrain.All(res => Wallet.EnoughResources(res.resource.ResourceId, res.amount));
		RefreshButton();
	}

	private void RefreshButton()
	{
		_trainButton.interactable = Heroes.AvailableForTraining.Value > 0 && _warcampBought && _enoughResources;
	}
}
