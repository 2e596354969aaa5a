/*
 * Palace editor events. Starting and finishing an edit session and selecting a room are raised
 * through InternalCallAsync. Layout changes, room moves and the finished palace build go through
 * InternalCall.
 */
using LastHero.Network.Data;

namespace ExEvent
{
    public class PalaceEditorEvents
    {
        /// <summary>
        /// A separate type from RoomEditorEvents.StartEdit, so handlers of the palace editor and of
        /// the room editor do not cross.
        /// </summary>
        public sealed class StartEdit : BaseEvent
        {
            public static void CallAsync()
            {
                InternalCallAsync(new StartEdit());
            }
        }

        public sealed class FinishEdit : BaseEvent
        {
            public static void CallAsync()
            {
                InternalCallAsync(new FinishEdit());
            }
        }

        public sealed class SelectRoom : BaseEvent
        {
            /// <summary>
            /// The grid cell of the selected room; the room object itself is not carried.
            /// </summary>
            public IVector2 RoomCell { get; private set; }

            public static void CallAsync(IVector2 roomCell)
            {
                InternalCallAsync(new SelectRoom { RoomCell = roomCell });
            }
        }

        public sealed class LayoutChanged : BaseEvent
        {
            public static void Call()
            {
                InternalCall(new LayoutChanged());
            }
        }

        /// <summary>
        /// RoomMoved carries no fields, so handlers learn only that a move happened.
        /// </summary>
        public sealed class RoomMoved : BaseEvent
        {
            public static void Call(RoomData oldData, RoomData newData)
            {
                InternalCall(new RoomMoved());
            }
        }

        /// <summary>
        /// PalaceBuilded carries no data and is raised through InternalCall.
        /// </summary>
        public sealed class PalaceBuilded : BaseEvent
        {
            public static void Call()
            {
                InternalCall(new PalaceBuilded());
            }
        }
    }
}
