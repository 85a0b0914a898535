/*
 * Builds one hidden root object holding five line renderers and a text label, all drawn with a
 * single shared material, then repositions and recolours them on each call. Every part is created
 * only when a material can be made; otherwise IsUsable stays false and each Show method returns at
 * once. ShowPoint, ShowLine and ShowShape each activate the root, enable just the guides they use
 * and disable the rest, so switching between them leaves nothing stale. Hide only deactivates the
 * root, while Dispose destroys it together with the material.
 */
namespace MyDirtyHoe;

using UnityEngine;
using UnityEngine.Rendering;
using static MyDirtyHoe.MainConfig;

// World-space guides for the ramp: poles at the ends, the centre line, the outline and
// a label with the height and slope. They are removed by Dispose.
internal sealed class RampPreview
{
  private const float LineHeight = 0.2f;
  private const float PoleHeight = 1.5f;
  private const float LabelHeight = 1.75f;
  private static readonly Color ValidColor = new(0.45f, 1f, 0.55f, 0.75f);
  private static readonly Color InvalidColor = new(1f, 0.35f, 0.3f, 0.75f);

  // A translucent, unlit material drawn on top of everything.
  internal static Material CreateMaterial()
  {
    Shader shader = Shader.Find("Hidden/Internal-Colored") ?? Shader.Find("Sprites/Default");
    if (shader == null) return null;

    Material material = new(shader) { hideFlags = HideFlags.HideAndDontSave };
    // Blend, cull and depth settings are set only when the shader exposes these properties;
    // otherwise the fallback shader keeps its own.
    if (material.HasProperty("_ZTest"))
    {
      material.SetInt("_SrcBlend", (int)BlendMode.SrcAlpha);
      material.SetInt("_DstBlend", (int)BlendMode.OneMinusSrcAlpha);
      material.SetInt("_Cull", (int)CullMode.Off);
      material.SetInt("_ZWrite", 0);
      material.SetInt("_ZTest", (int)CompareFunction.Always);
    }
    // Queue 4000 is Unity's overlay range, drawn after the transparent queue at 3000.
    material.renderQueue = 4000;
    return material;
  }
  private readonly GameObject root;
  private readonly Material material;
  private readonly LineRenderer startPole;
  private readonly LineRenderer endPole;
  private readonly LineRenderer centreLine;
  private readonly LineRenderer outline;
  private readonly LineRenderer shoulderOutline;
  private readonly Transform endLabel;
  private readonly TextMesh endLabelText;
  /// <summary>
  /// When this is false, root and every renderer are null, so each Show method must check it first.
  /// </summary>
  public bool IsUsable { get; }

  public RampPreview()
  {
    material = CreateMaterial();
    // Returning here leaves root null, which is why Hide and Dispose test for null.
    if (material == null) return;

    root = new GameObject("MyDirtyHoe_RampPreview");
    // The guides survive scene loads; only Dispose removes them.
    Object.DontDestroyOnLoad(root);
    startPole = CreateLine("StartPole", 0.06f, false);
    endPole = CreateLine("EndPole", 0.06f, false);
    centreLine = CreateLine("CentreLine", 0.04f, false);
    outline = CreateLine("Outline", 0.055f, true);
    shoulderOutline = CreateLine("ShoulderOutline", 0.03f, true);
    endLabelText = CreateLabel(out endLabel);
    // The guides start hidden until the first Show call.
    Hide();
    IsUsable = true;
  }

  private TextMesh CreateLabel(out Transform labelTransform)
  {
    GameObject label = new("EndHeightLabel");
    label.transform.SetParent(root.transform, false);
    TextMesh text = label.AddComponent<TextMesh>();
    text.font = Resources.GetBuiltinResource<Font>("Arial.ttf");
    text.characterSize = 0.12f;
    text.fontSize = 64;
    text.anchor = TextAnchor.MiddleCenter;
    text.alignment = TextAlignment.Center;

    MeshRenderer renderer = label.GetComponent<MeshRenderer>();
    // The text mesh is drawn with the built-in font's own material rather than the line material.
    renderer.sharedMaterial = text.font.material;
    renderer.shadowCastingMode = ShadowCastingMode.Off;
    renderer.receiveShadows = false;

    labelTransform = label.transform;
    return text;
  }

  /// <summary>
  /// Parenting every guide under root lets a single SetActive or Destroy on root cover all of them.
  /// </summary>
  private LineRenderer CreateLine(string name, float width, bool loop)
  {
    GameObject child = new(name);
    child.transform.SetParent(root.transform, false);
    LineRenderer line = child.AddComponent<LineRenderer>();
    line.sharedMaterial = material;
    // The points are world coordinates, so the root's transform has no effect on where lines
    // appear.
    line.useWorldSpace = true;
    line.loop = loop;
    line.widthMultiplier = width;
    line.numCapVertices = 2;
    line.numCornerVertices = 2;
    line.shadowCastingMode = ShadowCastingMode.Off;
    line.receiveShadows = false;
    // The line faces the camera.
    line.alignment = LineAlignment.View;
    return line;
  }

  public void Hide()
  {
    if (root != null) root.SetActive(false);
  }

  public void Dispose()
  {
    if (root != null) Object.Destroy(root);
    if (material != null) Object.Destroy(material);
  }

  public void ShowPoint(Vector3 foot)
  {
    if (!IsUsable) return;
    root.SetActive(true);
    SetPole(startPole, foot, ValidColor);
    // This clears the guides an earlier ShowLine or ShowShape may have left enabled.
    endPole.enabled = false;
    centreLine.enabled = false;
    outline.enabled = false;
    shoulderOutline.enabled = false;
    endLabel.gameObject.SetActive(false);
  }

  public void ShowLine(Vector3 start, Vector3 end, bool valid)
  {
    if (!IsUsable) return;
    root.SetActive(true);
    Color colour = valid ? ValidColor : InvalidColor;
    SetPole(startPole, start, colour);
    SetPole(endPole, end, colour);

    centreLine.enabled = true;
    SetLine(centreLine, colour, start + Vector3.up * LineHeight, end + Vector3.up * LineHeight);
    outline.enabled = false;
    shoulderOutline.enabled = false;
    // Rise is the height difference and run the horizontal XZ distance: from (0,10,0) to (3,12,4)
    // the rise is 2 and the run 5, which gives the label "+2.0 m" and "22°".
    SetEndLabel(end, end.y - start.y, new Vector2(end.x - start.x, end.z - start.z).magnitude, colour);
  }

  public void ShowShape(RampShape shape, bool valid)
  {
    if (!IsUsable) return;
    root.SetActive(true);
    Color colour = valid ? ValidColor : InvalidColor;
    // The shoulder uses the same hue as the ramp at alpha 0.4 instead of 0.75.
    Color shoulderColour = new(colour.r, colour.g, colour.b, 0.4f);

    SetPole(startPole, shape.Start, colour);
    SetPole(endPole, shape.End, colour);
    centreLine.enabled = true;
    // Both points take their height from HeightAt, so the centre line climbs from Start.y to
    // End.y.
    SetLine(centreLine, colour, shape.ToWorld(0f, 0f, LineHeight), shape.ToWorld(shape.Length, 0f, LineHeight));

    // The ramp itself: a pure rectangle, not capsule ends.
    float half = shape.HalfWidth;
    outline.enabled = true;
    SetLine(outline, colour,
      shape.ToWorld(0f, -half, LineHeight), shape.ToWorld(shape.Length, -half, LineHeight),
      shape.ToWorld(shape.Length, half, LineHeight), shape.ToWorld(0f, half, LineHeight));

    // A shoulder of 0.01 m or less counts as none and its outline is hidden.
    if (shape.Shoulder > 0.01f)
    {
      // The shoulder rectangle reaches Shoulder past every side, the same corners GetBounds uses.
      float outer = half + shape.Shoulder;
      float backward = -shape.Shoulder;
      float forward = shape.Length + shape.Shoulder;
      shoulderOutline.enabled = true;
      SetLine(shoulderOutline, shoulderColour,
        shape.ToWorld(backward, -outer, LineHeight), shape.ToWorld(forward, -outer, LineHeight),
        shape.ToWorld(forward, outer, LineHeight), shape.ToWorld(backward, outer, LineHeight));
    }
    else shoulderOutline.enabled = false;

    SetEndLabel(shape.End, shape.Rise, shape.Length, colour);
  }

  private void SetEndLabel(Vector3 end, float rise, float run, Color color)
  {
    // The slope angle of the rise over the run, in degrees.
    float degrees = run > 0.0001f
      ? Mathf.Atan2(Mathf.Abs(rise), run) * Mathf.Rad2Deg
      : 0f;
    endLabel.gameObject.SetActive(true);
    // A negative rise already gets its minus from ToString, and the angle uses the absolute rise,
    // so -2.0 m over a 5 m run shows "-2.0 m" and "22°".
    endLabelText.text =
      (rise >= 0f ? "+" : "") + rise.ToString("F1") + " m\n" + degrees.ToString("F0") + "°";
    endLabelText.color = color;
    endLabel.position = end + Vector3.up * LabelHeight;
    Camera camera = Utils.GetMainCamera();
    if (camera != null)
      endLabel.rotation = Quaternion.LookRotation(endLabel.position - camera.transform.position);
  }

  private static void SetPole(LineRenderer line, Vector3 foot, Color color)
  {
    line.enabled = true;
    SetLine(line, color, foot, foot + Vector3.up * PoleHeight);
  }

  /// <summary>
  /// With loop set, the last point joins back to the first, so four corners close into a rectangle.
  /// </summary>
  private static void SetLine(LineRenderer line, Color color, params Vector3[] points)
  {
    line.positionCount = points.Length;
    line.SetPositions(points);
    line.startColor = color;
    line.endColor = color;
  }
}
