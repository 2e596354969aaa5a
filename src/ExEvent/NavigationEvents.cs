/*
 * Room navigation events: entering and exiting a room, the intent to edit a room, and the intent
 * to zoom to a point. Every one is raised through InternalCallAsync by its CallAsync helper.
 */
using UnityEngine;

namespace ExEvent
{
    public class NavigationEvents
    {
        public sealed class EnterRoom : BaseEvent
        {
            /// <summary>
            /// The room that was entered, as passed to CallAsync.
            /// </summary>
            public RoomBehaviour Room { get; private set; }

            public static void CallAsync(RoomBehaviour room)
            {
                InternalCallAsync(new EnterRoom { Room = room });
            }
        }

        public sealed class ExitRoom : BaseEvent
        {
            public static void CallAsync(RoomBehaviour room)
            {
                InternalCallAsync(new ExitRoom());
            }
        }

        public sealed class IntentEditRoom : BaseEvent
        {
            public Vector3 World { get; private set; }
            /// <summary>
            /// World is a Vector3 copied from the room's position when CallAsync runs, so later
            /// movement of the room does not change it.
            /// </summary>
            public IVector2 Cell { get; private set; }

            public static void CallAsync(RoomBehaviour room)
            {
                // room must not be null, because its transform and Cell are read here.
                InternalCallAsync(new IntentEditRoom { World = room.transform.position, Cell = room.Cell });
            }
        }

        public sealed class IntentZoomToPoint : BaseEvent
        {
            public Vector3 World { get; private set; }
            public AnchorType Anchor { get; private set; }
            /// <summary>
            /// Defaults to false when the caller leaves out the third argument.
            /// </summary>
            public bool DontZoomout { get; private set; }

            public static void CallAsync(Vector3 world, AnchorType anchor, bool dontZoomout = false)
            {
                InternalCallAsync(new IntentZoomToPoint { World = world, Anchor = anchor, DontZoomout = dontZoomout });
            }
        }
    }
}
