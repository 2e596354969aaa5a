/*
 * Checks the palace the player sees, built from the server's account. The tests cover the seed's
 * rooms with their items, doors, frames and side decor, camera zoom and pan with room enter and
 * exit events, the level-up window against the server, storage expansion for gold, the HUD bars
 * and the info on a locked unique room. PalacePlay holds the steps every palace test shares. It
 * opens a Session with the account prepared before the game starts and waits for the scene and the
 * path finder. It turns world points into screen presses, taps, long presses and drags. It also
 * edits the account's wallet, decorations, workbenches and rooms directly. RoomWatcher records
 * navigation events, so a test can check which room the camera entered or left.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ExEvent;
using GameServer;
using LastHero.Network.Data;
using LastHero.Start;
using Newtonsoft.Json;
using SQL;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;
using static Ids;

// The palace as the player sees it: built from the server's rooms, looked around, levelled up, its storage, its HUD.
public class PalaceTests
{
    [Fact]
    public void PalaceIsBuiltFromTheServersRoomsWithItsDecorAndEntrancesKeptLocally()
    {
        using (var session = PalacePlay.Open(account =>
        {
            PalacePlay.AddWorkbench(account, SimpleRoom, Mill, 3, 0);
        }))
        {
            var palace = PalaceBehaviour.Instance;
            var throne = palace.GetRoomBehaviour(0, 0);
            // The throne spans cells 0:0 and 1:0, so both cells return the same behaviour.
            Assert.Same(throne, palace.GetRoomBehaviour(1, 0));
            Assert.Equal("Chandelier", throne.GetAllItems().Single().GetResource.name);
            Assert.Single(throne.GetAllDoors());
            Assert.IsType<WorkersRoomBehaviour>(palace.GetRoomBehaviour(2, 0));

            var simple = palace.GetRoomBehaviour(-1, 0);
            // Cells are 4.4 wide, so cell -1 has its centre at x = -4.4.
            Assert.Equal(new Vector3(-4.4f, 0f), simple.transform.position);
            Assert.Equal("Frame.Wood.Left", simple.LeftFrame.sprite.name);
            Assert.Equal("Wallpaper.Plain", simple.Wallpaper.sprite.name);
            Assert.Equal(Color.white, simple.Wallpaper.color);
            Assert.Single(simple.GetAllDoors());
            // The workbench added in prepare shows up in the simple room.
            Assert.Equal("Mill", simple.GetAllWorkbenches().Single().GetResource.name);

            // The palace's width is cells -1..2: entrances two cells out, side decor one cell out, kept by cell.
            Assert.Equal("PalacePartEntrace", palace.PalaceParts.Get(PalaceDecorationTable.Get(-3, 0).ResourceId).name);
            Assert.NotNull(PalaceDecorationTable.Get(4, 0));
            Assert.NotNull(palace.PalaceDecor.Get(PalaceDecorationTable.Get(-2, 0).ResourceId));
            Assert.NotNull(palace.PalaceDecor.Get(PalaceDecorationTable.Get(3, 0).ResourceId));
        }
    }

    [Fact]
    public void CameraZoomsToADoubleTappedRoomEntersItLeavesItWhenZoomedOutAndPans()
    {
        using (var session = PalacePlay.Open())
        {
            // The watcher is added to a new GameObject and, as an EventBehaviour, receives the
            // navigation events.
            var rooms = new GameObject("RoomWatcher").AddComponent<RoomWatcher>();
            var camera = PalacePlay.Camera;
            var simple = PalaceBehaviour.Instance.GetRoomBehaviour(-1, 0);

            PalacePlay.TapWorld(session, simple.transform.position);
            PalacePlay.TapWorld(session, simple.transform.position);
            // The double tap enters the room, and the camera centres on it at size 5.5.
            PalacePlay.Expect(session, () => rooms.Calls.Contains("Enter -1:0"));
            Assert.Equal(5.5f, camera.orthographicSize, 2);
            Assert.Equal(-4.4f, camera.transform.position.x, 2);

            // The scroll axis is set for one frame only and then reset. That is enough to zoom out
            // to 12 and leave the room.
            Input.HostSetAxis("Mouse ScrollWheel", 20f);
            session.Game.Frames(1);
            Input.HostSetAxis("Mouse ScrollWheel", 0f);
            PalacePlay.Expect(session, () => rooms.Calls.Contains("Exit"));
            session.Game.Wait(1f);
            Assert.Equal(12f, camera.orthographicSize, 2);

            // A drag of 240 pixels to the left moves the view 1.6 times as far to the right.
            session.Game.Press(540f, 960f);
            // The move to 440 splits the drag into two steps.
            session.Game.Move(440f, 960f);
            session.Game.Move(300f, 960f);
            session.Game.Release(300f, 960f);
            session.Game.Wait(1f);
            Assert.Equal(-4.4f + 240f / 1080f * 13.5f * 1.6f, camera.transform.position.x, 1);
        }
    }

    [Fact]
    public void LevelupWindowComesWhenTheExpIsEnoughAndLevelsThePalaceUp()
    {
        // 60 exp at level 1 is enough for level 2, whose reward is 10 crystals.
        using (var session = PalacePlay.Open(account => account.palace.exp = 60))
        {
            PalacePlay.Expect(session, () => Game.Find("LevelupButton") != null);
            var screen = session.ScreenLines();
            Assert.Contains("NewLevel: 2", screen);
            Assert.Contains("RewardCrystals: 10", screen);

            session.Game.Tap("LevelupButton");
            // The reward raises the crystals to 60, and the test waits for that before checking
            // the level.
            PalacePlay.Expect(session, () => Game.Find("LevelupWindow") == null && session.ScreenLines().Contains("Crystals: 60"));
            Assert.Contains("Level: 2", session.ScreenLines());
            Assert.Equal(2, session.Server.Account.palace.level);
        }
    }

    [Fact]
    public void LevelupRefusedByTheServerClosesTheWindow()
    {
        using (var session = PalacePlay.Open(account => account.palace.exp = 60))
        {
            PalacePlay.Expect(session, () => Game.Find("LevelupButton") != null);
            // The experience was spent elsewhere since the start.
            session.Server.Account.palace.exp = 0;

            session.Game.Tap("LevelupButton");
            PalacePlay.Expect(session, () => session.Requests.Contains("POST /lasthero/user/1.0/palace/levelup 400"));
            PalacePlay.Expect(session, () => Game.Find("LevelupWindow") == null);
            // The refusal shows no popup, and the HUD stays at level 1.
            Assert.Null(Game.Find("PopupWindow"));
            Assert.Contains("Level: 1", session.ScreenLines());
        }
    }

    [Fact]
    public void StorageBarOpensTheStorageWhichExpandsForGold()
    {
        using (var session = PalacePlay.Open())
        {
            // The bar reads 5 resources out of a storage of 50.
            Assert.Contains("StorageBarCount: 5 / 50", session.ScreenLines());
            session.Game.Tap("ResourceStorageBar");
            PalacePlay.Expect(session, () => Object.FindObjectOfType<ResourceStorageSlot>() != null);
            Assert.Equal("5", Object.FindObjectOfType<ResourceStorageSlot>().CountText.text);
            Assert.Contains("ExpandStorageButtonText: 300 <sprite name=\"GOLD\">", session.ScreenLines());

            // Expanding costs 300 gold and adds 25: the storage goes from 50 to 75 and the gold
            // from 500 to 200.
            session.Game.Tap("ExpandStorageButton");
            PalacePlay.Expect(session, () => session.ScreenLines().Contains("StorageBarCount: 5 / 75"));
            PalacePlay.Expect(session, () => session.ScreenLines().Contains("Gold: 200"));
            Assert.Equal(75, session.Server.Account.palace.storage);
        }
    }

    [Fact]
    public void StorageCannotExpandWithoutTheGold()
    {
        // 299 gold is one short of 300. Unlike the room purchase, the client checks the gold
        // itself here and sends no request at all.
        using (var session = PalacePlay.Open(account => PalacePlay.SetGold(account, 299)))
        {
            session.Game.Tap("ResourceStorageBar");
            PalacePlay.Expect(session, () => Object.FindObjectOfType<ResourceStorageSlot>() != null);
            session.Game.Tap("ExpandStorageButton");
            // A fixed wait is used here because the test checks that no request appears.
            session.Game.Wait(1f);
            Assert.DoesNotContain(session.Requests, r => r.Contains("palace/storage/buy"));
            Assert.Equal(50, session.Server.Account.palace.storage);
        }
    }

    [Fact]
    public void HudShowsTheAccountsGoldExpAndMood()
    {
        using (var session = PalacePlay.Open(account =>
        {
            PalacePlay.SetGold(account, 1234);
            account.palace.exp = 20;
            account.palace.mood = 0.25f;
        }))
        {
            PalacePlay.Expect(session, () => session.ScreenLines().Contains("Gold: 1234"));
            // 20 exp gives a fill of 0.4, which is 20 of the 50 exp that level 1 needs. The mood
            // of 0.25 is shown as it is.
            PalacePlay.Expect(session, () => Math.Abs(Game.Find("ExpProgress").GetComponent<Image>().fillAmount - 0.4f) < 0.01f);
            PalacePlay.Expect(session, () => Math.Abs(Game.Find("MoodProgress").GetComponent<Image>().fillAmount - 0.25f) < 0.01f);
        }
    }

    [Fact]
    public void DoubleTapOnALockedUniqueRoomTellsHowItOpens()
    {
        // The storage room, disabled and with its mission not done, stands locked at -2:0.
        using (var session = PalacePlay.Open(account => PalacePlay.AddRoom(account, StorageRoom, -2, 0, false)))
        {
            var storage = PalaceBehaviour.Instance.GetRoomBehaviour(-2, 0);
            Assert.True(storage.GetComponentsInChildren<Transform>(true).Single(t => t.name == "Locked").gameObject.activeSelf);
            // The info shows at most once in 3 s, counted from the app's start.
            session.Game.WaitUntil(() => Time.realtimeSinceStartup > 3f);

            PalacePlay.TapWorld(session, storage.transform.position);
            PalacePlay.TapWorld(session, storage.transform.position);
            PalacePlay.Expect(session, () => Object.FindObjectOfType<UniqueRoomLockInfo>() != null);
            Assert.Equal("The storage opens at a higher palace level.", Object.FindObjectOfType<UniqueRoomLockInfo>().GetComponentInChildren<TextMeshPro>().text);
            // The info goes away by itself.
            PalacePlay.Expect(session, () => Object.FindObjectOfType<UniqueRoomLockInfo>() == null);
        }
    }

    // Records the rooms the camera enters and leaves.
    class RoomWatcher : EventBehaviour
    {
        /// <summary>
        /// Each event adds one line, in order, to the list the test reads.
        /// </summary>
        public readonly List<string> Calls = new List<string>();

        [ExEventHandler(typeof(NavigationEvents.EnterRoom))]
        void OnEnter(NavigationEvents.EnterRoom e)
        {
            // The entered room is recorded by its cell as x:y, for example "Enter -1:0".
            Calls.Add("Enter " + e.Room.Cell.x + ":" + e.Room.Cell.y);
        }

        [ExEventHandler(typeof(NavigationEvents.ExitRoom))]
        void OnExit(BaseEvent e)
        {
            Calls.Add("Exit");
        }
    }
}

// The palace tests' common steps: a palace opened on an account, the player's taps in the world, the account's things.
static class PalacePlay
{
    // The seed's simple room and the content's ids (src/Content/Palace.json).

    // The palace scene, loaded for the account as prepared, and built.
    public static Session Open(Action<Account> prepare = null)
    {
        // prepare runs on the server's account before the game starts; when it is null, the
        // account keeps the seed.
        var session = new Session(prepare: server => prepare?.Invoke(server.Account));
        session.WaitFor("PalaceScene");
        // The test waits past the scene load until the path finder is ready, before any test acts
        // on the palace.
        Expect(session, () => PathFinder.IsReady);
        return session;
    }

    // Waits for what the player should see; if it never comes, says what the screen shows and what went wrong.
    public static void Expect(Session session, Func<bool> condition)
    {
        // When the condition fails, the message shows the screen and the last 20 log lines,
        // leaving out lines that start with "Log:".
        Assert.True(session.WaitUntil(condition), "Screen:\n" + session.Game.Screen() + "\nLog:\n" + string.Join("\n", session.Game.Log.Where(l => !l.StartsWith("Log:")).TakeLast(20)));
    }

    /// <summary>
    /// The camera is found by its tag on every use.
    /// </summary>
    public static Camera Camera => GameObject.FindGameObjectWithTag("WorldCamera").GetComponent<Camera>();

    public static Vector3 ScreenOf(Vector3 world)
    {
        return Camera.WorldToScreenPoint(world);
    }

    public static void TapWorld(Session session, Vector3 world)
    {
        // Press and release at the same point, with no wait between them, make a tap.
        var point = ScreenOf(world);
        session.Game.Press(point.x, point.y);
        session.Game.Release(point.x, point.y);
    }

    // A press held still until the long press completes (0.9 s), then released.
    public static void LongPress(Session session, Vector3 world)
    {
        var point = ScreenOf(world);
        session.Game.Press(point.x, point.y);
        // Waiting 1.3 s leaves a margin over the 0.9 s the long press needs.
        session.Game.Wait(1.3f);
        session.Game.Release(point.x, point.y);
    }

    public static void Drag(Session session, Vector3 fromWorld, Vector3 toWorld)
    {
        var from = ScreenOf(fromWorld);
        var to = ScreenOf(toWorld);
        session.Game.Press(from.x, from.y);
        // The press moves in four even steps, the last one on the target. From x = 0 to x = 100 it
        // moves to 25, 50, 75 and 100.
        for (var i = 1; i <= 4; i++)
        {
            var at = Vector3.Lerp(from, to, i / 4f);
            session.Game.Move(at.x, at.y);
        }
        session.Game.Release(to.x, to.y);
    }

    public static List<IVector2> RoomButtonCells()
    {
        // Each button's cell is worked out from its world position with PositionToCell.
        return PalaceEditor.Instance.GetComponentsInChildren<RoomButton>().Select(b => PalaceBehaviour.PositionToCell(b.transform.position)).ToList();
    }

    public static RoomButton RoomButtonAt(int x, int y)
    {
        // The index found in the cell list is used on a second GetComponentsInChildren call, so
        // both calls must return the buttons in the same order. With no button on the cell the
        // result is null, which lets Expect wait for one.
        var index = RoomButtonCells().IndexOf(new IVector2(x, y));
        return index < 0 ? null : PalaceEditor.Instance.GetComponentsInChildren<RoomButton>()[index];
    }

    // The buy button of the shop's item of that name.
    public static GameObject ShopItem(string name)
    {
        // First throws if no active shop button has that name.
        return Object.FindObjectsOfType<StorageItemButton>().First(b => b.GetComponentInChildren<TextMeshProUGUI>().text == name)
            .GetComponentInChildren<BasicButtonBehaviour>().gameObject;
    }

    public static void SetGold(Account account, long amount)
    {
        // The gold entry is replaced where it stands. With no gold entry, FindIndex returns -1 and
        // the list indexer throws.
        account.wallet[account.wallet.FindIndex(c => c.name == Currency.GOLD)] = new CurrencyAmount(Currency.GOLD, amount);
    }

    public static DecorationItemData AddDecoration(Account account, string roomId, string resourceId, int x, int y)
    {
        var decoration = new DecorationItemData(Guid.NewGuid().ToString(), roomId, resourceId, new IVector2(x, y));
        account.decorations.Add(decoration);
        return decoration;
    }

    public static void AddWorkbench(Account account, string roomId, string resourceId, int x, int y)
    {
        // Newtonsoft reads this single-quoted JSON with unquoted keys. The workbench is repaired,
        // level 2, with 2 slots and an empty queue.
        account.workbenches.Add(JsonConvert.DeserializeObject<WorkbenchData>("{id:'" + Guid.NewGuid() + "',roomId:'" + roomId + "',resourceId:'" + resourceId
            + "',position:{x:" + x + ",y:" + y + "},isRepaired:true,slots:2,level:2,visualizedReward:{name:'GOLD',amount:0},queue:[]}"));
    }

    public static void AddRoom(Account account, string resourceId, int x, int y, bool enabled)
    {
        // The seed room is the one with no resourceId. The new room copies its colour, wallpaper
        // and frames, and First throws if there is no such room.
        var seed = account.rooms.First(r => r.resourceId == null);
        account.rooms.Add(new RoomData
        {
            id = Guid.NewGuid().ToString(), resourceId = resourceId, enabled = enabled, position = new IVector2(x, y),
            color = seed.color, wallpaper = seed.wallpaper, leftFrame = seed.leftFrame, rightFrame = seed.rightFrame
        });
    }
}
