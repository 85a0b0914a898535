/*
 * Harmony prefix that filters Jotunn's logger. TargetMethod looks up the three-parameter Log
 * overload by reflection, and the prefix decides per call whether it runs.
 */
using System.Reflection;
using HarmonyLib;
using BepInEx.Logging;

// Suppress spurious asset-name warnings from fallback loading during startup.
namespace MyDirtyHoe
{
    internal static class Log_Patches
    {
        private const string AmbiguousAssetWarning = "Ambiguous asset name for path.";

        [HarmonyPatch]
        private static class Jotunn_Logger_Log_Patch
        {
            private static MethodBase TargetMethod() =>
                AccessTools.Method(typeof(Jotunn.Logger), "Log", new[] { typeof(LogLevel), typeof(BepInEx.BepInPlugin), typeof(object) });

            /// <summary>
            /// Returning false skips Jotunn's Log. Only warning-level string data starting with the
            /// constant is dropped; any other level, non-string data or other text still logs.
            /// </summary>
            private static bool Prefix(LogLevel level, object data) =>
                level != LogLevel.Warning || data is not string message || 
                !message.StartsWith(AmbiguousAssetWarning);
        }
    }
}
