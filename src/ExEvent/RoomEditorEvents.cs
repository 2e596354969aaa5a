/*
 * Room editor events. An edit session starts with the RoomData being edited and finishes without
 * data, both through InternalCallAsync. Dragging a decoration raises start and stop events, and
 * removing a draggable from the scene has its own event, all through InternalCall.
 */
using LastHero.Network.Data;

namespace ExEvent
{
    public class RoomEditorEvents
    {
        public sealed class StartEdit : BaseEvent
        {
            /// <summary>
            /// The room data being edited, set once by CallAsync.
            /// </summary>
            public RoomData Room { get; private set; }

            public static void CallAsync(RoomData room)
            {
                InternalCallAsync(new StartEdit { Room = room });
            }
        }

        public sealed class FinishEdit : BaseEvent
        {
            public static void CallAsync()
            {
                InternalCallAsync(new FinishEdit());
            }
        }

        public sealed class DraggableRemovedFromScene : BaseEvent
        {
            public static void Call()
            {
                InternalCall(new DraggableRemovedFromScene());
            }
        }

        public sealed class StartDragItem : BaseEvent
        {
            public static void Call()
            {
                InternalCall(new StartDragItem());
            }
        }

        public sealed class StopDragItem : BaseEvent
        {
            /// <summary>
            /// The dragged decoration at the moment dragging stopped, together with three flags for
            /// what may be done with it next.
            /// </summary>
            public RoomDecoration Decoration { get; private set; }
            public bool CanPlace { get; private set; }
            public bool CanCancel { get; private set; }
            public bool CanStorage { get; private set; }

            /// <summary>
            /// The parameters come in the order canPlace, canStorage, canCancel, while the
            /// initializer lists Place, Cancel, Storage. Each value still reaches its matching
            /// property by name.
            /// </summary>
            public static void Call(RoomDecoration decoration, bool canPlace, bool canStorage, bool canCancel)
            {
                InternalCall(new StopDragItem
                {
                    Decoration = decoration,
                    CanPlace = canPlace,
                    CanCancel = canCancel,
                    CanStorage = canStorage
                });
            }
        }
    }
}
