// Stand-in for the Unity engine's 2D rendering types (Renderer, SpriteRenderer, Sprite, textures, Material, Shader, LineRenderer, SortingLayer, Gizmos): they hold the values the code sets and reads back and draw nothing; textures keep real pixels.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum SpriteMaskInteraction { None, VisibleInsideMask, VisibleOutsideMask }
    public enum SpriteSortPoint { Center, Pivot }
    public enum FilterMode { Point, Bilinear, Trilinear }
    public enum TextureFormat { RGBA32 = 4, ARGB32 = 5, RGBAHalf = 17 }
    public enum RenderTextureFormat { ARGB32 = 0 }
    public enum RenderTextureReadWrite { Default, Linear, sRGB }

    public static class SortingLayer
    {
        static readonly List<string> names = new List<string> { "Default" };

        // Ids are handed out in the order names are first asked for; "Default" is 0.
        public static int NameToID(string name)
        {
            int i = names.IndexOf(name);
            if (i < 0) { names.Add(name); i = names.Count - 1; }
            return i;
        }

        internal static string IDToName(int id) => id >= 0 && id < names.Count ? names[id] : "";
    }

    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;
        public int sortingLayerID { get; set; }
        public int sortingOrder { get; set; }
        public Material sharedMaterial { get; set; }
        /// <summary>
        /// Reading material returns the shared material itself here; in Unity it makes and keeps a
        /// copy for this renderer, so changes to it don't reach other renderers.
        /// </summary>
        public Material material { get => sharedMaterial; set => sharedMaterial = value; }

        public virtual Bounds localBounds => default;

        // The local bounds taken through the transform's position and scale (2D: no rotation).
        public Bounds bounds
        {
            get
            {
                Bounds b = localBounds;
                Vector3 s = transform.lossyScale;
                Vector3 c = b.center, e = b.size;
                return new Bounds(transform.position + new Vector3(c.x * s.x, c.y * s.y, c.z * s.z),
                    new Vector3(Mathf.Abs(e.x * s.x), Mathf.Abs(e.y * s.y), Mathf.Abs(e.z * s.z)));
            }
        }

        public Matrix4x4 worldToLocalMatrix => Matrix4x4.TRS(transform.position, transform.rotation, transform.lossyScale).inverse;
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
        public bool flipX { get; set; }
        public bool flipY { get; set; }
        public SpriteMaskInteraction maskInteraction { get; set; }
        public SpriteSortPoint spriteSortPoint { get; set; }
        public Vector2 size { get; set; }

        public override Bounds localBounds => sprite ? sprite.bounds : default;
    }

    public class SpriteMask : Renderer
    {
        public Sprite sprite { get; set; }
    }

    public class LineRenderer : Renderer
    {
        readonly List<Vector3> positions = new List<Vector3>();

        public Color startColor { get; set; } = Color.white;
        public Color endColor { get; set; } = Color.white;
        public float startWidth { get; set; } = 1f;
        public float endWidth { get; set; } = 1f;
        public int numCornerVertices { get; set; }

        public int positionCount
        {
            get => positions.Count;
            set
            {
                while (positions.Count > value) positions.RemoveAt(positions.Count - 1);
                while (positions.Count < value) positions.Add(Vector3.zero);
            }
        }

        public void SetPosition(int index, Vector3 position) => positions[index] = position;

        public void SetPositions(Vector3[] newPositions)
        {
            for (int i = 0; i < newPositions.Length && i < positions.Count; i++) positions[i] = newPositions[i];
        }

        // The box around the line's points.
        public override Bounds localBounds
        {
            get
            {
                if (positions.Count == 0) return default;
                Vector3 min = positions[0], max = positions[0];
                foreach (Vector3 p in positions)
                {
                    min = new Vector3(Mathf.Min(min.x, p.x), Mathf.Min(min.y, p.y), Mathf.Min(min.z, p.z));
                    max = new Vector3(Mathf.Max(max.x, p.x), Mathf.Max(max.y, p.y), Mathf.Max(max.z, p.z));
                }
                return new Bounds((min + max) * 0.5f, max - min);
            }
        }
    }

    public class Sprite : Object
    {
        Texture2D m_Texture;

        // rect and pivot are in pixels, as in Unity.
        public Rect rect { get; set; }
        public Vector2 pivot { get; set; }
        public float pixelsPerUnit { get; set; } = 100f;
        public Rect textureRect => rect;

        // A sprite without art has a blank texture of its own size.
        public Texture2D texture
        {
            get => m_Texture ??= new Texture2D((int)rect.width, (int)rect.height, TextureFormat.RGBA32, false);
            set => m_Texture = value;
        }

        public Bounds bounds
        {
            get
            {
                Vector2 size = rect.size / pixelsPerUnit;
                Vector2 center = (rect.size * 0.5f - pivot) / pixelsPerUnit;
                return new Bounds(center, size);
            }
        }
    }

    public class Texture : Object
    {
        // Pixels row by row from the bottom, as Unity's GetPixels returns them.
        internal Color[] pixels = new Color[0];

        public int width { get; protected set; }
        public int height { get; protected set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;

        protected void Allocate(int w, int h)
        {
            width = w; height = h;
            pixels = new Color[Math.Max(0, w) * Math.Max(0, h)];
        }
    }

    public class Texture2D : Texture
    {
        public Texture2D() { }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) => Allocate(width, height);

        /// <summary>
        /// Coordinates outside the texture are always clamped here, while Unity clamps or repeats
        /// them according to the texture's wrap mode.
        /// </summary>
        public Color GetPixel(int x, int y)
        {
            if (pixels.Length == 0) return default;
            x = Mathf.Clamp(x, 0, width - 1);
            y = Mathf.Clamp(y, 0, height - 1);
            return pixels[y * width + x];
        }

        public void SetPixel(int x, int y, Color color)
        {
            if (x < 0 || y < 0 || x >= width || y >= height) return;
            pixels[y * width + x] = color;
        }

        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
        {
            if (x < 0 || y < 0 || blockWidth < 0 || blockHeight < 0 || x + blockWidth > width || y + blockHeight > height)
                throw new ArgumentException("Texture rectangle is out of bounds");
            var block = new Color[blockWidth * blockHeight];
            for (int j = 0; j < blockHeight; j++)
                Array.Copy(pixels, (y + j) * width + x, block, j * blockWidth, blockWidth);
            return block;
        }

        // Copies from RenderTexture.active into this texture at (destX, destY).
        public void ReadPixels(Rect source, int destX, int destY)
        {
            RenderTexture src = RenderTexture.active;
            if (src == null) return;
            int sx = (int)source.x, sy = (int)source.y;
            for (int j = 0; j < (int)source.height; j++)
                for (int i = 0; i < (int)source.width; i++)
                    if (sx + i < src.width && sy + j < src.height)
                        SetPixel(destX + i, destY + j, src.pixels[(sy + j) * src.width + sx + i]);
        }

        /// <summary>
        /// Does nothing in this stub, because SetPixel already writes the pixels that later reads
        /// see; in Unity it uploads the changes to the GPU.
        /// </summary>
        public void Apply() { }
    }

    public class RenderTexture : Texture
    {
        public static RenderTexture active { get; set; }

        /// <summary>
        /// Always makes a new texture, and ReleaseTemporary does nothing, while Unity reuses
        /// textures from a pool of temporaries.
        /// </summary>
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format, RenderTextureReadWrite readWrite)
        {
            var rt = new RenderTexture();
            rt.Allocate(width, height);
            return rt;
        }

        public static void ReleaseTemporary(RenderTexture temp) { }
    }

    public static class Graphics
    {
        // Copies the source's pixels into the target, scaled to its size by nearest pixel.
        public static void Blit(Texture source, RenderTexture dest)
        {
            if (source == null || dest == null || source.width == 0 || source.height == 0) return;
            for (int y = 0; y < dest.height; y++)
                for (int x = 0; x < dest.width; x++)
                    dest.pixels[y * dest.width + x] = source.pixels[(y * source.height / dest.height) * source.width + x * source.width / dest.width];
        }
    }

    public class Shader : Object
    {
        static readonly Dictionary<string, int> ids = new Dictionary<string, int>();
        static readonly Dictionary<int, object> globals = new Dictionary<int, object>();

        public static int PropertyToID(string name)
        {
            if (!ids.TryGetValue(name, out int id)) ids[name] = id = ids.Count + 1;
            return id;
        }

        /// <summary>
        /// Always returns a new shader with this name, where Unity returns null for a shader it
        /// can't find.
        /// </summary>
        public static Shader Find(string name) => new Shader { name = name };

        public static void SetGlobalTexture(string name, Texture value) => globals[PropertyToID(name)] = value;
    }

    public class Material : Object
    {
        readonly Dictionary<int, object> values = new Dictionary<int, object>();

        public Shader shader { get; set; }
        public Vector2 mainTextureOffset { get; set; }
        public Vector2 mainTextureScale { get; set; } = Vector2.one;

        public Material() { }
        public Material(Shader shader) { this.shader = shader; }
        public Material(Material source)
        {
            shader = source.shader;
            mainTextureOffset = source.mainTextureOffset;
            mainTextureScale = source.mainTextureScale;
            foreach (var kv in source.values) values[kv.Key] = kv.Value;
            name = source.name;
        }

        public void SetFloat(string name, float value) => values[Shader.PropertyToID(name)] = value;
        public void SetFloat(int nameID, float value) => values[nameID] = value;
        public void SetInt(string name, int value) => values[Shader.PropertyToID(name)] = (float)value;
        public void SetColor(int nameID, Color value) => values[nameID] = value;
        public void SetVector(string name, Vector4 value) => values[Shader.PropertyToID(name)] = value;
        public void SetVector(int nameID, Vector4 value) => values[nameID] = value;
    }

    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;
        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
        public static void DrawRay(Vector3 from, Vector3 direction) { }
        public static void DrawSphere(Vector3 center, float radius) { }
    }
}
