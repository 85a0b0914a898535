// Stand-in for the Unity engine's renderers as plain data holders (nothing is drawn): Renderer,
// MeshRenderer, SkinnedMeshRenderer, ParticleSystemRenderer, MeshFilter, LineRenderer, TextMesh,
// Graphics; RequireComponent (AddComponent adds what a type requires).
using System.Linq;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public partial class Renderer : Component
    {
        public bool enabled = true;
        public Material[] u_sharedMaterials = new Material[0];
        public bool u_ownMaterials;
        public ShadowCastingMode shadowCastingMode = ShadowCastingMode.On;
        public bool receiveShadows = true;

        public Material sharedMaterial
        {
            get => u_sharedMaterials.Length > 0 ? u_sharedMaterials[0] : null;
            set { u_sharedMaterials = new[] { value }; u_ownMaterials = false; }
        }
        public Material[] sharedMaterials { get => (Material[])u_sharedMaterials.Clone(); set { u_sharedMaterials = (Material[])(value ?? new Material[0]).Clone(); u_ownMaterials = false; } }

        // Like the engine, reading .material gives this renderer its own copies of its materials.
        public Material material
        {
            get
            {
                if (!u_ownMaterials)
                {
                    u_sharedMaterials = u_sharedMaterials.Select(m => m == null ? null : new Material(m) { name = m.name + " (Instance)" }).ToArray();
                    u_ownMaterials = true;
                }
                return sharedMaterial;
            }
            set { u_sharedMaterials = new[] { value }; u_ownMaterials = true; }
        }
    }

    public partial class MeshRenderer : Renderer { }
    public partial class SkinnedMeshRenderer : Renderer { public Mesh sharedMesh; }
    public partial class ParticleSystemRenderer : Renderer { }
    public partial class MeshFilter : Component { public Mesh sharedMesh; }

    public enum LineAlignment { View, TransformZ }

    public partial class LineRenderer : Renderer
    {
        public Vector3[] u_positions = new Vector3[0];
        public bool useWorldSpace = true;
        public bool loop;
        public float widthMultiplier = 1f;
        public Color startColor = Color.white, endColor = Color.white;
        public int numCornerVertices, numCapVertices;
        public LineAlignment alignment;

        public int positionCount
        {
            get => u_positions.Length;
            set { var p = new Vector3[System.Math.Max(0, value)]; System.Array.Copy(u_positions, p, System.Math.Min(p.Length, u_positions.Length)); u_positions = p; }
        }
        public void SetPosition(int index, Vector3 p) => u_positions[index] = p;
        public Vector3 GetPosition(int index) => u_positions[index];
        /// <summary>
        /// Unity's SetPositions leaves positionCount as it is and fills only up to it, so
        /// positionCount has to be set first; this stub instead resizes positionCount to the
        /// array's length before copying.
        /// </summary>
        public void SetPositions(Vector3[] positions) { positionCount = positions.Length; System.Array.Copy(positions, u_positions, positions.Length); }
    }

    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
    public enum TextAlignment { Left, Center, Right }
    public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }

    [RequireComponent(typeof(MeshRenderer))]
    public partial class TextMesh : Component
    {
        public string text = "";
        public Font font;
        public int fontSize;
        public float characterSize = 1f;
        public TextAnchor anchor = TextAnchor.UpperLeft;
        public TextAlignment alignment;
        public Color color = Color.white;
        public bool richText = true;
    }

    [System.AttributeUsage(System.AttributeTargets.Class, AllowMultiple = true)]
    public sealed partial class RequireComponent : System.Attribute
    {
        public System.Type m_Type0;
        /// <summary>
        /// Unity's RequireComponent also has constructors taking two or three types, kept in
        /// m_Type1 and m_Type2; this stub accepts one type per attribute, so several requirements
        /// need several attributes.
        /// </summary>
        public RequireComponent(System.Type requiredComponent) { m_Type0 = requiredComponent; }
    }

    public static partial class Graphics
    {
        // Nothing is drawn; the count of instanced draws is kept so a test can see it happened.
        public static int InstancedDraws;
        public static void DrawMeshInstanced(Mesh mesh, int submeshIndex, Material material, Matrix4x4[] matrices, int count, MaterialPropertyBlock properties, ShadowCastingMode castShadows, bool receiveShadows, int layer)
            => InstancedDraws++;
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
    public enum GraphicsDeviceType { Direct3D11 = 2, Null = 4, OpenGLCore = 17, Direct3D12 = 18, Vulkan = 21 }
    public enum CullMode { Off, Front, Back }
    public enum CompareFunction { Disabled, Never, Less, Equal, LessEqual, Greater, NotEqual, GreaterEqual, Always }
    public enum BlendMode { Zero, One, DstColor, SrcColor, OneMinusDstColor, SrcAlpha, OneMinusSrcColor, DstAlpha, OneMinusDstAlpha, SrcAlphaSaturate, OneMinusSrcAlpha }
}
