// Stand-in for UnityEngine (engine core): an orthographic Camera at its transform's position, looking along +z without rotation, filling the screen.
namespace UnityEngine
{
    public sealed class Camera : Behaviour
    {
        private float _orthographicSize = 5f;

        public float orthographicSize
        {
            get { return _orthographicSize; }
            set { _orthographicSize = value; }
        }

        public int pixelWidth
        {
            get { return Screen.width; }
        }

        public int pixelHeight
        {
            get { return Screen.height; }
        }

        private float HalfWidth
        {
            get { return _orthographicSize * pixelWidth / pixelHeight; }
        }

        /// <summary>
        /// This method and WorldToViewportPoint ignore the transform's rotation, unlike Unity,
        /// which maps points through the camera's rotated view.
        /// </summary>
        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            var eye = transform.position;
            return new Vector3(
                eye.x + (position.x / pixelWidth * 2f - 1f) * HalfWidth,
                eye.y + (position.y / pixelHeight * 2f - 1f) * _orthographicSize,
                eye.z + position.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            var viewport = WorldToViewportPoint(position);
            return new Vector3(viewport.x * pixelWidth, viewport.y * pixelHeight, viewport.z);
        }

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            var eye = transform.position;
            return new Vector3(
                ((position.x - eye.x) / HalfWidth + 1f) * 0.5f,
                ((position.y - eye.y) / _orthographicSize + 1f) * 0.5f,
                position.z - eye.z);
        }
    }
}
