namespace MyDirtyHoe;

using System.Collections.Generic;

// The vertex and paint changes planned for one heightmap.
internal sealed class RampHeightmapEdit
{
  public Heightmap Heightmap;
  public readonly List<RampVertex> Vertices = new();
  public readonly List<RampPaintPixel> Paint = new();
}

// One planned ramp: its shape, the paint to apply and the edits per heightmap.
internal sealed class RampPlan
{
  public RampShape Shape;
  public ITerrainPath Path;
  public MainConfig.RampPaint Paint;
  public int VertexCount;
  public bool IsValid;
  public readonly List<RampHeightmapEdit> Edits = new();
  /// <summary>
  /// Empty, never null, so it can be shown without a check.
  /// </summary>
  public string Reason = string.Empty;
}
