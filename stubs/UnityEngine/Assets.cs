// Stand-in for the Unity engine's assets as plain data holders (no drawing): ScriptableObject,
// Texture/Texture2D, Sprite, Shader, Material, Mesh, Font, AudioClip.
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
            Frames.Call(so, "Awake");
            Frames.Call(so, "OnEnable");
            return so;
        }
    }

    public partial class Texture : Object
    {
        public int width, height;
    }

    public partial class Texture2D : Texture
    {
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
    }

    public partial class Sprite : Object
    {
        public Texture2D texture;
        public Rect rect;
        public Vector2 pivot;
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
            => new Sprite { texture = texture, rect = rect, pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height), name = texture != null ? texture.name : "" };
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
            ["Custom/Piece"] = "_Color:c _MainTex:t _BumpMap:t _EmissionColor:c",
            ["Custom/Vegetation"] = "_Color:c _MainTex:t _BumpMap:t",
            ["Custom/Creature"] = "_Color:c _MainTex:t _BumpMap:t",
            ["Custom/Water"] = "_Color:c _MainTex:t",
        };
        public static readonly Dictionary<string, Shader> s_shaders = new Dictionary<string, Shader>();
        public static readonly Dictionary<string, int> s_ids = new Dictionary<string, int>();
        public Dictionary<int, char> u_properties = new Dictionary<int, char>();

        public static Shader Find(string name)
        {
            // Only the shader names listed in BuiltIn resolve here, and any other name gives null,
            // even one that Unity would find in a build.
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
    }

    // Property values by id; a property exists when the shader declares it or a value was set.
    public partial class Material : Object
    {
        public Shader shader;
        public Dictionary<int, object> u_props = new Dictionary<int, object>();
        public HashSet<int> u_textureProps = new HashSet<int>();
        public int renderQueue = -1;

        public Material(Shader shader) { this.shader = shader; name = shader != null ? shader.name : ""; }
        public Material(Material source)
        {
            shader = source.shader; name = source.name; renderQueue = source.renderQueue;
            u_props = new Dictionary<int, object>(source.u_props);
            u_textureProps = new HashSet<int>(source.u_textureProps);
        }

        public bool HasProperty(string name) => HasProperty(Shader.PropertyToID(name));
        public bool HasProperty(int id) => u_props.ContainsKey(id) || shader != null && shader.u_properties.ContainsKey(id);
        /// <summary>
        /// An unset property reads as 0 here, where Unity returns the default value the shader
        /// declares.
        /// </summary>
        public float GetFloat(int id) => u_props.TryGetValue(id, out var v) && v is float f ? f : 0f;
        public float GetFloat(string name) => GetFloat(Shader.PropertyToID(name));
        public void SetFloat(int id, float v) => u_props[id] = v;
        public void SetFloat(string name, float v) => SetFloat(Shader.PropertyToID(name), v);
        public void SetInt(string name, int v) => SetFloat(name, v);
        public Texture GetTexture(string name) => u_props.TryGetValue(Shader.PropertyToID(name), out var v) ? v as Texture : null;
        public void SetTexture(string name, Texture t) { int id = Shader.PropertyToID(name); u_props[id] = t; u_textureProps.Add(id); }
        public string[] GetTexturePropertyNames()
        {
            var ids = new List<int>();
            if (shader != null) ids.AddRange(shader.u_properties.Where(p => p.Value == 't').Select(p => p.Key));
            ids.AddRange(u_textureProps.Where(i => !ids.Contains(i)));
            return ids.Select(Shader.IdToName).ToArray();
        }
    }

    public partial class MaterialPropertyBlock { }

    public partial class Mesh : Object
    {
        public Vector3[] u_vertices = new Vector3[0];
        public int[] u_triangles = new int[0];
        public Vector3[] normals = new Vector3[0];
        public Bounds bounds;
        public bool isReadable = true;

        public Vector3[] vertices { get => (Vector3[])u_vertices.Clone(); set { u_vertices = (Vector3[])(value ?? new Vector3[0]).Clone(); RecalculateBounds(); } }
        /// <summary>
        /// Triangle indices are stored without a range check, and bounds are not recalculated,
        /// whereas Unity rejects indices beyond the vertex array with an error and recalculates
        /// bounds on assignment.
        /// </summary>
        public int[] triangles { get => (int[])u_triangles.Clone(); set => u_triangles = (int[])(value ?? new int[0]).Clone(); }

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
    }

    public partial class Font : Object
    {
        public Material material;
        public Font(string name) { this.name = name; material = new Material(Shader.Find("Standard")) { name = "Font Material" }; }
    }

    public partial class AudioClip : Object { }
}
