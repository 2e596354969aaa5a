/*
 * Xunit tests that open a palace session holding a mill workbench, tap through its screens and
 * check both the displayed lines and the server's account. Each test seeds the account through the
 * callback to Workshop.Open, which runs after the mill is added and so can override it. The test
 * then taps by object name or world position and waits with PalacePlay.Expect until the screen or
 * the account reaches the expected state. Workshop gathers the shared steps: seeding visitors,
 * tapping bags once they land, reading the message text and computing a workbench's unvisualized
 * reward from a WorkbenchData parsed out of JSON.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Characters;
using GameServer;
using LastHero.Network.Data;
using LastHero.Start;
using Network.Data;
using Newtonsoft.Json;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;
using static Ids;

// Crafting and trade in the palace: the workbench's queue, its workers, the visitors who buy and the bags to collect.
public class WorkshopTests
{
    [Fact]
    public void WorkbenchCraftsARecipeDeletesASlotSpeedsUpForCrystalsAndItsBagFillsTheStorage()
    {
        using (var session = Workshop.Open(account => account.palace.level = 3))
        {
            Workshop.EnterSimpleRoom(session);
            Assert.Contains("WorkbenchTitle: Mill", session.ScreenLines());

            session.Game.Tap("Recipe1");
            // The wait on the storage bar lets the first enqueue show on screen before the second
            // tap adds another slot.
            PalacePlay.Expect(session, () => session.ScreenLines().Contains("StorageBarCount: 4 / 50"));
            session.Game.Tap("Recipe1");
            PalacePlay.Expect(session, () => Workshop.Bench.WbData.queue.Count == 2);
            // Selecting the second slot comes before its delete button is tapped, and the queue
            // drops back from two slots to one.
            session.Game.Tap("ProductionSlot2");
            session.Game.Tap("DeleteButton2");
            PalacePlay.Expect(session, () => Workshop.Bench.WbData.queue.Count == 1);

            // The speedup costs one crystal, and the wait below expects 49 afterwards, so the
            // account starts with 50 crystals.
            Assert.Contains("SpeedupButton1Text: 1 <sprite name=\"CRYSTAL\">", session.ScreenLines());
            session.Game.Tap("SpeedupButton1");
            PalacePlay.Expect(session, () => Workshop.Bench.ResBox != null && session.ScreenLines().Contains("Crystals: 49"));
            // The box is kept in a local so that the tap after collection aims at the same object,
            // even if the bench's ResBox changes once the bag is taken.
            var box = Workshop.Bench.ResBox;
            Workshop.TapBag(session, box);
            // Once taken, the box shrinking away takes no second tap.
            Assert.Throws<ArgumentException>(() => session.Game.Tap(box.gameObject));
            PalacePlay.Expect(session, () => session.ScreenLines().Contains("StorageBarCount: 4 / 50") && Workshop.Bench.WbData.queue.Count == 0);
            // The collected bag puts exactly one flour in the server's wallet items, and the
            // crystal spent on the speedup stays spent.
            Assert.Equal(1, session.Server.Account.walletItems.Single(i => i.resourceId == Flour).amount);
            Assert.Equal(49, session.Server.Account.wallet.Single(c => c.name == Currency.CRYSTAL).amount);
        }
    }

    [Fact]
    public void WithoutAFreeWorkerARecipeHiresOneWhoWalksToTheWorkbenchAndBackToHisRoom()
    {
        using (var session = Workshop.Open(account =>
        {
            // With no workers left, tapping a recipe opens the hire window instead of queueing the
            // recipe straight away.
            account.palace.workers = 0;
            Workshop.OnlyVisitors(account);
        }))
        {
            Workshop.EnterSimpleRoom(session);
            session.Game.Tap("Recipe1");
            PalacePlay.Expect(session, () => BuyWorkerWindow.Instance.Stage == BaseWindow.ShowStage.Opened);
            Assert.Contains("NextWorkerCount: 1", session.ScreenLines());
            Assert.Contains("BuyWorkerButtonText: 50 <sprite name=\"GOLD\">", session.ScreenLines());

            session.Game.Tap("BuyWorkerButton");
            // The null-conditional lets the wait poll before the bench's data is set. Gold goes
            // from 500 to 450, the 50 shown on the hire button.
            PalacePlay.Expect(session, () => Workshop.Bench.WbData?.queue.Count == 1 && session.ScreenLines().Contains("Gold: 450"));
            Assert.Equal(1, session.Server.Account.palace.workers);
            // The hired worker is found among the scene's visitor behaviours by IsWorker, and
            // exactly one must exist.
            var worker = Object.FindObjectsOfType<VisitorBehaviour>().Single(v => v.IsWorker);
            // He has arrived once he plays the work animation inside the bench's own room.
            PalacePlay.Expect(session, () => worker.Skeleton.AnimationName == "work" && Workshop.RoomOf(worker) == Workshop.Bench.GetComponentInParent<RoomBehaviour>());

            session.Game.Tap("SpeedupButton1");
            // Done, he goes out through the nearest door and back into the workers' room.
            PalacePlay.Expect(session, () => Workshop.RoomOf(worker) is WorkersRoomBehaviour && worker.Skeleton.AnimationName == "walk");
        }
    }

    [Fact]
    public void AVisitorWalksToBuyTheWorkbenchsGoldAndItsBagBringsItIn()
    {
        using (var session = Workshop.Open(account =>
        {
            // Moving the last collection ten minutes back gives the mill gold to hand over, so a
            // visitor can come to buy it.
            account.workbenches.Last().lastCollectTime = DateTime.UtcNow.AddMinutes(-10);
            Workshop.OnlyVisitors(account, Workshop.Visitor(0));
        }))
        {
            var visitor = Object.FindObjectsOfType<VisitorBehaviour>().Single(v => v.VisitorId == 0);
            PalacePlay.Expect(session, () => Workshop.Bench.GoldBag != null);
            // The test expects a visualize request with 200, and the account's mill then records
            // 100 gold as visualized.
            Assert.Contains(session.Requests, r => r.Contains("/visualize 200"));
            Assert.Equal(100, Workshop.Mill(session).visualizedReward.amount);
            Assert.Same(Workshop.Bench.GetComponentInParent<RoomBehaviour>(), Workshop.RoomOf(visitor));
            // The visitor stands in the bench's room and waits until he plays the emotion
            // animation after his purchase.
            PalacePlay.Expect(session, () => visitor.AnimationState == CharacterAnimationState.AnimationEmotion);

            Workshop.TapBag(session, Workshop.Bench.GoldBag);
            // The bag adds the 100 visualized gold to the starting 500, which gives 600. The
            // mill's visualized amount is then reset to 0.
            PalacePlay.Expect(session, () => session.ScreenLines().Contains("Gold: 600"));
            Assert.Equal(0, Workshop.Mill(session).visualizedReward.amount);
        }
    }

    [Fact]
    public void AVisitorIsRefusedThenSoldTheResourceHeWants()
    {
        using (var session = Workshop.Open(account =>
        {
            // One flour in the wallet lets the visitor who wants flour be sold one.
            account.walletItems.Add(new ItemData { resourceId = Flour, amount = 1, parameters = ItemData.ItemMap });
            Workshop.OnlyVisitors(account, Workshop.Visitor(0, Flour));
        }))
        {
            Workshop.TapVisitor(session, 0);
            // The sale price shown is 7 gold, so a sale takes the gold from 500 to 507.
            Assert.Contains("SellPrice: 7 <sprite name=\"GOLD\">", session.ScreenLines());

            session.Game.Tap("RefuseButton");
            PalacePlay.Expect(session, () => Game.Find("VisitorWindow") == null);
            // Refusing closes the window but leaves the visitor's wish in place on the server, so
            // the same visitor can be tapped again.
            Assert.Equal(Flour, session.Server.Account.visitors.Single(v => v.index == 0).resourceId);

            Workshop.TapVisitor(session, 0);
            session.Game.Tap("SellButton");
            PalacePlay.Expect(session, () => session.ScreenLines().Contains("Gold: 507") && Game.Find("VisitorWindow") == null);
            // The sale clears the visitor's wish and spends the single flour, leaving an amount of
            // 0.
            Assert.Null(session.Server.Account.visitors.Single(v => v.index == 0).resourceId);
            Assert.Equal(0, session.Server.Account.walletItems.Single(i => i.resourceId == Flour).amount);
        }
    }

    [Fact]
    public void ASaleAnsweredAfterTheEditorClosedTheVisitorsWindowIsTakenQuietly()
    {
        using (var session = Workshop.Open(account =>
        {
            account.palace.level = 2;
            account.walletItems.Add(new ItemData { resourceId = Flour, amount = 1, parameters = ItemData.ItemMap });
            Workshop.OnlyVisitors(account, Workshop.Visitor(0, Flour));
        }))
        {
            Workshop.TapVisitor(session, 0);
            // The sale waits for a new token while the editor closes the window.
            session.Server.ExpireToken();
            session.Game.Tap("SellButton");
            session.Game.Tap("PalaceEditorButton");
            PalacePlay.Expect(session, () => session.ScreenLines().Contains("Gold: 507") && Game.Find("VisitorWindow") == null);
            // The late answer must still credit the 7 gold and must not log a
            // NullReferenceException about the window that has already closed.
            Assert.DoesNotContain(session.Game.Log, line => line.Contains("NullReferenceException"));
        }
    }

    [Fact]
    public void AVisitorDropsTheGoldHeCarriesForTheTaking()
    {
        // A visitor carrying 25 gold drops it as a currency bag. Collecting it takes gold from 500
        // to 525 and empties his wallet on the server.
        using (var session = Workshop.Open(account => Workshop.OnlyVisitors(account, Workshop.Visitor(0, gold: 25))))
        {
            PalacePlay.Expect(session, () => Object.FindObjectOfType<CurrencyResourceBag>() != null);
            Workshop.TapBag(session, Object.FindObjectOfType<CurrencyResourceBag>());
            PalacePlay.Expect(session, () => session.ScreenLines().Contains("Gold: 525"));
            Assert.Empty(session.Server.Account.visitors.Single(v => v.index == 0).wallet);
        }
    }

    [Fact]
    public void TappingARoomCollectsItsBagsAndItsDoubleTapOpensItsWorkbench()
    {
        using (var session = Workshop.Open(account =>
        {
            account.workbenches.Last().lastCollectTime = DateTime.UtcNow.AddMinutes(-10);
            // Preset visualized gold together with a finished flour puts both a gold bag and a
            // resource box beside the bench.
            account.workbenches.Last().visualizedReward = new CurrencyAmount(Currency.GOLD, 100);
            Workshop.Produced(account);
            Workshop.OnlyVisitors(account);
        }))
        {
            PalacePlay.Expect(session, () => Workshop.Bench.GoldBag != null && Workshop.Bench.ResBox != null);
            // Tapped by name as the README's `tap`: the second tap of the double tap reaches the room while its bags are being taken.
            session.Game.Tap(Workshop.Bench.GetComponentInParent<RoomBehaviour>().gameObject);
            session.Game.Tap(Workshop.Bench.GetComponentInParent<RoomBehaviour>().gameObject);
            // The two taps collect both bags: gold rises by 100 to 600 and the storage bar reaches
            // 6 / 50. The queue empties and the workbench window opens.
            PalacePlay.Expect(session, () => session.ScreenLines().Contains("Gold: 600") && session.ScreenLines().Contains("StorageBarCount: 6 / 50"));
            Assert.Empty(Workshop.Mill(session).queue);
            PalacePlay.Expect(session, () => WorkbenchWindow.Instance.Stage == BaseWindow.ShowStage.Opened);
        }
    }

    // The server refuses the collection (the mill is gone from its account for a while): the bag comes back for another try.
    [Fact]
    public void AGoldBagWhoseCollectionFailedComesBack()
    {
        using (var session = Workshop.Open(account =>
        {
            account.workbenches.Last().lastCollectTime = DateTime.UtcNow.AddMinutes(-10);
            account.workbenches.Last().visualizedReward = new CurrencyAmount(Currency.GOLD, 100);
            Workshop.OnlyVisitors(account);
        }))
        {
            PalacePlay.Expect(session, () => Workshop.Bench.GoldBag != null);
            // The mill is kept before the account's list is cleared, so it can be put back after
            // the failed collection.
            var mill = Workshop.Mill(session);
            session.Server.Account.workbenches.Clear();
            Workshop.TapBag(session, Workshop.Bench.GoldBag);
            // The failure shows a popup, which is closed before the mill returns to the account.
            PalacePlay.Expect(session, () => Game.Find("PopupWindow") != null && PopupWindow.Instance.Stage == BaseWindow.ShowStage.Opened);
            session.Game.Tap("CloseButton");
            session.Server.Account.workbenches.Add(mill);

            PalacePlay.Expect(session, () => Workshop.Bench.GoldBag != null);
            Workshop.TapBag(session, Workshop.Bench.GoldBag);
            // The returned bag is tapped again and credits its 100 gold this time, which gives
            // 600.
            PalacePlay.Expect(session, () => session.ScreenLines().Contains("Gold: 600"));
        }
    }

    [Fact]
    public void RecipesSayWhyTheyCannotCraft()
    {
        using (var session = Workshop.Open())
        {
            Workshop.EnterSimpleRoom(session);
            session.Game.Tap("Recipe2");
            // Recipe 2 lacks its ingredients, so the tap only shows a message and queues nothing.
            Assert.Equal("Not enough resources.", Workshop.Message);
            session.Game.Tap("Recipe1");
            PalacePlay.Expect(session, () => Workshop.Bench.WbData.queue.Count == 1);
            session.Game.Tap("Recipe1");
            PalacePlay.Expect(session, () => Workshop.Bench.WbData.queue.Count == 2);
            session.Game.Tap("Recipe1");
            // A third tap on recipe 1 is refused once two slots fill the queue.
            Assert.Equal("The crafting queue is full.", Workshop.Message);
            session.Game.Wait(1f);
            // After a second's wait, exactly two enqueue requests were sent, so neither refused
            // tap reached the server.
            Assert.Equal(2, session.Requests.Count(r => r.Contains("/enqueue")));
        }
    }

    // The gold a workbench made since its last collection (a second's grace), up to its capacity, less what visitors
    // already bought (visualized); a broken workbench makes none.
    [Fact]
    public void WorkbenchsNotVisualizedRewardIsItsGoldSinceTheCollectionUpToCapacityLessTheVisualized()
    {
        using (var session = Workshop.Open())
        {
            var now = LastHero.Network.NetworkManager.ServerTime;
            // The times are taken relative to ServerTime. 41.5 seconds gives 20 gold, an hour
            // reaches the 100 cap, and 30 already visualized leaves 70. A workbench that is not
            // repaired gives 0.
            Assert.Equal(20, Workshop.Reward(now.AddSeconds(-41.5), 0, true));
            Assert.Equal(100, Workshop.Reward(now.AddHours(-1), 0, true));
            Assert.Equal(70, Workshop.Reward(now.AddHours(-1), 30, true));
            Assert.Equal(0, Workshop.Reward(now.AddHours(-1), 0, false));
        }
    }

    // Fails without the mend of PathFinder.cs:223: the visitor hid behind the nearest door before coming back in.
    [Fact]
    public void AVisitorInTheWorkbenchsRoomWalksToItWithoutLeavingTheRoom()
    {
        using (var session = Workshop.Open(account => Workshop.OnlyVisitors(account, Workshop.Visitor(0))))
        {
            var visitor = Object.FindObjectsOfType<VisitorBehaviour>().Single(v => v.VisitorId == 0);
            PalacePlay.Expect(session, () => !visitor.IsHidden);
            // The visitor is put on a random floor point of the bench's room before his path to
            // the bench is computed.
            visitor.transform.position = Workshop.Bench.GetComponentInParent<RoomBehaviour>().GetRandomPointOnFloor();
            var path = PathFinder.Instance.GetPathToWorkbench(visitor, Workshop.Bench);
            // No node on that path may be a hide node that actually hides him.
            Assert.DoesNotContain(path, node => node is PathNodeHide hide && hide.DoHide);
        }
    }

    [Fact]
    public void RecipeInfoShowsWhatTheResourceTakesAgainstTheStorage()
    {
        using (var session = Workshop.Open())
        {
            Workshop.EnterSimpleRoom(session);
            // The info button of recipe 2 opens its window, which shows the recipe's ingredients
            // against what storage holds.
            session.Game.Tap("RecipeInfo2");
            PalacePlay.Expect(session, () => RecipeInfoWindow.Instance.Stage == BaseWindow.ShowStage.Opened);
            var screen = session.ScreenLines();
            Assert.Contains("ResourceName: Bread", screen);
            // Each slot reads held/needed: none of the first ingredient, and five of the second
            // where one is needed. Recipe 2 has only two slots.
            Assert.Contains("RecipeSlot1.Count: 0/1", screen);
            Assert.Contains("RecipeSlot2.Count: 5/1", screen);
            Assert.DoesNotContain(screen, line => line.StartsWith("RecipeSlot3"));
        }
    }

    [Fact]
    public void ProducedResourcesStayInTheBagWhileTheStorageIsFull()
    {
        using (var session = Workshop.Open(account =>
        {
            // A storage of 5 together with a produced flour leaves no room, so collecting the box
            // must be refused.
            account.palace.storage = 5;
            Workshop.Produced(account);
        }))
        {
            PalacePlay.Expect(session, () => Workshop.Bench.ResBox != null);
            Workshop.TapBag(session, Workshop.Bench.ResBox);
            Assert.Equal("The storage is full.", Workshop.Message);
            session.Game.Wait(1f);
            // The refusal happens on the client: after a second, no collectresources request has
            // been sent and the mill still holds its slot.
            Assert.DoesNotContain(session.Requests, r => r.Contains("collectresources"));
            Assert.Single(Workshop.Mill(session).queue);
        }
    }
}

// The workshop tests' common steps: a mill in the seed's simple room (beside its door), the visitors, the room entered.
static class Workshop
{

    /// <summary>
    /// Every test goes through here. The optional callback may be null, and it runs after the mill
    /// is added so a test can change the mill's fields.
    /// </summary>
    public static Session Open(Action<Account> prepare = null)
    {
        return PalacePlay.Open(account =>
        {
            PalacePlay.AddWorkbench(account, SimpleRoom, Ids.Mill, 3, 0);
            // Collecting as of now means the mill has no gold waiting, unless a test moves this
            // time back.
            account.workbenches.Last().lastCollectTime = DateTime.UtcNow;
            prepare?.Invoke(account);
        });
    }

    // A bag is taken once it has landed (its collider comes on).
    public static void TapBag(Session session, CurrencyResourceBag bag)
    {
        PalacePlay.Expect(session, () => bag.GetComponent<Collider2D>().enabled);
        session.Game.Tap(bag.gameObject);
    }

    // A flour made a minute ago, waiting in the mill's queue.
    public static void Produced(Account account)
    {
        // A completion time in the past means the slot is finished and only waits to be collected.
        account.workbenches.Last().queue.Add(new WorkbenchSlotData { resourceId = Flour, completeAt = DateTime.UtcNow.AddMinutes(-1) });
    }

    // The visitors table's entry's visitor: here for an hour (or gone), wanting a resource or carrying gold.
    public static VisitorData Visitor(int index, string wants = null, long gold = 0, bool active = true)
    {
        var now = DateTime.UtcNow;
        // The wallet holds the gold only when gold is positive, so a visitor made with gold 0
        // carries an empty wallet.
        var wallet = new List<CurrencyAmount> { new CurrencyAmount(Currency.GOLD, gold) }.Where(c => c.amount > 0).ToList();
        // An inactive visitor gets his second time set to now instead of an hour ahead. The other
        // times are a minute ago and a day ahead.
        return new VisitorData(index, wallet, wants, new List<string>(), now.AddMinutes(-1), active ? now.AddHours(1) : now, now.AddDays(1));
    }

    // Only these visitors come: the table's other entries are away until tomorrow.
    public static void OnlyVisitors(Account account, params VisitorData[] visitors)
    {
        account.visitors.AddRange(visitors);
        // Indexes 0 and 1 that no given visitor uses are filled with inactive entries, so a
        // visitor passed in with index 0 keeps his own data.
        for (var index = 0; index < 2; index++)
        {
            if (account.visitors.All(v => v.index != index))
            {
                account.visitors.Add(Visitor(index, active: false));
            }
        }
    }

    // Taps the visitor once he is in sight; his window opens.
    public static VisitorBehaviour TapVisitor(Session session, int index)
    {
        var visitor = Object.FindObjectsOfType<VisitorBehaviour>().Single(v => v.VisitorId == index);
        PalacePlay.Expect(session, () => !visitor.IsHidden);
        session.Game.Tap(visitor.gameObject);
        // The null-conditional lets the wait poll before the visitor window exists.
        PalacePlay.Expect(session, () => Game.Find("VisitorWindow")?.GetComponent<VisitorWindow>().Stage == BaseWindow.ShowStage.Opened);
        return visitor;
    }

    /// <summary>
    /// Reads the text currently shown in the MessageText object, which the tests compare against
    /// the expected refusal messages.
    /// </summary>
    public static string Message => Game.Find("MessageText").GetComponent<TMPro.TextMeshProUGUI>().text;

    // The mill's reward not yet visualized, as the client counts it.
    public static long Reward(DateTime lastCollected, long visualized, bool repaired)
    {
        // The boolean is lowercased because JSON accepts only true or false, and the time is
        // written in round-trip format. Newtonsoft accepts the unquoted keys and quotes, and the
        // parsed object computes the amount itself.
        return JsonConvert.DeserializeObject<WorkbenchData>("{id:'w',resourceId:'" + Ids.Mill + "',isRepaired:" + repaired.ToString().ToLower()
            + ",slots:2,level:2,visualizedReward:{name:'GOLD',amount:" + visualized + "},lastCollectTime:'" + lastCollected.ToString("o") + "',queue:[]}")
            .GetNotVisualizedReward().amount;
    }

    public static WorkbenchData Mill(Session session)
    {
        // Single throws unless the account has exactly one workbench, so a test that clears the
        // list captures the mill beforehand.
        return session.Server.Account.workbenches.Single();
    }

    public static RoomBehaviour RoomOf(Component character)
    {
        // The room is looked up from the character's world position, so it changes as he walks.
        return PalaceBehaviour.Instance.FindRoomByWorldCoordinates(character.transform.position);
    }

    /// <summary>
    /// Finds a WorkbenchBehaviour in the scene. The tests rely on the mill being the bench that is
    /// found.
    /// </summary>
    public static WorkbenchBehaviour Bench => Object.FindObjectOfType<WorkbenchBehaviour>();

    // A double tap on the room zooms into it, and the workbench's window opens.
    public static void EnterSimpleRoom(Session session)
    {
        // The two world taps on the room at (-1, 0) form the double tap that opens the workbench
        // window.
        var room = PalaceBehaviour.Instance.GetRoomBehaviour(-1, 0);
        PalacePlay.TapWorld(session, room.transform.position);
        PalacePlay.TapWorld(session, room.transform.position);
        PalacePlay.Expect(session, () => WorkbenchWindow.Instance.Stage == BaseWindow.ShowStage.Opened);
        // One extra frame passes after the window opens, before the caller taps what it shows.
        session.Game.Frames(1);
    }
}
