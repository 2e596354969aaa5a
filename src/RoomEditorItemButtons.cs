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
		RectTransform[] arrows = _arrows;
		foreach (RectTransform rectTransform in arrows)
		{
			rectTransform.gameObject.SetActive(value: false);
		}
	}

	public void Hide()
	{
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
		Vector3 viewportPoint = worldCamera.WorldToViewportPoint(decoration.WorldTopPosition);
		Vector3 viewportPoint2 = worldCamera.WorldToViewportPoint(decoration.WorldBottomPosition);
		Vector3 viewportPoint3 = worldCamera.WorldToViewportPoint(decoration.WorldLeftPosition);
		Vector3 viewportPoint4 = worldCamera.WorldToViewportPoint(decoration.WorldRightPosition);
		bool flag = viewportPoint.y > 0.8f;
		Vector3 screen = (flag ? viewportPoint2 : viewportPoint);
		Vector2 anchoredPosition = GetAnchoredPosition(screen);
		anchoredPosition.y += (float)(flag ? (-1) : 1) * _itemButtons.rect.height;
		_itemButtons.anchoredPosition = anchoredPosition;
		_pipkaBottom.SetActive(!flag);
		_pipkaTop.SetActive(flag);
		AcceptButton.gameObject.SetActive(accept);
		CancelButton.gameObject.SetActive(cancel);
		StorageButton.gameObject.SetActive(storage);
		_itemButtons.gameObject.ElasticUIShow(delegate
		{
			AcceptButton.interactable = true;
			CancelButton.interactable = true;
			StorageButton.interactable = true;
		});
		SetupArrows(viewportPoint3, viewportPoint, viewportPoint4, viewportPoint2, flag);
		LayoutRebuilder.ForceRebuildLayoutImmediate(_itemButtons);
	}

	private Vector2 GetAnchoredPosition(Vector2 screen)
	{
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
		float num = 0f;
		for (int i = 0; i < 4; i++)
		{
			if ((!preferBottom || i != 3) && (preferBottom || i != 1))
			{
				GameObject gameObject = _arrows[i].gameObject;
				gameObject.SetActive(value: true);
				gameObject.transform.localScale = Vector3.zero;
				gameObject.transform.DOScale(Vector3.one, 0.2f).SetDelay(num);
				num += 0.05f;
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
