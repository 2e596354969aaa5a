using System;
using System.Collections.Generic;
using System.Linq;
using GameServer;
using LastHero.Network.Data;
using LastHero.Start;
using Network.Data.Warcamp;
using TMPro;
using UI.Windows.Dialog;
using Xunit;
using static Ids;

// Issue 13: the tutorial of a new account, stage by stage in its scenes: its dialogs, its hints over the real buttons,
// its progress kept on the server.
public class TutorialTests
{
    /// <summary>
    /// The stages are in play order. Done marks the first n of them with "tut_" keys.
    /// </summary>
    static readonly string[] Stages =
    {
        "greeting", "buydecor", "placeroom", "buyworkbench", "craft", "craftdonate", "gotomap", "firstmission", "warcamp",
        "firstmissionfinish", "wbcollectgold"
    };


    // The seed's new player: greeted, buys the first decoration (a chandelier) and levels up, builds a room, buys the mill,
    // crafts three flours, speeds them up with crystals and collects them, and goes to the map.
    [Fact]
    public void PalaceStagesLeadANewAccountFromTheGreetingToTheMap()
    {
        using (var session = Open())
        {
            session.WaitFor("PalaceScene");
            // The room buttons take taps once the editor is open and the tutorial lets go of the screen.
            var seen = Play(session, () => PalacePlay.RoomButtonAt(-2, 0) != null && Economy.Opened<PalaceEditorWindow>());
            Assert.Equal("Welcome, Your Majesty! I am Ilya, your adviser.", seen[0]);
            // The room button is tapped directly, because it is neither a dialog nor a hinted
            // copy.
            session.Game.Tap(PalacePlay.RoomButtonAt(-2, 0).gameObject);
            seen.AddRange(Play(session, () => session.Scene == "MapScene"));

            // The empty entry is a hinted button shown with no hint text.
            Assert.Equal(new[]
            {
                "Open the decoration shop", "Buy", "Place the decoration", "Save the room", "", "Open the palace editor",
                "Open the workbench shop", "Buy the workbench", "Place the workbench", "Tap to craft", "Tap to craft", "Tap to craft",
                "Tap to speed up", "Tap to speed up", "Tap to speed up", "Collect", "Go to the map"
            }, Hints(seen));
            session.WaitFor("MapScene");
            PalacePlay.Expect(session, () => DialogOpen);
            Assert.Contains("DialogText: This is the map of your lands.", session.ScreenLines());
            var account = session.Server.Account;
            // Exactly the first seven stages, through "gotomap", are kept, in order.
            Assert.Equal(Stages.Take(7).Select(s => "tut_" + s), account.parameters.Keys);
            Assert.Equal(2, account.palace.level);
            Assert.Equal(4, account.rooms.Count);
            Assert.Contains(account.decorations, d => d.resourceId == Chandelier && d.roomId == SimpleRoom);
            Assert.Equal(Mill, account.workbenches.Single().resourceId);
            Assert.Equal(3, account.walletItems.Single(i => i.resourceId == Ids.Flour).amount);
        }
    }

    [Fact]
    public void FirstMissionStageShowsTheMissionAloneAndLeadsToTheWarcamp()
    {
        // Seven stages done starts the account at "firstmission".
        using (var session = Open(account => Done(account, 7)))
        {
            session.WaitFor("MapScene");
            var seen = Play(session, () => Game.Find("MissionWindow") != null);
            // The tutorial shows the first mission only.
            Assert.Equal(new[] { "Mission1" }, UnityEngine.Object.FindObjectsOfType<MapMission>().Select(m => m.name));

            seen.AddRange(Play(session, () => session.Scene == "WarcampScene"));
            Assert.Equal(new[] { "Tap for details", "Close", "Go to the warcamp" }, Hints(seen));
            Assert.Equal("This is the map of your lands.", seen[0]);
            Assert.Equal(6, Dialogs(seen));
            session.WaitFor("WarcampScene");
            Assert.Equal("1", session.Server.Account.parameters["tut_firstmission"]);
        }
    }

    [Fact]
    public void WarcampStageBuildsTheArenaTrainsAFistmanAndLeadsToTheMap()
    {
        using (var session = Open(account =>
        {
            Done(account, 8);
            // The fistman's training takes the flour.
            Flour(account, 2);
        }))
        {
            session.WaitFor("WarcampScene");
            var seen = Play(session, () => session.Scene == "MapScene");
            Assert.Equal(new[] { "Open the buildings", "Build", "Close", "Open the heroes", "Train the hero", "Close", "Go to the map" }, Hints(seen));
            Assert.Equal(6, Dialogs(seen));
            session.WaitFor("MapScene");
            var account = session.Server.Account;
            Assert.Equal(Arena, account.warcamp.Single().partId);
            Assert.Single(account.heroes, h => h.resourceId == Fistman);
            Assert.Equal("1", account.parameters["tut_warcamp"]);
        }
    }

    // The battle's 30 s pass under the tutorial's blocker (its speedup can't be tapped) until the tutorial shows its chest.
    [Fact]
    public void FirstMissionFinishAndTheWorkbenchsGoldEndTheTutorial()
    {
        using (var session = Open(account =>
        {
            Done(account, 9);
            // The first hero becomes a fistman, as the stage's condition needs at least one.
            account.heroes[0].resourceId = Fistman;
            Flour(account, 1);
            Workshop(account);
        }))
        {
            session.WaitFor("MapScene");
            var seen = Play(session, () => Missions.GetByResourceId(Mission1).IsInProgress);
            // Its 30 s pass, for the game and the server alike.
            Missions.GetByResourceId(Mission1).timeComplete = session.Server.Account.missions.Single(m => m.groupId == Mission1).timeComplete = DateTime.UtcNow;
            seen.AddRange(Play(session, () => Game.Find("ChestOpenWindow") != null));
            // At most 10 taps, 3 s apart, until the chest window closes.
            for (var taps = 0; taps < 10 && Game.Find("ChestOpenWindow") != null; taps++)
            {
                session.Game.Tap("ChestTapButton");
                session.Game.Wait(3f);
            }
            seen.AddRange(Play(session, () => session.Server.Account.parameters.ContainsKey("tutComplete")));

            Assert.Equal(new[] { "Tap for details", "Start the mission", "Open the chest", "Go to the palace", "Collect the gold" }, Hints(seen));
            Assert.Equal(12, Dialogs(seen));
            Assert.Equal("PalaceScene", session.Scene);
            // The tutorial's stage parameters are deleted at the end, leaving "tutComplete" alone.
            PalacePlay.Expect(session, () => session.Requests.Contains("POST /lasthero/user/1.0/parameters/delete 200"));
            Assert.Equal(new[] { "tutComplete" }, session.Server.Account.parameters.Keys);
            Assert.Contains(session.Requests, r => r.EndsWith("/collect 200") && r.Contains("workbench/"));
            PalacePlay.Expect(session, () => Game.Find("Tutorial") == null && !DialogOpen);
        }
    }

    // The blocker keeps taps from the buttons it covers: only the dialog and the hinted button's copy take them.
    [Fact]
    public void TheTutorialsBlockerLetsOnlyTheDialogAndTheHintBeTapped()
    {
        using (var session = Open())
        {
            session.WaitFor("PalaceScene");
            PalacePlay.Expect(session, () => DialogOpen);
            // A tap on a button the blocker covers throws and doesn't land.
            Assert.Throws<ArgumentException>(() => session.Game.Tap("DecorationShopButton"));
            Play(session, () => Hint() == "Open the decoration shop");

            Assert.Throws<ArgumentException>(() => session.Game.Tap("WorkbenchShopButton"));
            // The copy over the hinted button opens the decoration shop, and the workbench shop
            // stays shut.
            session.Game.Tap("buttonCopy");
            PalacePlay.Expect(session, () => session.ScreenLines().Contains("[ShopWindow]"));
            Assert.DoesNotContain("[WorkbenchShopWindow]", session.ScreenLines());
        }
    }

    [Fact]
    public void AccountThatFinishedTheTutorialStartsWithoutIt()
    {
        using (var session = new Session())
        {
            session.WaitFor("PalaceScene");
            PalacePlay.Expect(session, () => Game.Find("Tutorial") == null);
            // Two seconds give a late dialog time to show.
            session.Game.Wait(2f);
            Assert.False(DialogOpen);
            Assert.DoesNotContain(session.Requests, r => r.Contains("parameters/"));
        }
    }

    // The first mission's finish asks for a fistman: without one the tutorial ends for good.
    [Fact]
    public void StageWhoseConditionsFailEndsTheTutorial()
    {
        using (var session = Open(account => Done(account, 9)))
        {
            session.WaitFor("MapScene");
            PalacePlay.Expect(session, () => session.Server.Account.parameters.ContainsKey("tutComplete"));
            PalacePlay.Expect(session, () => session.Requests.Contains("POST /lasthero/user/1.0/parameters/delete 200"));
            Assert.Equal(new[] { "tutComplete" }, session.Server.Account.parameters.Keys);
            // The failed stage logs its name and the condition that failed.
            Assert.Contains("Error: Wrong conditions for stage firstmissionfinish condition: heroes >= 1", session.Game.Log);
            Assert.Null(Game.Find("Tutorial"));
            Assert.Null(Game.Find("buttonCopy"));
            Assert.False(DialogOpen);
        }
    }

    // Plays the tutorial as the player does, until the condition holds: once the screen has settled (the server has answered
    // the game), the dialog's next button while a dialog is open, else the hinted copy of a button. Gives what each tap
    // answered: the dialog's text, or "hint: " and the hint's text.
    static List<string> Play(Session session, Func<bool> until)
    {
        var seen = new List<string>();
        // 50 taps at most, so a stuck tutorial fails and doesn't loop.
        for (var taps = 0; taps < 50 && !until(); taps++)
        {
            PalacePlay.Expect(session, () => until() || DialogOpen || Game.Find("buttonCopy") != null);
            // Tapping before the server has answered could hit a screen that is still changing.
            PalacePlay.Expect(session, () => Answered(session));
            // Ten frames let the dialog or hint finish appearing before it is read.
            session.Game.Frames(10);
            if (until())
            {
                break;
            }
            if (DialogOpen)
            {
                seen.Add(Game.Find("DialogText").GetComponent<TMP_Text>().text);
                session.Game.Tap("DialogNextButton");
            }
            else
            {
                seen.Add("hint: " + Hint());
                session.Game.Tap("buttonCopy");
            }
        }
        Assert.True(until());
        return seen;
    }

    // Every request the game sent ("Send: <url>" in its log) is answered by the server.
    static bool Answered(Session session)
    {
        lock (session.Game.Log)
        {
            // Config requests are left out of the count against the game's "Send:" lines.
            return session.Game.Log.Count(l => l.StartsWith("Log: Send: ")) == session.Requests.Count(r => !r.Contains(" /config/"));
        }
    }

    static string Hint()
    {
        var hint = Game.Find("HintText");
        return hint == null ? "" : hint.GetComponent<TMP_Text>().text;
    }

    static IEnumerable<string> Hints(List<string> seen)
    {
        // 6 is the length of "hint: ".
        return seen.Where(s => s.StartsWith("hint: ")).Select(s => s.Substring(6));
    }

    static int Dialogs(List<string> seen)
    {
        // Every entry that isn't a hint is a dialog's text.
        return seen.Count - Hints(seen).Count();
    }

    static bool DialogOpen => DialogWindow.Instance != null && DialogWindow.Instance.Stage == BaseWindow.ShowStage.Opened;

    // A new account, as the server stand-in seeds it (a player before the tutorial), and prepared further.
    static Session Open(Action<Account> seed = null)
    {
        // newAccount keeps "tutComplete" unset, so the tutorial runs.
        return new Session(prepare: server => seed?.Invoke(server.Account), newAccount: true);
    }

    // The account after the first stages: their parameters, the palace at level 2 (far from the next) with its hero places.
    static void Done(Account account, int stages)
    {
        foreach (var stage in Stages.Take(stages))
        {
            account.parameters["tut_" + stage] = "1";
        }
        account.palace.level = 2;
        // 1000 exp to the next level keeps a levelup window from coming in between.
        account.palace.expToTheNextLevel = 1000;
        account.heroes.Add(new HeroData { heroId = "place1" });
        account.heroes.Add(new HeroData { heroId = "place2" });
    }

    // The flour the palace stages craft: what a fistman's training and the first mission take.
    static void Flour(Account account, long amount)
    {
        account.walletItems.Add(new ItemData { resourceId = Ids.Flour, amount = amount, parameters = ItemData.ItemMap });
    }

    // The palace's rooms and workbench as the palace stages leave them: a new room, the chandelier and the mill in the
    // simple room (the mill long full of gold).
    static void Workshop(Account account)
    {
        // A null resource id makes a plain room like the seed's simple one.
        PalacePlay.AddRoom(account, null, -2, 0, true);
        PalacePlay.AddDecoration(account, SimpleRoom, Chandelier, 3, 3);
        PalacePlay.AddWorkbench(account, SimpleRoom, Mill, 3, 0);
    }
}
