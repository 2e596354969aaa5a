/*
 * Holds the whole start state received at once: palace, rooms, placed items, wallet, missions,
 * heroes, visitors, warcamp, parameters and ads. FillInternalProperties then links each decoration
 * and workbench to its room by id. It reads rooms, decorations and workbenches, so those lists
 * must be set before it is called.
 */
using System.Collections.Generic;
using Network.Data;
using Network.Data.Map;
using Network.Data.Warcamp;
using UnityEngine;
using UnityEngine.Rendering;

namespace LastHero.Network.Data
{
    public class ComplexStartData
    {
        public PalaceData palace;
        public List<RoomData> rooms;
        public List<DecorationItemData> decorations;
        public List<WorkbenchData> workbenches;
        public List<CurrencyAmount> wallet;
        public List<ItemData> walletItems;
        public List<MissionData> missions;
        public List<HeroData> heroes;
        public List<VisitorData> visitors;
        public List<WarcampPartData> warcamp;

        public Dictionary<string, string> parameters;

        public ADSData ads;

        /// <summary>
        /// Builds an id-to-room map, then hands each placed item's id to its room. Items with a
        /// null roomId are in storage and skipped. An item naming an unknown room is logged and
        /// skipped, not fatal.
        /// </summary>
        public void FillInternalProperties()
        {
            var roomMap = new Dictionary<string, RoomData>();

            foreach (var room in rooms)
            {
                // Dictionary.Add throws on a duplicate room id, which stops the whole pass.
                roomMap.Add(room.id, room);
            }

            foreach (var decor in decorations)
            {
                if (decor.roomId != null)
                {
                    var roomref = roomMap.GetOrDefault(decor.roomId);
                    if (roomref == null)
                    {
                        UnityEngine.Debug.LogError("Error: room not found in map");
                        continue;
                    }

                    roomref.InternalAddDecoration(decor.id);
                }
            }

            foreach (var bench in workbenches)
            {
                if (bench.roomId != null)
                {
                    var roomref = roomMap.GetOrDefault(bench.roomId);
                    if (roomref == null)
                    {
                        UnityEngine.Debug.LogError("Error: room not found in map");
                        continue;
                    }

                    roomref.InternalAddWorkbench(bench.id);
                }
            }
        }
    }
}
