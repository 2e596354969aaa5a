/*
 * Loaded carries no data, and its Call helper raises it through InternalCall.
 */
namespace ExEvent
{
    public class IAPManagerEvents
    {
        public sealed class Loaded : BaseEvent
        {
            public static void Call()
            {
                InternalCall(new Loaded());
            }
        }
    }
}
