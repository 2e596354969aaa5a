/*
 * Runs the palace scene's main window. Button handlers open other windows or change scenes. Event
 * handlers hide the button tapes while the room editor, palace editor or visitor window is open,
 * and show them again when those windows close. The market button is disabled at Awake if
 * purchasing is unavailable, and it is enabled again once the IAP table has synced.
 */
using System;
using ExEvent;
using UnityEngine;
using UnityEngine.UI;

public class MainPalaceWindow : BaseWindow
{
	public static MainPalaceWindow Instance;
	[SerializeField] BasicButtonBehaviour _marketButton;
	
	/// <summary>
	/// Tracks the tape state so that each animator trigger fires only on an actual change.
	/// </summary>
	private bool istapesShown = true;
	/// <summary>
	/// Set by an edit-room intent and cleared only when the room editor closes. While it is set,
	/// closing a palace editor or visitor window leaves the tapes hidden.
	/// </summary>
	private bool isEditingRoom;

	protected override void Awake()
	{
		base.Awake();

		Instance = this;

		if (!IAP.MyIAPManager.IsPurchasingAvailable)
		{
			_marketButton.interactable = false;
		}
		
		_marketButton.onClick.AddListener(() =>
		{
			UI.Windows.Market.MarketWindow.Instance.Show();
		});
	}

	public void SettingsButtonPressed () {
		SettingsWindow.Instance.Show();
	}

	public void ShopClick () {
		ShopWindow.Instance.Show();
	}

	public void StorageClick () {
		ResourcesStorageWindow.Instance.Show();
	}

	public void WorkbenchShopClick () {
		WorkbenchShopWindow.Instance.Show();
	}

	public void ToMapClick () {
		CrossSceneSingleton<GameManager>.Instance.MapSceneShutter();
	}

	public void ToWarcampClick () {
		CrossSceneSingleton<GameManager>.Instance.WarcampSceneShutter();
	}
	
	public void PalaceEditorClick()
	{
		Singleton<PalaceEditor>.Instance.StartEditBuyRoom();
	}

	private void HideTapes()
	{
		if(istapesShown)
			_windowAnimator.SetTrigger("HideTapes");

		istapesShown = false;
	}
	
	private void ShowTapes()
	{
		if(!istapesShown)
			_windowAnimator.SetTrigger("ShowTapes");
			
		istapesShown = true;
	}

	[ExEventHandler(typeof(NavigationEvents.IntentEditRoom))]
	void OnIntentZoom(BaseEvent e) {
		isEditingRoom = true;
	}
	
	[ExEventHandler(typeof(WindowsEvents.WindowIsOpening))]
	private void OnWindowOpening(WindowsEvents.WindowIsOpening e)
	{
		switch (e.Type)
		{
			case WindowType.RoomEditorWindow:
			case WindowType.PalaceEditorWindow:
			case WindowType.VisitorWindow:
				HideTapes();
				break;
		}
	}

	[ExEventHandler(typeof(WindowsEvents.WindowIsClosed))]
	private void OnWindowClosed(WindowsEvents.WindowIsClosed e)
	{
		switch (e.Type)
		{
			// Closing the room editor always brings the tapes back and ends the editing state.
			case WindowType.RoomEditorWindow:
				isEditingRoom = false;
				ShowTapes();
				break;
			case WindowType.VisitorWindow:
			case WindowType.PalaceEditorWindow:
				if(!isEditingRoom)
					ShowTapes();
				break;
		}
	}

	[ExEventHandler(typeof(DatabaseManagerEvents.Synced<IAPTableResource>))]
	private void OnManagerIAPLoaded(DatabaseManagerEvents.Synced<IAPTableResource> e)
	{
		_marketButton.interactable = true;
	}
}
