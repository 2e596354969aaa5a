// The game's server stand-in: market chests, rewarded videos, store purchases, visitors and quests.
using System;
using System.Collections.Generic;
using System.Linq;
using LastHero.Network.Data;
using Network.Data;
using Newtonsoft.Json;

namespace GameServer
{
    public partial class Server
    {
        private void AddShopRoutes()
        {
            _routes["market/buychest"] = call =>
            {
                var chest = Find<ChestItem>(call.Field("chestId"));
                var price = Value<CurrencyAmount>(chest["Price"]);
                Need(price);
                var reward = OpenChest(chest);
                Receive(reward);
                Pay(price);
                return new BuyChestData { currenciesWithdrawn = new[] { price }, reward = reward };
            };
            _routes["ads/rewardedvideo"] = call =>
            {
                var ads = Account.ads;
                ads.marketAvail = WatchVideo(ads.marketAvail, ref ads.marketCooldown);
                Give(ads.marketReward);
                return new ADSMarketData { reward = ads.marketReward, ads = ads };
            };
            _routes["ads/mission"] = call =>
            {
                var mission = Fighting(call.Field("missionId"));
                var ads = Account.ads;
                ads.missionsAvail = WatchVideo(ads.missionsAvail, ref ads.missionsCooldown);
                mission.timeComplete = Now;
                return new ADSMissionSpeedupData { updatedMission = mission, ads = ads };
            };
            _routes["ads/missionchest"] = call =>
            {
                var mission = Mission(call.Field("missionId"));
                var chest = Find<ChestItem>(call.Field("chestId"));
                if (!mission.haveBonusChest)
                {
                    throw new ServerError(400, Errors.NotAvailable, "No bonus chest for this mission");
                }
                var reward = OpenChest(chest);
                Receive(reward);
                mission.haveBonusChest = false;
                return new ADSMissionChestData { updatedMission = mission, chestReward = reward };
            };
            _routes["iap"] = Purchase;
            _routes["visitors"] = call =>
            {
                RefreshVisitors();
                return Account.visitors;
            };
            _routes["visitor/{id}/cancel"] = call =>
            {
                ReplaceVisitor(Visitor(call.IntId()).CopyWithoutResource(false));
                return true;
            };
            _routes["visitor/{id}/collect"] = call =>
            {
                var visitor = Visitor(call.IntId());
                foreach (var currency in visitor.wallet)
                {
                    Give(currency);
                }
                return new CollectVisitorData { walletCollected = visitor.wallet.ToArray(), visitor = ReplaceVisitor(visitor.CopyWithoutWallet()) };
            };
            _routes["visitor/{id}/sell"] = SellToVisitor;
            _routes["quests/current"] = call => Account.quest = Account.quest ?? NewQuest(null);
            _routes["quest/{id}/progress"] = call =>
            {
                var quest = Quest(call.IntId());
                quest.progress = Math.Min(quest.targetAmount, quest.progress + call.Int("amount"));
                return quest;
            };
            _routes["quest/{id}/complete"] = call =>
            {
                var quest = Quest(call.IntId());
                if (quest.progress < quest.targetAmount)
                {
                    throw new ServerError(400, Errors.NotReady, "The quest is not done");
                }
                foreach (var currency in quest.reward)
                {
                    Give(currency);
                }
                Account.quest = NewQuest(quest.questId);
                return new QuestCompletedData { oldQuest = quest, newQuest = Account.quest, reward = quest.reward, palace = Account.palace };
            };
        }

        // One rewarded video: one of the views left, or one a day once they are spent.
        private static int WatchVideo(int left, ref DateTime cooldown)
        {
            if (left <= 0 && cooldown > Now)
            {
                throw new ServerError(400, Errors.NotAvailable, "No videos left for now");
            }
            left = Math.Max(0, left - 1);
            if (left == 0)
            {
                cooldown = Now.AddDays(1);
            }
            return left;
        }

        // A store receipt (the product's id is found in it) gives the IAP table's currencies for the product, once.
        private object Purchase(Call call)
        {
            var receipt = call.Field("receipt");
            var products = _content.OfType<IAPTableItem>().SelectMany(t => List(t["Items"])).ToList();
            var product = products.Where(p => receipt.Contains((string)p["ProductId"]))
                .OrderByDescending(p => ((string)p["ProductId"]).Length).FirstOrDefault();
            if (product == null)
            {
                throw new ServerError(400, Errors.BadRequest, "No known product in the receipt");
            }
            string transaction = null;
            try
            {
                transaction = JsonConvert.DeserializeObject<UnityReceipt>(receipt)?.TransactionID;
            }
            catch (JsonException)
            {
            }
            transaction = transaction ?? receipt;
            if (Account.transactions.Contains(transaction))
            {
                throw new ServerError(400, Errors.NotAvailable, "The receipt is used already");
            }
            Account.transactions.Add(transaction);
            var currencies = Value(product["Currencies"], new CurrencyAmount[0]);
            foreach (var currency in currencies)
            {
                Give(currency);
            }
            return new IAPPurchase { produtId = (string)product["ProductId"], transactionId = transaction, currencies = currencies };
        }

        private VisitorData Visitor(int index)
        {
            var visitor = Account.visitors.FirstOrDefault(v => v.index == index);
            if (visitor == null)
            {
                throw new ServerError(404, Errors.NotFound, "No visitor " + index);
            }
            return visitor;
        }

        private VisitorData ReplaceVisitor(VisitorData visitor)
        {
            Account.visitors[Account.visitors.FindIndex(v => v.index == visitor.index)] = visitor;
            return visitor;
        }

        // Each entry of the visitors table comes again once its cooldown is over: a wallet, and maybe an item it wants.
        private void RefreshVisitors()
        {
            var table = _content.OfType<VisitorsTableItem>().FirstOrDefault();
            foreach (var entry in List(table?["Entries"]))
            {
                var index = Value<int>(entry["index"]);
                var old = Account.visitors.FirstOrDefault(v => v.index == index);
                if (old != null && old.timeCooldown > Now)
                {
                    continue;
                }
                var currency = entry["currencyReward"];
                var wallet = currency == null || !Chance(currency["chance"])
                    ? new List<CurrencyAmount>()
                    : new List<CurrencyAmount> { new CurrencyAmount(Value<Currency>(currency["name"]), Roll(currency["min"], currency["max"])) };
                var wants = List(entry["resourceVariations"]).ToList();
                var resourceId = wants.Count > 0 && _random.Next(100) < Value<int>(entry["chanceWithItem"])
                    ? _content.IdOf(wants[_random.Next(wants.Count)]["resourceId"])
                    : null;
                var end = Now.AddSeconds(Value<int>(entry["activeTime"]));
                var visitor = new VisitorData(index, wallet, resourceId, new List<string>(), Now, end, end.AddSeconds(Value<int>(entry["cooldownTime"])));
                if (old == null)
                {
                    Account.visitors.Add(visitor);
                }
                else
                {
                    ReplaceVisitor(visitor);
                }
            }
        }

        // The visitor pays the item's price as the client shows it (Palace.CalculatePriceMooded).
        private object SellToVisitor(Call call)
        {
            var visitor = Visitor(call.IntId());
            if (visitor.resourceId == null || Now < visitor.timeStart || Now > visitor.timeEnd)
            {
                throw new ServerError(400, Errors.NotAvailable, "The visitor wants nothing now");
            }
            var sold = Item(visitor.resourceId, 1);
            TakeItems(new[] { sold });
            var price = Value<CurrencyAmount>(Find<ResourceItem>(visitor.resourceId)["CalculatedPrice"]);
            price.amount = (long)Math.Floor(Account.palace.priceMoodMultiplier * price.amount);
            Give(price);
            return new SellToVisitorData
            {
                currenciesDonated = new List<CurrencyAmount> { price },
                itemSold = sold,
                visitor = ReplaceVisitor(visitor.CopyWithoutResource(true))
            };
        }

        private QuestData Quest(int questId)
        {
            if (Account.quest == null || Account.quest.questId != questId)
            {
                throw new ServerError(404, Errors.NotFound, "No current quest " + questId);
            }
            return Account.quest;
        }

        // The quests table's entry after the given quest (the first one to begin with; none after the last).
        private QuestData NewQuest(int? after)
        {
            var entries = _content.OfType<QuestsTableItem>().SelectMany(t => List(t["Entries"])).ToList();
            var index = after == null ? 0 : entries.FindIndex(e => Value<int>(e["questId"]) == after) + 1;
            if (index <= 0 && after != null || index >= entries.Count)
            {
                return null;
            }
            var entry = entries[index];
            return new QuestData
            {
                questId = Value<int>(entry["questId"]),
                provider = Value<QuestProviderType>(entry["provider"]),
                questType = Value<QuestType>(entry["questType"]),
                subType = (string)entry["subType"],
                targetAmount = Value<int>(entry["targetAmount"]),
                startTime = Now,
                reward = Value(entry["reward"], new CurrencyAmount[0])
            };
        }
    }
}
