/*
 * Synced<T> is a separate closed type for each resource type T, and the dispatcher matches events
 * by their exact type. So each database type has its own handlers.
 */
namespace ExEvent
{
    public class DatabaseManagerEvents
    {
        public sealed class Synced<T> : BaseEvent
        {
            public static void Call(ResourceDatabase<T> database)
            {
                InternalCall(new Synced<T>());
            }
        }
    }
}
