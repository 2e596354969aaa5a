/*
 * Scene HUD that shows ready heroes over total heroes and routes its buttons to scene transitions
 * and to the two warcamp shop windows.
 */
using TMPro;
using UnityEngine;

public class WarcampUI : MonoBehaviour
{
	private static WarcampUI _instance;

	public static WarcampUI Instance
	{
		get { return _instance; }
	}

	[SerializeField] private TextMeshProUGUI _unitCounter;

	void Awake()
	{
		_instance = this;

		// Only the second listener fires at once, so the counter is drawn a single time here.
		// Later, a change to either value redraws it using the other's current value, e.g. 3 ready
		// of 5 gives "3/5".
		Heroes.HeroesCount.AddListener(this, c => UpdateUnitCounter(Heroes.ReadyHeroes.Value, c), fireNow: false);
		Heroes.ReadyHeroes.AddListener(this, r => UpdateUnitCounter(r, Heroes.HeroesCount.Value), fireNow: true);
	}

	void UpdateUnitCounter(int ready, int allCount)
	{
		_unitCounter.text = string.Format("{0}/{1}", ready, allCount);
	}

	public void PalaceButtonClick()
	{
		GameManager.Instance.PalaceSceneShutter();
	}

	public void MapButtonClick()
	{
		GameManager.Instance.MapSceneShutter();
	}

	public void WarcampButtonClick()
	{
		WarcampShopWindow.Instance.Show();
	}

	public void HeroesButtonClick()
	{
		WarcampUnitShopWindow.Instance.Show();
	}
}
