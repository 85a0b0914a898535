/*
 * Gives other code access to TerrainComp's private terrain-modification state. Harmony field
 * references cover its width, its height and paint arrays, its heightmap and its network view, and
 * a reflected handle calls its Save(bool) to persist the changes.
 */
using HarmonyLib;
using System;
using UnityEngine;

namespace MyDirtyHoe
{
    internal static class Terrain_Comp
    {
        /// <summary>
        /// Each reference returns a ref, so assigning through it writes the private field in place.
        /// </summary>
        internal static readonly AccessTools.FieldRef<TerrainComp, bool> Initialized = AccessTools.FieldRefAccess<TerrainComp, bool>("m_initialized");
        internal static readonly AccessTools.FieldRef<TerrainComp, int> Width = AccessTools.FieldRefAccess<TerrainComp, int>("m_width");
        internal static readonly AccessTools.FieldRef<TerrainComp, bool[]> ModifiedHeight = AccessTools.FieldRefAccess<TerrainComp, bool[]>("m_modifiedHeight");
        internal static readonly AccessTools.FieldRef<TerrainComp, float[]> LevelDelta = AccessTools.FieldRefAccess<TerrainComp, float[]>("m_levelDelta");
        internal static readonly AccessTools.FieldRef<TerrainComp, float[]> SmoothDelta = AccessTools.FieldRefAccess<TerrainComp, float[]>("m_smoothDelta");
        internal static readonly AccessTools.FieldRef<TerrainComp, bool[]> ModifiedPaint = AccessTools.FieldRefAccess<TerrainComp, bool[]>("m_modifiedPaint");
        internal static readonly AccessTools.FieldRef<TerrainComp, Color[]> PaintMask = AccessTools.FieldRefAccess<TerrainComp, Color[]>("m_paintMask");
        internal static readonly AccessTools.FieldRef<TerrainComp, Heightmap> Hmap = AccessTools.FieldRefAccess<TerrainComp, Heightmap>("m_hmap");
        internal static readonly AccessTools.FieldRef<TerrainComp, ZNetView> NView = AccessTools.FieldRefAccess<TerrainComp, ZNetView>("m_nview");

        /// <summary>
        /// The method is looked up once, by name and by its single bool parameter.
        /// </summary>
        private static readonly System.Reflection.MethodInfo _save = AccessTools.Method(typeof(TerrainComp), "Save", new Type[] { typeof(bool) });

        internal static void Save(TerrainComp comp, bool paintOnly = false)
        {
            // paintOnly is boxed into the argument array. Any exception thrown inside Save reaches
            // the caller wrapped in a TargetInvocationException.
            _save.Invoke(comp, new object[] { paintOnly });
        }
    }
}
