/*
 * Defines world-space touch and gesture events as sealed BaseEvent subclasses nested in one
 * container class. Each event carries its data in properties with private setters, so the only way
 * to fill them is the event's static Call. Call builds the instance with an object initializer and
 * hands it to InternalCall. Raising an event is therefore a single call such as
 * ClickDetected.Call(point).
 */
using UnityEngine;

namespace ExEvent
{
    public class WorldTouchEvents
    {
        /// <summary>
        /// Raised with the world point where a long press begins. StopLongPress carries no data
        /// because it only marks the end.
        /// </summary>
        public sealed class StartLongPress : BaseEvent
        {
            public Vector3 World { get; private set; }

            public static void Call(Vector3 world)
            {
                InternalCall(new StartLongPress { World = world });
            }
        }

        public sealed class StopLongPress : BaseEvent
        {
            public static void Call()
            {
                InternalCall(new StopLongPress());
            }
        }

        /// <summary>
        /// Pairs the world point with the ZoomingDirection at the moment a pinch zoom finishes.
        /// </summary>
        public sealed class MultitouchZoomEnd : BaseEvent
        {
            public Vector3 World { get; private set; }
            public ZoomingDirection ZoomDirection { get; private set; }

            public static void Call(Vector3 world, ZoomingDirection zoomDirection)
            {
                InternalCall(new MultitouchZoomEnd { World = world, ZoomDirection = zoomDirection});
            }
        }

        public sealed class DoubleClickDetected : BaseEvent
        {
            public Vector3 World { get; private set; }

            public static void Call(Vector3 world)
            {
                InternalCall(new DoubleClickDetected { World = world });
            }
        }

        public sealed class ClickDetected : BaseEvent
        {
            public Vector3 World { get; private set; }

            public static void Call(Vector3 world)
            {
                InternalCall(new ClickDetected { World = world });
            }
        }

        /// <summary>
        /// Same payload as ClickDetected but a separate type, so handlers can subscribe to one
        /// without the other.
        /// </summary>
        public sealed class ClickBypassCollidersDetected : BaseEvent
        {
            public Vector3 World { get; private set; }

            public static void Call(Vector3 world)
            {
                InternalCall(new ClickBypassCollidersDetected { World = world });
            }
        }

        public sealed class DragStart : BaseEvent
        {
            public Vector3 World { get; private set; }

            public static void Call(Vector3 world)
            {
                InternalCall(new DragStart { World = world });
            }
        }

        /// <summary>
        /// Besides the end point it reports the camera position, its lead position, the zoom
        /// direction and whether a zoom cooldown is active.
        /// </summary>
        public sealed class DragEnd : BaseEvent
        {
            public Vector3 World { get; private set; }
            public Vector3 CameraPosition { get; private set; }
            public Vector3 CameraLeadPosition { get; private set; }
            public bool IsZoomCooldown { get; private set; }
            public ZoomingDirection ZoomDirection { get; private set; }
            

            /// <summary>
            /// The zoom direction comes before the cooldown flag here, unlike the property order,
            /// so callers must pass them in this order.
            /// </summary>
            public static void Call(Vector3 world, Vector3 cameraPosition, Vector3 cameraLeadPostion, ZoomingDirection zoom, bool zoomCooldown)
            {
                InternalCall(new DragEnd
                {
                    World = world, 
                    CameraPosition = cameraPosition, 
                    CameraLeadPosition = cameraLeadPostion, 
                    IsZoomCooldown = zoomCooldown,
                    ZoomDirection = zoom
                });
            }
        }

        /// <summary>
        /// Carries both ends of one drag step in world coordinates.
        /// </summary>
        public sealed class Drag : BaseEvent
        {
            public Vector3 WorldFrom { get; private set; }
            public Vector3 WorldTo { get; private set; }

            public static void Call(Vector3 worldFrom, Vector3 worldTo)
            {
                InternalCall(new Drag { WorldFrom = worldFrom, WorldTo = worldTo });
            }
        }
    }
}
