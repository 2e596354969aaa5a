// The game's server stand-in: the account's wallet, storage, experience and timers, and the content's numbers they use.
using System;
using System.Collections.Generic;
using System.Linq;
using LastHero.Network.Data;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GameServer
{
    public partial class Server
    {
        private static readonly JsonSerializer Reader = JsonSerializer.Create(Json.Settings);

        private static T Value<T>(JToken token, T fallback = default(T))
        {
            return token == null || token.Type == JTokenType.Null ? fallback : token.ToObject<T>(Reader);
        }

        private long Amount(Currency name)
        {
            return Account.wallet.Where(c => c.name == name).Sum(c => c.amount);
        }

        private void SetAmount(Currency name, long amount)
        {
            var index = Account.wallet.FindIndex(c => c.name == name);
            if (index < 0)
            {
                Account.wallet.Add(new CurrencyAmount(name, amount));
            }
            else
            {
                Account.wallet[index] = new CurrencyAmount(name, amount);
            }
        }

        private void Need(CurrencyAmount price)
        {
            if (price.amount > 0 && Amount(price.name) < price.amount)
            {
                throw price.name == Currency.GOLD
                    ? new ServerError(400, Errors.NotEnoughGold, "Not enough gold")
                    : new ServerError(400, Errors.NotEnoughCrystals, "Not enough crystals");
            }
        }

        private void Pay(CurrencyAmount price)
        {
            Need(price);
            SetAmount(price.name, Amount(price.name) - price.amount);
        }

        private void Give(CurrencyAmount amount)
        {
            SetAmount(amount.name, Amount(amount.name) + amount.amount);
        }

        private long Count(string resourceId)
        {
            return Account.walletItems.Where(i => i.resourceId == resourceId).Sum(i => i.amount);
        }

        private void NeedItems(IEnumerable<ItemData> items)
        {
            foreach (var need in items.GroupBy(i => i.resourceId))
            {
                if (Count(need.Key) < need.Sum(i => i.amount))
                {
                    throw new ServerError(400, Errors.NotEnoughResources, "Not enough resources: " + need.Key);
                }
            }
        }

        private void TakeItems(IEnumerable<ItemData> items)
        {
            NeedItems(items);
            foreach (var item in items)
            {
                var held = Account.walletItems.FirstOrDefault(i => i.resourceId == item.resourceId);
                if (held != null)
                {
                    held.amount -= item.amount;
                }
            }
        }

        private void NeedSpace(long count)
        {
            if (count > 0 && Account.walletItems.Sum(i => i.amount) + count > Account.palace.storage)
            {
                throw new ServerError(400, Errors.StorageFull, "Storage is full");
            }
        }

        private void GiveItems(IEnumerable<ItemData> items)
        {
            foreach (var item in items)
            {
                var held = Account.walletItems.FirstOrDefault(i => i.resourceId == item.resourceId);
                if (held == null)
                {
                    Account.walletItems.Add(Item(item.resourceId, item.amount));
                }
                else
                {
                    held.amount += item.amount;
                }
            }
        }

        private static ItemData Item(string resourceId, long amount)
        {
            return new ItemData { resourceId = resourceId, amount = amount, parameters = ItemData.ItemMap };
        }

        // A content list of ResourceAmount ({ resource: asset name, amount }) as the client's ItemData.
        private List<ItemData> Items(JToken resourceAmounts)
        {
            return List(resourceAmounts).Select(r => Item(_content.IdOf(r["resource"]), Value<long>(r["amount"]))).ToList();
        }

        private Asset Find<T>(string resourceId)
        {
            var asset = _content.ById(resourceId);
            if (asset == null || asset.Type == null || !typeof(T).IsAssignableFrom(asset.Type))
            {
                throw new ServerError(404, Errors.NotFound, "No " + typeof(T).Name + " " + resourceId);
            }
            return asset;
        }

        private long Roll(JToken min, JToken max)
        {
            var low = Value<long>(min);
            var high = Math.Max(low, Value<long>(max));
            return low + (long)(_random.NextDouble() * (high - low + 1));
        }

        private bool Chance(JToken chance)
        {
            return _random.Next(100) < Value(chance, 100);
        }

        // A chest's content rolled: each currency by its chance, then Min..Max resource draws.
        private ChestRewardData OpenChest(Asset chest)
        {
            var currencies = List(chest["RewardCurrency"]).Where(c => Chance(c["chance"]))
                .Select(c => new CurrencyAmount(Value<Currency>(c["name"]), Roll(c["min"], c["max"])))
                .ToArray();
            var rewards = List(chest["RewardResources"]).ToList();
            var items = new List<ItemData>();
            var draws = Roll(chest["MinResourceItems"], chest["MaxResourceItems"]);
            for (var i = 0; i < draws && rewards.Count > 0; i++)
            {
                var reward = rewards[_random.Next(rewards.Count)];
                if (Chance(reward["chance"]))
                {
                    items.Add(Item(_content.IdOf(reward["resource"]), Roll(reward["min"], reward["max"])));
                }
            }
            var merged = items.GroupBy(i => i.resourceId).Select(g => Item(g.Key, g.Sum(i => i.amount))).ToArray();
            return new ChestRewardData { chestId = chest.Id, currencyReward = currencies, resourceReward = merged };
        }

        // Gives what a chest held; the storage must take its resources.
        private void Receive(ChestRewardData reward)
        {
            NeedSpace(reward.resourceReward.Sum(i => i.amount));
            foreach (var currency in reward.currencyReward)
            {
                Give(currency);
            }
            GiveItems(reward.resourceReward);
        }

        private Asset Settings => _content.PalaceSettings;

        // The level table's entry for a level (LevelTableItem.GetEntryForLevel).
        private JToken LevelEntry(int level)
        {
            var table = _content.Named(Settings?["LevelTable"]);
            var entries = List(table?["Entries"]).ToList();
            return level >= 1 && level <= entries.Count ? entries[level - 1] : null;
        }

        private void GainExp(long exp)
        {
            Account.palace.exp += exp;
        }

        // A GameFormula of the palace settings, as the client computes it (GameFormula.CalcForCurrencyOutput).
        private CurrencyAmount Formula(string field, long input)
        {
            var formula = _content.Named(Settings?[field]);
            var entries = List(formula?["entries"]).Select(e => new { input = Value<long>(e["input"]), output = Value<long>(e["outputValue"]) }).ToList();
            var currency = Value(formula?["Currency"], Currency.GOLD);
            if (entries.Count == 0)
            {
                return new CurrencyAmount(currency, 0);
            }
            float value;
            if (input <= entries[0].input)
            {
                value = entries[0].output;
            }
            else if (input >= entries[entries.Count - 1].input)
            {
                value = entries[entries.Count - 1].output;
            }
            else
            {
                var after = 1;
                while (after < entries.Count && input > entries[after].input)
                {
                    after++;
                }
                var a = entries[after - 1];
                var b = entries[after];
                value = a.output + ((float)b.output - a.output) / ((float)b.input - a.input) * ((float)input - a.input);
            }
            return new CurrencyAmount(currency, (long)Math.Ceiling(value));
        }

        private CurrencyAmount SpeedupCost(DateTime completeAt)
        {
            return Formula("SpeedupTimeFormula", Math.Max(0, (long)(completeAt - Now).TotalSeconds));
        }

        // Rewinds the account's clocks (debug/donatetime): everything waiting is that much nearer.
        private void PassTime(int seconds)
        {
            Func<DateTime, DateTime> back = time => time.AddSeconds(-Math.Min(seconds, (time - DateTime.MinValue).TotalSeconds));
            foreach (var bench in Account.workbenches)
            {
                bench.lastCollectTime = back(bench.lastCollectTime);
                foreach (var slot in bench.queue)
                {
                    slot.completeAt = back(slot.completeAt);
                }
            }
            foreach (var mission in Account.missions)
            {
                mission.timeCooldown = back(mission.timeCooldown);
                mission.timeComplete = mission.timeComplete.HasValue ? back(mission.timeComplete.Value) : (DateTime?)null;
            }
            foreach (var visitor in Account.visitors)
            {
                visitor.timeStart = back(visitor.timeStart);
                visitor.timeEnd = back(visitor.timeEnd);
                visitor.timeCooldown = back(visitor.timeCooldown);
            }
            Account.ads.marketCooldown = back(Account.ads.marketCooldown);
            Account.ads.missionsCooldown = back(Account.ads.missionsCooldown);
        }
    }
}
