// Stand-in for the Unity engine: rendering state without drawing (Renderer, SpriteRenderer, Sprite, SpriteMask, Texture, Texture2D).
using System;

namespace UnityEngine
{
    public enum SpriteMaskInteraction { None = 0, VisibleInsideMask = 1, VisibleOutsideMask = 2 }
    public enum SpriteDrawMode { Simple = 0 }

    public class Texture : Object
    {
        [SerializeField] int m_Width, m_Height;
        protected Texture() { }
        public virtual int width { get => m_Width; set => m_Width = value; }
        public virtual int height { get => m_Height; set => m_Height = value; }
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
    }

    /// <summary>A blank placeholder sprite: a name, a size in pixels and pixels per unit, a pivot and a border.</summary>
    public sealed class Sprite : Object
    {
        Texture2D m_Texture;
        Rect m_Rect;
        Vector2 m_Pivot;          // in pixels, from the rect's bottom-left corner (as Unity reports it)
        float m_PixelsPerUnit = 100f;
        Vector4 m_Border;          // left, bottom, right, top in pixels

        Sprite() { }

        public Rect rect => m_Rect;
        public Vector4 border => m_Border;

        /// <summary>Local bounds in world units: the rect's size over pixels per unit, placed by the pivot (z size 0.2 as Unity's).</summary>
        public Bounds bounds
        {
            get
            {
                var size = new Vector3(m_Rect.width / m_PixelsPerUnit, m_Rect.height / m_PixelsPerUnit, 0.2f);
                var center = new Vector3((m_Rect.width / 2f - m_Pivot.x) / m_PixelsPerUnit, (m_Rect.height / 2f - m_Pivot.y) / m_PixelsPerUnit, 0f);
                return new Bounds(center, size);
            }
        }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType, Vector4 border)
        {
            if (pixelsPerUnit <= 0f) throw new ArgumentException("pixelsPerUnit must be positive", nameof(pixelsPerUnit));
            return new Sprite
            {
                name = texture != null ? texture.name : "",
                m_Texture = texture, m_Rect = rect, m_PixelsPerUnit = pixelsPerUnit, m_Border = border,
                m_Pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height),
            };
        }

        /// <summary>Stand-in only: a blank sprite of width x height world units, pivot at its centre.</summary>
        public static Sprite Create(string name, float width, float height, float pixelsPerUnit = 100f, Vector4 border = default)
        {
            int w = Math.Max(1, (int)Math.Round(width * pixelsPerUnit)), h = Math.Max(1, (int)Math.Round(height * pixelsPerUnit));
            var tex = new Texture2D(w, h) { name = name };
            var s = Create(tex, new Rect(0f, 0f, width * pixelsPerUnit, height * pixelsPerUnit), new Vector2(0.5f, 0.5f), pixelsPerUnit, 0, SpriteMeshType.Tight, border);
            s.name = name;
            return s;
        }
    }

    public enum SpriteMeshType { Tight = 1 }

    public class Renderer : Component
    {
        [SerializeField] bool m_Enabled = true;
        [SerializeField] string m_SortingLayerName = "Default";
        [SerializeField] int m_SortingOrder;

        public bool enabled { get => m_Enabled; set => m_Enabled = value; }
        public string sortingLayerName { get => m_SortingLayerName; set => m_SortingLayerName = value ?? "Default"; }
        public int sortingOrder { get => m_SortingOrder; set => m_SortingOrder = value; }

        /// <summary>World axis-aligned bounds; a plain Renderer has none (a point at its position).</summary>
        public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);

        protected virtual bool HasContent => true;

        /// <summary>Enabled, active in the hierarchy, and its bounds overlap Camera.main's orthographic view.</summary>
        public bool isVisible
        {
            get
            {
                if (!m_Enabled || !HasContent || gameObject == null || !gameObject.activeInHierarchy) return false;
                Camera cam = Camera.main;
                if (cam == null) return false;
                Vector3 c = cam.transform.position;
                float hh = cam.orthographicSize, hw = hh * cam.aspect;
                Bounds b = bounds;
                Vector3 mn = b.min, mx = b.max;
                return mn.x <= c.x + hw && mx.x >= c.x - hw && mn.y <= c.y + hh && mx.y >= c.y - hh;
            }
        }
    }

    public sealed class SpriteRenderer : Renderer
    {
        [SerializeField] Sprite m_Sprite;
        [SerializeField] Color m_Color = Color.white;
        [SerializeField] bool m_FlipX, m_FlipY;
        [SerializeField] SpriteMaskInteraction m_MaskInteraction;
        [SerializeField] SpriteDrawMode m_DrawMode;
        [SerializeField] Vector2 m_Size;
        [SerializeField] bool m_SizeSet;

        public Sprite sprite { get => m_Sprite; set => m_Sprite = value; }
        public Color color { get => m_Color; set => m_Color = value; }
        public bool flipX { get => m_FlipX; set => m_FlipX = value; }
        public SpriteMaskInteraction maskInteraction { get => m_MaskInteraction; set => m_MaskInteraction = value; }

        /// <summary>The drawn size (used by Sliced/Tiled draw modes); the sprite's size until set.</summary>
        public Vector2 size
        {
            get => m_SizeSet || m_Sprite == null ? m_Size : (Vector2)m_Sprite.bounds.size;
            set { m_Size = value; m_SizeSet = true; }
        }

        protected override bool HasContent => m_Sprite != null;

        /// <summary>World AABB: the sprite's local bounds scaled by lossyScale, around transform.position (rotation ignored).</summary>
        public override Bounds bounds
        {
            get
            {
                Vector3 pos = transform.position;
                if (m_Sprite == null) return new Bounds(pos, Vector3.zero);
                Vector3 s = transform.lossyScale;
                Bounds local = m_Sprite.bounds;
                Vector3 localSize = local.size;
                if (m_DrawMode != SpriteDrawMode.Simple) { Vector2 sz = size; localSize = new Vector3(sz.x, sz.y, localSize.z); }
                Vector3 lc = local.center;
                if (m_FlipX) lc.x = -lc.x;
                if (m_FlipY) lc.y = -lc.y;
                return new Bounds(pos + Vector3.Scale(lc, s),
                    new Vector3(localSize.x * Math.Abs(s.x), localSize.y * Math.Abs(s.y), localSize.z * Math.Abs(s.z)));
            }
        }
    }

    /// <summary>In Unity a Renderer; here a Behaviour as the project uses it (enabled, sprite).</summary>
    public sealed class SpriteMask : Behaviour
    {
    }
}
