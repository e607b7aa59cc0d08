// Stand-in for the Unity engine's rendering types: plain holders of what the mod sets on them. Renderers keep their
// materials and property block, meshes their vertices and bounds; Camera.Render draws nothing, so a render texture
// read back stays clear.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Renderer : Component
    {
        private readonly Dictionary<int, object> _block = new Dictionary<int, object>();
        public bool enabled { get; set; } = true;
        public Material[] sharedMaterials { get; set; } = new Material[0];
        public Material sharedMaterial
        {
            get => sharedMaterials.Length > 0 ? sharedMaterials[0] : null;
            set => sharedMaterials = new[] { value };
        }
        /// <summary>
        /// Unlike Unity, which gives each renderer its own copy of the material on first read,
        /// material and materials here return the shared ones, so a change to them reaches every
        /// user.
        /// </summary>
        public Material material { get => sharedMaterial; set => sharedMaterial = value; }
        public Material[] materials { get => sharedMaterials; set => sharedMaterials = value; }
        public Rendering.ShadowCastingMode shadowCastingMode { get; set; } = Rendering.ShadowCastingMode.On;
        public bool receiveShadows { get; set; } = true;
        public void GetPropertyBlock(MaterialPropertyBlock block) { block.Values.Clear(); foreach (var kv in _block) block.Values[kv.Key] = kv.Value; }
        public void SetPropertyBlock(MaterialPropertyBlock block) { _block.Clear(); foreach (var kv in block.Values) _block[kv.Key] = kv.Value; }
        public virtual Bounds bounds
        {
            get
            {
                // Only a MeshFilter's mesh counts. Without one, as with trail and line renderers,
                // the bounds shrink to a point at the transform, while Unity measures each
                // renderer's own geometry.
                var mesh = GetComponent<MeshFilter>()?.sharedMesh;
                var local = mesh != null ? mesh.bounds : new Bounds(Vector3.zero, Vector3.zero);
                var b = new Bounds(transform.TransformPoint(local.center), Vector3.zero);
                for (int i = 0; i < 8; i++)
                    b.Encapsulate(transform.TransformPoint(local.center + Vector3.Scale(local.extents,
                        new Vector3((i & 1) == 0 ? -1 : 1, (i & 2) == 0 ? -1 : 1, (i & 4) == 0 ? -1 : 1))));
                return b;
            }
        }
        internal override void CopyFrom(Component src, Dictionary<Object, Object> map)
        {
            base.CopyFrom(src, map);
            typeof(Renderer).GetField("_block", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                .SetValue(this, new Dictionary<int, object>(((Renderer)src)._block));
        }
    }

    public class MeshRenderer : Renderer { }
    public class TrailRenderer : Renderer { }
    public class LineRenderer : Renderer { }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh;
        public Mesh mesh { get => sharedMesh; set => sharedMesh = value; }
    }

    public class Mesh : Object
    {
        public Vector3[] vertices = new Vector3[0];
        public Vector3[] normals = new Vector3[0];
        public int[] triangles = new int[0];
        public Bounds bounds;
        public void SetVertices(List<Vector3> v) => vertices = v.ToArray();
        public void SetNormals(List<Vector3> n) => normals = n.ToArray();
        /// <summary>
        /// The submesh argument is ignored and the bounds are not recalculated. Unity keeps each
        /// submesh apart and by default refreshes the bounds when triangles are set.
        /// </summary>
        public void SetTriangles(List<int> t, int submesh) => triangles = t.ToArray();
        /// <summary>
        /// This keeps the caller's array itself, where Unity copies the indices into the mesh.
        /// </summary>
        public void SetTriangles(int[] t, int submesh) => triangles = t;
        public void RecalculateBounds()
        {
            if (vertices.Length == 0) { bounds = default(Bounds); return; }
            var b = new Bounds(vertices[0], Vector3.zero);
            foreach (var v in vertices) b.Encapsulate(v);
            bounds = b;
        }
        public void RecalculateNormals()
        {
            var n = new Vector3[vertices.Length];
            for (int i = 0; i + 2 < triangles.Length; i += 3)
            {
                var f = Vector3.Cross(vertices[triangles[i + 1]] - vertices[triangles[i]], vertices[triangles[i + 2]] - vertices[triangles[i]]);
                for (int k = 0; k < 3; k++) n[triangles[i + k]] += f;
            }
            normals = n.Select(v => v.normalized).ToArray();
        }

        private static readonly Dictionary<PrimitiveType, Mesh> Primitives = new Dictionary<PrimitiveType, Mesh>();
        internal static Mesh Primitive(PrimitiveType type)
        {
            if (!Primitives.TryGetValue(type, out var m) || m == null)
            {
                var size = type == PrimitiveType.Plane ? new Vector3(10f, 0f, 10f) : type == PrimitiveType.Quad ? new Vector3(1f, 1f, 0f)
                    : type == PrimitiveType.Cylinder || type == PrimitiveType.Capsule ? new Vector3(1f, 2f, 1f) : Vector3.one;
                // Primitive meshes here have no vertices or triangles, only bounds of the built-in
                // size, unlike Unity's real primitive geometry.
                Primitives[type] = m = new Mesh { name = type.ToString(), bounds = new Bounds(Vector3.zero, size) };
            }
            return m;
        }
    }

    public class Shader : Object
    {
        private static readonly Dictionary<string, int> Ids = new Dictionary<string, int>();
        internal static readonly List<string> Names = new List<string>();
        /// <summary>
        /// Every shader here claims this same fixed set, whatever its name, where Unity's
        /// properties depend on the shader.
        /// </summary>
        internal readonly HashSet<string> Properties = new HashSet<string>
            { "_Color", "_MainTex", "_Metallic", "_Glossiness", "_BumpMap", "_EmissionColor", "_EmissionMap", "_OcclusionMap" };
        public static int PropertyToID(string name)
        {
            if (!Ids.TryGetValue(name, out int id)) { Ids[name] = id = Names.Count; Names.Add(name); }
            return id;
        }
        /// <summary>
        /// An unknown name gives a new empty shader here, where Unity's Shader.Find gives null.
        /// </summary>
        public static Shader Find(string name) => Resources.FindObjectsOfTypeAll<Shader>().FirstOrDefault(s => s.name == name) ?? new Shader { name = name };
    }

    public class Material : Object
    {
        internal static Material Default => _default ?? (_default = new Material(Shader.Find("Standard")) { name = "Default-Material" });
        private static Material _default;
        private readonly Dictionary<int, object> _values = new Dictionary<int, object>();
        private readonly HashSet<string> _keywords = new HashSet<string>();
        public Shader shader;
        public Material(Shader shader) { this.shader = shader; color = Color.white; }
        public Material(Material source)
        {
            shader = source.shader; name = source.name;
            foreach (var kv in source._values) _values[kv.Key] = kv.Value;
            _keywords.UnionWith(source._keywords);
        }
        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }
        /// <summary>
        /// Any property ever set on the material counts here even if the shader lacks it, unlike
        /// Unity, which asks only the shader.
        /// </summary>
        public bool HasProperty(string name) => shader != null && shader.Properties.Contains(name) || _values.ContainsKey(Shader.PropertyToID(name));
        public void SetColor(string name, Color c) => _values[Shader.PropertyToID(name)] = c;
        public Color GetColor(string name) => _values.TryGetValue(Shader.PropertyToID(name), out var v) ? (Color)v : default(Color);
        public void SetFloat(string name, float f) => _values[Shader.PropertyToID(name)] = f;
        public float GetFloat(string name) => _values.TryGetValue(Shader.PropertyToID(name), out var v) ? (float)v : 0f;
        public void SetTexture(string name, Texture t) => _values[Shader.PropertyToID(name)] = t;
        public Texture GetTexture(string name) => _values.TryGetValue(Shader.PropertyToID(name), out var v) ? v as Texture : null;
        public void EnableKeyword(string k) => _keywords.Add(k);
    }

    public class MaterialPropertyBlock
    {
        internal readonly Dictionary<int, object> Values = new Dictionary<int, object>();
        public bool isEmpty => Values.Count == 0;
        public void Clear() => Values.Clear();
        public void SetColor(string name, Color c) => SetColor(Shader.PropertyToID(name), c);
        public void SetColor(int id, Color c) => Values[id] = c;
        public Color GetColor(string name) => GetColor(Shader.PropertyToID(name));
        public Color GetColor(int id) => Values.TryGetValue(id, out var v) ? (Color)v : default(Color);
        public void SetFloat(string name, float f) => Values[Shader.PropertyToID(name)] = f;
        public float GetFloat(string name) => Values.TryGetValue(Shader.PropertyToID(name), out var v) ? (float)v : 0f;
    }

    public enum LightType { Spot, Directional, Point, Area }
    public enum LightShadows { None, Hard, Soft }

    public class Light : Behaviour
    {
        public LightType type = LightType.Point;
        public float range = 10f, spotAngle = 30f, intensity = 1f;
        public Color color = Color.white;
        public LightShadows shadows;
        public int cullingMask = -1;
    }

    public enum CameraClearFlags { Skybox = 1, SolidColor = 2, Depth = 3, Nothing = 4 }

    public class Camera : Behaviour
    {
        public float fieldOfView = 60f, nearClipPlane = 0.3f, farClipPlane = 1000f, orthographicSize = 5f;
        public bool orthographic, allowHDR, allowMSAA;
        public CameraClearFlags clearFlags = CameraClearFlags.Skybox;
        public Color backgroundColor;
        public int cullingMask = -1;
        public RenderTexture targetTexture;
        /// <summary>Draws nothing: the target is only cleared to the background.</summary>
        public void Render()
        {
            if (targetTexture != null) targetTexture.Fill(clearFlags == CameraClearFlags.SolidColor ? backgroundColor : Color.clear);
        }
    }

    public class Texture : Object
    {
        public virtual int width { get; protected set; }
        public virtual int height { get; protected set; }
    }

    public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }
    public enum RenderTextureFormat { ARGB32 = 0, Default = 7 }

    public class RenderTexture : Texture
    {
        internal Color32[] Pixels;
        public static RenderTexture active { get; set; }
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format = RenderTextureFormat.Default)
        {
            this.width = width; this.height = height; Pixels = new Color32[width * height];
        }
        internal void Fill(Color c) { for (int i = 0; i < Pixels.Length; i++) Pixels[i] = c; }
        /// <summary>
        /// Each call makes a new texture and release destroys it, where Unity pools temporaries for
        /// reuse.
        /// </summary>
        public static RenderTexture GetTemporary(int width, int height, int depth = 0, RenderTextureFormat format = RenderTextureFormat.Default) =>
            new RenderTexture(width, height, depth, format);
        public static void ReleaseTemporary(RenderTexture t) => Object.Destroy(t);
    }

    public class Texture2D : Texture
    {
        private Color32[] _pixels;
        public TextureFormat format { get; private set; }
        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, false) { }
        public Texture2D(int width, int height, TextureFormat format, bool mipChain) { Reinitialize(width, height); this.format = format; }
        public bool Reinitialize(int width, int height) { this.width = width; this.height = height; _pixels = new Color32[width * height]; return true; }
        public Color32[] GetPixels32() => (Color32[])_pixels.Clone();
        public void SetPixels32(Color32[] pixels) => _pixels = (Color32[])pixels.Clone();
        /// <summary>
        /// Does nothing: pixels live only in the managed array, whereas Unity uploads them to the
        /// GPU here.
        /// </summary>
        public void Apply() { }
        public void ReadPixels(Rect source, int destX, int destY)
        {
            // With no active render texture this writes clear pixels, where Unity reads from the
            // screen.
            var rt = RenderTexture.active;
            for (int y = 0; y < (int)source.height; y++)
                for (int x = 0; x < (int)source.width; x++)
                {
                    int sx = (int)source.x + x, sy = (int)source.y + y, dx = destX + x, dy = destY + y;
                    if (dx >= width || dy >= height) continue;
                    _pixels[dy * width + dx] = rt != null && sx < rt.width && sy < rt.height ? rt.Pixels[sy * rt.width + sx] : default(Color32);
                }
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; }
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f) =>
            new Sprite { texture = texture, rect = rect, pivot = pivot, pixelsPerUnit = pixelsPerUnit, name = texture?.name ?? "" };
    }
}
