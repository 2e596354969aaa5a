/*
 * Drives the running game through a Session to check the settings window. Its developer buttons
 * must change the server's account, and the HUD must follow. Cleaning the account resets gold and
 * drops the local decoration table, the chosen language must persist in PlayerPrefs, and Android
 * pushes must get scheduled. Each test reaches the window through OpenSettings, which waits for
 * the palace scene before tapping, so the window's buttons exist before any tap.
 */
using System;
using System.Linq;
using LastHero.Network.Data;
using LastHero.Start;
using SA.Android.Notifications;
using SQL;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

// Settings with their debug buttons, the language, and push notifications.
public class EconomySettingsTests
{
    /// <summary>
    /// The developer buttons stay hidden until DeveloperLayoutButton is tapped. Each button's
    /// effect is then checked on the server's account and in the request log, whose entries end
    /// with the path and the status code.
    /// </summary>
    [Fact]
    public void TheSettingsDebugButtonsChangeTheAccountAndTheHudFollows()
    {
        using (var session = new Session())
        {
            OpenSettings(session);
            var screen = session.ScreenLines();
            Assert.Contains("SettingsTitle: Settings", screen);
            Assert.Contains("Account: " + session.Server.Account.palace.accountId, screen);
            // Game.Find returns null here because the developer layout is not open yet.
            Assert.Null(Game.Find("AddGold1000Button"));

            session.Game.Tap("DeveloperLayoutButton");
            session.Game.Tap("AddGold1000Button");
            session.Game.Tap("RewindTime1HourButton");
            session.Game.Tap("CompleteBlockerButton");
            // The blocker tap is expected to close the window, and waiting for that keeps the
            // checks below from running before the requests are sent.
            Assert.True(session.WaitUntil(() => Game.Find("SettingsWindow") == null));
            Assert.True(session.WaitUntil(() => session.Requests.Any(r => r.EndsWith("/missions 200"))));
            var account = session.Server.Account;
            // 1500 is the button's 1000 added to the 500 gold an account starts with, the same
            // amount the clean-account test expects after a reset.
            Assert.Equal(1500, Economy.Amount(account, Currency.GOLD));
            Assert.Equal(1, account.missions[0].timesComplete);
            Assert.Contains(session.Requests, r => r.EndsWith("/debug/donatetime 200"));
            Assert.Contains(session.Requests, r => r.EndsWith("/workbench/list 200"));

            // Settings closed after the blocker tap, so it is opened again before the level
            // button.
            OpenSettings(session);
            session.Game.Tap("DeveloperLayoutButton");
            session.Game.Tap("SetLevel20Button");
            // The level line and Economy.HudShowsWallet must both hold in the same poll, so a HUD
            // lagging behind the level fails the wait.
            Assert.True(session.WaitUntil(() => session.ScreenLines().Contains("Level: 20") && Economy.HudShowsWallet(session)));
            Assert.Equal(20, session.Server.Account.palace.level);
        }
    }

    [Fact]
    public void DeletingTheAccountStartsOverAndDropsTheLocalTables()
    {
        // The prepare hook gives the server's account 12345 gold, a value distinct from the 500 of
        // a fresh account.
        using (var session = new Session(prepare: server => Economy.SetAmount(server.Account, Currency.GOLD, 12345)))
        {
            OpenSettings(session);
            // A decoration row at (99, 99) is written locally, so its absence after the reset
            // shows the local tables were dropped.
            PalaceDecorationTable.CreateAndSave(Content.Get<DecorItem>("Bench").ResourceId, 99, 99);
            Assert.True(session.WaitUntil(() => session.ScreenLines().Contains("Gold: 12345")));

            session.Game.Tap("DeveloperLayoutButton");
            session.Game.Tap("CleanAccountButton");
            // The window must be gone and gold back at 500 in the same poll.
            Assert.True(session.WaitUntil(() => Game.Find("SettingsWindow") == null && session.ScreenLines().Contains("Gold: 500")));
            Assert.Equal(500, Economy.Amount(session.Server.Account, Currency.GOLD));
            Assert.Null(PalaceDecorationTable.Get(99, 99));
        }
    }

    [Fact]
    public void TheChosenLanguageIsKeptAndTheSettingsShowIt()
    {
        using (var session = new Session())
        {
            try
            {
                session.WaitFor("PalaceScene");
                // Language id 1 is expected to give the Russian title and the RU logo sprite.
                TranslationManager.SetLanguageId(1);
                OpenSettings(session);
                Assert.Contains("SettingsTitle: Настройки", session.ScreenLines());
                Assert.Equal("Logo.RU", Game.Find("Logo").GetComponent<Image>().sprite.name);

                // The next start of the game reads it back.
                Assert.Equal(1, PlayerPrefs.GetInt("lang", -1));
                // With the instance destroyed, GetTranslation must still return the Russian title,
                // so the language has to come back from the stored value.
                Object.DestroyImmediate(TranslationManager.GetInstance());
                Assert.Equal("Настройки", TranslationManager.GetTranslation("settings.title"));
            }
            finally
            {
                // The reset runs even when an assertion fails, so later tests start with language
                // 0.
                TranslationManager.SetLanguageId(0);
            }
        }
    }

    [Fact]
    public void PushesAreScheduledForTheReturnOnStartAndForALongCraft()
    {
        // The scheduled list belongs to the notification manager's singleton, so it is cleared
        // first to keep pushes from earlier tests out of the counts.
        var device = AndroidNotificationManager.Instance.Scheduled;
        device.Clear();
        // The seed adds a slot due in one hour to the last workbench.
        using (var session = Workshop.Open(account => account.workbenches.Last().queue.Add(new WorkbenchSlotData
               {
                   resourceId = Ids.Flour, completeAt = DateTime.UtcNow.AddHours(1)
               })))
        {
            Assert.True(session.WaitUntil(() => device.Any(n => n.Message == "Your palace misses you. Come back!")));
            // Single also requires the return push to be the only one scheduled before any recipe
            // is started.
            Assert.Equal("Last Hero", device.Single().Title);
            Assert.Equal(86400, device.Single().Time);

            Workshop.EnterSimpleRoom(session);
            session.Game.Tap("Recipe1");
            // Starting Recipe1 must add the crafting push, and as the last entry its time must
            // exceed 3600.
            Assert.True(session.WaitUntil(() => device.Any(n => n.Message == "Your workbenches have finished crafting!")));
            Assert.True(device.Last().Time > 3600);
        }
    }

    /// <summary>
    /// Waits for the palace, taps its settings button and waits until Economy reports
    /// SettingsWindow open.
    /// </summary>
    static void OpenSettings(Session session)
    {
        session.WaitFor("PalaceScene");
        session.Game.Tap("SettingsButton");
        Assert.True(session.WaitUntil(() => Economy.Opened<SettingsWindow>()));
    }
}
