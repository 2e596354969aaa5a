// Stand-in for Vectrosity (line drawing): a line is an object with a RectTransform and a MeshRenderer holding what is set; nothing is drawn.
using System.Collections.Generic;
using UnityEngine;

namespace Vectrosity
{
    public class VectorLine
    {
        private static Camera _camera3D;

        public VectorLine(string name, List<Vector3> points, float width)
        {
            rectTransform = new GameObject(name, typeof(RectTransform), typeof(MeshRenderer)).GetComponent<RectTransform>();
        }

        public RectTransform rectTransform { get; }

        public int layer
        {
            get { return rectTransform.gameObject.layer; }
            set { rectTransform.gameObject.layer = value; }
        }

        public bool active { get; set; } = true;

        public static void SetCamera3D(Camera camera)
        {
            _camera3D = camera;
        }

        public void Draw3DAuto()
        {
        }

        public static void Destroy(ref VectorLine line)
        {
            if (line != null)
            {
                Object.Destroy(line.rectTransform.gameObject);
            }
            line = null;
        }
    }
}
