// Stand-in for the Unity engine's Debug log: writes to the console (stdout).
using System;

namespace UnityEngine
{
    public static partial class Debug
    {
        public static void Log(object message) => Write("", message);
        public static void LogWarning(object message) => Write("[Warning] ", message);
        public static void LogError(object message) => Write("[Error] ", message);
        public static void LogException(Exception e) => Write("[Exception] ", e);
        public static void Write(string prefix, object message) => System.Console.WriteLine(prefix + (message?.ToString() ?? "Null"));
    }
}
