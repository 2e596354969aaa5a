/*
 * Previews what the next palace level brings and sends the level-up request. InternalShow compares
 * the level-table entries for the current and next level to fill the army, workbench, decoration
 * and crystal slots. The button is guarded by _networkRequest so only one request is in flight. On
 * success it logs analytics, requests heroes and closes; on error it just closes.
 */
using Firebase.Analytics;
using LastHero.Network;
using LastHero.Network.Data;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class LevelupWindow : BaseWindow
{
	private static LevelupWindow _instance;
	public static LevelupWindow Instance
	{
		get { return _instance; }
	}

	[SerializeField] private TextMeshProUGUI _levelText;

	[SerializeField] private GameObject _decorationsSlot;
	[SerializeField] private TextMeshProUGUI _decorationsCount;
	[SerializeField] private GameObject _armySlot;
	[SerializeField] private TextMeshProUGUI _armyCount;
	[SerializeField] private GameObject _workbenchSlot;
	[SerializeField] private TextMeshProUGUI _crystalCount;

	private bool _networkRequest;

	protected override void Awake()
	{
		base.Awake();
		_instance = this;
	}

	public static void Show()
	{
		_instance.InternalShow();
	}

	private void InternalShow()
	{
		_networkRequest = false;

		LevelTableItem levelTable = UniformItemDatabase.GetPalace().LevelTable;
		// The new level is one above the palace's current level; the current entry is read at that
		// level minus one.
		int newLevel = Palace.GetPalace().level + 1;

		var currentEntry = levelTable.GetEntryForLevel(newLevel - 1);
		var newEntry = levelTable.GetEntryForLevel(newLevel);

		var workbenches = UniformItemDatabase.Instance.Workbenches.GetCountOnLevel(newLevel);
		_workbenchSlot.SetActive(workbenches > 0);

		// Example: 5 heroes now and 7 at the next level shows "+2"; a difference of 0 or less
		// hides the slot.
		int troopsAmount = newEntry.heroesCount - currentEntry.heroesCount;
		_armyCount.text = "+" + troopsAmount;
		_armySlot.SetActive(troopsAmount > 0);

		_decorationsSlot.SetActive(true);
		_decorationsCount.text = "+" + UniformItemDatabase.Instance.Items.GetCountOnLevel(newLevel);

		// Only the first currency reward is shown, and "0" when there is none.
		_crystalCount.text = newEntry.currencyReward.Length > 0 ? newEntry.currencyReward[0].amount.ToString() : "0";
		_levelText.text = newLevel.ToString();

		// The slots' parent layout is marked for rebuild after the slots were toggled above.
		UnityEngine.UI.LayoutRebuilder.MarkLayoutForRebuild(_decorationsSlot.transform.parent.GetComponent<RectTransform>());
		ShowWindow();
	}

	public void OnLevelupButtonClick()
	{
		if (_networkRequest)
		{
			return;
		}

		_networkRequest = true;
		NetworkManager.Api.LevelupPalace((LevelupPalaceData data) =>
		{
			// The level is read from Palace.Data inside the success callback, after the request
			// has returned.
			FirebaseAnalytics.LogEvent("levelup_" + Palace.Data.Value.level);
			FirebaseAnalytics.LogEvent(
				FirebaseAnalytics.EventLevelUp,
				FirebaseAnalytics.ParameterLevel,
				Palace.Data.Value.level);
			_networkRequest = false;
			NetworkManager.Api.GetHeroes();
			CloseWindow();
		}, (int code, ErrorMessage msg) =>
		{
			_networkRequest = false;
			CloseWindow();
		});
	}
}
