// Stand-in for the Unity engine's assets as plain data holders (no drawing): ScriptableObject,
// Texture/Texture2D, Sprite, Material, Shader, Mesh, Font, AudioClip.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public partial class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            so.name = "";
            Frames.Call(so, "Awake");
            Frames.Call(so, "OnEnable");
            return so;
        }
    }

    public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGBAFloat = 20, DXT1 = 10, DXT5 = 12 }
    public enum FilterMode { Point, Bilinear, Trilinear }
    public enum TextureWrapMode { Repeat, Clamp, Mirror, MirrorOnce }

    public partial class Texture : Object
    {
        public int u_width, u_height;
        public virtual int width { get => u_width; set => u_width = value; }
        public virtual int height { get => u_height; set => u_height = value; }
        public FilterMode filterMode = FilterMode.Bilinear;
        public TextureWrapMode wrapMode;
        public int anisoLevel = 1;
        public float mipMapBias;
    }

    public partial class Texture2D : Texture
    {
        public TextureFormat format = TextureFormat.RGBA32;
        public bool mipChain = true;
        public Color[] u_pixels;
        public bool isReadable = true;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat format, bool mipChain)
        {
            u_width = width; u_height = height; this.format = format; this.mipChain = mipChain;
            u_pixels = new Color[Math.Max(0, width * height)];
            for (int i = 0; i < u_pixels.Length; i++) u_pixels[i] = Color.white;
        }
        public Texture2D(int width, int height, TextureFormat format, bool mipChain, bool linear) : this(width, height, format, mipChain) { }

        public static Texture2D whiteTexture => new Texture2D(4, 4) { name = "UnityWhite" };
        public static Texture2D blackTexture { get { var t = new Texture2D(4, 4) { name = "UnityBlack" }; t.SetPixels(Enumerable.Repeat(Color.black, 16).ToArray()); return t; } }

        public Color GetPixel(int x, int y) => u_pixels.Length == 0 ? Color.clear : u_pixels[Math.Clamp(y, 0, u_height - 1) * u_width + Math.Clamp(x, 0, u_width - 1)];
        public Color GetPixelBilinear(float u, float v) => GetPixel((int)(u * u_width), (int)(v * u_height));
        public void SetPixel(int x, int y, Color c) { if (x >= 0 && y >= 0 && x < u_width && y < u_height) u_pixels[y * u_width + x] = c; }
        public Color[] GetPixels() => (Color[])u_pixels.Clone();
        public Color32[] GetPixels32() => u_pixels.Select(c => (Color32)c).ToArray();
        public void SetPixels(Color[] colors) => Array.Copy(colors, u_pixels, Math.Min(colors.Length, u_pixels.Length));
        public void SetPixels32(Color32[] colors) => SetPixels(colors.Select(c => (Color)c).ToArray());
        public void Apply() { }
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable = false) { }
        public bool Reinitialize(int width, int height) { u_width = width; u_height = height; u_pixels = new Color[width * height]; return true; }
        public bool LoadImage(byte[] data) => ImageConversion.LoadImage(this, data);
    }

    public static partial class ImageConversion
    {
        // Reads the size from a PNG header; the pixels stay blank (no decoding).
        public static bool LoadImage(Texture2D tex, byte[] data, bool markNonReadable = false)
        {
            if (data == null || data.Length < 24 || data[1] != 'P' || data[2] != 'N' || data[3] != 'G') return false;
            int w = data[16] << 24 | data[17] << 16 | data[18] << 8 | data[19];
            int h = data[20] << 24 | data[21] << 16 | data[22] << 8 | data[23];
            tex.Reinitialize(w, h);
            return true;
        }
        public static byte[] EncodeToPNG(Texture2D tex) => new byte[0];
    }

    public partial class Sprite : Object
    {
        public Texture2D texture;
        public Rect rect;
        public Vector2 pivot;
        public float pixelsPerUnit = 100f;
        public Bounds bounds => new Bounds(Vector3.zero, new Vector3(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit, 0));
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => Create(texture, rect, pivot, 100f);
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
            => new Sprite { texture = texture, rect = rect, pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height), pixelsPerUnit = pixelsPerUnit, name = texture != null ? texture.name : "" };
    }

    public partial class Shader : Object
    {
        // The shaders a game build ships with, and the properties each declares (name:kind,
        // t = texture, c = colour, f = number).
        public static readonly Dictionary<string, string> BuiltIn = new Dictionary<string, string>
        {
            ["Standard"] = "_Color:c _MainTex:t _Cutoff:f _Glossiness:f _Metallic:f _MetallicGlossMap:t _BumpMap:t _OcclusionMap:t _EmissionColor:c _EmissionMap:t",
            ["Sprites/Default"] = "_MainTex:t _Color:c _RendererColor:c _AlphaTex:t _EnableExternalAlpha:f",
            ["Hidden/Internal-Colored"] = "_Color:c _SrcBlend:f _DstBlend:f _ZWrite:f _ZTest:f _Cull:f _ZBias:f",
            ["Unlit/Color"] = "_Color:c",
            ["Unlit/Texture"] = "_MainTex:t",
            ["Unlit/Transparent"] = "_MainTex:t",
            ["UI/Default"] = "_MainTex:t _Color:c",
            ["Legacy Shaders/Diffuse"] = "_Color:c _MainTex:t",
            ["GUI/Text Shader"] = "_MainTex:t _Color:c",
            ["Custom/Piece"] = "_Color:c _MainTex:t _BumpMap:t _EmissionColor:c",
            ["Custom/Vegetation"] = "_Color:c _MainTex:t _BumpMap:t",
            ["Custom/Creature"] = "_Color:c _MainTex:t _BumpMap:t",
            ["Custom/Water"] = "_Color:c _MainTex:t",
        };
        public Dictionary<int, char> u_properties = new Dictionary<int, char>();
        public static readonly Dictionary<string, Shader> s_shaders = new Dictionary<string, Shader>();
        public static readonly Dictionary<string, int> s_ids = new Dictionary<string, int>();
        public static readonly Dictionary<int, object> s_globals = new Dictionary<int, object>();

        public static Shader Find(string name)
        {
            if (name == null || !BuiltIn.TryGetValue(name, out string props)) return null;
            if (!s_shaders.TryGetValue(name, out var s))
            {
                s_shaders[name] = s = new Shader { name = name };
                foreach (string p in props.Split(' ')) s.u_properties[PropertyToID(p.Split(':')[0])] = p.Split(':')[1][0];
            }
            return s;
        }
        public static int PropertyToID(string name)
        {
            if (!s_ids.TryGetValue(name, out int id)) s_ids[name] = id = s_ids.Count + 1;
            return id;
        }
        public static string IdToName(int id) => s_ids.FirstOrDefault(p => p.Value == id).Key;
        public static void SetGlobalFloat(string name, float v) => s_globals[PropertyToID(name)] = v;
        public static void SetGlobalFloat(int id, float v) => s_globals[id] = v;
        public static float GetGlobalFloat(int id) => s_globals.TryGetValue(id, out var v) && v is float f ? f : 0f;
        public static void SetGlobalTexture(int id, Texture t) => s_globals[id] = t;
        public int renderQueue = 2000;
    }

    public partial class Material : Object
    {
        public Shader shader;
        public Dictionary<int, object> u_props = new Dictionary<int, object>();
        public HashSet<string> shaderKeywords_ = new HashSet<string>();
        public int renderQueue = -1;
        public bool enableInstancing;

        public Material(Shader shader) { this.shader = shader; name = shader != null ? shader.name : ""; }
        public Material(Material source)
        {
            shader = source.shader; name = source.name; renderQueue = source.renderQueue; enableInstancing = source.enableInstancing;
            u_props = new Dictionary<int, object>(source.u_props);
            u_textureProps = new HashSet<int>(source.u_textureProps);
            shaderKeywords_ = new HashSet<string>(source.shaderKeywords_);
        }

        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }
        public Vector2 mainTextureScale { get => GetTextureScale("_MainTex"); set => SetTextureScale("_MainTex", value); }
        public Vector2 mainTextureOffset { get => GetTextureOffset("_MainTex"); set => SetTextureOffset("_MainTex", value); }
        public string[] shaderKeywords { get => shaderKeywords_.ToArray(); set => shaderKeywords_ = new HashSet<string>(value); }

        public T Get<T>(int id, T fallback) => u_props.TryGetValue(id, out var v) && v is T t ? t : fallback;
        public bool HasProperty(string name) => HasProperty(Shader.PropertyToID(name));
        public bool HasProperty(int id) => u_props.ContainsKey(id) || shader != null && shader.u_properties.ContainsKey(id);
        public HashSet<int> u_textureProps = new HashSet<int>();
        public string[] GetTexturePropertyNames()
        {
            var ids = new List<int>();
            if (shader != null) ids.AddRange(shader.u_properties.Where(p => p.Value == 't').Select(p => p.Key));
            ids.AddRange(u_textureProps.Where(i => !ids.Contains(i)));
            return ids.Select(Shader.IdToName).ToArray();
        }
        public int[] GetTexturePropertyNameIDs() => GetTexturePropertyNames().Select(Shader.PropertyToID).ToArray();
        public Color GetColor(string name) => GetColor(Shader.PropertyToID(name));
        public Color GetColor(int id) => Get(id, Color.white);
        public void SetColor(string name, Color c) => SetColor(Shader.PropertyToID(name), c);
        public void SetColor(int id, Color c) => u_props[id] = c;
        public float GetFloat(string name) => GetFloat(Shader.PropertyToID(name));
        public float GetFloat(int id) => Get(id, 0f);
        public void SetFloat(string name, float v) => SetFloat(Shader.PropertyToID(name), v);
        public void SetFloat(int id, float v) => u_props[id] = v;
        public int GetInt(string name) => (int)GetFloat(name);
        public void SetInt(string name, int v) => SetFloat(name, v);
        public void SetInt(int id, int v) => SetFloat(id, v);
        public Vector4 GetVector(string name) => Get(Shader.PropertyToID(name), Vector4.zero);
        public void SetVector(string name, Vector4 v) => u_props[Shader.PropertyToID(name)] = v;
        public void SetVector(int id, Vector4 v) => u_props[id] = v;
        public Texture GetTexture(string name) => GetTexture(Shader.PropertyToID(name));
        public Texture GetTexture(int id) => Get<Texture>(id, null);
        public void SetTexture(string name, Texture t) => SetTexture(Shader.PropertyToID(name), t);
        public void SetTexture(int id, Texture t) { u_props[id] = t; u_textureProps.Add(id); }
        public Vector2 GetTextureScale(string name) => Get(Shader.PropertyToID(name + "_ST_scale"), Vector2.one);
        public void SetTextureScale(string name, Vector2 v) => u_props[Shader.PropertyToID(name + "_ST_scale")] = v;
        public Vector2 GetTextureOffset(string name) => Get(Shader.PropertyToID(name + "_ST_offset"), Vector2.zero);
        public void SetTextureOffset(string name, Vector2 v) => u_props[Shader.PropertyToID(name + "_ST_offset")] = v;
        public void EnableKeyword(string k) => shaderKeywords_.Add(k);
        public void DisableKeyword(string k) => shaderKeywords_.Remove(k);
        public bool IsKeywordEnabled(string k) => shaderKeywords_.Contains(k);
        public void CopyPropertiesFromMaterial(Material m) { foreach (var p in m.u_props) u_props[p.Key] = p.Value; }
    }

    public partial class MaterialPropertyBlock
    {
        public Dictionary<int, object> u_props = new Dictionary<int, object>();
        public void SetColor(int id, Color c) => u_props[id] = c;
        public void SetColor(string name, Color c) => SetColor(Shader.PropertyToID(name), c);
        public void SetFloat(int id, float v) => u_props[id] = v;
        public void SetFloat(string name, float v) => SetFloat(Shader.PropertyToID(name), v);
        public void SetVectorArray(int id, Vector4[] v) => u_props[id] = v;
        public Color GetColor(int id) => u_props.TryGetValue(id, out var v) && v is Color c ? c : Color.clear;
        public float GetFloat(int id) => u_props.TryGetValue(id, out var v) && v is float f ? f : 0f;
        public void Clear() => u_props.Clear();
        public bool isEmpty => u_props.Count == 0;
    }

    public enum MeshTopology { Triangles = 0, Quads = 2, Lines = 3, LineStrip = 4, Points = 5 }

    public partial class Mesh : Object
    {
        public Vector3[] u_vertices = new Vector3[0];
        public int[] u_triangles = new int[0];
        public Vector3[] normals = new Vector3[0];
        public Vector2[] uv = new Vector2[0];
        public Vector2[] uv2 = new Vector2[0];
        public Color[] colors = new Color[0];
        public Color32[] colors32 = new Color32[0];
        public Vector4[] tangents = new Vector4[0];
        public Bounds bounds;
        public bool isReadable = true;
        public Rendering.IndexFormat indexFormat;

        public Vector3[] vertices { get => (Vector3[])u_vertices.Clone(); set { u_vertices = (Vector3[])(value ?? new Vector3[0]).Clone(); RecalculateBounds(); } }
        public int[] triangles { get => (int[])u_triangles.Clone(); set { u_triangles = (int[])(value ?? new int[0]).Clone(); RecalculateBounds(); } }
        public int vertexCount => u_vertices.Length;
        public int subMeshCount = 1;

        public void SetVertices(List<Vector3> v) => vertices = v.ToArray();
        public void SetVertices(Vector3[] v) => vertices = v;
        public void SetTriangles(int[] t, int submesh, bool calculateBounds = true) => triangles = t;
        public void SetTriangles(List<int> t, int submesh, bool calculateBounds = true) => triangles = t.ToArray();
        public void SetIndices(int[] indices, MeshTopology topology, int submesh) => triangles = indices;
        public void SetUVs(int channel, List<Vector2> uvs) { if (channel == 0) uv = uvs.ToArray(); else uv2 = uvs.ToArray(); }
        public void SetNormals(List<Vector3> n) => normals = n.ToArray();
        public void SetColors(List<Color> c) => colors = c.ToArray();
        public int[] GetTriangles(int submesh) => triangles;
        public void GetVertices(List<Vector3> list) { list.Clear(); list.AddRange(u_vertices); }
        public void Clear() { u_vertices = new Vector3[0]; u_triangles = new int[0]; normals = new Vector3[0]; uv = new Vector2[0]; colors = new Color[0]; bounds = default; }
        public void RecalculateBounds()
        {
            if (u_vertices.Length == 0) { bounds = default; return; }
            var b = new Bounds(u_vertices[0], Vector3.zero);
            foreach (Vector3 v in u_vertices) b.Encapsulate(v);
            bounds = b;
        }
        public void RecalculateNormals()
        {
            var n = new Vector3[u_vertices.Length];
            for (int i = 0; i + 2 < u_triangles.Length; i += 3)
            {
                int a = u_triangles[i], b = u_triangles[i + 1], c = u_triangles[i + 2];
                Vector3 f = Vector3.Cross(u_vertices[b] - u_vertices[a], u_vertices[c] - u_vertices[a]);
                n[a] += f; n[b] += f; n[c] += f;
            }
            for (int i = 0; i < n.Length; i++) n[i] = n[i].normalized;
            normals = n;
        }
        public void RecalculateTangents() { }
        public void MarkDynamic() { }
        public void UploadMeshData(bool markNoLongerReadable) { }
    }

    public partial class Font : Object
    {
        public Font() { }
        public Font(string name) { this.name = name; }
        public int fontSize = 16;
        public Material material;
    }

    public partial class AudioClip : Object
    {
        public float length;
        public int samples, channels = 1, frequency = 44100;
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
            => new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency, length = (float)lengthSamples / frequency };
    }

    public partial class TextAsset : Object
    {
        public string text = "";
        public byte[] bytes => System.Text.Encoding.UTF8.GetBytes(text);
        public TextAsset() { }
        public TextAsset(string text) { this.text = text; }
    }
}
