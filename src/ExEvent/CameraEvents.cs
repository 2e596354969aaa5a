/*
 * Camera events. A zoom change turns the camera's zoom percent into close, far and enter-room
 * flags by comparing it with midpoints between WorldCamera's zoom anchors. The two auto-anchor
 * events report the room cell or the world point the camera settled on.
 */
using UnityEngine;

namespace ExEvent
{
    public class CameraEvents
    {
        public sealed class OnZoomChanged : BaseEvent
        {
            public bool IsFar { get; private set; }
            public bool IsClose { get; private set; }
            public bool IsCloseEnoughToEnterRoom { get; private set; }

            // percent: 0 at the camera's closest zoom anchor, 1 at its farthest
            public static void Call(float percent)
            {
                // Close means closer than halfway between the TwoRooms and SixRooms anchors, and
                // IsFar is simply its negation. So exactly one of the two flags is true.
                bool isClose = percent < Between(AnchorType.TwoRooms, AnchorType.SixRooms);

                InternalCall(new OnZoomChanged
                {
                    IsFar = !isClose,
                    IsClose = isClose,
                    IsCloseEnoughToEnterRoom = percent < Between(AnchorType.BiggerThanOneRoom, AnchorType.TwoRooms)
                });
            }

            // The zoom percent halfway between two of the camera's anchors.
            private static float Between(AnchorType closer, AnchorType farther)
            {
                WorldCamera camera = Singleton<WorldCamera>.Instance;
                AnchorEntry[] anchors = camera.ZoomAnchors;
                // Averages the orthographic sizes of the two anchors, so sizes 10 and 20 give 15.
                float size = (camera.GetAnchor(closer).AnchorOrtoSize + camera.GetAnchor(farther).AnchorOrtoSize) / 2f;

                // Maps that size onto the span from the first anchor to the last. With a first
                // size of 5 and a last of 25, a size of 15 gives 0.5. ZoomAnchors must hold at
                // least one entry and be ordered closest first. Mathf.InverseLerp clamps the
                // result to 0..1 and returns 0 when both ends are equal.
                return Mathf.InverseLerp(anchors[0].AnchorOrtoSize, anchors[anchors.Length - 1].AnchorOrtoSize, size);
            }
        }

        public sealed class OnFinishCameraAutoAnchorToRoom : BaseEvent
        {
            public IVector2 Room { get; private set; }

            public static void Call(IVector2 room)
            {
                InternalCall(new OnFinishCameraAutoAnchorToRoom { Room = room });
            }
        }

        public sealed class OnFinishCameraAutoAnchor : BaseEvent
        {
            public Vector3 World { get; private set; }

            public static void Call(Vector3 world)
            {
                InternalCall(new OnFinishCameraAutoAnchor { World = world });
            }
        }
    }
}
