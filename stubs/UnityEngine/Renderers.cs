// Stand-in for the Unity engine's renderers as plain data holders (nothing is drawn): Renderer,
// MeshRenderer, SkinnedMeshRenderer, MeshFilter, LineRenderer, TextMesh, Graphics.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public partial class Renderer : Component
    {
        public bool enabled = true;
        public Material[] u_sharedMaterials = new Material[0];
        public Material[] u_materials;
        public ShadowCastingMode shadowCastingMode = ShadowCastingMode.On;
        public bool receiveShadows = true;
        public int sortingOrder;
        public int sortingLayerID;
        public string sortingLayerName = "Default";
        public bool forceRenderingOff;
        public uint renderingLayerMask = 1;
        public MaterialPropertyBlock u_block;

        public Material sharedMaterial
        {
            get => u_sharedMaterials.Length > 0 ? u_sharedMaterials[0] : null;
            set { u_sharedMaterials = new[] { value }; u_materials = null; }
        }
        public Material[] sharedMaterials { get => (Material[])u_sharedMaterials.Clone(); set { u_sharedMaterials = (Material[])(value ?? new Material[0]).Clone(); u_materials = null; } }

        // Like the engine, reading .material(s) gives this renderer its own copies.
        public Material[] materials
        {
            get
            {
                if (u_materials == null)
                {
                    u_materials = u_sharedMaterials.Select(m => m == null ? null : new Material(m) { name = m.name + " (Instance)" }).ToArray();
                    u_sharedMaterials = (Material[])u_materials.Clone();
                }
                return (Material[])u_materials.Clone();
            }
            set { u_sharedMaterials = (Material[])(value ?? new Material[0]).Clone(); u_materials = (Material[])u_sharedMaterials.Clone(); }
        }
        public Material material
        {
            get { Material[] m = materials; return m.Length > 0 ? m[0] : null; }
            set => materials = new[] { value };
        }
        public bool isVisible => enabled && gameObject.activeInHierarchy;
        public virtual Bounds bounds
        {
            get
            {
                Mesh mesh = GetComponent<MeshFilter>()?.sharedMesh;
                if (mesh == null) return new Bounds(transform.position, Vector3.zero);
                Bounds local = mesh.bounds;
                var b = new Bounds(transform.TransformPoint(local.center), Vector3.zero);
                for (int i = 0; i < 8; i++)
                    b.Encapsulate(transform.TransformPoint(local.center + Vector3.Scale(local.extents, new Vector3((i & 1) == 0 ? -1 : 1, (i & 2) == 0 ? -1 : 1, (i & 4) == 0 ? -1 : 1))));
                return b;
            }
        }
        public void SetPropertyBlock(MaterialPropertyBlock block) => u_block = block;
        public void GetPropertyBlock(MaterialPropertyBlock block) { block.u_props.Clear(); if (u_block != null) foreach (var p in u_block.u_props) block.u_props[p.Key] = p.Value; }
        public void GetSharedMaterials(List<Material> list) { list.Clear(); list.AddRange(u_sharedMaterials); }
    }

    public partial class MeshRenderer : Renderer { }
    public partial class ParticleSystemRenderer : Renderer { public Mesh mesh; }
    public partial class ParticleSystem : Component
    {
        public bool isPlaying, isEmitting;
        public void Play() { isPlaying = isEmitting = true; }
        public void Stop() { isPlaying = isEmitting = false; }
        public void Clear() { }
    }

    public partial class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh;
        public Transform rootBone;
        public Transform[] bones = new Transform[0];
        public bool updateWhenOffscreen;
        public Bounds localBounds;
        public void BakeMesh(Mesh mesh) { if (sharedMesh != null) { mesh.vertices = sharedMesh.vertices; mesh.triangles = sharedMesh.triangles; } }
    }

    public partial class MeshFilter : Component
    {
        public Mesh u_sharedMesh;
        public Mesh sharedMesh { get => u_sharedMesh; set => u_sharedMesh = value; }
        // Like the engine, reading .mesh gives this filter its own copy.
        public Mesh mesh
        {
            get
            {
                if (u_sharedMesh == null) u_sharedMesh = new Mesh();
                else if (!u_sharedMesh.name.EndsWith(" Instance"))
                {
                    Mesh m = u_sharedMesh;
                    u_sharedMesh = new Mesh { name = m.name + " Instance", u_vertices = (Vector3[])m.u_vertices.Clone(), u_triangles = (int[])m.u_triangles.Clone(), normals = m.normals, uv = m.uv, colors = m.colors, bounds = m.bounds };
                }
                return u_sharedMesh;
            }
            set => u_sharedMesh = value;
        }
    }

    public enum LineAlignment { View, TransformZ, Local = 1 }
    public enum LineTextureMode { Stretch, Tile, DistributePerSegment, RepeatPerSegment }

    public partial class LineRenderer : Renderer
    {
        public Vector3[] u_positions = new Vector3[0];
        public bool useWorldSpace = true;
        public bool loop;
        public float startWidth = 1f, endWidth = 1f;
        public float widthMultiplier = 1f;
        public Color startColor = Color.white, endColor = Color.white;
        public int numCornerVertices, numCapVertices;
        public LineAlignment alignment;
        public LineTextureMode textureMode;
        public AnimationCurve widthCurve;
        public Gradient colorGradient;
        public bool generateLightingData;

        public int positionCount
        {
            get => u_positions.Length;
            set { var p = new Vector3[System.Math.Max(0, value)]; System.Array.Copy(u_positions, p, System.Math.Min(p.Length, u_positions.Length)); u_positions = p; }
        }
        public void SetPosition(int index, Vector3 p) => u_positions[index] = p;
        public Vector3 GetPosition(int index) => u_positions[index];
        public void SetPositions(Vector3[] positions) { positionCount = positions.Length; System.Array.Copy(positions, u_positions, positions.Length); }
        public int GetPositions(Vector3[] positions) { int n = System.Math.Min(positions.Length, u_positions.Length); System.Array.Copy(u_positions, positions, n); return n; }
        public void SetWidth(float start, float end) { startWidth = start; endWidth = end; }
        public void SetColors(Color start, Color end) { startColor = start; endColor = end; }
    }

    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
    public enum TextAlignment { Left, Center, Right }
    public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }

    public partial class TextMesh : Component
    {
        public string text = "";
        public Font font;
        public int fontSize;
        public float characterSize = 1f;
        public float lineSpacing = 1f;
        public float offsetZ;
        public TextAnchor anchor = TextAnchor.UpperLeft;
        public TextAlignment alignment;
        public FontStyle fontStyle;
        public Color color = Color.white;
        public float tabSize = 4f;
        public bool richText = true;
    }

    public partial class AnimationCurve
    {
        public List<Keyframe> keys = new List<Keyframe>();
        public AnimationCurve(params Keyframe[] keys) { this.keys.AddRange(keys); }
        public static AnimationCurve Linear(float t0, float v0, float t1, float v1) => new AnimationCurve(new Keyframe(t0, v0), new Keyframe(t1, v1));
        public static AnimationCurve Constant(float t0, float t1, float v) => Linear(t0, v, t1, v);
        public void AddKey(float time, float value) { keys.Add(new Keyframe(time, value)); keys.Sort((a, b) => a.time.CompareTo(b.time)); }
        public float Evaluate(float t)
        {
            if (keys.Count == 0) return 0;
            if (t <= keys[0].time) return keys[0].value;
            for (int i = 1; i < keys.Count; i++)
                if (t <= keys[i].time) return Mathf.Lerp(keys[i - 1].value, keys[i].value, Mathf.InverseLerp(keys[i - 1].time, keys[i].time, t));
            return keys[keys.Count - 1].value;
        }
    }
    public partial struct Keyframe { public float time, value; public Keyframe(float time, float value) { this.time = time; this.value = value; } }

    public partial class Gradient
    {
        public GradientColorKey[] colorKeys = { new GradientColorKey(Color.white, 0), new GradientColorKey(Color.white, 1) };
        public GradientAlphaKey[] alphaKeys = { new GradientAlphaKey(1, 0), new GradientAlphaKey(1, 1) };
        public void SetKeys(GradientColorKey[] c, GradientAlphaKey[] a) { colorKeys = c; alphaKeys = a; }
        public Color Evaluate(float t)
        {
            Color c = colorKeys.Length == 0 ? Color.white : colorKeys[0].color;
            for (int i = 1; i < colorKeys.Length; i++)
                if (t <= colorKeys[i].time) { c = Color.Lerp(colorKeys[i - 1].color, colorKeys[i].color, Mathf.InverseLerp(colorKeys[i - 1].time, colorKeys[i].time, t)); break; }
                else c = colorKeys[i].color;
            return c;
        }
    }
    public partial struct GradientColorKey { public Color color; public float time; public GradientColorKey(Color c, float t) { color = c; time = t; } }
    public partial struct GradientAlphaKey { public float alpha, time; public GradientAlphaKey(float a, float t) { alpha = a; time = t; } }

    public static partial class Graphics
    {
        // Nothing is drawn; the count of instanced draws is kept so a test can see it happened.
        public static int InstancedDraws;
        public static void DrawMeshInstanced(Mesh mesh, int submeshIndex, Material material, Matrix4x4[] matrices, int count, MaterialPropertyBlock properties, ShadowCastingMode castShadows, bool receiveShadows, int layer)
            => InstancedDraws++;
        public static void DrawMeshInstanced(Mesh mesh, int submeshIndex, Material material, List<Matrix4x4> matrices) => InstancedDraws++;
        public static void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int layer) { }
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
    public enum IndexFormat { UInt16, UInt32 }
    public enum GraphicsDeviceType { Direct3D11 = 2, Null = 4, OpenGLES3 = 11, Metal = 16, OpenGLCore = 17, Direct3D12 = 18, Vulkan = 21 }
    public enum CullMode { Off, Front, Back }
    public enum CompareFunction { Disabled, Never, Less, Equal, LessEqual, Greater, NotEqual, GreaterEqual, Always }
    public enum BlendMode { Zero, One, DstColor, SrcColor, OneMinusDstColor, SrcAlpha, OneMinusSrcColor, DstAlpha, OneMinusDstAlpha, SrcAlphaSaturate, OneMinusSrcAlpha }
}
