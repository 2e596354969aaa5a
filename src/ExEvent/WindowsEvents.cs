/*
 * Window lifecycle events in four stages (opening, opened, start closing and closed), each naming
 * its WindowType. All are raised through InternalCall.
 */
namespace ExEvent
{
    public class WindowsEvents
    {
        public sealed class WindowIsOpening : BaseEvent
        {
            public WindowType Type { get; private set; }
            public bool BlockWorldCamera { get; private set; }
            /// <summary>
            /// BlockWorldCamera and IsLowPass both default to false when the caller leaves them
            /// out.
            /// </summary>
            public bool IsLowPass { get; private set; }

            public static void Call(WindowType type, bool blockWorldCamera = false, bool isLowPass = false)
            {
                InternalCall(new WindowIsOpening { Type = type, BlockWorldCamera = blockWorldCamera, IsLowPass = isLowPass });
            }
        }

        public sealed class WindowIsOpened : BaseEvent
        {
            public WindowType Type { get; private set; }

            public static void Call(WindowType type)
            {
                InternalCall(new WindowIsOpened { Type = type });
            }
        }

        public sealed class WindowStartClosing : BaseEvent
        {
            /// <summary>
            /// WindowStartClosing holds only the window type.
            /// </summary>
            public WindowType Type { get; private set; }

            public static void Call(WindowType type, bool blockWorldCamera)
            {
                InternalCall(new WindowStartClosing { Type = type });
            }
        }

        public sealed class WindowIsClosed : BaseEvent
        {
            public WindowType Type { get; private set; }
            /// <summary>
            /// Of the two closing events, only WindowIsClosed carries BlockWorldCamera, and it
            /// defaults to false.
            /// </summary>
            public bool BlockWorldCamera { get; private set; }

            public static void Call(WindowType type, bool blockWorldCamera = false)
            {
                InternalCall(new WindowIsClosed { Type = type, BlockWorldCamera = blockWorldCamera });
            }
        }
    }
}
