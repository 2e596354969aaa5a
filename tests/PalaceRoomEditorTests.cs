/*
 * Tests furnishing of the seed's simple room at cell -1:0. They cover the decoration shop's tabs
 * and prices, the workbench shop, and the room editor's steps: move, colour, wallpaper, buy, put
 * in storage and save. They also cover where an item may stand and what happens when the server
 * refuses a buy. The helpers turn grid cells into world points for PalacePlay's taps, long presses
 * and drags, and open the shops and the editor the way a player does. Asserts then compare the
 * client's RoomDecoration objects with the account's decorations, workbenches and wallet on the
 * server. Shows counts a button only when it exists and is interactable, which is how the tests
 * tell whether an item's current place can be accepted.
 */
using System.Linq;
using GameServer;
using LastHero.Network.Data;
using LastHero.Start;
using TMPro;
using UnityEngine;
using Xunit;
using static Ids;

// Furnishing a room: the decoration shop, the workbench shop and the room editor.
public class PalaceRoomEditorTests
{
    // The seed's simple room is at cell -1:0, centred at x = -4.4; its 6 x 4 grid of 0.6 cells starts 1.8 left of and
    // 1.2 below the centre.
    static Vector3 CellCentre(int x, int y)
    {
        // The 0.3 is half a cell, so the point lands on the cell's centre. Cell 0:0 gives (-5.9,
        // -0.9), and cell 3:1 gives (-4.1, -0.3).
        return new Vector3(-4.4f - 1.8f + 0.6f * x + 0.3f, -1.2f + 0.6f * y + 0.3f);
    }

    static RoomBehaviour SimpleRoom => PalaceBehaviour.Instance.GetRoomBehaviour(-1, 0);

    internal static void OpenShop(Session session, string button)
    {
        session.Game.Tap(button);
        PalacePlay.Expect(session, () => session.ScreenLines().Contains("[ShopWindow]"));
    }

    // Zoomed close to the simple room, a long press on its item at 0:0 opens the room editor with the item in hand.
    static void EditTheItemAt00(Session session)
    {
        // Two taps on the room's centre make a double tap, which zooms the camera onto the room.
        PalacePlay.TapWorld(session, SimpleRoom.transform.position);
        PalacePlay.TapWorld(session, SimpleRoom.transform.position);
        // The long press waits until the zoom has ended at size 5.5, so the cell's screen point is
        // computed with the final camera.
        PalacePlay.Expect(session, () => PalacePlay.Camera.orthographicSize == 5.5f);
        PalacePlay.LongPress(session, CellCentre(0, 0));
        PalacePlay.Expect(session, () => Shows("RoomEditorAcceptItemButton"));
    }

    static long Gold(Session session)
    {
        // The gold is read from the server's account, not the HUD, so it shows what the server
        // actually charged.
        return session.Server.Account.wallet.Single(c => c.name == Currency.GOLD).amount;
    }

    // The shop's item goes to the simple room, chosen among the rooms it fits in; the room editor opens with it.
    internal static RoomDecoration ChooseForTheSimpleRoom(Session session, GameObject shopItem)
    {
        // Tapping a shop item puts buttons on the rooms the item fits in. The simple room's button
        // stands at its cell, -1:0.
        session.Game.Tap(shopItem);
        PalacePlay.Expect(session, () => PalacePlay.RoomButtonAt(-1, 0) != null);
        session.Game.Tap(PalacePlay.RoomButtonAt(-1, 0).gameObject);
        PalacePlay.Expect(session, () => Game.Find("ItemButtonsPanel") != null);
        // The item just placed is the room's only RoomDecoration not yet bought. Single throws if
        // there is none or more than one.
        return SimpleRoom.GetComponentsInChildren<RoomDecoration>().Single(d => !d.IsBought);
    }

    // The mill's buy button in the workbench shop (a level 2 workbench).
    static GameObject Mill(Session session)
    {
        session.Game.Tap("WorkbenchShopButton");
        // The test waits until all 3 slots exist, then picks the one whose label reads "Mill".
        PalacePlay.Expect(session, () => Object.FindObjectsOfType<WorkbenchShopSlot>().Length == 3);
        return Object.FindObjectsOfType<WorkbenchShopSlot>().Single(s => s.GetComponentInChildren<TextMeshProUGUI>().text == "Mill")
            .GetComponentInChildren<BasicButtonBehaviour>().gameObject;
    }

    static void AtLevel2(Account account)
    {
        account.palace.level = 2;
        account.palace.expToTheNextLevel = 1000;
    }

    internal static bool Shows(string name)
    {
        var go = Game.Find(name);
        // GetComponent assumes the object carries a Button. A button that is present but not
        // interactable counts as not shown.
        return go != null && go.GetComponent<UnityEngine.UI.Button>().interactable;
    }

    [Fact]
    public void ShopItemGoesToAChosenRoomInTheRoomEditor()
    {
        // The table is given no room. It is the account's only decoration outside a room, and the
        // shop's storage count reads 1.
        using (var session = PalacePlay.Open(account => PalacePlay.AddDecoration(account, null, Table, 0, 0)))
        {
            OpenShop(session, "DecorationShopButton");
            var screen = session.ScreenLines();
            Assert.Contains("ItemName: Bench", screen);
            Assert.Contains("ItemBuyButtonText: 50 <sprite name=\"GOLD\">", screen);
            Assert.Contains("LevelLockText: 2 lvl", screen);
            Assert.Contains("ShopStorageCount: 1", screen);

            // Each tab shows only its own items. FurnitureTab is tapped again so that the bench's
            // button is active when ShopItem searches for it.
            session.Game.Tap("PantryTab");
            Assert.Contains("ItemName: Table", session.ScreenLines());
            Assert.DoesNotContain("ItemName: Bench", session.ScreenLines());
            session.Game.Tap("FurnitureTab");

            var bench = ChooseForTheSimpleRoom(session, PalacePlay.ShopItem("Bench"));
            Assert.Equal("Bench", bench.GetResource.name);
            // The bench comes in at cell 3:0. A later test shows it comes there even when another
            // item already stands on that cell.
            Assert.Equal(new IVector2(3, 0), bench.GetPosition);
            Assert.DoesNotContain("[ShopWindow]", session.ScreenLines());
            // In the room editor the camera is at size 4, checked to two decimals.
            Assert.Equal(4f, PalacePlay.Camera.orthographicSize, 2);
        }
    }

    [Fact]
    public void RoomEditorMovesColoursPapersBuysStoresAndSaves()
    {
        // The table created in prepare is kept so its id can be looked up on the server at the
        // end.
        DecorationItemData table = null;
        using (var session = PalacePlay.Open(account =>
        {
            AtLevel2(account);
            table = PalacePlay.AddDecoration(account, Ids.SimpleRoom, Table, 0, 0);
            // Without this, the room could hold a visitor's gold bag, and taps on it would collect
            // the bag.
            Workshop.OnlyVisitors(account); // no visitor's gold bag in the room its taps would collect
        }))
        {
            EditTheItemAt00(session);
            // The table moves from 0:0 to 1:0 and is accepted, and the room's colour changes
            // through SkyColor.
            PalacePlay.Drag(session, CellCentre(0, 0), CellCentre(1, 0));
            PalacePlay.Expect(session, () => Shows("RoomEditorAcceptItemButton"));
            session.Game.Tap("RoomEditorAcceptItemButton");
            session.Game.Tap("SkyColor");

            OpenShop(session, "RoomEditorShopButton");
            // The wallpaper takes effect at once on the room's sprite; unlike the bench, it is
            // never placed.
            session.Game.Tap(PalacePlay.ShopItem("Striped wallpaper"));
            Assert.Equal("Wallpaper.Striped", SimpleRoom.Wallpaper.sprite.name);

            OpenShop(session, "RoomEditorShopButton");
            session.Game.Tap(PalacePlay.ShopItem("Bench"));
            PalacePlay.Expect(session, () => Shows("RoomEditorAcceptItemButton"));
            session.Game.Tap("RoomEditorAcceptItemButton");
            PalacePlay.Expect(session, () => SimpleRoom.GetAllItems().Length == 2);

            // The long press at 1:0 picks up the table where it now stands, and the storage button
            // sends it to storage.
            PalacePlay.LongPress(session, CellCentre(1, 0));
            PalacePlay.Expect(session, () => Shows("RoomEditorStorageItemButton"));
            session.Game.Tap("RoomEditorStorageItemButton");

            // Accepting the layout saves the room. The mood request that follows is the sign that
            // the save has finished.
            session.Game.Tap("RoomEditorAcceptLayoutButton");
            PalacePlay.Expect(session, () => session.Requests.Contains("GET /lasthero/user/1.0/palace/mood 200"));
            var account = session.Server.Account;
            var room = account.rooms.Single(r => r.id == Ids.SimpleRoom);
            // The colour and the wallpaper are stored on the server as the ids that were chosen.
            Assert.Equal("9035e8fc-8732-51ba-8e0f-b5576f1f5760", room.color);
            Assert.Equal("e6838eb7-3e35-5718-a6a6-bc44e3f07578", room.wallpaper);
            Assert.True(account.decorations.Single(d => d.id == table.id).inStorage);
            Assert.Contains(account.decorations, d => d.roomId == Ids.SimpleRoom && d.position.Equals(new IVector2(3, 0)));
            // The seed's 500 gold minus the bench's 50 leaves 450, so nothing else in this test
            // was charged.
            Assert.Equal(450, Gold(session));
            Assert.Contains("POST /lasthero/user/1.0/palace/room 200", session.Requests);
        }
    }

    [Fact]
    public void AnItemCannotStandOnAnotherNorFloatAboveTheFloor()
    {
        // The table stands on cell 3:0, the cell where a shop item comes in.
        using (var session = PalacePlay.Open(account => PalacePlay.AddDecoration(account, Ids.SimpleRoom, Table, 3, 0)))
        {
            OpenShop(session, "DecorationShopButton");
            // The bench comes where the table stands.
            var bench = ChooseForTheSimpleRoom(session, PalacePlay.ShopItem("Bench"));
            // While the bench overlaps the table, no accept button is offered.
            Assert.Null(Game.Find("RoomEditorAcceptItemButton"));

            // One row up, the bench no longer overlaps the table and can be accepted.
            PalacePlay.Drag(session, CellCentre(3, 0), CellCentre(3, 1));
            PalacePlay.Expect(session, () => Shows("RoomEditorAcceptItemButton"));
            Assert.Equal(new IVector2(3, 1), bench.GetPosition);

            // At 0:2 nothing is under the bench, so it follows the drag but cannot be accepted. A
            // fixed wait is used here because the check is that the button stays absent.
            PalacePlay.Drag(session, CellCentre(3, 1), CellCentre(0, 2));
            session.Game.Wait(0.5f);
            Assert.Equal(new IVector2(0, 2), bench.GetPosition);
            Assert.Null(Game.Find("RoomEditorAcceptItemButton"));

            // Back on the floor at 0:0 the bench can be accepted again.
            PalacePlay.Drag(session, CellCentre(0, 2), CellCentre(0, 0));
            PalacePlay.Expect(session, () => Shows("RoomEditorAcceptItemButton"));
        }
    }

    // An item moved and then cancelled is back at its place, and still keeps another item off it.
    [Fact]
    public void ACancelledMoveKeepsTheItemsPlaceTaken()
    {
        using (var session = PalacePlay.Open(account => PalacePlay.AddDecoration(account, Ids.SimpleRoom, Table, 0, 0)))
        {
            EditTheItemAt00(session);
            PalacePlay.Drag(session, CellCentre(0, 0), CellCentre(1, 0));
            PalacePlay.Expect(session, () => Shows("RoomEditorCancelItemButton"));
            // Cancel returns the table to 0:0.
            session.Game.Tap("RoomEditorCancelItemButton");
            Assert.Equal(new IVector2(0, 0), SimpleRoom.GetAllItems().Single(d => d.GetResource.name == "Table").GetPosition);

            OpenShop(session, "RoomEditorShopButton");
            session.Game.Tap(PalacePlay.ShopItem("Bench"));
            PalacePlay.Expect(session, () => Shows("RoomEditorAcceptItemButton"));
            var bench = SimpleRoom.GetComponentsInChildren<RoomDecoration>().Single(d => !d.IsBought);
            // The bench is dragged from its own cell in row 0 onto 0:0. Accept stays hidden, which
            // shows the cancelled table still holds that cell.
            PalacePlay.Drag(session, CellCentre(bench.GetPosition.x, 0), CellCentre(0, 0));
            session.Game.Wait(0.5f);
            Assert.Equal(new IVector2(0, 0), bench.GetPosition);
            Assert.Null(Game.Find("RoomEditorAcceptItemButton"));
        }
    }

    [Fact]
    public void WorkbenchFromTheShopIsBoughtAndPlacedInAChosenRoom()
    {
        // AtLevel2 is passed as the prepare step, because the mill is a level 2 workbench.
        using (var session = PalacePlay.Open(AtLevel2))
        {
            var workbench = ChooseForTheSimpleRoom(session, Mill(session));
            // The item in hand is a WorkbenchBehaviour, a kind of RoomDecoration, so the same
            // editor steps apply to it.
            Assert.IsType<WorkbenchBehaviour>(workbench);

            session.Game.Tap("RoomEditorAcceptItemButton");
            // Accepting a workbench from the shop sends buyandplace and then saves the room. The
            // workbench ends up in the simple room on the server.
            PalacePlay.Expect(session, () => session.Requests.Contains("POST /lasthero/user/1.0/palace/room 200"));
            Assert.Contains("POST /lasthero/user/1.0/palace/workbench/buyandplace 200", session.Requests);
            Assert.Equal(Ids.SimpleRoom, session.Server.Account.workbenches.Single().roomId);
            // The mill takes 100 of the seed's 500 gold.
            Assert.Equal(400, Gold(session));
            // The object placed in the editor is the same one the room keeps as its workbench; it
            // is not built again.
            Assert.Same(workbench, SimpleRoom.GetAllWorkbenches().Single());
            PalacePlay.Expect(session, () => !session.ScreenLines().Contains("[RoomEditorWindow]"));
        }
    }

    [Fact]
    public void WorkbenchPutBackUnboughtLeavesTheNextShopItemADecoration()
    {
        using (var session = PalacePlay.Open(AtLevel2))
        {
            // The mill is put back in storage before it is ever bought.
            ChooseForTheSimpleRoom(session, Mill(session));
            PalacePlay.Expect(session, () => Shows("RoomEditorStorageItemButton"));
            session.Game.Tap("RoomEditorStorageItemButton");

            OpenShop(session, "RoomEditorShopButton");
            session.Game.Tap(PalacePlay.ShopItem("Bench"));
            PalacePlay.Expect(session, () => Shows("RoomEditorAcceptItemButton"));
            // The next unbought item is an ordinary decoration: the workbench type is not carried
            // over from the mill that was put back.
            Assert.IsNotType<WorkbenchBehaviour>(SimpleRoom.GetComponentsInChildren<RoomDecoration>().Single(d => !d.IsBought));
            session.Game.Tap("RoomEditorAcceptItemButton");
            PalacePlay.Expect(session, () => session.Requests.Contains("POST /lasthero/user/1.0/palace/decoration/buy 200"));
            // The bench is bought as a decoration, and the account has no workbench.
            Assert.Empty(session.Server.Account.workbenches);
        }
    }

    // A buy the server refuses leaves the item in hand: moved again, it can be put back.
    [Fact]
    public void ABuyRefusedByTheServerLeavesTheItemToPutBack()
    {
        using (var session = PalacePlay.Open())
        {
            OpenShop(session, "DecorationShopButton");
            var bench = ChooseForTheSimpleRoom(session, PalacePlay.ShopItem("Bench"));
            // The gold was spent elsewhere since the shop opened.
            PalacePlay.SetGold(session.Server.Account, 0);
            PalacePlay.Expect(session, () => Shows("RoomEditorAcceptItemButton"));
            session.Game.Tap("RoomEditorAcceptItemButton");
            // The server answers the buy with 400.
            PalacePlay.Expect(session, () => session.Requests.Contains("POST /lasthero/user/1.0/palace/decoration/buy 400"));

            // Still in hand, the bench is moved to 0:0 and then sent to storage. After that the
            // room holds no unbought item.
            PalacePlay.Drag(session, CellCentre(bench.GetPosition.x, 0), CellCentre(0, 0));
            PalacePlay.Expect(session, () => Shows("RoomEditorStorageItemButton"));
            session.Game.Tap("RoomEditorStorageItemButton");
            Assert.DoesNotContain(SimpleRoom.GetComponentsInChildren<RoomDecoration>(), d => !d.IsBought);
        }
    }

    [Fact]
    public void RoomWithAWorkbenchRefusesASecondOne()
    {
        using (var session = PalacePlay.Open(account =>
        {
            // The table at 0:0 is there for EditTheItemAt00 to long-press. The mill at 3:0 is the
            // room's workbench.
            PalacePlay.AddDecoration(account, Ids.SimpleRoom, Table, 0, 0);
            PalacePlay.AddWorkbench(account, Ids.SimpleRoom, Ids.Mill, 3, 0);
        }))
        {
            EditTheItemAt00(session);
            session.Game.Tap("RoomEditorWorkbenchShopButton");
            // The message replaces the workbench shop, and the message window closes by itself.
            Assert.Equal("This room already has a workbench.", Game.Find("MessageText").GetComponent<TextMeshProUGUI>().text);
            Assert.DoesNotContain("[WorkbenchShopWindow]", session.ScreenLines());
            PalacePlay.Expect(session, () => Game.Find("MessageWindow") == null);
        }
    }
}
