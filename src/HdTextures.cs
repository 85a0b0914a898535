using HarmonyLib;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace MyDirtyHoe
{
    /// <summary>
    /// Swaps a prefab's or a placed object's textures for the mod's HD ones, back when the
    /// option turns off.
    /// </summary>
    internal static class HdTextures
    {
        // The bundle folders the HD textures are read from.
        internal const string ClutterFolder = "assets/gameobject/hd/";
        /// <summary>
        /// Rocks are read from their own subfolder of the clutter folder.
        /// </summary>
        internal const string RockFolder = "assets/gameobject/hd/rocks/";

        // Texture properties whose file name doesn't match the texture's name.
        private static readonly Dictionary<(string Material, string Property), string> Overrides
            = new Dictionary<(string Material, string Property), string>
            {
                { ("rockformation1", "_BumpMap"), "rocks_3_4_normal" },
            };

        // Each vanilla material's HD copy; null when the bundle has no HD texture for it.
        private static readonly Dictionary<Material, Material> HdByVanilla = new Dictionary<Material, Material>();
        /// <summary>
        /// Lets a material already swapped be recognized, so Get never makes an HD copy of an HD
        /// copy.
        /// </summary>
        private static readonly Dictionary<Material, Material> VanillaByHd = new Dictionary<Material, Material>();

        /// <summary>The material's HD copy, with the mod's textures in it, or the material itself.</summary>
        internal static Material Get(Material vanilla, string folder)
        {
            // Without the bundle, or for a material that is already HD, the material is returned
            // unchanged.
            if (vanilla == null || MyDirtyHoeMod.dirtyhoe == null || VanillaByHd.ContainsKey(vanilla))
                return vanilla;
            // A null in the cache means no HD textures were found, so the bundle is searched once
            // per material.
            if (HdByVanilla.TryGetValue(vanilla, out var cached))
                return cached != null ? cached : vanilla;
            Material hd = null;
            foreach (var property in vanilla.GetTexturePropertyNames())
            {
                var texture = vanilla.GetTexture(property);
                if (texture == null)
                    continue;
                // The file name is the texture's name in lower case unless Overrides names it.
                var name = Overrides.TryGetValue((vanilla.name, property), out var overridden)
                    ? overridden : texture.name.ToLowerInvariant();
                var hdTexture = MyDirtyHoeMod.dirtyhoe.LoadAsset<Texture2D>(folder + name + ".png");
                if (hdTexture == null)
                    continue;
                if (hd == null)
                {
                    // The copy is made only once a texture is found, so a material with no HD
                    // textures gets no copy.
                    hd = new Material(vanilla) { name = vanilla.name + " (HD)" };
                }
                hd.SetTexture(property, hdTexture);
            }
            HdByVanilla[vanilla] = hd;
            if (hd != null)
                VanillaByHd[hd] = vanilla;
            return (hd != null) ? hd : vanilla;
        }

        /// <summary>The material behind a mod's HD one, otherwise the material itself.</summary>
        internal static Material Vanilla(Material material)
            => material != null && VanillaByHd.TryGetValue(material, out var vanilla) ? vanilla : material;

        /// <summary>Swaps a prefab's (or a placed object's) materials for their HD copies, or for their vanilla ones.</summary>
        internal static void Apply(GameObject root, bool hd, string folder)
        {
            // Includes inactive children, so disabled parts switch too.
            foreach (var renderer in root.GetComponentsInChildren<Renderer>(true))
            {
                var materials = renderer.sharedMaterials;
                var changed = false;
                for (var m = 0; m < materials.Length; m++)
                {
                    // Starts from the vanilla material, so switching on twice or off once both
                    // land on the right one.
                    var vanilla = Vanilla(materials[m]);
                    var replacement = hd ? Get(vanilla, folder) : vanilla;
                    if (replacement != materials[m])
                    {
                        materials[m] = replacement;
                        changed = true;
                    }
                }
                // Assigned back only on change, since sharedMaterials returns a copy of the array.
                if (changed)
                    renderer.sharedMaterials = materials;
            }
        }
    }
}
