namespace MyDirtyHoe;

using System.Collections.Generic;
using UnityEngine;

// The ramp surface: a finite plane between two endpoints, with a shoulder strip
// around it that blends into the surrounding terrain.
internal readonly struct RampShape : ITerrainPath
{
  public float Length { get; }
  public readonly Vector3 Start;
  public readonly Vector3 End;
  public readonly float HalfWidth;
  public readonly float Shoulder;
  public readonly Vector2 Forward;
  public readonly Vector2 Left;

  public RampShape(Vector3 start, Vector3 end, float halfWidth, float shoulder)
  {
    Start = start;
    End = end;
    HalfWidth = Mathf.Max(0f, halfWidth);
    Shoulder = Mathf.Max(0f, shoulder);
    Vector2 planar = new(end.x - start.x, end.z - start.z);
    Length = planar.magnitude;
    // With start and end at the same XZ, Forward defaults to +Z so Left and every query stay
    // defined.
    Forward = Length > 0.0001f ? planar / Length : Vector2.up;
    Left = new Vector2(-Forward.y, Forward.x);
  }

  // ---- ITerrainPath ---------------------------------------------------------

  public float Width => HalfWidth * 2f;
  public float Rise => End.y - Start.y;
  public float SlopeDegrees => Length > 0.0001f ? Mathf.Atan2(Mathf.Abs(Rise), Length) * Mathf.Rad2Deg : 0f;
  public Vector3 Centre => ToWorld(Length * 0.5f, 0f);

  // Half the diagonal of the ramp plus the shoulder.
  public float Radius => Mathf.Sqrt(Length * Length + Width * Width) * 0.5f + Shoulder;

  // The area of the world-space bounding box, counting both edges.
  public float EstimatedArea
  {
    get
    {
      GetBounds(out float minX, out float maxX, out float minZ, out float maxZ);
      // The +1 per axis counts both edge columns. Example: a box spanning 0 to 4 by 0 to 2 gives 5
      // × 3 = 15.
      return ((maxX - minX) + 1f) * ((maxZ - minZ) + 1f);
    }
  }

  public float HeightAt(float along) =>
    Length > 0.0001f ? Mathf.Lerp(Start.y, End.y, Mathf.Clamp01(along / Length)) : Start.y;

  // ---- queries (world XZ) ---------------------------------------------------

  public void ToLocal(float worldX, float worldZ, out float along, out float across)
  {
    float dx = worldX - Start.x;
    float dz = worldZ - Start.z;
    along = dx * Forward.x + dz * Forward.y;
    across = dx * Left.x + dz * Left.y;
  }

  public Vector3 ToWorld(float along, float across, float heightOffset = 0f)
  {
    float x = Start.x + Forward.x * along + Left.x * across;
    float z = Start.z + Forward.y * along + Left.y * across;
    // Height follows only along; across offsets keep the same height, so the ramp is level side to
    // side.
    return new Vector3(x, HeightAt(along) + heightOffset, z);
  }

  // The weight falls off with the distance outside the ramp rectangle over the shoulder width.
  public bool Sample(float worldX, float worldZ, out float weight, out float surface)
  {
    ToLocal(worldX, worldZ, out float along, out float across);
    weight = TerrainPath.Falloff(DistanceOutside(along, across), Shoulder);
    surface = HeightAt(along);
    return weight > 0f;
  }

  // The paint weight falls off over one metre outside the ramp rectangle.
  public float PaintWeight(float worldX, float worldZ)
  {
    ToLocal(worldX, worldZ, out float along, out float across);
    return TerrainPath.Falloff(DistanceOutside(along, across), TerrainPath.PaintFeather);
  }

  // Points along the centre line every four metres, the end point, and the four outer corners.
  public IEnumerable<Vector3> AccessPoints()
  {
    float half = HalfWidth + Shoulder;
    // Example: length 10 gives points at 0, 4 and 8, then End.
    for (float along = 0f; along < Length; along += 4f)
      yield return ToWorld(along, 0f);
    yield return End;
    for (int i = 0; i < 4; i++)
    {
      // Bit 0 picks the back or front edge, bit 1 the side; the four values cover each corner
      // once.
      float along = (i & 1) == 0 ? -Shoulder : Length + Shoulder;
      float across = (i & 2) == 0 ? -half : half;
      yield return ToWorld(along, across);
    }
  }

  private float DistanceOutside(float along, float across)
  {
    // Distance to the rectangle, not to the centre line, so the sides are flat and the corners
    // round off.
    float onward = along < 0f ? -along : along > Length ? along - Length : 0f;
    float side = Mathf.Max(Mathf.Abs(across) - HalfWidth, 0f);
    return Mathf.Sqrt(onward * onward + side * side);
  }

  // The world-space box around the ramp and its shoulder.
  public void GetBounds(out float minX, out float maxX, out float minZ, out float maxZ)
  {
    float half = HalfWidth + Shoulder;
    minX = minZ = float.MaxValue;
    maxX = maxZ = float.MinValue;
    for (int i = 0; i < 4; i++)
    {
      float along = (i & 1) == 0 ? -Shoulder : Length + Shoulder;
      float across = (i & 2) == 0 ? -half : half;
      Vector3 point = ToWorld(along, across);
      minX = Mathf.Min(minX, point.x);
      maxX = Mathf.Max(maxX, point.x);
      minZ = Mathf.Min(minZ, point.z);
      maxZ = Mathf.Max(maxZ, point.z);
    }
  }
}
