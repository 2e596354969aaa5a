/*
 * A button tape that hides itself. A click that leaves it shown starts a three-second countdown to
 * Hide, and any window that opens hides it at once. The other handlers switch scenes or open the
 * shop and storage windows.
 */
using UI.Windows;
using UnityEngine;

public class NavigationButtonsTape : BasicButtonTape
{
    /// <summary>
    /// A negative value means no countdown is running. After the countdown expires it stays
    /// negative until the next click. Unscaled time keeps it running even when the time scale is
    /// zero.
    /// </summary>
    float closeTimer = -1;

    void Update() {
        if(closeTimer < 0)
            return;
        closeTimer -= Time.unscaledDeltaTime;
        if(closeTimer < 0) {
            if(isShown)
                Hide();
        }
    }

    public void ShopClick () {
		ShopWindow.Instance.Show();
	}

	public void StorageClick () {
		ResourcesStorageWindow.Instance.Show();
	}

	public void PalaceEditClick() {
	}

	public void WorkbenchShopClick () {
	}

	public void ToMapClick () {
		CrossSceneSingleton<GameManager>.Instance.MapSceneShutter();
	}

	public void ToWarcampClick () {
		CrossSceneSingleton<GameManager>.Instance.WarcampSceneShutter();
	}

	public void ToPalaceClick () {
		CrossSceneSingleton<GameManager>.Instance.PalaceSceneShutter();
	}

	public void ToMatch3Click () {
		CrossSceneSingleton<GameManager>.Instance.Match3SceneShutter();
	}

	protected override void OnBasicButtonClick()
    {
        base.OnBasicButtonClick();
        if(isShown)
            closeTimer = 3;
    }

    [ExEvent.ExEventHandler(typeof(ExEvent.WindowsEvents.WindowIsOpening))]
    void OnWindowOpen(ExEvent.BaseEvent e) {
        if(isShown)
            this.Hide();
    }
}
