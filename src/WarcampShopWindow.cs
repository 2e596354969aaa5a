/*
 * Lists every warcamp part as a pooled row, ordered by its hero's Order, and sends a buy request
 * when a row's button is clicked. Show opens the window and returns the old rows to the pool; the
 * rows are rebuilt only once the show animation completes. A single _isRequesting flag allows one
 * purchase request at a time.
 */
using System.Collections.Generic;
using System.Linq;
using LastHero.Network;
using LastHero.Network.Data.Shop;
using UnityEngine;
using UnityEngine.UI;

public class WarcampShopWindow : BaseWindow
{
	public static WarcampShopWindow Instance;

	[SerializeField] private ScrollRect _buildingsScroll;
	[SerializeField] private GameObject _buildingPrefab;

	public Transform ScrollRoot => _buildingsScroll.content.transform;

	private readonly List<WarcampShopBuilding> _buildingsEntryList = new List<WarcampShopBuilding>();
	private bool _isRequesting;

	public void Show()
	{
		ShowWindow();
		ClearBuildingsList();
		_isRequesting = false;
	}

	public void Close()
	{
		CloseWindow();
	}

	protected override void Awake()
	{
		base.Awake();
		// The static Instance points at whichever window woke last.
		Instance = this;

		// Active rows placed under the scroll in the scene are destroyed, so only pooled rows
		// appear.
		var children = _buildingsScroll.GetComponentsInChildren<WarcampShopBuilding>();
		foreach (var child in children)
			Destroy(child.gameObject);

		// Spawn below looks this pool up by the prefab's instance ID.
		RuntimePooler.RegisterRuntimePool(_buildingPrefab, 10, 10);
	}

	protected override void OnAnimationShowComplete()
	{
		base.OnAnimationShowComplete();
		RefreshBuildingsScroll();
	}

	private void ClearBuildingsList()
	{
		foreach (var entry in _buildingsEntryList)
			RuntimePooler.Return(entry.gameObject);

		_buildingsEntryList.Clear();
	}

	private void RefreshBuildingsScroll()
	{
		ClearBuildingsList();

		var warcampParts = UniformItemDatabase.GetWarcampParts().OrderBy(part => part.Hero.Order);

		var index = 0;
		foreach (var part in warcampParts) {
			var obj = RuntimePooler.Spawn(_buildingPrefab.GetInstanceID(), _buildingsScroll.content.transform);
			var slot = obj.GetComponent<WarcampShopBuilding>();
			slot.Setup(part, OnBuyBuildingButtonClick);
			_buildingsEntryList.Add(slot);

			slot.gameObject.ElasticUIShow(index);
			index++;
		}

		// A value of 1 scrolls the list back to the top.
		_buildingsScroll.verticalNormalizedPosition = 1.0f;
	}

	private void OnBuyBuildingButtonClick(WarcampPartItem part)
	{
		// Clicks while a request is pending are ignored. The success handler and the last handler
		// both clear the flag; no error handler is passed.
		if (_isRequesting)
			return;

		_isRequesting = true;
		NetworkManager.Api.BuyWarcampPart(part,
										  (BuyWarcampPartData data) =>
										  {
											  _isRequesting = false;
										  }, null, () => _isRequesting = false);
	}
}
