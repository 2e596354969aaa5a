/*
 * Drives the palace editor through PalacePlay on an account prepared before the game starts. The
 * tests cover buying a room on a free cell, the cells offered for new rooms, a purchase the server
 * refuses, placing and enabling a unique room opened by a mission, and moving a room by long
 * press. After each action they check both the client's scene (room behaviours, screen lines and
 * buttons) and the rooms stored on the server's account, so the two sides must agree. The seed's
 * three rooms are the simple room at -1:0, the throne at 0:0 and 1:0, and the workers' room at
 * 2:0.
 */
using System.Linq;
using LastHero.Start;
using UI.Valuables;
using UnityEngine;
using Xunit;
using static Ids;

// The palace editor: buying a room on a free cell, placing a forced unique room, enabling one, moving a room.
public class PalaceEditorTests
{
    // Level 2 allows a second simple room (the level table's emptyRooms); the palace's fourth room costs 100 gold.
    static Session OpenAtLevel2(long gold = 500)
    {
        // The exp to the next level is set high along with level 2. The gold defaults to 500, so
        // the 100 gold room leaves 400.
        var session = PalacePlay.Open(account =>
        {
            account.palace.level = 2;
            account.palace.expToTheNextLevel = 1000;
            PalacePlay.SetGold(account, gold);
        });
        // The tests wait until Palace.GetConstructor returns something before they tap the editor
        // button.
        PalacePlay.Expect(session, () => Palace.GetConstructor() != null);
        return session;
    }

    [Fact]
    public void BuyingARoomPlacesItOnTheTappedCellForItsPrice()
    {
        using (var session = OpenAtLevel2())
        {
            session.Game.Tap("PalaceEditorButton");
            // -2:0 is the free cell left of the simple room at -1:0.
            PalacePlay.Expect(session, () => PalacePlay.RoomButtonAt(-2, 0) != null);
            PalacePlay.Expect(session, () => session.ScreenLines().Contains("[PalaceEditorWindow]"));
            Assert.Contains("Price: 100 <sprite name=\"GOLD\">", session.ScreenLines());

            session.Game.Tap(PalacePlay.RoomButtonAt(-2, 0).gameObject);
            PalacePlay.Expect(session, () => PalaceBehaviour.Instance.GetRoomBehaviour(-2, 0) != null);
            Assert.NotNull(Object.FindObjectOfType<ValuableParticle>());
            // The HUD shows 500 - 100 = 400 after the purchase.
            PalacePlay.Expect(session, () => session.ScreenLines().Contains("Gold: 400"));
            // A mood request follows the purchase; the test waits for it before checking the
            // editor has closed.
            PalacePlay.Expect(session, () => session.Requests.Contains("GET /lasthero/user/1.0/palace/mood 200"));
            // No third simple room at level 2: the editor closes.
            PalacePlay.Expect(session, () => !session.ScreenLines().Contains("[PalaceEditorWindow]"));
            // The seed's 3 rooms plus the bought one make 4 rooms on the server.
            Assert.Equal(4, session.Server.Account.rooms.Count);
        }
    }

    [Fact]
    public void RoomButtonsStandOnTheFreeCellsNextToTheRooms()
    {
        using (var session = OpenAtLevel2())
        {
            session.Game.Tap("PalaceEditorButton");
            PalacePlay.Expect(session, () => PalacePlay.RoomButtonCells().Count > 0);
            // Rooms take -1:0, 0:0 and 1:0 (the throne's two cells), 2:0; no diagonal neighbours, nothing below 0.
            var expected = new[] { new IVector2(-2, 0), new IVector2(3, 0), new IVector2(-1, 1), new IVector2(0, 1), new IVector2(1, 1), new IVector2(2, 1) };
            // Both lists are sorted by x * 10 + y so the comparison ignores order. The key is
            // distinct for these cells: -2:0 gives -20, -1:1 gives -9, 2:1 gives 21 and 3:0 gives
            // 30.
            Assert.Equal(expected.OrderBy(c => c.x * 10 + c.y), PalacePlay.RoomButtonCells().OrderBy(c => c.x * 10 + c.y));
        }
    }

    [Fact]
    public void BuyingARoomWithoutTheGoldShowsTheServersRefusal()
    {
        // 99 gold is one short of the 100 price. The client still sends the purchase, and the
        // server's refusal is what the test checks.
        using (var session = OpenAtLevel2(gold: 99))
        {
            session.Game.Tap("PalaceEditorButton");
            PalacePlay.Expect(session, () => PalacePlay.RoomButtonAt(-2, 0) != null);
            session.Game.Tap(PalacePlay.RoomButtonAt(-2, 0).gameObject);
            PalacePlay.Expect(session, () => session.ScreenLines().Contains("[PopupWindow]"));
            Assert.Contains("Message: code 10", session.ScreenLines());
            Assert.Null(PalaceBehaviour.Instance.GetRoomBehaviour(-2, 0));
            // After the refusal there is no room behaviour at -2:0, and the account keeps the
            // seed's 3 rooms.
            Assert.Equal(3, session.Server.Account.rooms.Count);
        }
    }

    [Fact]
    public void AnOpenedUniqueRoomMustBePlacedFromTheRoomAddWindow()
    {
        // Mission2 completed once opens the storage room, which the player is then asked to place
        // through PlaceRoomButton.
        using (var session = PalacePlay.Open(account => account.missions.Single(m => m.groupId == Mission2).timesComplete = 1))
        {
            PalacePlay.Expect(session, () => Game.Find("PlaceRoomButton") != null);
            Assert.Contains("RoomDescription: Keeps your goods. More room, more storage.", session.ScreenLines());

            session.Game.Tap("PlaceRoomButton");
            // 3:0 is the free cell right of the workers' room at 2:0.
            PalacePlay.Expect(session, () => PalacePlay.RoomButtonAt(3, 0) != null);
            // The editor offers no done button here, so it cannot be left until the room is
            // placed.
            Assert.Null(Game.Find("PalaceEditorDoneButton"));
            session.Game.Tap(PalacePlay.RoomButtonAt(3, 0).gameObject);
            PalacePlay.Expect(session, () => PalaceBehaviour.Instance.GetRoomBehaviour(3, 0) != null);
            // The room placed at 3:0 carries a UniqueRoomBehaviour, and the server stores it with
            // the StorageRoom resource.
            Assert.NotNull(PalaceBehaviour.Instance.GetRoomBehaviour(3, 0).GetComponent<UniqueRoomBehaviour>());
            PalacePlay.Expect(session, () => !session.ScreenLines().Contains("[PalaceEditorWindow]"));
            Assert.Equal(StorageRoom, session.Server.Account.rooms.Single(r => r.position.Equals(new IVector2(3, 0))).resourceId);
        }
    }

    [Fact]
    public void AnOpenedUniqueRoomInThePalaceIsEnabled()
    {
        using (var session = PalacePlay.Open(account =>
        {
            account.missions.Single(m => m.groupId == Mission2).timesComplete = 1;
            // The storage room is already in the palace but disabled, and its mission is done. The
            // client is expected to send the enable request on its own during the start.
            PalacePlay.AddRoom(account, StorageRoom, -2, 0, false);
        }))
        {
            // GetComponentsInChildren with true also finds inactive children, so "Open" is found
            // before it becomes active.
            var open = PalaceBehaviour.Instance.GetRoomBehaviour(-2, 0).GetComponentsInChildren<Transform>(true).Single(t => t.name == "Open");
            PalacePlay.Expect(session, () => open.gameObject.activeSelf);
            Assert.Contains("POST /lasthero/user/1.0/palace/room/enable 200", session.Requests);
            Assert.True(session.Server.Account.rooms.Single(r => r.resourceId == StorageRoom).enabled);
        }
    }

    [Fact]
    public void LongPressOnARoomLetsItMoveToAFreeCell()
    {
        using (var session = PalacePlay.Open())
        {
            // x = -4.4 is the centre of the simple room at -1:0. A long press there picks up the
            // room and puts buttons on the free cells.
            PalacePlay.LongPress(session, new Vector3(-4.4f, 0f));
            PalacePlay.Expect(session, () => PalacePlay.RoomButtonAt(0, 1) != null);
            // A button also stands on the room's own cell, -1:0, so the room can be put back where
            // it was.
            Assert.NotNull(PalacePlay.RoomButtonAt(-1, 0));

            session.Game.Tap(PalacePlay.RoomButtonAt(0, 1).gameObject);
            PalacePlay.Expect(session, () => PalaceBehaviour.Instance.GetRoomBehaviour(0, 1) != null);
            // Cells are 4.4 wide and 3.3 high, with cell 0:0 at the origin: -1:0 sits at x = -4.4,
            // and 0:1 sits at (0, 3.3).
            Assert.Equal(new Vector3(0f, 3.3f), PalaceBehaviour.Instance.GetRoomBehaviour(0, 1).transform.position);
            Assert.Null(PalaceBehaviour.Instance.GetRoomBehaviour(-1, 0));
            // The moved room keeps its id, and the server stores its new cell.
            Assert.Equal(new IVector2(0, 1), session.Server.Account.rooms.Single(r => r.id == SimpleRoom).position);
        }
    }
}
