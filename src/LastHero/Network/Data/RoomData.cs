/*
 * Describes a room's placement and look, plus the decoration and workbench ids it contains, and
 * the action messages that carry a room with related palace and storage state. The two id sets are
 * skipped by JSON, so the action classes fill them from their own lists through
 * FillInternalProperties. Copy and InternalAddDecorations move the sets between RoomData
 * instances.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace LastHero.Network.Data
{
    [Serializable]
    public class RoomData
    {
        public string id;

        public string resourceId;

        public bool enabled;

        public IVector2 position;

        public string color;

        public string wallpaper;
        public string leftFrame;
        public string rightFrame;

        /// <summary>
        /// All decorations
        /// </summary>
        [JsonIgnore] 
        public HashSet<string> decorations = new HashSet<string>();

        /// <summary>
        /// All workbenches...
        /// </summary>
        [JsonIgnore] 
        public HashSet<string> workbenches = new HashSet<string>();

        /// <summary>
        /// A room counts as unique whenever it has a resourceId; a null resourceId makes it
        /// non-unique.
        /// </summary>
        public bool IsUnique => resourceId != null;

        /// <summary>
        /// The id sets and position get new instances, so later changes to the copy's sets leave
        /// the source room untouched.
        /// </summary>
        public RoomData Copy()
        {
            var decos = new HashSet<string>(decorations);
            var benches = new HashSet<string>(workbenches);
            return new RoomData
            {
                id = id,
                position = new IVector2(position.x, position.y),
                color = color,
                wallpaper = wallpaper,
                leftFrame = leftFrame,
                rightFrame = rightFrame,
                resourceId = resourceId,
                
                decorations = decos,
                workbenches = benches,
                
                enabled = enabled
            };
        }

        public void InternalAddDecoration(string decorationId)
        {
            decorations.Add(decorationId);
        }

        public void InternalAddWorkbench(string workbenchId)
        {
            workbenches.Add(workbenchId);
        }

        /// <summary>
        /// Merges both decoration and workbench ids from oldRoom; ids already present are skipped
        /// by the sets.
        /// </summary>
        public void InternalAddDecorations(RoomData oldRoom)
        {
            foreach (var decorationId in oldRoom.decorations) 
                decorations.Add(decorationId);
            foreach (var workbenchesId in oldRoom.workbenches) 
                workbenches.Add(workbenchesId);
        }
    }
    
    // actions
    public class EditRoomData
    {
        public RoomData room;

        public List<string> decorations;
        public List<string> workbenches;

        public StoragePatchData storage;

        /// <summary>
        /// Pushes the workbench and decoration lists into room's JSON-ignored sets; room and both
        /// lists must be non-null.
        /// </summary>
        public void FillInternalProperties()
        {
            foreach (var workbench in workbenches)
                room.InternalAddWorkbench(workbench);
            foreach (var decoration in decorations)
                room.InternalAddDecoration(decoration);
        }
    }
    
    public class BuyRoomData
    {
        public CurrencyAmount price;
        
        public RoomData room;
        
        public List<string> decorations;

        public StoragePatchData storage;

        public PalaceData palace;

        /// <summary>
        /// Only decorations are copied here, because this message carries no workbench list.
        /// </summary>
        public void FillInternalProperties()
        {
            foreach (var decoration in decorations)
                room.InternalAddDecoration(decoration);
        }
    }

    public class MoveRoomData
    {
        public RoomData updatedRoom;
    }

    public class EnableRoomData
    {
        public RoomData room;
        public PalaceData palace;
    }
}
