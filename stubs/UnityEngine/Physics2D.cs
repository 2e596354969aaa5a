// Stand-in for UnityEngine (engine core): 2D colliders as boxes and Physics2D.Raycast as a point query; LayerMask names of Unity's built-in layers.
using System;

namespace UnityEngine
{
    public class Collider2D : Behaviour
    {
        internal virtual bool ContainsPoint(Vector2 point)
        {
            return false;
        }
    }

    public sealed class BoxCollider2D : Collider2D
    {
        private Vector2 _offset;
        private Vector2 _size = new Vector2(1f, 1f);

        public Vector2 offset
        {
            get { return _offset; }
            set { _offset = value; }
        }

        public Vector2 size
        {
            get { return _size; }
            set { _size = value; }
        }

        internal override bool ContainsPoint(Vector2 point)
        {
            var scale = transform.lossyScale;
            var center = transform.TransformPoint(_offset);
            float halfWidth = Math.Abs(_size.x * scale.x) * 0.5f;
            float halfHeight = Math.Abs(_size.y * scale.y) * 0.5f;
            // The box stays axis-aligned here and ignores the transform's rotation, unlike Unity,
            // whose box collider turns with its transform.
            return Math.Abs(point.x - center.x) <= halfWidth && Math.Abs(point.y - center.y) <= halfHeight;
        }
    }

    public struct RaycastHit2D
    {
        private Collider2D _collider;

        internal RaycastHit2D(Collider2D collider)
        {
            _collider = collider;
        }

        public Collider2D collider
        {
            get { return _collider; }
        }
    }

    public static class Physics2D
    {
        // The collider under the origin (the direction is not followed): the nearest to the camera (lowest z), else the last created.
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction)
        {
            Collider2D best = null;
            float bestZ = float.MaxValue;
            foreach (var found in Engine.FindObjects(typeof(Collider2D)))
            {
                var collider = (Collider2D)found;
                if (!collider.enabled || !collider.ContainsPoint(origin))
                {
                    continue;
                }
                float z = collider.transform.position.z;
                if (z <= bestZ)
                {
                    best = collider;
                    bestZ = z;
                }
            }
            return new RaycastHit2D(best);
        }
    }

    public struct LayerMask
    {
        private static readonly string[] BuiltInLayers = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI" };

        public static int NameToLayer(string layerName)
        {
            // Only the built-in layer names are known here, so a layer the project defines gives
            // -1, unlike Unity; the empty-string check stops "" from matching the unnamed slot.
            return string.IsNullOrEmpty(layerName) ? -1 : Array.IndexOf(BuiltInLayers, layerName);
        }
    }
}
