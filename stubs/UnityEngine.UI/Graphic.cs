// Stand-in for UnityEngine.UI graphics: Graphic, Image and Text hold what is set; nothing is drawn.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public abstract class Graphic : UIBehaviour
    {
        private static Material s_DefaultMaterial;

        [SerializeField] private Color m_Color = Color.white;
        [SerializeField] private Material m_Material;

        public Color color
        {
            get { return m_Color; }
            set { m_Color = value; }
        }

        // The material set, else the shared default one (as Unity's default UI material).
        public Material material
        {
            get
            {
                if (m_Material != null)
                {
                    return m_Material;
                }

                if (s_DefaultMaterial == null)
                {
                    s_DefaultMaterial = new Material();
                }

                return s_DefaultMaterial;
            }
            set { m_Material = value; }
        }

        public RectTransform rectTransform
        {
            get { return GetComponent<RectTransform>(); }
        }

        // Never called: nothing builds meshes here.
        protected virtual void OnPopulateMesh(VertexHelper vh)
        {
        }
    }

    // The mesh a graphic would fill: holds nothing.
    public class VertexHelper
    {
        public void Clear()
        {
        }
    }

    public abstract class MaskableGraphic : Graphic
    {
    }

    public class Image : MaskableGraphic
    {
        [SerializeField] private Sprite m_Sprite;
        [SerializeField] private float m_FillAmount = 1f;

        public Sprite sprite
        {
            get { return m_Sprite; }
            set { m_Sprite = value; }
        }

        public float fillAmount
        {
            get { return m_FillAmount; }
            set { m_FillAmount = Mathf.Clamp01(value); }
        }
    }

    public class Text : MaskableGraphic
    {
        [SerializeField] private string m_Text = string.Empty;

        public string text
        {
            get { return m_Text; }
            set { m_Text = value; }
        }
    }
}
