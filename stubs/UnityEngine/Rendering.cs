// Stand-in for the Unity engine's rendering types (Renderer and its kinds, TextMesh, Material, Shader, Texture,
// Texture2D, Sprite, Mesh, UIVertex, Camera, Screen, ScreenCapture, Canvas, CanvasGroup, QualitySettings, Handheld,
// Caching): they hold the state the code sets and reads; nothing is drawn. Camera conversions use a fixed screen
// size and an orthographic camera. Missing art is a blank placeholder. Not the engine: a plain host that lets the
// game's code run headless.
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;

namespace UnityEngine
{
    public enum FilterMode { Point = 0, Bilinear = 1, Trilinear = 2 }
    public enum ThreadPriority { Low = 0, BelowNormal = 1, Normal = 2, High = 4 }
    public enum AndroidActivityIndicatorStyle { DontShow = -1, Large = 0, InversedLarge = 1, Small = 2, InversedSmall = 3 }

    public struct UIVertex
    {
        public Vector3 position;
        public Color32 color;
    }

    /// <summary>Nothing is drawn, so a screenshot is a blank (transparent) PNG of the screen's size.</summary>
    public static class ScreenCapture
    {
        /// <summary>
        /// The file is written at once, during the call; the engine captures at the end of the
        /// frame.
        /// </summary>
        public static void CaptureScreenshot(string filename)
        {
            int w = Screen.width, h = Screen.height;
            var raw = new MemoryStream();
            using (var z = new ZLibStream(raw, CompressionLevel.Optimal, true))
            {
                var row = new byte[1 + w * 4];
                for (int y = 0; y < h; y++) z.Write(row, 0, row.Length);
            }
            var png = new MemoryStream();
            png.Write(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A }, 0, 8);
            var header = new byte[13];
            BinaryPrimitives.WriteInt32BigEndian(header, w);
            BinaryPrimitives.WriteInt32BigEndian(header.AsSpan(4), h);
            header[8] = 8;
            header[9] = 6;
            Chunk(png, "IHDR", header);
            Chunk(png, "IDAT", raw.ToArray());
            Chunk(png, "IEND", new byte[0]);
            File.WriteAllBytes(filename, png.ToArray());
        }

        static void Chunk(Stream o, string type, byte[] data)
        {
            var typed = new byte[4 + data.Length];
            Encoding.ASCII.GetBytes(type, 0, 4, typed, 0);
            data.CopyTo(typed, 4);
            var b = new byte[4];
            BinaryPrimitives.WriteInt32BigEndian(b, data.Length);
            o.Write(b, 0, 4);
            o.Write(typed, 0, typed.Length);
            BinaryPrimitives.WriteUInt32BigEndian(b, Crc32(typed));
            o.Write(b, 0, 4);
        }

        internal static uint Crc32(byte[] data)
        {
            uint crc = 0xFFFFFFFF;
            foreach (byte x in data)
            {
                crc ^= x;
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
            }
            return ~crc;
        }
    }

    public class Renderer : Component
    {
        [SerializeField] Material m_material;
        [SerializeField] bool m_Enabled = true;
        [SerializeField] string m_SortingLayerName = "Default";
        [SerializeField] int m_SortingOrder;
        bool m_instanced;

        public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
        public string sortingLayerName { get { return m_SortingLayerName; } set { m_SortingLayerName = value; } }
        public int sortingOrder { get { return m_SortingOrder; } set { m_SortingOrder = value; } }

        /// <summary>Sorting layers by id: Default is 0, other names get the next ids as they are first used.</summary>
        static readonly List<string> s_sortingLayers = new List<string> { "Default" };

        public int sortingLayerID
        {
            get
            {
                int id = s_sortingLayers.IndexOf(m_SortingLayerName);
                if (id < 0) { id = s_sortingLayers.Count; s_sortingLayers.Add(m_SortingLayerName); }
                return id;
            }
            set { m_SortingLayerName = value >= 0 && value < s_sortingLayers.Count ? s_sortingLayers[value] : "Default"; }
        }

        /// <summary>As in the engine: the first read gives this renderer its own copy of the shared material.</summary>
        public Material material
        {
            get
            {
                if (!m_instanced && m_material != null)
                {
                    m_material = new Material(m_material) { name = m_material.name + " (Instance)" };
                    m_instanced = true;
                }
                return m_material;
            }
            set { m_material = value; m_instanced = true; }
        }
    }

    public class MeshRenderer : Renderer { }

    public sealed class SpriteRenderer : Renderer
    {
        [SerializeField] Sprite m_Sprite;
        [SerializeField] Color m_Color = Color.white;

        public Sprite sprite { get { return m_Sprite; } set { m_Sprite = value; } }
        public Color color { get { return m_Color; } set { m_Color = value; } }

    }

    public sealed class LineRenderer : Renderer
    {
        [SerializeField] List<Vector3> m_positions = new List<Vector3>();

        public bool useWorldSpace { get; set; } = true;

        public int positionCount
        {
            get { return m_positions.Count; }
            set
            {
                while (m_positions.Count < value) m_positions.Add(Vector3.zero);
                if (m_positions.Count > value) m_positions.RemoveRange(value, m_positions.Count - value);
            }
        }

        public void SetPosition(int index, Vector3 position) { m_positions[index] = position; }
    }

    public sealed class TextMesh : Component
    {
        [SerializeField] string m_Text = "";

        public string text { get { return m_Text; } set { m_Text = value; } }
    }

    /// <summary>
    /// Find gives a placeholder for any non-empty name, unlike the engine, which gives null for a
    /// shader it does not have.
    /// </summary>
    public sealed class Shader : Object
    {
        /// <summary>Shaders are engine assets; a shader found by name is a placeholder that carries the name.</summary>
        public static Shader Find(string name) { return string.IsNullOrEmpty(name) ? null : new Shader { name = name }; }
    }

    /// <summary>A material: its shader and the named values the code sets on it.</summary>
    public class Material : Object
    {
        readonly Dictionary<string, object> m_values = new Dictionary<string, object>();

        public Material(Shader shader) { this.shader = shader; name = shader != null ? shader.name : ""; }

        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            foreach (var kv in source.m_values) m_values[kv.Key] = kv.Value;
            renderQueue = source.renderQueue;
        }

        public Shader shader { get; set; }
        public int renderQueue { get; set; } = 2000;

        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
        public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }
        public Vector2 mainTextureOffset { get { return Get("_MainTex_ST_Offset", Vector2.zero); } set { m_values["_MainTex_ST_Offset"] = value; } }

        T Get<T>(string key, T fallback) { return m_values.TryGetValue(key, out var v) && v is T t ? t : fallback; }

        void SetColor(string name, Color value) { m_values[name] = value; }
        Color GetColor(string name) { return Get(name, Color.white); }
        public void SetFloat(string name, float value) { m_values[name] = value; }
        void SetTexture(string name, Texture value) { m_values[name] = value; }
        Texture GetTexture(string name) { return Get<Texture>(name, null); }
    }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
    }

    /// <summary>A texture of a size; no pixels are kept beyond what LoadImage learns from the file's header.</summary>
    public sealed class Texture2D : Texture
    {
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
        static Texture2D s_black;
        public static Texture2D blackTexture { get { return s_black ? s_black : (s_black = new Texture2D(4, 4) { name = "UnityBlack" }); } }

        /// <summary>Reads the size of a PNG or JPEG image; false (and an 8x8 texture, as the engine gives) for other data.</summary>
        public bool LoadImage(byte[] data)
        {
            if (ImageSize(data, out int w, out int h))
            {
                width = w;
                height = h;
                return true;
            }
            width = height = 8;
            return false;
        }

        static bool ImageSize(byte[] d, out int w, out int h)
        {
            w = h = 0;
            if (d == null) return false;
            if (d.Length >= 24 && d[0] == 0x89 && d[1] == 'P' && d[2] == 'N' && d[3] == 'G')
            {
                w = (d[16] << 24) | (d[17] << 16) | (d[18] << 8) | d[19];
                h = (d[20] << 24) | (d[21] << 16) | (d[22] << 8) | d[23];
                return true;
            }
            if (d.Length < 4 || d[0] != 0xFF || d[1] != 0xD8) return false;
            for (int i = 2; i + 9 < d.Length;)
            {
                if (d[i] != 0xFF) { i++; continue; }
                byte marker = d[i + 1];
                int len = (d[i + 2] << 8) | d[i + 3];
                if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
                {
                    h = (d[i + 5] << 8) | d[i + 6];
                    w = (d[i + 7] << 8) | d[i + 8];
                    return true;
                }
                i += 2 + len;
            }
            return false;
        }
    }

    public sealed class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        /// <summary>The pivot in pixels from the rect's bottom-left corner.</summary>
        public Vector2 pivot { get; private set; }
        float pixelsPerUnit { get; set; } = 100f;

        /// <param name="pivot">Normalized, (0.5, 0.5) is the centre.</param>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) { return Create(texture, rect, pivot, 100f); }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
        {
            return new Sprite
            {
                texture = texture,
                rect = rect,
                pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height),
                pixelsPerUnit = pixelsPerUnit,
                name = texture != null ? texture.name : "",
            };
        }
    }

    public sealed class Mesh : Object { }

    /// <summary>The screen: a fixed size, UNITY_SCREEN (WIDTHxHEIGHT), by default a 1080x1920 portrait phone.</summary>
    public static class Screen
    {
        static int Size(int index, int fallback)
        {
            var parts = (Environment.GetEnvironmentVariable("UNITY_SCREEN") ?? "").Split('x');
            return parts.Length == 2 && int.TryParse(parts[index], out int v) && v > 0 ? v : fallback;
        }

        public static int width { get { return Size(0, 1080); } }
        public static int height { get { return Size(1, 1920); } }
    }

    /// <summary>An orthographic camera looking along its forward axis; its viewport rect maps onto the fixed screen.</summary>
    public sealed class Camera : Behaviour
    {
        [SerializeField] float m_OrthographicSize = 5f;
        [SerializeField] Rect m_Rect = new Rect(0f, 0f, 1f, 1f);

        /// <summary>The first enabled camera tagged MainCamera.</summary>
        public static Camera main
        {
            get { return Object.FindObjectsOfType<Camera>().FirstOrDefault(c => c.CompareTag("MainCamera")); }
        }

        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float orthographicSize { get { return m_OrthographicSize; } set { m_OrthographicSize = value; } }
        public Rect rect { get { return m_Rect; } set { m_Rect = value; } }

        Rect pixelRect { get { return new Rect(m_Rect.x * Screen.width, m_Rect.y * Screen.height, m_Rect.width * Screen.width, m_Rect.height * Screen.height); } }
        float m_aspect = -1f;

        /// <summary>The pixel rect's width over height unless set; ResetAspect returns to that.</summary>
        public float aspect
        {
            get { var r = pixelRect; return m_aspect > 0f ? m_aspect : r.height > 0f ? r.width / r.height : 1f; }
            set { m_aspect = value; }
        }

        public void ResetAspect() { m_aspect = -1f; }

        public Vector3 ViewportToWorldPoint(Vector3 p)
        {
            var local = new Vector3((p.x - 0.5f) * 2f * m_OrthographicSize * aspect, (p.y - 0.5f) * 2f * m_OrthographicSize, p.z);
            return transform.position + transform.rotation * local;
        }

        public Vector3 WorldToViewportPoint(Vector3 p)
        {
            var local = Quaternion.Inverse(transform.rotation) * (p - transform.position);
            return new Vector3(local.x / (2f * m_OrthographicSize * aspect) + 0.5f, local.y / (2f * m_OrthographicSize) + 0.5f, local.z);
        }

        public Vector3 ScreenToViewportPoint(Vector3 p)
        {
            var r = pixelRect;
            return new Vector3((p.x - r.x) / r.width, (p.y - r.y) / r.height, p.z);
        }

        Vector3 ViewportToScreenPoint(Vector3 p)
        {
            var r = pixelRect;
            return new Vector3(r.x + p.x * r.width, r.y + p.y * r.height, p.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 p) { return ViewportToWorldPoint(ScreenToViewportPoint(p)); }
        public Vector3 WorldToScreenPoint(Vector3 p) { return ViewportToScreenPoint(WorldToViewportPoint(p)); }
    }

    public sealed class Canvas : Behaviour
    {
        [SerializeField] Camera m_Camera;
        [SerializeField] float m_ScaleFactor = 1f;
        [SerializeField] bool m_OverrideSorting;

        public bool overrideSorting { get { return m_OverrideSorting; } set { m_OverrideSorting = value; } }

        public Camera worldCamera { get { return m_Camera; } set { m_Camera = value; } }
        public float scaleFactor { get { return m_ScaleFactor; } set { m_ScaleFactor = value; } }

        /// <summary>
        /// Does nothing here; in the engine this runs the pending layout and mesh updates of every
        /// canvas.
        /// </summary>
        public static void ForceUpdateCanvases() { }
    }

    public sealed class CanvasGroup : Behaviour
    {
        [SerializeField] float m_Alpha = 1f;
        [SerializeField] bool m_Interactable = true;

        public float alpha { get { return m_Alpha; } set { m_Alpha = Mathf.Clamp01(value); } }
        public bool interactable { get { return m_Interactable; } set { m_Interactable = value; } }
    }

    public static class RectTransformUtility
    {
        /// <summary>Whether a screen point falls inside the rectangle; a null camera means a screen-space overlay.</summary>
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam)
        {
            if (rect == null) return false;
            var corners = new Vector3[4];
            rect.GetWorldCorners(corners);
            // Only the screen box spanned by two opposite corners is tested. For a rotated rect
            // this box is larger than the rect. The engine instead tests the point against the
            // rect on its own plane.
            Vector3 a = cam != null ? cam.WorldToScreenPoint(corners[0]) : corners[0];
            Vector3 c = cam != null ? cam.WorldToScreenPoint(corners[2]) : corners[2];
            return screenPoint.x >= Math.Min(a.x, c.x) && screenPoint.x <= Math.Max(a.x, c.x)
                && screenPoint.y >= Math.Min(a.y, c.y) && screenPoint.y <= Math.Max(a.y, c.y);
        }
    }

    public static class QualitySettings
    {
        public static int vSyncCount { get; set; } = 1;
        public static int antiAliasing { get; set; }
        static int s_level;
        /// <summary>
        /// Only the index is kept: vSyncCount and antiAliasing stay as they were, whereas the
        /// engine applies the settings of the chosen level.
        /// </summary>
        public static void SetQualityLevel(int index) { s_level = index; }
    }

    public static class Handheld
    {
        static AndroidActivityIndicatorStyle s_style = AndroidActivityIndicatorStyle.DontShow;
        public static void SetActivityIndicatorStyle(AndroidActivityIndicatorStyle style) { s_style = style; }
    }

    /// <summary>The engine's cache of downloaded asset bundles; none are kept here, so there is nothing to clean.</summary>
    public static class Caching
    {
        public static bool CleanCache() { return true; }
    }
}
