/*
 * Places accept, cancel and storage buttons beside a room decoration and pops arrows around it.
 * Show projects the decoration's four edge points through the world camera, which SetCamera must
 * supply first, into this rect's local space, and puts the panel above the item unless it sits
 * near the top of the view. Each button runs its Action if set, then Hide fades everything out and
 * blocks clicks until the next Show's animation callback.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class RoomEditorItemButtons : MonoBehaviour
{
	public Button AcceptButton;

	public Button CancelButton;

	public Button StorageButton;

	public Action OnAccept;

	public Action OnCancel;

	public Action OnStorage;

	[SerializeField]
	private RectTransform _itemButtons;

	[SerializeField]
	private GameObject _pipkaTop;

	[SerializeField]
	private GameObject _pipkaBottom;

	[SerializeField]
	private RectTransform[] _arrows;

	private Camera worldCamera;

	private RectTransform _thisRect;

	private void Awake()
	{
		_thisRect = GetComponent<RectTransform>();
		AcceptButton.onClick.AddListener(OnAcceptButtonClick);
		CancelButton.onClick.AddListener(OnCancelButtonClick);
		StorageButton.onClick.AddListener(OnStorageButtonClick);
		_itemButtons.gameObject.SetActive(value: false);
		foreach (RectTransform arrow in _arrows)
		{
			arrow.gameObject.SetActive(value: false);
		}
	}

	public void Hide()
	{
		// Assumes at least four arrows, indexed left, top, right, bottom as SetupArrows uses them.
		for (int i = 0; i < 4; i++)
		{
			GameObject arr = _arrows[i].gameObject;
			arr.EaseInHide(0.1f, delegate
			{
				arr.SetActive(value: false);
			});
		}
		_itemButtons.gameObject.EaseInHide(0.2f, delegate
		{
			_itemButtons.gameObject.SetActive(value: false);
		});
		AcceptButton.interactable = false;
		CancelButton.interactable = false;
		StorageButton.interactable = false;
	}

	public void Show(RoomDecoration decoration, bool accept, bool cancel, bool storage)
	{
		Vector3 top = worldCamera.WorldToViewportPoint(decoration.WorldTopPosition);
		Vector3 bottom = worldCamera.WorldToViewportPoint(decoration.WorldBottomPosition);
		Vector3 left = worldCamera.WorldToViewportPoint(decoration.WorldLeftPosition);
		Vector3 right = worldCamera.WorldToViewportPoint(decoration.WorldRightPosition);
		// Above 0.8 of the viewport height there is no room over the item, so the panel goes below
		// it and the opposite pipka is shown.
		bool preferBottom = top.y > 0.8f;
		Vector3 screen = (preferBottom ? bottom : top);
		Vector2 anchoredPosition = GetAnchoredPosition(screen);
		// Moved by one panel height away from the item, down when below and up when above.
		anchoredPosition.y += (preferBottom ? -1 : 1) * _itemButtons.rect.height;
		_itemButtons.anchoredPosition = anchoredPosition;
		_pipkaBottom.SetActive(!preferBottom);
		_pipkaTop.SetActive(preferBottom);
		AcceptButton.gameObject.SetActive(accept);
		CancelButton.gameObject.SetActive(cancel);
		StorageButton.gameObject.SetActive(storage);
		_itemButtons.gameObject.ElasticUIShow(delegate
		{
			AcceptButton.interactable = true;
			CancelButton.interactable = true;
			StorageButton.interactable = true;
		});
		SetupArrows(left, top, right, bottom, preferBottom);
		// Rebuilds the layout now so the panel's size matches the buttons just enabled.
		LayoutRebuilder.ForceRebuildLayoutImmediate(_itemButtons);
	}

	private Vector2 GetAnchoredPosition(Vector2 screen)
	{
		// Maps a viewport point (0..1) to this rect's local coordinates; e.g. (0.5, 0.5) in a
		// 1000x600 rect at position (-500, -300) gives (0, 0). The Vector3's depth is dropped.
		return new Vector2(screen.x * _thisRect.rect.width, screen.y * _thisRect.rect.height) + _thisRect.rect.position;
	}

	private void SetupArrows(Vector3 left, Vector3 top, Vector3 right, Vector3 bottom, bool preferBottom)
	{
		_arrows[0].anchoredPosition = GetAnchoredPosition(left);
		if (preferBottom)
		{
			_arrows[1].anchoredPosition = GetAnchoredPosition(top);
		}
		_arrows[2].anchoredPosition = GetAnchoredPosition(right);
		if (!preferBottom)
		{
			_arrows[3].anchoredPosition = GetAnchoredPosition(bottom);
		}
		float delay = 0f;
		for (int i = 0; i < 4; i++)
		{
			// Skips the arrow on the panel's side: bottom when the panel is below, top when above;
			// the three shown pop in with delays 0, 0.05 and 0.1 s.
			if ((!preferBottom || i != 3) && (preferBottom || i != 1))
			{
				GameObject arrow = _arrows[i].gameObject;
				arrow.SetActive(value: true);
				arrow.transform.localScale = Vector3.zero;
				arrow.transform.DOScale(Vector3.one, 0.2f).SetDelay(delay);
				delay += 0.05f;
			}
		}
	}

	private void OnAcceptButtonClick()
	{
		SharedAudio.Click();
		if (!object.ReferenceEquals(OnAccept, null))
		{
			OnAccept();
		}
		Hide();
	}

	private void OnCancelButtonClick()
	{
		SharedAudio.Click();
		if (!object.ReferenceEquals(OnCancel, null))
		{
			OnCancel();
		}
		Hide();
	}

	private void OnStorageButtonClick()
	{
		SharedAudio.Click();
		if (!object.ReferenceEquals(OnStorage, null))
		{
			OnStorage();
		}
		Hide();
	}

	public void SetCamera(Camera worldcamera)
	{
		worldCamera = worldcamera;
	}
}
