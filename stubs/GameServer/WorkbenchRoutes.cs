// The game's server stand-in: workbenches (production queue, gold they make, resources they made).
using System;
using System.Collections.Generic;
using System.Linq;
using LastHero.Network.Data;
using LastHero.Network.Data.Shop;

namespace GameServer
{
    public partial class Server
    {
        // Production slots of a workbench's queue.
        private const int WorkbenchSlots = 3;

        private void AddWorkbenchRoutes()
        {
            _routes["workbench/list"] = call =>
            {
                var ids = call.Optional("workbenchesIds") == null ? null : call.Json<List<string>>("workbenchesIds");
                return Account.workbenches.Where(w => ids == null || ids.Contains(w.id)).ToList();
            };
            _routes["workbench/{id}/enqueue"] = Enqueue;
            _routes["workbench/{id}/delete"] = call =>
            {
                var bench = Workbench(call.Id);
                var slot = Slot(bench, call.Int("slot"));
                Shorten(bench, slot);
                bench.queue.RemoveAt(slot);
                return bench;
            };
            _routes["workbench/{id}/speedup"] = call =>
            {
                var bench = Workbench(call.Id);
                var slot = Slot(bench, call.Int("slot"));
                if (bench.queue[slot].completeAt <= Now)
                {
                    throw new ServerError(400, Errors.NotAvailable, "Already produced");
                }
                // As the client prices it (WorkbenchWindow): free up to palace level 2.
                var cost = SpeedupCost(bench.queue[slot].completeAt);
                if (Account.palace.level <= 2)
                {
                    cost.amount = 0;
                }
                Pay(cost);
                Shorten(bench, slot);
                bench.queue[slot].completeAt = Now;
                return bench;
            };
            _routes["workbench/{id}/repair"] = call =>
            {
                var bench = Workbench(call.Id);
                if (bench.isRepaired)
                {
                    throw new ServerError(400, Errors.NotAvailable, "The workbench is not broken");
                }
                Pay(Value<CurrencyAmount>(Find<WorkbenchItem>(bench.resourceId)["Price"]));
                bench.isRepaired = true;
                bench.lastCollectTime = Now;
                return new RepairWorkbenchData { workbench = bench, palace = Account.palace };
            };
            _routes["workbench/{id}/visualize"] = call =>
            {
                // The client sends the new visualized total (what it had plus what a visitor bought).
                var bench = Workbench(call.Id);
                bench.visualizedReward = new CurrencyAmount(Currency.GOLD, Math.Min(Gold(bench), call.Long("amount")));
                return bench;
            };
            _routes["workbench/{id}/collect"] = call =>
            {
                var bench = Workbench(call.Id);
                var gold = new CurrencyAmount(Currency.GOLD, Gold(bench));
                Give(gold);
                bench.lastCollectTime = Now;
                bench.visualizedReward = new CurrencyAmount(Currency.GOLD, 0);
                return new WorkbenchCollectData { workbench = bench, collectedItems = new ItemData[0], collectedReward = new[] { gold } };
            };
            _routes["workbench/{id}/collectresources"] = CollectResources;
        }

        private WorkbenchData NewWorkbench(Asset item, string roomId, IVector2 position, bool repaired)
        {
            return Json.Copy<WorkbenchData>(new
            {
                id = NewId(),
                roomId,
                resourceId = item.Id,
                position,
                isRepaired = repaired,
                slots = WorkbenchSlots,
                level = Value<int>(item["Level"]),
                visualizedReward = new CurrencyAmount(Currency.GOLD, 0),
                lastCollectTime = Now,
                queue = new List<WorkbenchSlotData>()
            });
        }

        private WorkbenchData Workbench(string id)
        {
            var bench = Account.workbenches.FirstOrDefault(w => w.id == id);
            if (bench == null)
            {
                throw new ServerError(404, Errors.NotFound, "No workbench " + id);
            }
            return bench;
        }

        private static int Slot(WorkbenchData bench, int slot)
        {
            if (slot < 0 || slot >= bench.queue.Count)
            {
                throw new ServerError(400, Errors.BadRequest, "No slot " + slot);
            }
            return slot;
        }

        private static bool Working(WorkbenchData bench)
        {
            return bench.queue.Any(s => s.completeAt > Now);
        }

        // The slots after a slot that leaves the queue (or is done now) move up by the time it still had.
        private static void Shorten(WorkbenchData bench, int slot)
        {
            var start = slot == 0 ? Now : bench.queue[slot - 1].completeAt;
            if (start < Now)
            {
                start = Now;
            }
            var saved = bench.queue[slot].completeAt - start;
            if (saved <= TimeSpan.Zero)
            {
                return;
            }
            for (var i = slot + 1; i < bench.queue.Count; i++)
            {
                bench.queue[i].completeAt -= saved;
            }
        }

        // Gold made since the last collection, as the client counts it (WorkbenchData.GetNotVisualizedReward).
        private long Gold(WorkbenchData bench)
        {
            if (!bench.isRepaired)
            {
                return 0;
            }
            var item = Find<WorkbenchItem>(bench.resourceId);
            var seconds = (int)(Now - bench.lastCollectTime).TotalSeconds - 1;
            var gold = (long)Math.Floor(seconds * Value(item["GoldProduceSpeed"], 1f));
            return Math.Max(0, Math.Min(gold, Value(item["GoldCapacity"], 300)));
        }

        private object Enqueue(Call call)
        {
            var bench = Workbench(call.Id);
            var resource = Find<ResourceItem>(call.Field("resourceId"));
            var item = Find<WorkbenchItem>(bench.resourceId);
            if (!bench.isRepaired)
            {
                throw new ServerError(400, Errors.NotAvailable, "The workbench is broken");
            }
            if (!_content.List(item["Production"]).Any(r => r.Id == resource.Id))
            {
                throw new ServerError(400, Errors.NotAvailable, "The workbench does not make " + resource.Id);
            }
            if (bench.queue.Count >= bench.slots)
            {
                throw new ServerError(400, Errors.QueueFull, "The queue is full");
            }
            if (!Working(bench) && Account.workbenches.Count(Working) >= Account.palace.workers)
            {
                throw new ServerError(400, Errors.NoFreeWorker, "No free worker");
            }
            var recipe = resource["ResourceRecipe"];
            var withdrawn = Items(recipe?["resources"]);
            TakeItems(withdrawn);
            var start = bench.queue.Count == 0 ? Now : bench.queue.Max(s => s.completeAt);
            if (start < Now)
            {
                start = Now;
            }
            bench.queue.Add(new WorkbenchSlotData
            {
                resourceId = resource.Id,
                completeAt = start.AddSeconds(Value(recipe?["productionTime"], 10))
            });
            return new WorkbenchEnqueueData { workbench = bench, withdrawnItems = withdrawn };
        }

        // The produced slots go to the storage (one item each); each gives its resource's experience.
        private object CollectResources(Call call)
        {
            var bench = Workbench(call.Id);
            var done = bench.queue.Where(s => s.completeAt <= Now).ToList();
            if (done.Count == 0)
            {
                throw new ServerError(400, Errors.NotReady, "Nothing produced yet");
            }
            NeedSpace(done.Count);
            var items = done.Select(s => Item(s.resourceId, 1)).ToArray();
            GiveItems(items);
            foreach (var slot in done)
            {
                GainExp(Value<long>(_content.ById(slot.resourceId)?["Exp"]));
                bench.queue.Remove(slot);
            }
            return new WorkbenchCollectData { workbench = bench, collectedItems = items, collectedReward = new CurrencyAmount[0] };
        }
    }
}
