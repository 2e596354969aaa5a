/*
 * Displays how full resource storage is, from the latest wallet item count and palace storage
 * capacity, as a fill fraction and a "count / capacity" label; a click can open the storage
 * window.
 */
using System;
using LastHero.Network.Data;
using UI.Windows;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UniRx;

public class ResourceStorageBar : MonoBehaviour, IPointerClickHandler
{
	public Image Progress;

	public Text CountText;

	public bool CanOpenWindow;

	private void Start()
	{
		// Nothing is shown until both streams have emitted; e.g. 150 items with storage 600 fills
		// 0.25.
		IObservable<float> combined = Observable.CombineLatest(Wallet.ItemsCountStream, Palace.PalaceUpdateStream, (long c, PalaceData p) => (float)c / (float)p.storage);
		combined.Subscribe(delegate(float percent)
		{
			Progress.fillAmount = percent;
		}).AddTo(this);
		Observable.CombineLatest(Wallet.ItemsCountStream, Palace.PalaceUpdateStream, (long c, PalaceData p) => c + " / " + p.storage).SubscribeToText(CountText).AddTo(this);
	}

	public void OnPointerClick(PointerEventData eventData)
	{
		// Opens the window only when enabled and not already open.
		if (CanOpenWindow && ResourcesStorageWindow.Instance && !ResourcesStorageWindow.Instance.gameObject.activeSelf)
		{
			SharedAudio.Click();
			ResourcesStorageWindow.Instance.Show();
		}
	}
}
