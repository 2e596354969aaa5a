// The game's server stand-in: the palace (levels, rooms, decorations, workbench purchase, workers, storage).
using System;
using System.Collections.Generic;
using System.Linq;
using LastHero.Network.Data;
using LastHero.Network.Data.Shop;
using Network.Data.Warcamp;
using Newtonsoft.Json.Linq;

namespace GameServer
{
    public partial class Server
    {
        private void AddPalaceRoutes()
        {
            _routes["palace"] = call => Account.palace;
            _routes["palace/mood"] = call => Account.palace;
            _routes["palace/constructor"] = call => Constructor();
            _routes["palace/levelup"] = LevelUp;
            _routes["palace/room/place"] = PlaceRoom;
            _routes["palace/room/enable"] = EnableRoom;
            _routes["palace/room"] = SaveRoom;
            _routes["palace/room/{id}/move"] = MoveRoom;
            _routes["palace/decoration/buy"] = BuyDecoration;
            _routes["palace/workbench/buyandplace"] = BuyWorkbench;
            _routes["palace/worker/buy"] = BuyWorker;
            _routes["palace/storage/buy"] = BuyStorage;
            _routes["debug/setlevel"] = call =>
            {
                SetLevel(call.Int("level"));
                Account.palace.exp = 0;
                return Account.palace;
            };
            _routes["debug/addexp"] = call =>
            {
                GainExp(call.Long("exp"));
                return Account.palace;
            };
        }

        // Exp a level needs to reach the next one (the level table's entry of the next level).
        private long ExpToNextLevel(int level)
        {
            var next = LevelEntry(level + 1);
            return next == null ? long.MaxValue : Value<long>(next["exp"]);
        }

        // Sets the palace's level; the warcamp gets the hero places the level table gives that level.
        private void SetLevel(int level)
        {
            Account.palace.level = level;
            Account.palace.expToTheNextLevel = ExpToNextLevel(level);
            var heroes = Value<int>(LevelEntry(level)?["heroesCount"]);
            while (Account.heroes.Count < heroes)
            {
                Account.heroes.Add(new HeroData { heroId = NewId(), parameters = new Dictionary<string, string>() });
            }
        }

        private object LevelUp(Call call)
        {
            var palace = Account.palace;
            if (palace.exp < palace.expToTheNextLevel)
            {
                throw new ServerError(400, Errors.NotReady, "Not enough experience for the next level");
            }
            palace.exp -= palace.expToTheNextLevel;
            SetLevel(palace.level + 1);
            var reward = Value(LevelEntry(palace.level)?["currencyReward"], new CurrencyAmount[0]);
            foreach (var currency in reward)
            {
                Give(currency);
            }
            return new LevelupPalaceData { palace = palace, currencyReward = reward, palaceConstructor = Constructor() };
        }

        private static string NewId()
        {
            return Guid.NewGuid().ToString();
        }

        // Unique rooms that completed missions have opened (MissionGroupItem.UnlockRoom).
        private HashSet<string> UnlockedRooms()
        {
            return new HashSet<string>(Account.missions.Where(m => m.timesComplete > 0)
                .Select(m => _content.IdOf(_content.ById(m.groupId)?["UnlockRoom"]))
                .Where(id => id != null));
        }

        private PalaceConstructorData Constructor()
        {
            var unlocked = UnlockedRooms();
            var placed = Account.rooms.Where(r => r.resourceId != null).ToList();
            var simpleRooms = Account.rooms.Count(r => r.resourceId == null);
            return new PalaceConstructorData
            {
                uniqueRooms = unlocked.Where(id => placed.All(r => r.resourceId != id)).ToArray(),
                requireEnableUniqueRooms = placed.Where(r => !r.enabled && unlocked.Contains(r.resourceId)).Select(r => r.resourceId).ToArray(),
                roomsWithWorkbenchToPlace = new string[0],
                nextRoomAvailable = simpleRooms < Value<int>(LevelEntry(Account.palace.level)?["emptyRooms"]),
                nextRoomPrice = NextRoomPrice()
            };
        }

        // The room price table's price for the palace's next room (free if the content has none).
        private CurrencyAmount NextRoomPrice()
        {
            var table = _content.OfType<RoomPriceTableItem>().FirstOrDefault();
            var entry = List(table?["entries"]).LastOrDefault(e => Value<int>(e["totalRooms"]) <= Account.rooms.Count + 1);
            return entry == null ? CurrencyAmount.Empty : Value<CurrencyAmount>(entry["price"]);
        }

        private long ExpFor(CurrencyAmount price)
        {
            return price.name == Currency.GOLD ? Formula("GoldToExpFormula", price.amount).amount : 0;
        }

        private RoomData Room(string id)
        {
            var room = Account.rooms.FirstOrDefault(r => r.id == id || r.resourceId != null && r.resourceId == id);
            if (room == null)
            {
                throw new ServerError(404, Errors.NotFound, "No room " + id);
            }
            return room;
        }

        // The cells a room takes: its own and, for a unique room, the room item's additional cells.
        private IEnumerable<IVector2> Cells(RoomData room, IVector2 position)
        {
            yield return position;
            var item = _content.ById(room.resourceId);
            foreach (var cell in List(item?["AdditionalBusyCells"]).Select(c => Value<IVector2>(c)))
            {
                yield return position + cell;
            }
        }

        private void NeedFreeCells(RoomData room, IVector2 position, RoomData moving = null)
        {
            var taken = Account.rooms.Where(r => r != moving).SelectMany(r => Cells(r, r.position));
            if (Cells(room, position).Any(c => taken.Contains(c)))
            {
                throw new ServerError(400, Errors.NotAvailable, "The cell is taken");
            }
        }

        private string FirstId(string settingsField)
        {
            return _content.List(Settings?[settingsField]).Select(a => a.Id).FirstOrDefault();
        }

        private string Frame(RoomFrameType side)
        {
            return _content.List(Settings?["DefaultFrames"]).FirstOrDefault(f => Value<RoomFrameType>(f["frameType"]) == side)?.Id;
        }

        // Where a new simple room's door stands: as in the first default simple room of the palace settings.
        private IVector2 DoorPosition()
        {
            var decorations = List(Settings?["DefaultRooms"]).Where(r => _content.Named(r["uniqueId"]) == null)
                .SelectMany(r => List(r["decorations"]));
            var door = decorations.FirstOrDefault(d => _content.Named(d["decorationId"])?.Type == typeof(DoorItem));
            return door == null ? new IVector2() : Value<IVector2>(door["position"]);
        }

        private object PlaceRoom(Call call)
        {
            var position = call.Json<IVector2>("position");
            var uniqueId = call.Optional("uniqueId");
            NeedFreeCells(new RoomData { resourceId = uniqueId }, position);
            var constructor = Constructor();
            var price = CurrencyAmount.Empty;
            if (uniqueId != null)
            {
                if (!constructor.uniqueRooms.Contains(uniqueId))
                {
                    throw new ServerError(400, Errors.NotAvailable, "The room " + uniqueId + " is not open to build");
                }
            }
            else
            {
                if (!constructor.nextRoomAvailable)
                {
                    throw new ServerError(400, Errors.NotAvailable, "No room to build at this level");
                }
                price = constructor.nextRoomPrice;
                Pay(price);
            }

            var room = new RoomData
            {
                id = NewId(),
                resourceId = uniqueId,
                enabled = true,
                position = position,
                color = FirstId("DefaultColors"),
                wallpaper = FirstId("DefaultWallpapers"),
                leftFrame = Frame(RoomFrameType.Left),
                rightFrame = Frame(RoomFrameType.Right)
            };
            Account.rooms.Add(room);
            var added = new List<DecorationItemData>();
            var door = FirstId("DefaultDoors");
            if (uniqueId == null && door != null)
            {
                added.Add(new DecorationItemData(NewId(), room.id, door, DoorPosition()));
            }
            Account.decorations.AddRange(added);
            GainExp(ExpFor(price));
            return new BuyRoomData
            {
                price = price,
                room = room,
                decorations = added.Select(d => d.id).ToList(),
                storage = new StoragePatchData { decorations = added, workbenches = new List<WorkbenchData>() },
                palace = Account.palace
            };
        }

        private object MoveRoom(Call call)
        {
            var room = Room(call.Id);
            var position = call.Json<IVector2>("position");
            NeedFreeCells(room, position, room);
            room.position = position;
            return new MoveRoomData { updatedRoom = room };
        }

        private object EnableRoom(Call call)
        {
            var room = Room(call.Field("roomId"));
            room.enabled = true;
            return new EnableRoomData { room = room, palace = Account.palace };
        }

        // A room edited in the room editor: its looks, and the decorations and workbenches put in or taken out of it.
        private object SaveRoom(Call call)
        {
            JObject edit;
            try
            {
                edit = JObject.Parse(call.Field("editData"));
            }
            catch (Newtonsoft.Json.JsonException e)
            {
                throw new ServerError(400, Errors.BadRequest, "Field editData is not valid: " + e.Message);
            }
            var edited = edit["room"] as JObject;
            var room = Room((string)edited?["id"]);
            room.color = (string)edited["color"];
            room.wallpaper = (string)edited["wallpaper"];
            room.leftFrame = (string)edited["leftFrame"];
            room.rightFrame = (string)edited["rightFrame"];

            var decorations = new List<DecorationItemData>();
            foreach (var item in Entries(edit["decorationsUpdated"]))
            {
                decorations.Add(Replace(Account.decorations, item.Key, d => (DecorationItemData)d.WithRoom(room.id, Value<IVector2>(item.Value["position"]))));
            }
            foreach (var item in Entries(edit["decorationsToStorage"]))
            {
                decorations.Add(Replace(Account.decorations, item.Key, d => (DecorationItemData)d.WithStorage()));
            }
            var workbenches = new List<WorkbenchData>();
            foreach (var item in Entries(edit["workbenchesUpdated"]))
            {
                workbenches.Add(Replace(Account.workbenches, item.Key, w => (WorkbenchData)w.WithRoom(room.id, Value<IVector2>(item.Value["position"]))));
            }

            return new EditRoomData
            {
                room = room,
                decorations = Account.decorations.Where(d => d.roomId == room.id).Select(d => d.id).ToList(),
                workbenches = Account.workbenches.Where(w => w.roomId == room.id).Select(w => w.id).ToList(),
                storage = new StoragePatchData { decorations = decorations, workbenches = workbenches }
            };
        }

        private static IEnumerable<KeyValuePair<string, JToken>> Entries(JToken map)
        {
            return map is JObject obj ? obj.Properties().Select(p => new KeyValuePair<string, JToken>(p.Name, p.Value)) : Enumerable.Empty<KeyValuePair<string, JToken>>();
        }

        // Room items are immutable in the client's classes: the account's item is replaced by its changed copy.
        private static T Replace<T>(List<T> items, string id, Func<T, T> change) where T : AbstractRoomItemData
        {
            var index = items.FindIndex(i => i.id == id);
            if (index < 0)
            {
                throw new ServerError(404, Errors.NotFound, "No item " + id);
            }
            items[index] = change(items[index]);
            return items[index];
        }

        private object BuyDecoration(Call call)
        {
            var item = Find<BaseRoomItem>(call.Field("resourceId"));
            var price = Value<CurrencyAmount>(item["Price"]);
            Pay(price);
            var decoration = new DecorationItemData(NewId(), null, item.Id);
            Account.decorations.Add(decoration);
            GainExp(ExpFor(price));
            return new BuyDecorationData { decoration = decoration, palace = Account.palace };
        }

        private object BuyWorkbench(Call call)
        {
            var item = Find<WorkbenchItem>(call.Field("workbenchId"));
            var room = Room(call.Field("roomId"));
            var position = call.Json<IVector2>("position");
            var price = Value<CurrencyAmount>(item["Price"]);
            Pay(price);
            var workbench = NewWorkbench(item, room.id, position, true);
            Account.workbenches.Add(workbench);
            GainExp(ExpFor(price));
            return new BuyWorkbenchData { price = price, workbench = workbench, palace = Account.palace };
        }

        private object BuyWorker(Call call)
        {
            var table = _content.Named("WorkersTable");
            var entry = List(table?["entries"]).FirstOrDefault(e => Value<int>(e["workersTotal"]) == Account.palace.workers + 1);
            if (entry == null)
            {
                throw new ServerError(400, Errors.NotAvailable, "No more workers to hire");
            }
            var price = Value<CurrencyAmount>(entry["price"]);
            Pay(price);
            Account.palace.workers++;
            return new BuyWorkerData { price = price, palace = Account.palace };
        }

        // The next storage size of the storage price table (StoragePriceTableItem.GetPriceForNextStorage).
        private object BuyStorage(Call call)
        {
            var table = _content.Named("StoragePrices");
            var entries = List(table?["entries"]).OrderBy(e => Value<int>(e["totalSpace"])).ToList();
            var current = 0;
            for (var i = 0; i < entries.Count; i++)
            {
                if (Account.palace.storage < Value<int>(entries[i]["totalSpace"]))
                {
                    break;
                }
                current = i;
            }
            if (current + 1 >= entries.Count)
            {
                throw new ServerError(400, Errors.NotAvailable, "The storage is at its largest");
            }
            var price = Value<CurrencyAmount>(entries[current + 1]["price"]);
            Pay(price);
            Account.palace.storage = Value<int>(entries[current + 1]["totalSpace"]);
            return new BuyStorageData { price = price, palace = Account.palace };
        }
    }
}
