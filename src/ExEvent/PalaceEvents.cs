/*
 * Palace events. Data updates hand the PalaceData or PalaceConstructorData passed to Call on to
 * handlers. Room clicks come as separate single-click and double-click events, and every event
 * goes through InternalCall.
 */
using LastHero.Network.Data;

namespace ExEvent
{
    public class PalaceEvents
    {
        public sealed class PalaceDataUpdated : BaseEvent
        {
            /// <summary>
            /// The palace data exactly as passed to Call.
            /// </summary>
            public PalaceData Palace { get; private set; }

            public static void Call(PalaceData palace)
            {
                InternalCall(new PalaceDataUpdated { Palace = palace });
            }
        }

        public sealed class PalaceConstructorDataUpdated : BaseEvent
        {
            public PalaceConstructorData Data { get; private set; }

            public static void Call(PalaceConstructorData data)
            {
                InternalCall(new PalaceConstructorDataUpdated { Data = data });
            }
        }

        /// <summary>
        /// OnRoomSingleClicked carries no fields, so only the double-click event tells handlers
        /// which room was clicked.
        /// </summary>
        public sealed class OnRoomSingleClicked : BaseEvent
        {
            public static void Call(RoomBehaviour room)
            {
                InternalCall(new OnRoomSingleClicked());
            }
        }

        public sealed class OnRoomDoubleClicked : BaseEvent
        {
            /// <summary>
            /// The property name is lower case. Handlers read it as room.
            /// </summary>
            public RoomBehaviour room { get; private set; }

            public static void Call(RoomBehaviour room)
            {
                InternalCall(new OnRoomDoubleClicked { room = room });
            }
        }
    }
}
