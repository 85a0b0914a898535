using UnityEngine;
using Jotunn.Managers;

namespace MyDirtyHoe
{
	// The small fish that swim in a pond: three of them, cloned from the
	// "mm_pond_fish" bundle model, swimming along smooth random paths under the
	// water inside the pond's inner edge.
	//
	// They are plain objects - no Piece, no net view, no collider, no saving.
	// The paths are a pure function of time and seed, so all players see the
	// same fish.
	internal sealed class PondFish : MonoBehaviour
	{
		private const string BundleName = "mm_pond_fish";
		private const string PrefabName = "mm_pond_fish_swimming";
		internal const int Count = 3;
		private const float RangeFraction = 0.75f;
		private const float Clearance = 0.2f;
		private const int PointTries = 8;
		private const float SwimDepth = 0.3f;
		private const float LegTime = 6f;
		private const float WiggleAngle = 8f;
		private const float WiggleRate = 9f;
		private const float BobHeight = 0.05f;

		private static GameObject _prefab;

		// The pond the path is measured from; _seed fixes the paths, the start
		// time is network time at spawn.
		private PondWater _pond;
		private int _seed;
		private double _start;
		private float _height;
		private float _offset;
		private float _heading;
		/// <summary>
		/// int.MinValue never equals a real leg, so the first Swim always fills the points.
		/// </summary>
		private int _leg = int.MinValue;
		private readonly Vector3[] _points = new Vector3[4];

		// Turns the model so it faces along the heading.
		private static readonly Quaternion ModelForward = Quaternion.Euler(0f, 90f, 0f);

		// Terrain is what blocks a path point.
		private static readonly int TerrainMask = LayerMask.GetMask("terrain");

		// Creates the prefab once: the bundle's fish with every WearNTear, Piece,
		// ZNetView and Collider removed.
		internal static GameObject Prefab()
		{
			if (_prefab != null) return _prefab;
			var source = MyDirtyHoeMod.dirtyhoe != null ? MyDirtyHoeMod.dirtyhoe.LoadAsset<GameObject>(BundleName) : null;
			if (source == null)
			{
				Jotunn.Logger.LogWarning($"Could not find the fish \"{BundleName}\" in the asset bundle; ponds will have no fish.");
				return null;
			}

			// The clone is made once and cached; the components are stripped so the fish stays
			// local and never saves or blocks.
			_prefab = PrefabManager.Instance.CreateClonedPrefab(PrefabName, source);
			if (_prefab == null) return null;
			foreach (var wnt in _prefab.GetComponentsInChildren<WearNTear>(true)) Object.DestroyImmediate(wnt);
			foreach (var piece in _prefab.GetComponentsInChildren<Piece>(true)) Object.DestroyImmediate(piece);
			foreach (var nview in _prefab.GetComponentsInChildren<ZNetView>(true)) Object.DestroyImmediate(nview);
			foreach (var col in _prefab.GetComponentsInChildren<Collider>(true)) Object.DestroyImmediate(col);
			return _prefab;
		}

		// Spawns the fish into the pond, a little under its water (but no lower
		// than halfway down to the floor), each with its own seed and phase. They
		// are parented under the pond.
		internal static void Spawn(PondWater pond, float level, float floor, int seed, double start)
		{
			var prefab = Prefab();
			if (prefab == null) return;
			// For level 2 and floor 1.2 this is max(1.7, 1.6) = 1.7; in a shallow pond the halfway
			// mark wins.
			float depth = Mathf.Max(level - SwimDepth, Mathf.Lerp(floor, level, 0.5f));
			var center = pond.transform.position;
			for (int i = 0; i < Count; i++)
			{
				var fish = Object.Instantiate(prefab, new Vector3(center.x, depth, center.z), ModelForward, pond.transform).AddComponent<PondFish>();
				fish._pond = pond;
				// Different primes per index give each fish its own path from the same pond seed.
				fish._seed = seed * 31 + i * 7919;
				fish._start = start;
				fish._height = depth;
				fish._offset = i * 2.1f;
				// Salt 0 with leg 0 is never used by Point, which only draws for legs above 0.
				fish._heading = Hash01(fish._seed, 0, 0) * 360f;
				fish.Swim();
			}
		}

		// Network time; falls back to the application clock with no session.
		private static double Now => ZNet.instance != null ? ZNet.instance.GetTimeSeconds() : Time.timeAsDouble;

		// A well-mixed number in [0, 1) for (seed, leg, salt).
		private static float Hash01(int seed, int leg, int salt)
		{
			unchecked
			{
				// unchecked lets the multiplications wrap; the result keeps 24 bits, so dividing
				// by 2^24 gives a value below 1.
				uint x = (uint)seed * 0x9E3779B1u ^ (uint)leg * 0x85EBCA77u ^ (uint)salt * 0xC2B2AE3Du;
				x = (x ^ (x >> 15)) * 0x2C1B3C6Du;
				x = (x ^ (x >> 12)) * 0x297A2D39u;
				x = (x ^ (x >> 15)) & 0xFFFFFFu;
				return x / 16777216f;
			}
		}

		// The path point for a leg: the pond centre for leg 0 and before, else up
		// to PointTries random points inside RangeFraction of the pond's inner
		// edge. The first one without terrain reaching above Clearance under the
		// swim height wins; if none does, the centre.
		private Vector3 Point(int leg)
		{
			var center = _pond.transform.position;
			// Legs before the first all return the centre, so every fish starts from the middle.
			if (leg <= 0) return center;
			for (int draw = 0; draw < PointTries; draw++)
			{
				// Even salts pick the angle and odd salts the reach, so the two draws of one try
				// differ.
				float angle = Hash01(_seed, leg, draw * 2) * Mathf.PI * 2f;
				var direction = new Vector3(Mathf.Cos(angle), 0f, Mathf.Sin(angle));
				// Reach runs from Clearance to 1 times the edge times 0.75, keeping points off the
				// exact centre and off the rim.
				float reach = Mathf.Lerp(Clearance, 1f, Hash01(_seed, leg, draw * 2 + 1)) * _pond.InnerEdge(direction) * RangeFraction;
				var candidate = center + direction * reach;
				// Cast down from above the swim height; no terrain hit, or terrain
				// well below the fish, means the point is free.
				if (!Physics.Raycast(new Vector3(candidate.x, _height + 5f, candidate.z), Vector3.down, out var hit, 20f, TerrainMask) || hit.point.y <= _height - Clearance)
				{
					return candidate;
				}
			}
			return center;
		}

		// Catmull-Rom segment and its time-slope across four points.
		private static Vector3 CatmullRom(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t)
		{
			return 0.5f * (2f * p1
								+ (p2 - p0) * t
								+ (2f * p0 - 5f * p1 + 4f * p2 - p3) * (t * t)
								+ (3f * p1 - p0 - 3f * p2 + p3) * (t * t * t));
		}

		private static Vector3 CatmullRomSlope(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t)
		{
			return 0.5f * (p2 - p0
								+ (2f * p0 - 5f * p1 + 4f * p2 - p3) * (2f * t)
								+ (3f * p1 - p0 - 3f * p2 + p3) * (3f * t * t));
		}

		private void Update()
		{
			Swim();
		}

		// Places the fish on its path: each leg lasts LegTime seconds, the heading
		// follows the path's slope, and the fish wiggles and bobs on sines. The
		// position is capped at RangeFraction of the pond's inner edge.
		private void Swim()
		{
			if (_pond == null) return;
			// Clamped at zero so a clock a little behind the spawn time does not yield negative
			// legs.
			double t = System.Math.Max(0, Now - _start);
			int leg = (int)System.Math.Floor(t / LegTime);
			// param is the fraction of the current leg, in [0, 1).
			float param = (float)(t / LegTime - leg);
			// Four points per segment; recomputed only when the leg changes.
			if (leg != _leg)
			{
				_leg = leg;
				// Points for legs leg-1 to leg+2; the segment runs between the middle two, so leg
				// boundaries join smoothly.
				for (int i = 0; i < _points.Length; i++) _points[i] = Point(leg - 1 + i);
			}
			var p = CatmullRom(_points[0], _points[1], _points[2], _points[3], param);
			var slope = CatmullRomSlope(_points[0], _points[1], _points[2], _points[3], param);
			slope.y = 0f;
			// A near-zero slope keeps the last heading instead of snapping to an arbitrary angle.
			if (slope.sqrMagnitude > 0.0001f) _heading = Mathf.Atan2(slope.x, slope.z) * Mathf.Rad2Deg;
			var center = _pond.transform.position;
			var offset = new Vector3(p.x - center.x, 0f, p.z - center.z);
			float maxReach = _pond.InnerEdge(offset) * RangeFraction;
			// The spline can overshoot its points, so the position is clamped back inside the
			// range.
			if (offset.magnitude > maxReach) offset = offset.normalized * maxReach;
			// Each fish runs the wiggle and bob at its own time offset.
			double wiggle = (t + _offset) * WiggleRate;
			// Taking the modulo in double keeps the sine argument small in float for long
			// sessions.
			float yaw = Mathf.Sin((float)(wiggle % (System.Math.PI * 2)));
			// The bob runs at 0.13 of the wiggle rate, a slow rise and fall.
			float bob = Mathf.Sin((float)(wiggle * 0.13 % (System.Math.PI * 2)));
			transform.position = new Vector3(center.x + offset.x, _height + bob * BobHeight, center.z + offset.z);
			transform.rotation = Quaternion.Euler(0f, _heading + yaw * WiggleAngle, 0f) * ModelForward;
		}
	}
}
