/*
 * Raised when an item is chosen from storage. IsWorkbench stays false unless the caller passes
 * true.
 */
using LastHero.Network.Data;

namespace ExEvent
{
    public class StorageEvents
    {
        public sealed class ItemChoosed : BaseEvent
        {
            public AbstractRoomItemData Item { get; private set; }
            public bool IsWorkbench { get; private set; }

            public static void Call(AbstractRoomItemData item, bool isWorkbench = false)
            {
                InternalCall(new ItemChoosed { Item = item, IsWorkbench = isWorkbench });
            }
        }
    }
}
