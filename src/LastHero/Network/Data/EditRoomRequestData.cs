/*
 * Collects edits to a room's layout into a request. Changes go to a copy of the room, while the
 * original, kept out of JSON, tells whether an item already belonged there. Added or moved
 * decorations go to decorationsUpdated. Removed decorations that were in the original go to
 * decorationsToStorage; ones added during this edit just drop out.
 */
using Network.Data;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace LastHero.Network.Data
{
    public class EditRoomRequestData
    {
        public RoomData room;

        [JsonIgnore]
        private RoomData original;

        public HashSet<string> newDecorationsLayout = new HashSet<string>();
        public Dictionary<string, AbstractRoomItemData> decorationsUpdated = new Dictionary<string, AbstractRoomItemData>();
        public Dictionary<string, AbstractRoomItemData> decorationsToStorage = new Dictionary<string, AbstractRoomItemData>();
        public Dictionary<string, AbstractRoomItemData> workbenchesUpdated = new Dictionary<string, AbstractRoomItemData>();

        public EditRoomRequestData(RoomData original, RoomData copy)
        {
            this.original = original;
            this.room = copy;
            // Aliases the room's decoration set rather than copying it, so the paired Add and
            // Remove calls below act on one set and the second call changes nothing.
            newDecorationsLayout = room.decorations;
        }

        public void ReplaceItem(AbstractRoomItemData aitem)
        {
            // Throws InvalidCastException if the item is not a DecorationItemData.
            var item = (DecorationItemData)aitem;
            room.decorations.Add(item.id);
            newDecorationsLayout.Add(item.id);

            // Placing an original item again cancels any pending move of it to storage.
            if (original.decorations.Contains(item.id))
            {
                decorationsUpdated[item.id] = item;
                decorationsToStorage.Remove(item.id);
            }
            else
            {
                decorationsUpdated[item.id] = item;
            }
        }

        public void RemoveItem(AbstractRoomItemData aitem)
        {
            var item = (DecorationItemData)aitem;
            room.decorations.Remove(item.id);
            newDecorationsLayout.Remove(item.id);

            // Original items go to storage and lose any pending update. Items new to this edit
            // only lose their update, since they never belonged here.
            if (original.decorations.Contains(item.id))
            {
                decorationsToStorage[item.id] = item;
                decorationsUpdated.Remove(item.id);
            }
            else
            {
                decorationsUpdated.Remove(item.id);
            }
        }

        /// <summary>
        /// Either way the workbench is recorded in workbenchesUpdated; newDecorationsLayout is left
        /// untouched.
        /// </summary>
        public void ReplaceWorkbench(AbstractRoomItemData workbench)
        {
            var item = (WorkbenchData)workbench;
            room.workbenches.Add(item.id);

            if (original.workbenches.Contains(item.id))
            {
                workbenchesUpdated[workbench.id] = workbench;
            }
            else
            {
                workbenchesUpdated[workbench.id] = workbench;
            }
        }
    }
}
