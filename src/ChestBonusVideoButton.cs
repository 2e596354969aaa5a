/*
 * Button that offers a rewarded video for a bonus chest. Setup arms it for a mission and a chest,
 * and SetupTaken shows the claimed state; both slide the button into place. A click plays the ad
 * only while the button is armed and a video is loaded, then opens the chest window with the
 * reward.
 */
using DG.Tweening;
using LastHero.Network.Data;
using UnityEngine;

public class ChestBonusVideoButton : MonoBehaviour
{
	[SerializeField] private UnityEngine.UI.Image _chestIcon;
	[SerializeField] private GameObject _activeCanvas;
	[SerializeField] private GameObject _takenCanvas;

	private string _missionId;
	private ChestItem _resource;
	private bool _isTaken;

	private void Awake()
	{
		GetComponentInChildren<BasicButtonBehaviour>().onClick.AddListener(OnActiveClick);
	}

	public void Hide()
	{
		gameObject.SetActive(false);
	}

	public void Setup(string missionId, ChestItem resource)
	{
		_missionId = missionId;
		_resource = resource;
		_chestIcon.sprite = resource.Icon;
		_takenCanvas.SetActive(false);
		_activeCanvas.SetActive(true);
		_isTaken = false;

		Animate();
	}

	public void SetupTaken()
	{
		_isTaken = true;
		_resource = null;
		_takenCanvas.SetActive(true);
		_activeCanvas.SetActive(false);

		Animate();
	}

	private void Animate()
	{
		gameObject.SetActive(true);
		// The button starts 200 units below its resting place and tweens back over 0.5 s with an
		// OutBack overshoot.
		GetComponent<RectTransform>().anchoredPosition = new Vector2(0f, -200f);

		GetComponent<RectTransform>().DOAnchorPos(Vector2.zero, 0.5f)
			.SetEase(Ease.OutBack);
	}

	private void OnActiveClick()
	{
		// Clicks are ignored after SetupTaken, which clears the resource, and while no video is
		// loaded.
		if (_resource == null || _isTaken || !Managers.ADSManager.IsVideoLoaded())
			return;

		Managers.ADSManager.ShowRewardedChestVideo(_missionId, _resource,
			(ChestRewardData rewardData) =>
			{
				// The lambda reads _resource when the reward arrives, not when the button was
				// clicked.
				ChestOpenWindow.ShowBonus(_resource, rewardData);
			},
			() =>
			{
			});
	}
}
