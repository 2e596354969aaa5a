/*
 * Account sign-in events. Authorized has a Call helper that raises it through InternalCall.
 * GameCenterAuthError has no helper in this file.
 */
namespace ExEvent
{
    public class AccountManagerEvents
    {
        public sealed class Authorized : BaseEvent
        {
            public static void Call()
            {
                InternalCall(new Authorized());
            }
        }

        public sealed class GameCenterAuthError : BaseEvent
        {
        }
    }
}
