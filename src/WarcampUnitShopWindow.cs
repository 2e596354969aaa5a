/*
 * Lists the heroes that can be trained. Heroes are ordered by Order, and only those whose warcamp
 * part has been bought get a pooled WarcampShopUnit row. As in the building shop, Show clears the
 * list and the rows are rebuilt after the show animation completes. Train clicks go through
 * OnTrainButtonClick, which allows one request at a time and bumps the clicked row on success.
 */
using System.Collections.Generic;
using System.Linq;
using LastHero.Network;
using LastHero.Network.Data.Shop;
using UnityEngine;
using UnityEngine.UI;

public class WarcampUnitShopWindow : BaseWindow
{
	public static WarcampUnitShopWindow Instance;

	[SerializeField] private ScrollRect _heroScroll;
	[SerializeField] private GameObject _unitPrefab;

	public Transform ScrollRoot => _heroScroll.content.transform;

	private readonly List<WarcampShopUnit> _heroesEntryList = new List<WarcampShopUnit>();
	private bool _isRequesting;

	public void Show()
	{
		ShowWindow();
		ClearHeroesList();
		_isRequesting = false;
	}

	public void Close()
	{
		CloseWindow();
	}

	protected override void Awake()
	{
		base.Awake();
		Instance = this;

		// Passing true also removes inactive rows left in the scene.
		var children = _heroScroll.GetComponentsInChildren<WarcampShopUnit>(true);
		foreach (var child in children)
			Destroy(child.gameObject);

		RuntimePooler.RegisterRuntimePool(_unitPrefab, 10, 10);
	}

	protected override void OnAnimationShowComplete()
	{
		base.OnAnimationShowComplete();
		RefreshHeroScroll();
	}

	private void ClearHeroesList()
	{
		foreach (var entry in _heroesEntryList)
			RuntimePooler.Return(entry.gameObject);

		_heroesEntryList.Clear();
	}

	private void RefreshHeroScroll()
	{
		ClearHeroesList();

		var heroes = UniformItemDatabase.GetHeroes().OrderBy(h => h.Order);

		var index = 0;
		foreach (var hero in heroes) {
			// Heroes without a warcamp part, or whose part is not bought, are skipped. Index
			// counts only the rows that are shown, so the animation order has no gaps.
			var part = UniformItemDatabase.GetWarcampPartByHeroId(hero.ResourceId);
			var taken = part && Warcamp.IsPartBought(part.ResourceId);
			if (!taken)
				continue;

			var obj = RuntimePooler.Spawn(_unitPrefab.GetInstanceID(), _heroScroll.content.transform);
			var slot = obj.GetComponent<WarcampShopUnit>();
			slot.Setup(hero, OnTrainButtonClick);
			slot.gameObject.ElasticUIShow(index);
			_heroesEntryList.Add(slot);

			index++;
		}

		_heroScroll.verticalNormalizedPosition = 1.0f;
	}

	/// <summary>
	/// The row is passed in so that the success handler can animate the row that was clicked.
	/// </summary>
	private void OnTrainButtonClick(WarcampShopUnit unit, HeroItem hero)
	{
		if (_isRequesting)
			return;

		_isRequesting = true;
		// The success handler and the last handler both clear the flag; no error handler is
		// passed.
		NetworkManager.Api.TrainHero(hero,
									  (TrainHeroData data) =>
									  {
										  _isRequesting = false;
										  unit.transform.BumpTween();
									  }, null, () => _isRequesting = false);
	}
}
