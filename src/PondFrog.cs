using System;
using System.Collections.Generic;
using Jotunn.Managers;
using UnityEngine;

namespace MyDirtyHoe
{
	// Helpers for the frog piece, "mm_pond_frog":
	//
	// - a box collider around the model;
	// - a volume component that applies the frog volume setting to its sounds;
	// - its icon.
	internal static class PondFrog
	{
		internal const string PrefabName = "mm_pond_frog";

		// The icon shipped with the mod, preferred over a render.
		private const string IconName = "pond_frog";

		// Applies the frog volume setting to every sound on the model, and
		// silences the sounds of copies created without network init.
		internal sealed class Volume : MonoBehaviour
		{
			internal static readonly List<Volume> Active = new List<Volume>();

			private void Awake()
			{
				// Objects made without network init, such as placement ghosts and renders, stay
				// silent.
				if (ZNetView.m_forceDisableInit)
				{
					foreach (var zsfx in GetComponentsInChildren<ZSFX>(true))
					{
						zsfx.enabled = false;
					}
				}
			}

			private void OnEnable()
			{
				// Registered while enabled so a settings change can reach every live frog through
				// ApplyVolume.
				Active.Add(this);
				Apply();
			}

			private void OnDisable()
			{
				Active.Remove(this);
			}

			internal void Apply()
			{
				foreach (var zsfx in GetComponentsInChildren<ZSFX>(true))
				{
					zsfx.SetVolumeModifier(MainConfig.frogVolume.Value);
				}
			}
		}

		// One box around every skinned mesh, in prefab space, or a default
		// 40 x 25 x 40 cm box when there is none; at least 10 cm each way. A
		// prefab that already has a collider is left alone.
		internal static void AddCollider(GameObject prefab)
		{
			if (prefab.GetComponentInChildren<Collider>(true) != null) return;

			// The default box is used only when no skinned mesh with a mesh is found.
			var bounds = new Bounds(new Vector3(0f, 0.12f, 0f), new Vector3(0.4f, 0.25f, 0.4f));
			bool seeded = false;
			foreach (var smr in prefab.GetComponentsInChildren<SkinnedMeshRenderer>(true))
			{
				if (smr.sharedMesh == null) continue;
				var local = smr.sharedMesh.bounds;
				for (int corner = 0; corner < 8; corner++)
				{
					var p = local.center + Vector3.Scale(local.extents, new Vector3(
								(corner & 1) == 0 ? -1f : 1f,
								(corner & 2) == 0 ? -1f : 1f,
								(corner & 4) == 0 ? -1f : 1f));
					// Each mesh-bounds corner is moved into the prefab root's space so the box
					// fits regardless of child transforms.
					var root = prefab.transform.InverseTransformPoint(smr.transform.TransformPoint(p));
					if (seeded) bounds.Encapsulate(root);
					else { bounds = new Bounds(root, Vector3.zero); seeded = true; }
				}
			}

			var box = prefab.AddComponent<BoxCollider>();
			box.center = bounds.center;
			// Each side is at least 10 cm, so a flat mesh still gets a usable collider.
			box.size = Vector3.Max(bounds.size, Vector3.one * 0.1f);
		}

		// Adds the volume component once.
		internal static void AddVolume(GameObject prefab)
		{
			if (prefab.GetComponent<Volume>() == null) prefab.AddComponent<Volume>();
		}

		internal static void ApplyVolume()
		{
			foreach (var volume in Volume.Active)
			{
				// Destroyed components can still be listed if OnDisable did not run; they are
				// skipped.
				if (volume != null) volume.Apply();
			}
		}

		// The shipped icon if there is one, else an isometric render of the
		// prefab, else the pond piece's icon.
		internal static Sprite Icon(GameObject prefab)
		{
			var icon = MyDirtyHoeMod.LoadBundleIcon(IconName);
			if (icon != null) return icon;
			// A render failure is logged and falls through to the pond icon, so a missing icon
			// never breaks loading.
			try
			{
				icon = RenderManager.Instance.Render(new RenderManager.RenderRequest(prefab)
				{
					Rotation = RenderManager.IsometricRotation,
					UseCache = true
				});
			}
			catch (Exception e)
			{
				Jotunn.Logger.LogWarning("Could not render an icon for the frog: " + e.Message);
			}
			if (icon == null)
			{
				var pond = MyDirtyHoeMod.dirtyhoe.LoadAsset<GameObject>("mm_place_pond_01");
				icon = pond != null ? pond.GetComponent<Piece>().m_icon : null;
			}
			return icon;
		}
	}
}
