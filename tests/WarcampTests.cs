/*
 * Each test seeds the server's account, boots through Session.Goto and taps from the palace into
 * the warcamp. It then checks both the screen, whose texts are found by object name, and the
 * server's account. Open taps a shop button and waits until the window is open and every active
 * entry has grown to scale 1, so entries are read only once settled. Entries reads only the active
 * children of the shop's scroll root, because pooled entries stay in the hierarchy while inactive.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GameServer;
using LastHero.Network.Data;
using LastHero.Start;
using Network.Data.Warcamp;
using TMPro;
using UnityEngine;
using Xunit;
using static Ids;

// Issue 11: the warcamp's HUD, buying buildings, training heroes and the heroes idling in the camp.
public class WarcampTests
{
    /// <summary>
    /// This is the buy button's price text as rendered, including the TextMeshPro sprite tag for
    /// the gold icon, and it is compared character for character.
    /// </summary>
    const string Gold100 = "100 <sprite name=\"GOLD\">";

    [Fact]
    public void HudCountsReadyOfAllHeroesAndLeadsToTheMap()
    {
        using (var session = InWarcamp(account => account.heroes.AddRange(new[] { Hero("h1", Fistman), Hero("h2", null) })))
        {
            // The counter is heroes with a resource id over all heroes: h1 has Fistman and h2 has
            // none, so it reads 1/2.
            Assert.Contains("UnitCounter: 1/2", session.ScreenLines());

            session.Game.Tap("MapButton");
            session.WaitFor("MapScene");
        }
    }

    [Fact]
    public void BuyingABuildingShowsItBoughtAndWithdrawsGoldAndResources()
    {
        using (var session = InWarcamp())
        {
            // Nothing named Fistman is in the scene before the arena is bought; it is checked for
            // again after the purchase.
            Assert.Null(Game.Find("Fistman"));
            var arena = Open(session, "WarcampShopButton", WarcampShopWindow.Instance, "Arena");
            Assert.Equal(new[] { "Arena", "Shooting range", "Barracks" }, Entries(WarcampShopWindow.Instance).Select(e => Text(e, "BuildingName")));
            Assert.Equal(Gold100, Text(arena, "BuyButtonText"));
            // The counter reads have/need. The account holds 5 wheat and the arena takes 1, so 5/1
            // becomes 4/1 after buying.
            Assert.Equal("5/1", Text(arena, "ResourceCounter"));

            session.Game.Tap(arena.GetComponentInChildren<BasicButtonBehaviour>().gameObject);
            // The label is polled because the purchase goes through the server before the entry
            // shows Built.
            Assert.True(session.WaitUntil(() => Text(arena, "BuyButtonText") == "Built"));

            Assert.Equal("4/1", Text(arena, "ResourceCounter"));
            // The gold falls by the arena's 100 to 400, both on the HUD and in the server's
            // wallet.
            Assert.True(session.WaitUntil(() => session.ScreenLines().Contains("Gold: 400")));
            Assert.NotNull(Game.Find("Fistman"));
            var account = session.Server.Account;
            Assert.Equal(Arena, account.warcamp.Single().partId);
            Assert.Equal(400, account.wallet.Single(c => c.name == Currency.GOLD).amount);
            Assert.Equal(4, account.walletItems.Single(i => i.resourceId == Wheat).amount);
        }
    }

    // One of the shop's alike buy buttons is chosen by its place in the list.
    [Fact]
    public void TheSecondBuildingIsBoughtByItsPlaceInTheList()
    {
        // Planks, looked up by name in the content, are added to the default wallet before the
        // shooting range is bought.
        using (var session = InWarcamp(account => account.walletItems.Add(new ItemData
               {
                   resourceId = Content.Get<ResourceItem>("Plank").ResourceId, amount = 2, parameters = ItemData.ItemMap
               })))
        {
            Open(session, "WarcampShopButton", WarcampShopWindow.Instance, "Shooting range");
            // The index counts from one: the second BuyButton in list order is the shooting
            // range's, after the arena's.
            session.Game.Tap("BuyButton", 2);
            Assert.True(session.WaitUntil(() => session.Server.Account.warcamp.Any()));
            Assert.Equal(ShootingRange, session.Server.Account.warcamp.Single().partId);
        }
    }

    [Fact]
    public void TrainingAHeroRaisesItsCountAndTheHeroShowsItsCard()
    {
        using (var session = InWarcamp(account =>
               {
                   // An arena, one hero slot with no resource id and one flour are seeded, so
                   // training spends the flour down to 0.
                   account.warcamp.Add(Part(Arena));
                   account.heroes.Add(Hero("h1", null));
                   account.walletItems.Add(new ItemData { resourceId = Flour, amount = 1, parameters = ItemData.ItemMap });
               }))
        {
            var fistman = Open(session, "HeroesShopButton", WarcampUnitShopWindow.Instance, "Fistman");
            Assert.Single(Entries(WarcampUnitShopWindow.Instance));
            // The count starts at 0 because h1 has no resource id. Training turns that hero into a
            // fistman rather than adding one, so the server's heroes stay single.
            Assert.Equal("0", Text(fistman, "HeroCount"));
            Assert.Equal("1/1", Text(fistman, "ResourceCounter"));

            session.Game.Tap(fistman.GetComponentInChildren<BasicButtonBehaviour>().gameObject);
            Assert.True(session.WaitUntil(() => Text(fistman, "HeroCount") == "1"));

            Assert.Contains("UnitCounter: 1/1", session.ScreenLines());
            Assert.Equal(Fistman, session.Server.Account.heroes.Single().resourceId);
            Assert.Equal(0, session.Server.Account.walletItems.Single(i => i.resourceId == Flour).amount);
            // Exactly one HeroBehaviour exists: the trained hero is placed in the camp without a
            // scene reload.
            Assert.Equal(Fistman, UnityEngine.Object.FindObjectsOfType<HeroBehaviour>().Single().ResourceId);

            // The unit shop is closed first so that the tap on the Fistman object in the camp is
            // not taken by the window.
            Close(session, "WarcampUnitShopWindow");
            session.Game.Tap("Fistman");
            Assert.True(session.WaitUntil(() => Game.Find("HeroInfoWindow") != null));
            var screen = session.ScreenLines();
            Assert.Contains("HeroName: Fistman", screen);
            Assert.Contains("HeroDescription: Fights with bare fists. Cheap to train.", screen);
        }
    }

    [Fact]
    public void EachHeroAtHomeStandsInTheCampInItsOutfitIdlingAndShowingEmotions()
    {
        using (var session = InWarcamp(account => account.heroes.AddRange(new[] { Hero("h1", Fistman), Hero("h2", Fistman, "away") })))
        {
            // h2 is on a mission ("away"), so only h1 stands in the camp and Single finds it.
            var hero = UnityEngine.Object.FindObjectsOfType<HeroBehaviour>().Single();
            Assert.Equal(Fistman, hero.ResourceId);
            // Get returns the suit as an object, and its body slot names the fistman's body part.
            var outfit = (Dictionary<string, string>)hero.GetComponent<CharacterOutfitApplier>().Get("suit");
            Assert.Equal("body_fistman", outfit["body"]);
            Assert.Equal("idle", hero.Skeleton.AnimationName);

            // Waits for an emotion and then a return to idle, checking the state enum and the
            // skeleton's animation name together.
            Assert.True(session.WaitUntil(() => hero.AnimationState == CharacterAnimationState.AnimationEmotion && hero.Skeleton.AnimationName == "emotion"));
            Assert.True(session.WaitUntil(() => hero.AnimationState == CharacterAnimationState.AnimationIdle && hero.Skeleton.AnimationName == "idle"));
        }
    }

    [Fact]
    public void NotEnoughGoldForABuildingLeavesItsBuyButtonDisabled()
    {
        // The first wallet entry is replaced by 50 gold, below the arena's 100.
        using (var session = InWarcamp(account => account.wallet[0] = new CurrencyAmount(Currency.GOLD, 50)))
        {
            var arena = Open(session, "WarcampShopButton", WarcampShopWindow.Instance, "Arena");
            var button = arena.GetComponentInChildren<BasicButtonBehaviour>();
            Assert.False(button.interactable);
            Assert.Equal(Gold100, Text(arena, "BuyButtonText"));

            // Tapping the disabled button must send nothing: after a second of game time no
            // buypart request is logged and the account has no parts.
            session.Game.Tap(button.gameObject);
            session.Game.Wait(1f);

            Assert.DoesNotContain(session.Requests, r => r.Contains("warcamp/buypart"));
            Assert.Empty(session.Server.Account.warcamp);
        }
    }

    // The shops' entries are pooled: an entry that showed fewer resources serves another part or hero the next time.
    [Fact]
    public void ReopenedShopsListInHeroOrderWithEveryResource()
    {
        // Arena and shooting range are built beforehand. Each shop is opened twice so that the
        // second opening reuses pooled entries.
        using (var session = InWarcamp(account => account.warcamp.AddRange(new[] { Part(Arena), Part(ShootingRange) })))
        {
            Open(session, "WarcampShopButton", WarcampShopWindow.Instance, "Barracks");
            Close(session, "WarcampShopWindow");
            var barracks = Open(session, "WarcampShopButton", WarcampShopWindow.Instance, "Barracks");
            Assert.Equal(new[] { "Arena", "Shooting range", "Barracks" }, Entries(WarcampShopWindow.Instance).Select(e => Text(e, "BuildingName")));
            // Barracks needs two resources, so both counters must be present on the reused entry.
            Assert.Equal(new[] { "0/4", "0/2" }, Counters(barracks));
            Close(session, "WarcampShopWindow");

            Open(session, "HeroesShopButton", WarcampUnitShopWindow.Instance, "Archer");
            Close(session, "WarcampUnitShopWindow");
            var archer = Open(session, "HeroesShopButton", WarcampUnitShopWindow.Instance, "Archer");
            Assert.Equal(new[] { "0/1", "0/1" }, Counters(archer));
        }
    }

    static Session InWarcamp(Action<Account> seed = null) => Session.Goto("WarcampButton", "WarcampScene", seed);

    static WarcampPartData Part(string id)
    {
        return new WarcampPartData { partId = id };
    }

    static HeroData Hero(string id, string resourceId, string missionId = null)
    {
        return new HeroData { heroId = id, resourceId = resourceId, missionId = missionId };
    }

    // Opens a shop with its button and waits for its entries to pop up; gives the entry of the given title.
    static Transform Open(Session session, string button, BaseWindow shop, string title)
    {
        session.Game.Tap(button);
        // Entries grow in by scaling as they appear, so this waits until every active one has
        // reached scale 1 before reading or tapping it.
        Assert.True(session.WaitUntil(() => shop.Stage == BaseWindow.ShowStage.Opened && Entries(shop).Any()
                                            && Entries(shop).All(e => Mathf.Approximately(e.localScale.x, 1f))));
        // Single throws when no entry, or more than one, has a text equal to the title.
        return Entries(shop).Single(e => e.GetComponentsInChildren<TMP_Text>().Any(t => t.text == title));
    }

    static void Close(Session session, string window)
    {
        session.Game.Tap("CloseButton");
        // Waits until the window's object is gone from the scene, not merely closing.
        Assert.True(session.WaitUntil(() => Game.Find(window) == null));
    }

    static Transform[] Entries(BaseWindow shop)
    {
        // The two shop types each have their own ScrollRoot, so the cast picks the matching one;
        // any other BaseWindow throws InvalidCastException.
        var list = shop is WarcampShopWindow buildings ? buildings.ScrollRoot : ((WarcampUnitShopWindow)shop).ScrollRoot;
        return Enumerable.Range(0, list.childCount).Select(list.GetChild).Where(e => e.gameObject.activeSelf).ToArray();
    }

    static string[] Counters(Transform entry)
    {
        // Counters are returned in hierarchy order, so expected arrays follow the entry's layout.
        return entry.GetComponentsInChildren<TMP_Text>().Where(t => t.name == "ResourceCounter").Select(t => t.text).ToArray();
    }

    static string Text(Transform entry, string name)
    {
        // First throws when the entry has no text of that name; with several matches, the first in
        // hierarchy order wins.
        return entry.GetComponentsInChildren<TMP_Text>().First(t => t.name == name).text;
    }
}
