/*
 * Shows a single modal message popup with a title and an optional close callback, and opens it
 * automatically for network errors below code 500.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using ExEvent;
using LastHero;
using Utility;

public class PopupWindow : BaseWindow
{
    public TextMeshProUGUI Message;
    public TextMeshProUGUI Title;
    public static PopupWindow Instance;
    private System.Action onClose;
    protected override void Awake()
    {
        base.Awake();
        Instance = this;
    }
    public void Close()
    {
        // The callback runs before the window closes, and it stays set until the next _Show
        // replaces it.
        if (!object.ReferenceEquals(onClose, null))
        {
            onClose();
        }
        CloseWindow();
    }

    void _Show(string title, string message, System.Action act = null)
    {
        LoadingWindow.Disable();
        onClose = act;
        Title.text = title;
        Message.text = message;
        ShowWindow();
    }


    public static void Show(string title, string message)
    {
        Instance._Show(title, message);
    }


    [ExEvent.ExEventHandler(typeof(ExEvent.NetworkManagerEvents.RequestError))]
    void OnNetworkError(ExEvent.NetworkManagerEvents.RequestError e)
    {
        // Only codes below 500 are shown; e.g. a 404 opens a popup while a 503 does not.
        if (e.HttpCode < 500)
        {
            Show($"Net error {e.HttpCode}", $"code {e.ErrorCode}\n{e.Message}");
        }
    }
}
