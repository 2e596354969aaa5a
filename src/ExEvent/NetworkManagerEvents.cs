/*
 * Network outcomes as events. Request, connection, auth and token errors are raised through
 * InternalCallAsync. Maintenance, update-required, authorization and load notices go through
 * InternalCall. Only RequestError carries fields, and the other events tell handlers just which
 * case occurred.
 */
namespace ExEvent
{
    public class NetworkManagerEvents
    {
        public sealed class RequestError : BaseEvent
        {
            /// <summary>
            /// HttpCode and ErrorCode are stored separately, exactly as given, together with the
            /// message text.
            /// </summary>
            public int HttpCode { get; private set; }
            public int ErrorCode { get; private set; }
            public string Message { get; private set; }

            public static void CallAsync(int httpCode, int errorCode, string message)
            {
                InternalCallAsync(new RequestError { HttpCode = httpCode, ErrorCode = errorCode, Message = message });
            }
        }

        public sealed class ConnectionError : BaseEvent
        {
            public static void CallAsync(int code, string message)
            {
                InternalCallAsync(new ConnectionError());
            }
        }

        /// <summary>
        /// MaintenanceError and UpdateRequiredError use InternalCall, unlike the asynchronous error
        /// events above them.
        /// </summary>
        public sealed class MaintenanceError : BaseEvent
        {
            public static void Call()
            {
                InternalCall(new MaintenanceError());
            }
        }

        public sealed class UpdateRequiredError : BaseEvent
        {
            public static void Call()
            {
                InternalCall(new UpdateRequiredError());
            }
        }

        public sealed class AuthError : BaseEvent
        {
            public static void CallAsync(int httpCode, int errorCode, string message)
            {
                InternalCallAsync(new AuthError());
            }
        }

        public sealed class TokenError : BaseEvent
        {
            public static void CallAsync()
            {
                InternalCallAsync(new TokenError());
            }
        }

        /// <summary>
        /// This Authorized is a different type from AccountManagerEvents.Authorized. Because events
        /// are told apart by their type, each has its own handlers.
        /// </summary>
        public sealed class Authorized : BaseEvent
        {
            public static void Call()
            {
                InternalCall(new Authorized());
            }
        }

        public sealed class Loaded : BaseEvent
        {
            public static void Call()
            {
                InternalCall(new Loaded());
            }
        }

        /// <summary>
        /// LoadedLate is a separate type from Loaded, so a handler of one does not receive the
        /// other.
        /// </summary>
        public sealed class LoadedLate : BaseEvent
        {
            public static void Call()
            {
                InternalCall(new LoadedLate());
            }
        }
    }
}
