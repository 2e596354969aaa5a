// Stand-in for UnityEngine (rendering): renderers, sprites, textures and materials hold what is set; nothing is drawn.
namespace UnityEngine
{
    public class Renderer : Component
    {
        private bool m_Enabled = true;

        public bool enabled
        {
            get { return m_Enabled; }
            set { m_Enabled = value; }
        }

        public int sortingOrder { get; set; }
        public int sortingLayerID { get; set; }
        public Material material { get; set; }
        public Bounds bounds { get; set; }
        public Rendering.ShadowCastingMode shadowCastingMode { get; set; }
        public bool receiveShadows { get; set; }
        public Rendering.LightProbeUsage lightProbeUsage { get; set; }
        public Rendering.ReflectionProbeUsage reflectionProbeUsage { get; set; }
    }

    public sealed class SpriteRenderer : Renderer
    {
        private Color m_Color = Color.white;

        public Sprite sprite { get; set; }

        public Color color
        {
            get { return m_Color; }
            set { m_Color = value; }
        }

        public bool flipX { get; set; }
        public SpriteDrawMode drawMode { get; set; }
        public SpriteTileMode tileMode { get; set; }
        public float adaptiveModeThreshold { get; set; }
        public Vector2 size { get; set; }
    }

    public class MeshRenderer : Renderer
    {
    }

    public sealed class SpriteMask : Renderer
    {
        public int backSortingOrder { get; set; }
        public int frontSortingOrder { get; set; }
    }

    public enum SpriteDrawMode
    {
        Simple,
        Tiled
    }

    public enum SpriteTileMode
    {
        Adaptive
    }

    // Blank placeholder art.
    public sealed class Sprite : Object
    {
        public Bounds bounds
        {
            // Every sprite gives the same 1 by 1 box at the origin, unlike Unity, where the bounds
            // follow the sprite's own size in units.
            get { return new Bounds(Vector3.zero, new Vector3(1f, 1f, 0f)); }
        }
    }

    public class Texture : Object
    {
    }

    public sealed class Texture2D : Texture
    {
        /// <summary>
        /// Size, format and the mipmap flag are dropped here, and SetPixel and Apply store nothing,
        /// unlike Unity, which keeps the pixels.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
        }

        public void SetPixel(int x, int y, Color color)
        {
        }

        public void Apply()
        {
        }
    }

    public enum TextureFormat
    {
        RGBA32
    }

    public class Material : Object
    {
        private Color m_Color = Color.white;

        public Color color
        {
            get { return m_Color; }
            set { m_Color = value; }
        }

        /// <summary>
        /// SetInt and SetTexture ignore their arguments here, unlike Unity, where the material
        /// keeps each value for its shader.
        /// </summary>
        public void SetInt(string name, int value)
        {
        }

        public void SetTexture(string name, Texture value)
        {
        }
    }
}

namespace UnityEngine.Rendering
{
    public sealed class SortingGroup : Behaviour
    {
        public int sortingOrder { get; set; }
    }

    public enum ShadowCastingMode
    {
        Off
    }

    public enum LightProbeUsage
    {
        Off
    }

    public enum ReflectionProbeUsage
    {
        Off
    }
}
