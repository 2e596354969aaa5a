/*
 * Tests the world map by seeding the server's account and entering MapScene through OnMap, which
 * starts from the palace's MapButton. Nodes, windows and both sides' wallets are then checked.
 * Seeds are plain actions on Account: HeroAndFlour meets mission 1's requirements, and InBattle
 * sends the hero on mission 1 with a battle end time relative to now. Text, Count and Drag read
 * labels or drive touches by scene object name. Most checks compare the server's account with the
 * client's Wallet, so both sides must agree after each action.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GameServer;
using LastHero.Network.Data;
using LastHero.Start;
using Network.Data.Map;
using Network.Data.Warcamp;
using TMPro;
using UnityEngine;
using Xunit;
using static Ids;

// The map scene's jobs, from the palace's map button on.
public class MapTests
{
    /// <summary>
    /// Forest starts open and Mountains starts covered and locked. A 100-pixel drag must leave the
    /// map on Forest, while a 200-pixel drag moves to Mountains.
    /// </summary>
    [Fact]
    public void SwipePastATenthOfAPageMovesToTheNextLocationWhoseCloudAndPageStayLocked()
    {
        using (var session = OnMap())
        {
            Assert.Contains("LocationName: Forest", session.ScreenLines());
            Assert.Null(Game.Find("Cloud.Forest"));
            Assert.NotNull(Game.Find("Cloud.Mountains"));
            Assert.Null(Game.Find("Page.Forest.Lock"));
            Assert.NotNull(Game.Find("Page.Mountains.Lock"));

            Drag(session, 100f);
            // After the short drag the camera is back at x near 0 rather than where the touch was
            // released.
            Assert.InRange(GameObject.FindGameObjectWithTag("WorldCamera").transform.position.x, -0.01f, 0.01f);
            Assert.Contains("LocationName: Forest", session.ScreenLines());

            Drag(session, 200f);
            Assert.Contains("LocationName: Mountains", session.ScreenLines());
            // Once Mountains is the location, the scroll arrow is expected between 59 and 60 on x.
            Assert.InRange(((RectTransform)Game.Find("ScrollArrow").transform).anchoredPosition.x, 59f, 60f);

            session.Game.Tap("PalaceButton");
            session.WaitFor("PalaceScene");
        }
    }

    [Fact]
    public void MissionWithEveryRequirementMetStartsTheBattleWithTheHeroesAndResources()
    {
        using (var session = OnMap(HeroAndFlour))
        {
            session.Game.Tap("Mission1");
            Assert.True(session.WaitUntil(() => Game.Find("MissionWindow") != null));
            // Count(1) is the hero requirement and Count(2) the flour. Both read 1/1 in green,
            // since HeroAndFlour gives exactly one of each.
            Assert.Equal(new[] { "1/1", "1/1" }, new[] { Count(1).text, Count(2).text });
            Assert.Equal(new[] { Green, Green }, new[] { Count(1).color, Count(2).color });

            session.Game.Tap("StartQuest");
            Assert.True(session.WaitUntil(() => Game.Find("MissionWindow") == null));

            var account = session.Server.Account;
            // The server must record the hero on Mission1 and the flour spent, and the client's
            // Wallet must show the same zero.
            Assert.Equal(Mission1, account.heroes.Single().missionId);
            Assert.Equal(0, account.walletItems.Single(i => i.resourceId == Flour).amount);
            Assert.Equal(0, Wallet.GetResourceCount(Flour));
            Assert.True(session.WaitUntil(() => Game.Find("Map.BattleTimer(Clone)") != null));
            // The battle timer is parented to the mission node it belongs to.
            Assert.Same(Game.Find("Mission1").transform, Game.Find("Map.BattleTimer(Clone)").transform.parent);
        }
    }

    [Fact]
    public void BattleTimerCountsDownAndCrystalsAtTheFormulasPriceFinishTheBattle()
    {
        // InBattle with 3000 puts the battle's end 3000 seconds ahead, which is 50:00 on the
        // clock, so once any time has passed the label starts at 49.
        using (var session = OnMap(account => InBattle(account, 3000)))
        {
            Assert.True(session.WaitUntil(() => Game.Find("BattleTime") != null));
            var first = Text("BattleTime");
            Assert.StartsWith("49:", first);
            // Waiting for the label to change shows that the timer ticks.
            Assert.True(session.WaitUntil(() => Text("BattleTime") != first));
            // The price reads 17 crystals, followed by the TextMeshPro sprite tag for the crystal
            // icon.
            Assert.Equal("17 <sprite name=\"CRYSTAL\">", Text("SpeedupButtonText"));

            session.Game.Tap("SpeedupButton");

            Assert.True(session.WaitUntil(() => Game.Find("Chest.Wooden(Clone)") != null));
            Assert.True(session.WaitUntil(() => Game.Find("Map.BattleTimer(Clone)") == null));
            // Crystals drop from the 50 at start by the 17 shown, on the server and in the
            // client's Wallet alike.
            Assert.Equal(50 - 17, Economy.Amount(session.Server.Account, Currency.CRYSTAL));
            Assert.Equal(50 - 17, Wallet.Get(Currency.CRYSTAL));
        }
    }

    [Fact]
    public void FinishedBattleLeavesAChestWhoseTapCollectsAndOpensEachReward()
    {
        // A value of -1 puts the battle's end a second in the past, so the chest is on the map at
        // once.
        using (var session = OnMap(account => InBattle(account, -1)))
        {
            Assert.True(session.WaitUntil(() => Game.Find("Chest.Wooden(Clone)") != null));
            Assert.Same(Game.Find("Mission1").transform, Game.Find("Chest.Wooden(Clone)").transform.parent);

            session.Game.Tap("Mission1");
            Assert.True(session.WaitUntil(() => Game.Find("ChestOpenWindow") != null));
            Assert.Contains("ChestName: Wooden chest", session.ScreenLines());
            // The chest pops up once the window is open.
            Assert.True(session.WaitUntil(() => ChestOpenWindow.Instance.Stage == BaseWindow.ShowStage.Opened));
            session.Game.Wait(1f);
            var shown = new List<string>();
            // RewardsLeft is read once, and the loop taps that many times, waiting 3 seconds per
            // tap before reading the item name and count. The extra tap after the loop closes the
            // window.
            for (var rewards = int.Parse(Text("RewardsLeft")); rewards > 0; rewards--)
            {
                session.Game.Tap("ChestTapButton");
                session.Game.Wait(3f);
                shown.Add(Text("ItemName") + " " + Text("ItemCount"));
            }
            session.Game.Tap("ChestTapButton");
            Assert.True(session.WaitUntil(() => Game.Find("ChestOpenWindow") == null));

            var account = session.Server.Account;
            // Collecting frees the hero and counts one win for Mission1.
            Assert.Null(account.heroes.Single().missionId);
            Assert.Equal(1, account.missions.Single(m => m.groupId == Mission1).timesComplete);
            // Each expected line subtracts the starting amounts from the account after collecting:
            // 500 gold, 50 crystals and 5 wheat. For example, 539 gold gives "Gold +39", and
            // amounts that did not grow give null and are dropped.
            var won = new[] { Gain("Gold", Economy.Amount(account, Currency.GOLD) - 500), Gain("Crystals", Economy.Amount(account, Currency.CRYSTAL) - 50) }
                .Concat(account.walletItems.Select(i => Gain(Name(i.resourceId), i.amount - (i.resourceId == Wheat ? 5 : 0))))
                .Where(line => line != null);
            // Sorting both lists makes the comparison ignore the order in which the rewards were
            // shown.
            Assert.Equal(won.OrderBy(line => line), shown.OrderBy(line => line));
            Assert.Equal(Economy.Amount(account, Currency.GOLD), Wallet.Get(Currency.GOLD));
            Assert.Null(Game.Find("Chest.Wooden(Clone)"));
        }
    }

    [Fact]
    public void RequirementTapOpensTheHerosOrTheResourcesCard()
    {
        using (var session = OnMap(HeroAndFlour))
        {
            session.Game.Tap("Mission1");
            Assert.True(session.WaitUntil(() => Game.Find("MissionWindow") != null));

            // Requirement1 is the hero and opens its hero card. Requirement2 is the flour and
            // opens its recipe card.
            session.Game.Tap("Requirement1");
            Assert.True(session.WaitUntil(() => Game.Find("HeroInfoWindow") != null));
            Assert.Contains("HeroName: Fistman", session.ScreenLines());

            session.Game.Tap("Requirement2");
            Assert.True(session.WaitUntil(() => Game.Find("RecipeInfoWindow") != null));
            var screen = session.ScreenLines();
            Assert.Contains("ResourceName: Flour", screen);
            // The recipe card lists a single slot reading 5/1 and no second slot.
            Assert.Contains("RecipeSlot1.Count: 5/1", screen);
            Assert.DoesNotContain(screen, line => line.StartsWith("RecipeSlot2"));
        }
    }

    // The rules of MissionData: a mission in cooldown or in battle opens nothing, a disposable one once won is gone
    // (with the cloud it held back), and a location with a mission is open.
    [Fact]
    public void MissionStatesDecideWhatTheNodesShowAndWhichLocationsOpen()
    {
        using (var session = OnMap(account =>
        {
            // Indexes 0, 1 and 2 are taken to be Mission1, Mission2 and Mission3, as the checks
            // below read them by id.
            var missions = account.missions;
            missions[0].timesComplete = 1;
            // Mission 1 has been won once and stays in cooldown for ten more minutes. Mission 2's
            // battle ends in ten minutes. Mission 3, won once, is passed. Mission 4 is added fresh
            // with a golden chest.
            missions[0].timeCooldown = DateTime.UtcNow.AddMinutes(10);
            missions[1].timeComplete = DateTime.UtcNow.AddMinutes(10);
            missions[2].timesComplete = 1;
            missions.Add(new MissionData { groupId = Mission4, chestId = GoldenChest });
        }))
        {
            Assert.True(Missions.GetByResourceId(Mission1).IsInCooldown);
            Assert.True(Missions.GetByResourceId(Mission2).IsInProgress);
            Assert.False(Missions.GetByResourceId(Mission2).IsCompleted);
            Assert.True(Missions.GetByResourceId(Mission3).isDisposableAndPassed);
            // Only the fresh Mission4 is playable. Cooldown, a battle in progress and a passed
            // disposable mission each rule play out.
            Assert.Equal(new[] { false, false, false, true }, new[] { Mission1, Mission2, Mission3, Mission4 }.Select(id => Missions.GetByResourceId(id).IsPlayable));

            session.Game.Wait(2f);
            Assert.Null(Game.Find("Mission3"));
            Assert.Null(Game.Find("Cloud.Stone1"));
            Assert.Null(Game.Find("Cloud.Mountains"));
            Assert.Null(Game.Find("Page.Mountains.Lock"));
            // An enemy scaled to zero is hidden: Mission1 in cooldown hides its enemy, and the
            // fresh Mission4 shows its own.
            Assert.Equal(Vector3.zero, Game.Find("Mission1.Enemy").transform.localScale);
            Assert.Equal(Vector3.one, Game.Find("Mission4.Enemy").transform.localScale);
            Assert.Same(Game.Find("Mission2").transform, Game.Find("Map.BattleTimer(Clone)").transform.parent);

            session.Game.Tap("Mission1");
            session.Game.Tap("Mission2");
            // Neither tap may open a window, since one mission is in cooldown and the other is in
            // battle.
            session.Game.Wait(1f);
            Assert.Null(Game.Find("MissionWindow"));
        }
    }

    // A player with the hero and no item at all.
    [Fact]
    public void MissingRequirementShowsRedAmongTheOthersAndKeepsTheStartOff()
    {
        using (var session = OnMap(account =>
        {
            // The hero is present and every wallet item is removed, so only the flour requirement
            // fails.
            account.heroes.Add(new HeroData { heroId = "hero1", resourceId = Fistman });
            account.walletItems.Clear();
        }))
        {
            session.Game.Tap("Mission1");
            Assert.True(session.WaitUntil(() => Game.Find("MissionWindow") != null));
            Assert.Equal(new[] { "1/1", "0/1" }, new[] { Count(1).text, Count(2).text });
            Assert.Equal(new[] { Green, Red }, new[] { Count(1).color, Count(2).color });

            session.Game.Tap("StartQuest");
            session.Game.Wait(1f);
            // The start tap is ignored: the window stays, and no mission request is sent.
            Assert.NotNull(Game.Find("MissionWindow"));
            Assert.DoesNotContain(session.Requests, r => r.Contains("/mission/"));
        }
    }

    [Fact]
    public void VideoFinishesALongBattle()
    {
        using (var session = OnMap(account => InBattle(account, 3000)))
        {
            Assert.True(session.WaitUntil(() => Game.Find("VideoSpeedupButton") != null));
            session.Game.Tap("VideoSpeedupButton");

            Assert.True(session.WaitUntil(() => Game.Find("Chest.Wooden(Clone)") != null));
            // After the video, the account's ads.missionsAvail is expected at 2.
            Assert.Equal(2, session.Server.Account.ads.missionsAvail);
        }
    }

    [Fact]
    public void ChestsBonusVideoOpensASecondChest()
    {
        using (var session = OnMap(account => InBattle(account, -1)))
        {
            Assert.True(session.WaitUntil(() => Game.Find("Chest.Wooden(Clone)") != null));
            session.Game.Tap("Mission1");
            Assert.True(session.WaitUntil(() => Game.Find("BonusVideoButton") != null));
            var gold = Economy.Amount(session.Server.Account, Currency.GOLD);

            session.Game.Tap("BonusVideoButton");

            Assert.True(session.WaitUntil(() => Game.Find("BonusTaken") != null));
            // Taking the bonus clears haveBonusChest and raises gold on the server, and rewards
            // are left to tap.
            Assert.False(session.Server.Account.missions.Single(m => m.groupId == Mission1).haveBonusChest);
            Assert.True(Economy.Amount(session.Server.Account, Currency.GOLD) > gold);
            Assert.NotEqual("0", Text("RewardsLeft"));
        }
    }

    [Fact]
    public void CollectingIntoAFullStorageShowsTheStorageMessage()
    {
        using (var session = OnMap(account =>
        {
            // A storage of 5 is taken to be full for the chest's loot. Mission 2's battle ended a
            // second ago, so a silver chest waits on its node.
            account.palace.storage = 5;
            account.missions[1].timeComplete = DateTime.UtcNow.AddSeconds(-1);
        }))
        {
            Assert.True(session.WaitUntil(() => Game.Find("Chest.Silver(Clone)") != null));
            session.Game.Tap("Mission2");

            Assert.True(session.WaitUntil(() => Game.Find("MessageWindow") != null));
            Assert.Contains("MessageText: The storage is full.", session.ScreenLines());
            // The refusal opens no chest window and leaves the chest uncollected on the map.
            Assert.Null(Game.Find("ChestOpenWindow"));
            Assert.NotNull(Game.Find("Chest.Silver(Clone)"));
        }
    }

    // A disposable mission won in this visit stays on the map with its colliders off: a tap doesn't reach it.
    [Fact]
    public void ADisposableMissionWonNowCannotBeTapped()
    {
        using (var session = OnMap(account =>
        {
            // The hero is out on Mission3, whose battle ended a second ago, so a silver chest
            // waits there.
            account.heroes.Add(new HeroData { heroId = "hero1", resourceId = Fistman, missionId = Mission3 });
            account.missions.Single(m => m.groupId == Mission3).timeComplete = DateTime.UtcNow.AddSeconds(-1);
        }))
        {
            Assert.True(session.WaitUntil(() => Game.Find("Chest.Silver(Clone)") != null));
            session.Game.Tap("Mission3");
            Assert.True(session.WaitUntil(() => Game.Find("ChestOpenWindow") != null));
            // Taps until the window closes, capped at 10 taps so the loop ends even if the window
            // stays.
            for (var taps = 0; taps < 10 && Game.Find("ChestOpenWindow") != null; taps++)
            {
                session.Game.Tap("ChestTapButton");
                session.Game.Wait(3f);
            }
            Assert.True(Missions.GetByResourceId(Mission3).isDisposableAndPassed);

            Assert.NotNull(Game.Find("Mission3"));
            // The node is still in the scene, but Tap is expected to throw ArgumentException
            // because the node no longer takes the tap.
            Assert.Throws<ArgumentException>(() => session.Game.Tap("Mission3"));
            Assert.Null(Game.Find("MissionWindow"));
        }
    }

    /// <summary>
    /// Goes from the palace's MapButton to MapScene, passing the optional seed to Session.Goto.
    /// </summary>
    static Session OnMap(Action<Account> seed = null) => Session.Goto("MapButton", "MapScene", seed);

    /// <summary>
    /// The colours a requirement count takes when met and when missing.
    /// </summary>
    static readonly Color Green = new Color(0.39f, 0.63f, 0.09f, 1);
    static readonly Color Red = new Color(0.85f, 0.44f, 0.29f, 1);

    // A trained fistman and a flour: what the wolf of mission 1 takes.
    static void HeroAndFlour(Account account)
    {
        account.heroes.Add(new HeroData { heroId = "hero1", resourceId = Fistman });
        account.walletItems.Add(new ItemData { resourceId = Flour, amount = 1, parameters = ItemData.ItemMap });
    }

    // Mission 1 fought by a fistman, its battle over in the given seconds.
    static void InBattle(Account account, int seconds)
    {
        account.heroes.Add(new HeroData { heroId = "hero1", resourceId = Fistman, missionId = Mission1 });
        // The end time is set relative to now, so a negative value gives a battle that is already
        // over.
        account.missions.Single(m => m.groupId == Mission1).timeComplete = DateTime.UtcNow.AddSeconds(seconds);
    }


    /// <summary>
    /// A resource's display name, translated from its database entry's key, as the chest window
    /// shows it.
    /// </summary>
    static string Name(string resourceId)
    {
        return TranslationManager.GetTranslation(UniformItemDatabase.GetResource(resourceId).TranslationKey);
    }

    // What the chest window shows for a reward, e.g. "Gold +39" (null for nothing won).
    static string Gain(string name, long amount)
    {
        return amount > 0 ? name + " +" + amount : null;
    }

    static string Text(string name)
    {
        // Reads through TMP_Text, the base type of both UI and world TextMeshPro labels.
        return Game.Find(name).GetComponent<TMP_Text>().text;
    }

    // The count of a requirement of the mission window, e.g. "0/1" in red.
    static TextMeshProUGUI Count(int slot)
    {
        return Game.Find("Requirement" + slot + ".Count").GetComponent<TextMeshProUGUI>();
    }

    // Drags the map leftwards by the given screen pixels, lets go, and waits until the camera settles.
    static void Drag(Session session, float pixels)
    {
        var game = session.Game;
        // The drag runs along the screen's middle row, leftwards from the centre.
        var y = Screen.height / 2f;
        var x = Screen.width / 2f;
        game.Press(x, y);
        game.Move(x - pixels, y);
        game.Move(x - pixels, y);
        game.Release(x - pixels, y);
        game.Wait(2f);
    }
}
