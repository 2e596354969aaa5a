/*
 * Base for items that sit in a room or in storage. Identity rests only on id: equality and hashing
 * ignore room and position. Moving an item builds a new instance through the subclass's
 * WithStorage or WithRoom.
 */
using System.Runtime.CompilerServices;
using Network.Data;
using Newtonsoft.Json;

namespace LastHero.Network.Data
{
    public abstract class AbstractRoomItemData
    {
        /// <summary>
        /// IsBought returns false for any item whose id equals this constant, compared as a string.
        /// </summary>
        public static readonly string FAKE_ID = "00000000-0000-0000-0000-000000000000";

        public readonly string id;
        public readonly string resourceId;
        public readonly string roomId;

        public readonly IVector2 position;

        /// <summary>
        /// A null roomId means the item is in storage; WithStorage produces exactly such an
        /// instance.
        /// </summary>
        public bool inStorage => roomId == null;

        protected AbstractRoomItemData(string id, string roomId, string resourceId, IVector2 position)
        {
            this.id = id;
            this.roomId = roomId;
            this.resourceId = resourceId;
            this.position = position;
        }

        public abstract AbstractRoomItemData WithStorage();
        public abstract AbstractRoomItemData WithRoom(string roomId, IVector2 pos);

        /// <summary>
        /// Hashes id alone, so it agrees with Equals; a null id hashes to 0.
        /// </summary>
        public override int GetHashCode()
        {
            return id == null ? 0 : id.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }
            if (!(obj is AbstractRoomItemData))
            {
                return false;
            }
            // Two items with the same id are equal even if one is in storage and the other placed.
            return id == ((AbstractRoomItemData)obj).id;
        }

        public bool IsBought()
        {
            return id != FAKE_ID;
        }
    }
}
