// Stand-in for the Unity engine's LayerMask over a fixed table of the game's layer names.
namespace UnityEngine
{
    public partial struct LayerMask
    {
        public int m_Mask;
        public int value { get => m_Mask; set => m_Mask = value; }

        // The game's layers (index = layer number); empty slots are unnamed.
        public static readonly string[] Names =
        {
            "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "",
            "effect", "character", "piece", "terrain", "item", "ghost", "character_trigger", "static_solid",
            "piece_nonsolid", "character_ghost", "hitbox", "skybox", "Default_small", "WaterVolume", "weapon", "blocker",
            "pathblocker", "viewblock", "character_net", "character_noenv", "vehicle", "", "smoke", "InstanceRenderer"
        };

        /// <summary>
        /// Looks names up in the fixed Names table above, not in the project's layer settings as
        /// Unity does; null or empty gives -1.
        /// </summary>
        public static int NameToLayer(string name) => string.IsNullOrEmpty(name) ? -1 : System.Array.IndexOf(Names, name);
        public static string LayerToName(int layer) => layer >= 0 && layer < Names.Length ? Names[layer] : "";
        public static int GetMask(params string[] names)
        {
            int mask = 0;
            foreach (string n in names) { int l = NameToLayer(n); if (l >= 0) mask |= 1 << l; }
            return mask;
        }
        public static implicit operator int(LayerMask m) => m.m_Mask;
        public static implicit operator LayerMask(int i) => new LayerMask { m_Mask = i };
    }
}
