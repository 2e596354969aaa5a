/*
 * Boots a session into the palace scene and checks three things: the HUD against the server's
 * account, the order of the two loading events, and the repeated availability request. The
 * observer is created right after the session starts and is marked DontDestroyOnLoad, so loading
 * the palace scene does not destroy it before the events arrive. The test waits for the scene and
 * then two more seconds of game time before it reads the screen.
 */
using System.Collections.Generic;
using System.Linq;
using ExEvent;
using LastHero.Start;
using UnityEngine;
using Xunit;

// Job 1 of the start: the game boots into the palace with the server's account.
public class BootTests
{
    [Fact]
    public void BootShowsThePalaceHudWithTheServersAccountAndKeepsCheckingAvailability()
    {
        using (var session = new Session())
        {
            var observer = new GameObject("Observer").AddComponent<LoadingObserver>();
            Object.DontDestroyOnLoad(observer.gameObject);

            session.WaitFor("PalaceScene");
            session.Game.Wait(2f);

            var account = session.Server.Account;
            var screen = session.ScreenLines();
            Assert.Contains("[MainPalaceWindow]", screen);
            Assert.Contains("Gold: " + account.wallet.Single(c => c.name == Currency.GOLD).amount, screen);
            Assert.Contains("Crystals: " + account.wallet.Single(c => c.name == Currency.CRYSTAL).amount, screen);
            Assert.Contains("Level: " + account.palace.level, screen);
            // Each event must arrive exactly once, with Loaded before LoadedLate.
            Assert.Equal(new[] { "Loaded", "LoadedLate" }, observer.Calls);

            // Every 30 s of game time.
            Assert.True(session.WaitUntil(() => session.Requests.Count(r => r == "GET /config/user/1.0/checkavailability 200") == 2));
            // Find gives null when no object of that name exists, so the availability checks must
            // not have opened the maintenance window.
            Assert.Null(Game.Find("MaintenanceWindow"));
        }
    }

    // Records the loading events in the order they come.
    class LoadingObserver : EventBehaviour
    {
        public readonly List<string> Calls = new List<string>();

        /// <summary>
        /// Each handler only appends its event's name, so Calls records both the order of the
        /// events and how many times each came.
        /// </summary>
        [ExEventHandler(typeof(NetworkManagerEvents.Loaded))]
        void OnLoaded(BaseEvent e)
        {
            Calls.Add("Loaded");
        }

        [ExEventHandler(typeof(NetworkManagerEvents.LoadedLate))]
        void OnLoadedLate(BaseEvent e)
        {
            Calls.Add("LoadedLate");
        }
    }
}
