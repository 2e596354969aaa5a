// The game's server stand-in: the one account it keeps, in the client's own data classes (the seed file has this shape).
using System.Collections.Generic;
using System.IO;
using LastHero.Network.Data;
using Network.Data;
using Network.Data.Map;
using Network.Data.Warcamp;

namespace GameServer
{
    public class Account : ComplexStartData
    {
        // The quest the player is on (quests/current).
        public QuestData quest;

        // Store transactions already paid for (iap).
        public List<string> transactions;

        public static Account Load(string path)
        {
            var account = Json.Read<Account>(File.ReadAllText(path));
            account.rooms = account.rooms ?? new List<RoomData>();
            account.decorations = account.decorations ?? new List<DecorationItemData>();
            account.workbenches = account.workbenches ?? new List<WorkbenchData>();
            account.wallet = account.wallet ?? new List<CurrencyAmount>();
            account.walletItems = account.walletItems ?? new List<ItemData>();
            account.missions = account.missions ?? new List<MissionData>();
            account.heroes = account.heroes ?? new List<HeroData>();
            account.visitors = account.visitors ?? new List<VisitorData>();
            account.warcamp = account.warcamp ?? new List<WarcampPartData>();
            account.parameters = account.parameters ?? new Dictionary<string, string>();
            account.ads = account.ads ?? new ADSData();
            account.transactions = account.transactions ?? new List<string>();
            return account;
        }

        // What the client loads at start (the account without the server's own bookkeeping).
        public ComplexStartData StartData()
        {
            return new ComplexStartData
            {
                palace = palace,
                rooms = rooms,
                decorations = decorations,
                workbenches = workbenches,
                wallet = wallet,
                walletItems = walletItems,
                missions = missions,
                heroes = heroes,
                visitors = visitors,
                warcamp = warcamp,
                parameters = parameters,
                ads = ads
            };
        }
    }
}
