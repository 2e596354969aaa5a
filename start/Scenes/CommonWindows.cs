using TMPro;
using UI.Windows;
using UnityEngine;
using UnityEngine.UI;

namespace LastHero.Start
{
    // The windows every scene holds (each scene brings its own, so a scene load, e.g. a restart, starts them closed):
    // loading, maintenance, popup and message.
    public static class CommonWindows
    {
        public static void Build()
        {
            var canvas = Kit.Canvas("CommonWindows");
            Kit.Add<LoadingWindow>(canvas, "LoadingWindow");
            Maintenance(canvas);
            Popup(canvas);
            Message(canvas);
        }

        // Its button's action is set by the window for each error (restart, quit, open the store).
        static void Maintenance(Transform canvas)
        {
            var window = Kit.Add<MaintenanceWindow>(canvas, "MaintenanceWindow");
            window.Set("_text", Kit.Add<TextMeshProUGUI>(window.transform, "MaintenanceText"));
            window.Set("_button", Kit.Add<BasicButtonBehaviour>(window.transform, "RestartButton"));
        }

        static void Popup(Transform canvas)
        {
            var window = Kit.Window<PopupWindow>("PopupWindow", canvas);
            window.Title = Kit.Add<TextMeshProUGUI>(window.transform, "Title");
            window.Message = Kit.Add<TextMeshProUGUI>(window.transform, "Message");
            Kit.Button("CloseButton", window.transform, window.Close);
        }

        static void Message(Transform canvas)
        {
            var window = Kit.Add<MessageWindow>(canvas, "MessageWindow");
            window.Set("_rt", window.transform);
            window.Set("_background", Kit.Add<Image>(window.transform, "Background"));
            window.Set("_message", Kit.Add<TextMeshProUGUI>(window.transform, "MessageText"));
        }
    }
}
