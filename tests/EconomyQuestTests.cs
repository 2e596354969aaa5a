/*
 * Checks quest progress and rewards on both sides: the server's account.quest and the client's
 * QuestsManager.CurrentQuest. The first test completes quest 1 by buying a Bench in the palace
 * shop and then collects the reward through the quest window. The second seeds quest 2 before boot
 * and calls the QuestsManager's action methods directly to see which of them count. Both tests
 * start with WaitForQuest, because the quest reaches the client only after the /quests/current
 * request.
 */
using System.Linq;
using LastHero.Network.Data;
using LastHero.Start;
using Network.Data;
using Xunit;

// Quests: the server's current quest, the progress the game's actions add to it, and its reward.
public class EconomyQuestTests
{
    [Fact]
    public void ABoughtDecorationCompletesTheQuestWhoseRewardThePlayerCollects()
    {
        using (var session = new Session())
        {
            WaitForQuest(session, 1);
            PalaceRoomEditorTests.OpenShop(session, "DecorationShopButton");
            PalaceRoomEditorTests.ChooseForTheSimpleRoom(session, PalacePlay.ShopItem("Bench"));
            PalacePlay.Expect(session, () => PalaceRoomEditorTests.Shows("RoomEditorAcceptItemButton"));
            session.Game.Tap("RoomEditorAcceptItemButton");
            // Both the server's record and the client's copy must show the one counted purchase.
            Assert.True(session.WaitUntil(() => session.Server.Account.quest.progress == 1 && QuestsManager.CurrentQuest.Value.progress == 1));
            // Gold is read before collecting so the reward can be checked as a difference of 100.
            var gold = Economy.Amount(session.Server.Account, Currency.GOLD);

            session.Game.Tap("QuestButton");
            Assert.True(session.WaitUntil(() => Economy.Opened<QuestWindow>()));
            var screen = session.ScreenLines();
            Assert.Contains("QuestName: Decorator", screen);
            Assert.Contains("QuestCounter: 1/1", screen);
            Assert.Contains("QuestGoldReward: 100", screen);
            Assert.Contains("QuestCollectButtonText: Collect", screen);

            session.Game.Tap("QuestCollectButton");
            // Collecting closes the window and moves the client to quest 2, and the server must
            // hold quest 2 as well.
            Assert.True(session.WaitUntil(() => Game.Find("QuestWindow") == null && QuestsManager.CurrentQuest.Value.questId == 2));
            Assert.Equal(2, session.Server.Account.quest.questId);
            Assert.Equal(gold + 100, Economy.Amount(session.Server.Account, Currency.GOLD));
            Assert.True(session.WaitUntil(() => Economy.HudShowsWallet(session)));
        }
    }

    [Fact]
    public void AQuestCountsOnlyTheActionsOfItsTypeAndItem()
    {
        var wheat = Content.Get<ResourceItem>("Wheat").ResourceId;
        // The quest is replaced before boot: craft 3 wheat, rewarded with 5 crystals.
        using (var session = new Session(prepare: server => server.Account.quest = new QuestData
               {
                   questId = 2, questType = QuestType.CraftResource, subType = wheat, targetAmount = 3,
                   reward = new[] { new CurrencyAmount(Currency.CRYSTAL, 5) }
               }))
        {
            WaitForQuest(session, 2);
            var quests = GameManager.QuestsManager;
            // Only the last two calls match both the CraftResource type and the wheat item. Wood
            // is the wrong item, while selling wheat and buying a Bench are the wrong actions, so
            // progress ends at 2 of 3.
            quests.ItemCraftedAndCollected(Content.Get<ResourceItem>("Wood").ResourceId);
            quests.ItemSoldToBuyer(wheat);
            quests.DecorationBought(Content.Get<DecorItem>("Bench").ResourceId);
            quests.ItemCraftedAndCollected(wheat);
            quests.ItemCraftedAndCollected(wheat);

            Assert.True(session.WaitUntil(() => QuestsManager.CurrentQuest.Value.progress == 2));
            Assert.Equal(2, session.Server.Account.quest.progress);
            // The two counted crafts must reach the server as a single progress request, and the
            // server still ends with progress 2.
            Assert.Single(session.Requests, request => request.Contains("/quest/2/progress"));
        }
    }

    // The game asks the server for the quest some seconds after loading.
    static void WaitForQuest(Session session, int questId)
    {
        session.WaitFor("PalaceScene");
        // Value is read with ?. because it can be null until the server's quest arrives.
        Assert.True(session.WaitUntil(() => session.Requests.Any(r => r.Contains("/quests/current 200"))
                                            && QuestsManager.CurrentQuest.Value?.questId == questId));
    }
}
