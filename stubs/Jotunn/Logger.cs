// Stand-in for Jotunn's Logger: static LogInfo/LogWarning/... that every mod calls. Each message
// goes through Log(LogLevel, BepInPlugin, object) (a plug-in patches that method) into a BepInEx
// log source named after the calling mod, so it reaches the BepInEx listeners and stdout.
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using BepInEx;
using BepInEx.Logging;

namespace Jotunn
{
    public partial class Logger
    {
        public static bool ShowDate = false;

        private static readonly Dictionary<string, ManualLogSource> Sources = new Dictionary<string, ManualLogSource>();
        private static readonly object Gate = new object();

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void LogFatal(object data) => Log(LogLevel.Fatal, BepInExUtils.GetSourceModMetadata(Assembly.GetCallingAssembly()), data);
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void LogError(object data) => Log(LogLevel.Error, BepInExUtils.GetSourceModMetadata(Assembly.GetCallingAssembly()), data);
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void LogWarning(object data) => Log(LogLevel.Warning, BepInExUtils.GetSourceModMetadata(Assembly.GetCallingAssembly()), data);
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void LogMessage(object data) => Log(LogLevel.Message, BepInExUtils.GetSourceModMetadata(Assembly.GetCallingAssembly()), data);
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void LogInfo(object data) => Log(LogLevel.Info, BepInExUtils.GetSourceModMetadata(Assembly.GetCallingAssembly()), data);
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void LogDebug(object data) => Log(LogLevel.Debug, BepInExUtils.GetSourceModMetadata(Assembly.GetCallingAssembly()), data);

        public static void LogFatal(BepInPlugin sourceMod, object data) => Log(LogLevel.Fatal, sourceMod, data);
        public static void LogError(BepInPlugin sourceMod, object data) => Log(LogLevel.Error, sourceMod, data);
        public static void LogWarning(BepInPlugin sourceMod, object data) => Log(LogLevel.Warning, sourceMod, data);
        public static void LogMessage(BepInPlugin sourceMod, object data) => Log(LogLevel.Message, sourceMod, data);
        public static void LogInfo(BepInPlugin sourceMod, object data) => Log(LogLevel.Info, sourceMod, data);
        public static void LogDebug(BepInPlugin sourceMod, object data) => Log(LogLevel.Debug, sourceMod, data);

        // The one method every message passes through (patched by MyDirtyHoe's Log_Patches).
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Log(LogLevel level, BepInPlugin sourceMod, object data)
        {
            string name = sourceMod?.Name ?? Main.ModName;
            ManualLogSource source;
            lock (Gate)
            {
                if (!Sources.TryGetValue(name, out source))
                {
                    source = BepInEx.Logging.Logger.CreateLogSource(name);
                    Sources[name] = source;
                }
            }
            source.Log(level, ShowDate ? $"[{System.DateTime.Now}] {data}" : data);
        }
    }
}
