using UnityEngine;

namespace MyDirtyHoe
{
    /// <summary>
    /// The sprint bonus of the ground under the local player: paved ground gives the Paved Road
    /// Bonus, any dirt-painted ground the Dirt Road Bonus. Road_Patches applies it.
    /// </summary>
    internal static class RoadTravel
    {
        /// <summary>A fraction: 0.2 is 20 % faster sprinting and 20 % less sprint stamina.</summary>
        internal static float Bonus;

        internal static void Update()
        {
            Bonus = 0f;
            Player player = Player.m_localPlayer;
            if (player == null || !player.IsOnGround()) { return; }

            Vector3 position = player.transform.position;
            Heightmap heightmap = Heightmap.FindHeightmap(position);
            if (heightmap == null) { return; }

            heightmap.WorldToVertexMask(position, out int x, out int y);
            Color paint = heightmap.GetPaintMask(x, y);
            // The paint mask keeps dirt in red and paving in blue, as Heightmap.m_paintMaskDirt
            // and m_paintMaskPaved do.
            if (paint.b > 0.5f)
            {
                Bonus = MainConfig.pavedRoadBonus.Value / 100f;
            }
            else if (paint.r > 0.5f)
            {
                Bonus = MainConfig.dirtRoadBonus.Value / 100f;
            }
        }
    }
}
