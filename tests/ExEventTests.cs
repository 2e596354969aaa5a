/*
 * Builds two Listener behaviours inside PlayerLoop, then raises one event synchronously and one
 * asynchronously. The result shows that delivery depends on timing and on each handler's
 * OnlyIfEnabled flag.
 */
using System.Collections.Generic;
using ExEvent;
using UnityEngine;
using Xunit;

// The game's parts talk through ExEvent: handlers marked [ExEventHandler] on live behaviours get the events raised.
public class ExEventTests
{
    class Listener : EventBehaviour
    {
        public readonly List<string> Got = new List<string>();

        [ExEventHandler(typeof(NetworkManagerEvents.RequestError))]
        void OnRequestError(NetworkManagerEvents.RequestError e)
        {
            Got.Add("error " + e.HttpCode);
        }

        [ExEventHandler(typeof(PalaceEditorEvents.LayoutChanged), OnlyIfEnabled = true)]
        void OnLayoutChanged(BaseEvent e)
        {
            Got.Add("layout");
        }
    }

    [Fact]
    public void EventsReachLiveHandlersAtOnceOrOnALaterFrameAndSkipDisabledOnes()
    {
        PlayerLoop.Reset();
        Listener live = null, disabled = null;
        PlayerLoop.Build(() =>
        {
            live = new GameObject("Live", typeof(Listener)).GetComponent<Listener>();
            disabled = new GameObject("Disabled", typeof(Listener)).GetComponent<Listener>();
        });
        // Disabled after Build, so the second listener exists as a live object with enabled off.
        disabled.enabled = false;

        // Call delivers at once, and OnlyIfEnabled keeps the layout event from the disabled
        // listener. CallAsync holds the error until a frame runs, so only the layout entry is
        // there yet.
        PalaceEditorEvents.LayoutChanged.Call();
        NetworkManagerEvents.RequestError.CallAsync(404, 2, "Unknown");
        Assert.Equal(new[] { "layout" }, live.Got);

        // After one frame the queued error reaches both listeners, since its handler has no
        // OnlyIfEnabled.
        PlayerLoop.RunFrame(0.1f);
        Assert.Equal(new[] { "layout", "error 404" }, live.Got);
        Assert.Equal(new[] { "error 404" }, disabled.Got);
    }
}
