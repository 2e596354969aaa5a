// The game's server stand-in: map missions fought by the warcamp's heroes, and the warcamp.
using System;
using System.Collections.Generic;
using System.Linq;
using LastHero.Network.Data;
using LastHero.Network.Data.Shop;
using Network.Data.Map;
using Network.Data.Warcamp;
using Newtonsoft.Json.Linq;

namespace GameServer
{
    public partial class Server
    {
        private void AddMissionRoutes()
        {
            _routes["missions"] = call => Account.missions;
            _routes["mission/{id}/start"] = StartMission;
            _routes["mission/{id}/speedup"] = call =>
            {
                var mission = Fighting(call.Id);
                var cost = SpeedupCost(mission.timeComplete.Value);
                Pay(cost);
                mission.timeComplete = Now;
                return new MissionSpeedupData { updatedMission = mission, currenciesWithdrawn = new[] { cost } };
            };
            _routes["mission/{id}/collect"] = CollectMission;
            _routes["debug/completeblocker"] = call =>
            {
                var blocker = Account.missions.FirstOrDefault(m => m.timesComplete == 0);
                if (blocker == null)
                {
                    throw new ServerError(404, Errors.NotFound, "No mission left to complete");
                }
                Complete(blocker);
                return blocker;
            };
            _routes["warcamp/heroes"] = call => Account.heroes;
            _routes["warcamp/train"] = TrainHero;
            _routes["warcamp/buypart"] = BuyWarcampPart;
        }

        private MissionData Mission(string groupId)
        {
            var mission = Account.missions.FirstOrDefault(m => m.groupId == groupId);
            if (mission == null)
            {
                throw new ServerError(404, Errors.NotFound, "No mission " + groupId);
            }
            return mission;
        }

        // A mission whose battle is still going on.
        private MissionData Fighting(string groupId)
        {
            var mission = Mission(groupId);
            if (mission.timeComplete == null || mission.timeComplete <= Now)
            {
                throw new ServerError(400, Errors.NotAvailable, "The mission is not in battle");
            }
            return mission;
        }

        private JToken Variant(MissionData mission)
        {
            var group = Find<MissionGroupItem>(mission.groupId);
            return List(group["Variants"]).FirstOrDefault(v => Value<int>(v["VariantId"]) == mission.variantId)
                   ?? throw new ServerError(404, Errors.NotFound, "No variant " + mission.variantId + " of mission " + mission.groupId);
        }

        // A new mission of a group: its first variant, ready to play.
        private MissionData NewMission(Asset group)
        {
            var variant = List(group["Variants"]).FirstOrDefault();
            return new MissionData
            {
                groupId = group.Id,
                variantId = Value<int>(variant?["VariantId"]),
                chestId = _content.IdOf(variant?["Chest"]),
                isDisposable = Value<bool>(group["IsDisposable"])
            };
        }

        private object StartMission(Call call)
        {
            var mission = Mission(call.Id);
            if (mission.timeComplete != null || mission.timeCooldown > Now || mission.isDisposable && mission.timesComplete > 0)
            {
                throw new ServerError(400, Errors.NotAvailable, "The mission cannot be started now");
            }
            var enemy = _content.Named(Variant(mission)["Enemy"]);
            var locked = new List<HeroData>();
            foreach (var army in List(enemy?["RequiredArmy"]))
            {
                var heroId = _content.IdOf(army["hero"]);
                var amount = Value<int>(army["amount"]);
                var ready = Account.heroes.Where(h => h.resourceId == heroId && h.missionId == null && !locked.Contains(h)).Take(amount).ToList();
                if (ready.Count < amount)
                {
                    throw new ServerError(400, Errors.NotEnoughHeroes, "Not enough heroes: " + heroId);
                }
                locked.AddRange(ready);
            }
            var resources = Items(enemy?["RequiredResources"]);
            TakeItems(resources);
            foreach (var hero in locked)
            {
                hero.missionId = mission.groupId;
            }
            mission.timeComplete = Now.AddSeconds(Value(enemy?["CompleteTime"], 300));
            return new MissionStartData { updatedMission = mission, heroesLocked = locked, resourcesWithdrawn = resources.ToArray() };
        }

        private object CollectMission(Call call)
        {
            var mission = Mission(call.Id);
            if (mission.timeComplete == null || mission.timeComplete > Now)
            {
                throw new ServerError(400, Errors.NotReady, "The battle is not over");
            }
            var variant = Variant(mission);
            var reward = OpenChest(_content.Named(variant["Chest"]) ?? Find<ChestItem>(mission.chestId));
            Receive(reward);
            var heroes = Account.heroes.Where(h => h.missionId == mission.groupId).ToList();
            foreach (var hero in heroes)
            {
                hero.missionId = null;
            }
            var enemy = _content.Named(variant["Enemy"]);
            GainExp(Value<long>(enemy?["Exp"]));
            var oldVariant = mission.variantId;
            Complete(mission);
            mission.timeCooldown = Now.AddSeconds(Value(enemy?["CooldownTime"], 60));
            mission.haveBonusChest = true;
            return new MissionRewardData
            {
                oldVariantId = oldVariant,
                heroes = heroes,
                chestReward = reward,
                updatedMission = mission,
                palace = Account.palace
            };
        }

        // A mission won: the next variant of its group comes up; a stone's mission won the first time opens
        // the stone's groups to unlock and the missions of its next stones (MissionStoneItem).
        private void Complete(MissionData mission)
        {
            var group = Find<MissionGroupItem>(mission.groupId);
            var variants = List(group["Variants"]).ToList();
            var index = variants.FindIndex(v => Value<int>(v["VariantId"]) == mission.variantId);
            var next = variants.Count == 0 ? null : variants[(index + 1) % variants.Count];
            mission.timesComplete++;
            mission.timeCollected = Now;
            mission.timeComplete = null;
            mission.variantId = Value<int>(next?["VariantId"]);
            mission.chestId = _content.IdOf(next?["Chest"]);

            if (mission.timesComplete > 1)
            {
                return;
            }
            foreach (var stone in _content.OfType<MissionStoneItem>().Where(st => _content.IdOf(st["Mission"]) == group.Id))
            {
                var groups = _content.List(stone["GroupsToUnlock"])
                    .Concat(_content.List(stone["NextStones"]).Select(nextStone => _content.Named(nextStone["Mission"])));
                foreach (var other in groups.Where(g => g != null && Account.missions.All(m => m.groupId != g.Id)))
                {
                    Account.missions.Add(NewMission(other));
                }
            }
        }

        private object TrainHero(Call call)
        {
            var hero = Find<HeroItem>(call.Field("resourceId"));
            var place = Account.heroes.FirstOrDefault(h => h.resourceId == null);
            if (place == null)
            {
                throw new ServerError(400, Errors.NotEnoughHeroes, "No free place for a hero");
            }
            TakeItems(Items(hero["ResourcesToTrain"]));
            place.resourceId = hero.Id;
            return new TrainHeroData { hero = place, palace = Account.palace };
        }

        private object BuyWarcampPart(Call call)
        {
            var part = Find<WarcampPartItem>(call.Field("partId"));
            if (Account.warcamp.Any(p => p.partId == part.Id))
            {
                throw new ServerError(400, Errors.NotAvailable, "The part is bought already");
            }
            var price = Value<CurrencyAmount>(part["Price"]);
            var resources = Items(part["ResourcePrice"]);
            Need(price);
            NeedItems(resources);
            Pay(price);
            TakeItems(resources);
            var bought = new WarcampPartData { partId = part.Id };
            Account.warcamp.Add(bought);
            return new BuyWarcampPartData { part = bought, withdrawnCurrency = price, withdrawnResources = resources.ToArray(), palace = Account.palace };
        }
    }
}
