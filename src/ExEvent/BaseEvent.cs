/*
 * Static helpers that hand an event to the dispatcher singleton, either through Call or through
 * CallAsync.
 */
namespace ExEvent
{
    public abstract class BaseEvent
    {
        public static void InternalCall(BaseEvent e)
        {
            EventDispatcher.Instance.Call(e, false);
        }

        public static void InternalCallAsync(BaseEvent e)
        {
            EventDispatcher.Instance.CallAsync(e);
        }
    }
}
