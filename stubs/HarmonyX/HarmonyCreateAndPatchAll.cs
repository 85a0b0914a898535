// Stand-in for the one HarmonyX call that the real Lib.Harmony 2.4.3 lacks:
// Harmony.CreateAndPatchAll(Assembly, string), written as a C# 14 static extension member.
using System;
using System.Reflection;

namespace HarmonyLib
{
    public static partial class HarmonyXExtensions
    {
        extension(Harmony)
        {
            // Makes a Harmony instance with the given id (a new unique one when none is given) and
            // applies every [HarmonyPatch] class found in the assembly.
            public static Harmony CreateAndPatchAll(Assembly assembly, string harmonyInstanceId = null)
            {
                var harmony = new Harmony(harmonyInstanceId ?? "harmony-auto-" + Guid.NewGuid());
                harmony.PatchAll(assembly);
                return harmony;
            }
        }
    }
}
