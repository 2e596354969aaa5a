/*
 * Decoration item; each With method returns a new copy keeping id and resourceId, so the base's
 * id-based Equals still matches the moved copy.
 */
using Network.Data;
using Network.Data.Warcamp;
using Newtonsoft.Json;

namespace LastHero.Network.Data
{
    public class DecorationItemData : AbstractRoomItemData
    {
        [JsonConstructor]
        public DecorationItemData(string id, string roomId, string resourceId, IVector2 position) : base(id, roomId, resourceId, position)
        {
        }

        /// <summary>
        /// Uses a default-constructed IVector2 as the position.
        /// </summary>
        public DecorationItemData(string id, string roomId, string resourceId) : base(id, roomId, resourceId, new IVector2())
        {
        }

        /// <summary>
        /// Keeps the old position but clears roomId, so inStorage becomes true.
        /// </summary>
        public override AbstractRoomItemData WithStorage()
        {
            return new DecorationItemData(id, null, resourceId, position);
        }

        public override AbstractRoomItemData WithRoom(string roomId, IVector2 pos)
        {
            return new DecorationItemData(id, roomId, resourceId, pos);
        }

    }
}
