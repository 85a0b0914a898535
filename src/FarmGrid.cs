/*
 * Lines up planting with the hoe. While the local player holds it with a Planting piece selected,
 * the placement ghost snaps to a square grid anchored on the nearest plant, and the grid is drawn
 * with line renderers. A placement closer to a plant than their grow radii allow is refused with a
 * message. SetupConfigurations must run first, since the patches read only the static copies it
 * makes and stay idle while _enabled is false. Both patches share Active, PlantsNear and
 * GrowRadius, so a custom radius changes snapping, drawing and refusal alike.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using BepInEx.Bootstrap;
using HarmonyLib;
using UnityEngine;

namespace MyDirtyHoe
{
    /// <summary>
    /// Snaps the hoe's Planting pieces to a grid around the nearest plant, spaced so each plant has
    /// room to grow, draws the grid, and refuses a plant that would crowd another.
    /// </summary>
    internal static class FarmGrid
    {
        // Mods that draw their own farm grid; with one loaded, this grid stays off.
        private static readonly string[] GridMods = { "FarmGrid", "Farm Grid Remake", "Farming Grid", "Plant Easily" };

        private static bool _enabled;
        private static int _snapAngles;
        private static float _extraSpacing;
        private static int _sections;
        private static float _yOffset;
        /// <summary>
        /// Maps a prefab name to its grow radius; an entry here wins over the Plant component and
        /// makes any object with that name count as a plant.
        /// </summary>
        private static readonly Dictionary<string, float> CustomRadius = new Dictionary<string, float>();

        private static GameObject _lines;
        private static Material _material;

        /// <summary>Reads the six Farm Grid Settings into the grid's configuration.</summary>
        internal static void SetupConfigurations()
        {
            // The grid is off when any loaded plug-in's name is in GridMods, whatever the setting
            // says.
            _enabled = MainConfig.farmGridEnabled.Value
                && !Chainloader.PluginInfos.Values.Any(info => GridMods.Contains(info.Metadata.Name));
            _snapAngles = MainConfig.farmGridSnapAngles.Value;
            _extraSpacing = MainConfig.farmGridPlantSpacing.Value;
            _sections = MainConfig.farmGridSections.Value;
            _yOffset = MainConfig.farmGridYOffset.Value;

            CustomRadius.Clear();
            // Example: "A:0.5,B,C:x" stores only A with 0.5. Numbers use the invariant culture, so
            // a point is the decimal mark, and a later pair for the same name replaces an earlier
            // one.
            foreach (string pair in MainConfig.farmGridCustomPlants.Value.Split(','))
            {
                // "Prefab:radius"; a malformed pair is skipped.
                string[] parts = pair.Split(':');
                if (parts.Length == 2 && parts[0].Trim().Length > 0
                    && float.TryParse(parts[1].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out float radius))
                {
                    CustomRadius[parts[0].Trim()] = radius;
                }
            }
        }

        /// <summary>The room a plant needs to grow, or -1 for anything that is not a plant.</summary>
        private static float GrowRadius(GameObject go)
        {
            if (CustomRadius.TryGetValue(Utils.GetPrefabName(go.name), out float custom)) { return custom; }
            Plant plant = go.GetComponent<Plant>();
            return plant != null ? plant.m_growRadius : -1f;
        }

        private static bool Active(Player player, out Piece piece)
        {
            piece = null;
            if (!_enabled || player != Player.m_localPlayer || !Selection_Patches.IsUsingHoe(player)) { return false; }
            piece = player.m_buildPieces.GetSelectedPiece();
            return PlantingCategory.IsPlantingPiece(piece);
        }

        /// <summary>The plants (and Custom Plants) near a point, each with its grow radius.</summary>
        private static List<KeyValuePair<GameObject, float>> PlantsNear(Vector3 point, float range, GameObject ghost)
        {
            var found = new List<KeyValuePair<GameObject, float>>();
            foreach (Collider collider in Physics.OverlapSphere(point, range))
            {
                // A plant's colliders are traced up to its networked object, so a plant with
                // several colliders is listed once; objects without such a parent are taken as
                // they are.
                ZNetView view = collider.GetComponentInParent<ZNetView>();
                GameObject go = view != null ? view.gameObject : collider.gameObject;
                if (go == ghost || found.Any(pair => pair.Key == go)) { continue; }
                float radius = GrowRadius(go);
                if (radius >= 0f) { found.Add(new KeyValuePair<GameObject, float>(go, radius)); }
            }
            return found;
        }

        private static Vector3 Flat(Vector3 v)
        {
            return new Vector3(v.x, 0f, v.z);
        }

        /// <summary>The plant the point would crowd, or null when every plant has room.</summary>
        private static GameObject Crowded(Vector3 point, float radius, GameObject ghost)
        {
            foreach (var plant in PlantsNear(point, radius + 10f, ghost))
            {
                // Distance is measured flat, and a plant must be at least the larger of the two
                // radii away. An existing plant of radius 0.5 and a new one of radius 1, placed
                // 0.8 apart, are refused, since 0.8 < 1.
                if (Flat(plant.Key.transform.position - point).magnitude < Mathf.Max(plant.Value, radius)) { return plant.Key; }
            }
            return null;
        }

        [HarmonyPatch(typeof(Player), nameof(Player.UpdatePlacementGhost))]
        private static class Player_UpdatePlacementGhost_Patch
        {
            private static void Postfix(Player __instance, GameObject ___m_placementGhost)
            {
                if (!Active(__instance, out Piece piece) || ___m_placementGhost == null || !___m_placementGhost.activeSelf)
                {
                    if (_lines != null) { _lines.SetActive(false); }
                    return;
                }

                Transform ghost = ___m_placementGhost.transform;
                // A selected piece that is not a plant gives -1, which is clamped to 0.
                float radius = Mathf.Max(GrowRadius(piece.gameObject), 0f);
                Vector3 centre = ghost.position;
                Vector3 axis;

                var near = PlantsNear(centre, radius + 10f, ___m_placementGhost);
                if (near.Count > 0)
                {
                    var nearest = near.OrderBy(pair => Flat(pair.Key.transform.position - centre).sqrMagnitude).First();
                    // Example: a nearest radius of 0.5, an own radius of 0.75 and an extra spacing
                    // of 0.2 give a spacing of 0.95.
                    float spacing = Mathf.Max(nearest.Value, radius) + _extraSpacing;
                    centre = nearest.Key.transform.position;
                    // The grid follows the row the nearest plant is in, else the plant's own facing.
                    var neighbour = PlantsNear(centre, spacing * 1.5f, nearest.Key)
                        .Where(pair => pair.Key != ___m_placementGhost && pair.Key != nearest.Key)
                        .OrderBy(pair => Flat(pair.Key.transform.position - centre).sqrMagnitude).FirstOrDefault();
                    // With no neighbour, FirstOrDefault yields a pair whose Key is null, so the
                    // nearest plant's forward direction is used.
                    axis = neighbour.Key != null ? Flat(neighbour.Key.transform.position - centre).normalized : Flat(nearest.Key.transform.forward).normalized;
                    Vector3 side = Vector3.Cross(Vector3.up, axis);

                    Vector3 offset = Flat(ghost.position - centre);
                    // The ghost's flat offset is counted in whole grid steps along each direction.
                    // With spacing 1, an offset of 1.4 along the row and -0.3 across it gives
                    // steps 1 and 0.
                    int axisSteps = Mathf.RoundToInt(Vector3.Dot(offset, axis) / spacing);
                    int sideSteps = Mathf.RoundToInt(Vector3.Dot(offset, side) / spacing);
                    // Step (0, 0) is the nearest plant's own spot, so the ghost moves one step
                    // along the row instead; without a heightmap, the height stays at the plant's.
                    if (axisSteps == 0 && sideSteps == 0) { axisSteps = 1; }
                    Vector3 snapped = centre + (axis * axisSteps + side * sideSteps) * spacing;
                    if (Heightmap.GetHeight(snapped, out float height)) { snapped.y = height; }
                    ghost.position = snapped;
                    DrawGrid(centre, axis, spacing);
                }
                else
                {
                    float yaw = ghost.rotation.eulerAngles.y;
                    if (_snapAngles > 0)
                    {
                        float step = 360f / _snapAngles;
                        // Example: 8 snap angles give 45° steps, so a yaw of 100° rounds to 2
                        // steps, which is 90°; a setting of 0 leaves the rotation free.
                        yaw = Mathf.Round(yaw / step) * step;
                        ghost.rotation = Quaternion.Euler(0f, yaw, 0f);
                    }
                    axis = Quaternion.Euler(0f, yaw, 0f) * Vector3.forward;
                    // With no plant nearby, the grid is centred on the ghost, spaced by its own
                    // radius plus the extra spacing.
                    DrawGrid(centre, axis, radius + _extraSpacing);
                }
            }
        }

        /// <summary>Grid Size squares out from the centre in each direction, Grid Height above it.</summary>
        private static void DrawGrid(Vector3 centre, Vector3 axis, float spacing)
        {
            if (_lines == null)
            {
                _lines = new GameObject("MyDirtyHoe_FarmGrid");
                // Created once and kept across scene loads, then reused by every later draw.
                Object.DontDestroyOnLoad(_lines);
                _material = RampPreview.CreateMaterial();
            }
            _lines.SetActive(true);

            Vector3 side = Vector3.Cross(Vector3.up, axis);
            // Example: 2 sections give 6 lines each way, at offsets from -2.5 to 2.5 spacings, so
            // grid points fall in the middle of cells; each line reaches 2.5 spacings past the
            // centre on both sides.
            int count = 2 * _sections + 2;
            float reach = (_sections + 0.5f) * spacing;
            // Inactive renderers are included, so lines hidden after a larger grid are reused
            // before new ones are made.
            LineRenderer[] renderers = _lines.GetComponentsInChildren<LineRenderer>(true);
            for (int i = 0; i < count * 2; i++)
            {
                LineRenderer line = i < renderers.Length ? renderers[i] : new GameObject("line").AddComponent<LineRenderer>();
                if (i >= renderers.Length)
                {
                    line.transform.SetParent(_lines.transform, false);
                    line.sharedMaterial = _material;
                    line.widthMultiplier = 0.02f;
                    line.positionCount = 2;
                }
                line.gameObject.SetActive(true);
                Vector3 along = i < count ? axis : side;
                Vector3 across = i < count ? side : axis;
                Vector3 start = centre + across * ((i % count - _sections - 0.5f) * spacing) - along * reach;
                Vector3 end = start + along * reach * 2f;
                line.SetPosition(0, start + Vector3.up * _yOffset);
                line.SetPosition(1, end + Vector3.up * _yOffset);
            }
            // Lines left from a larger earlier grid are hidden, not destroyed.
            for (int i = count * 2; i < renderers.Length; i++) { renderers[i].gameObject.SetActive(false); }
        }

        /// <summary>A plant that would crowd another is refused.</summary>
        [HarmonyPatch(typeof(Player), nameof(Player.TryPlacePiece))]
        private static class Player_TryPlacePiece_Patch
        {
            private static bool Prefix(Player __instance, GameObject ___m_placementGhost, ref bool __result)
            {
                // When the grid is not in use, the game's own placement runs unchanged.
                if (!Active(__instance, out Piece selected) || ___m_placementGhost == null) { return true; }

                if (Crowded(___m_placementGhost.transform.position, Mathf.Max(GrowRadius(selected.gameObject), 0f), ___m_placementGhost) == null) { return true; }

                __instance.Message(MessageHud.MessageType.Center, "$hoe_plant_too_close");
                // Returning false skips the game's TryPlacePiece and reports the refusal through
                // __result.
                __result = false;
                return false;
            }
        }
    }
}
