/*
 * OnReset carries no data, and its Call helper raises it through InternalCall.
 */
namespace ExEvent
{
    public class DebugEvents
    {
        public sealed class OnReset : BaseEvent
        {
            public static void Call()
            {
                InternalCall(new OnReset());
            }
        }
    }
}
