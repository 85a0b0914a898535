// Stand-in for BepInEx.Logging: log levels, named log sources, and listeners that receive every
// message. A console listener is registered by default, so a run prints what was logged to stdout.
using System;
using System.Collections.Generic;

namespace BepInEx.Logging
{
    [Flags]
    public enum LogLevel
    {
        None = 0,
        Fatal = 1,
        Error = 2,
        Warning = 4,
        Message = 8,
        Info = 16,
        Debug = 32,
        All = Fatal | Error | Warning | Message | Info | Debug,
    }

    public partial interface ILogSource : IDisposable
    {
        string SourceName { get; }
        event EventHandler<LogEventArgs> LogEvent;
    }

    public partial interface ILogListener : IDisposable
    {
        void LogEvent(object sender, LogEventArgs eventArgs);
    }

    public partial class LogEventArgs : EventArgs
    {
        public object Data { get; }
        public LogLevel Level { get; }
        public ILogSource Source { get; }

        public LogEventArgs(object data, LogLevel level, ILogSource source)
        {
            Data = data;
            Level = level;
            Source = source;
        }

        // Same shape as the loader's console lines: "[Info   :MyDirtyHoe] text".
        public override string ToString() => $"[{Level,-7}:{Source?.SourceName,10}] {Data}";
    }

    public partial class ManualLogSource : ILogSource
    {
        public string SourceName { get; }
        public event EventHandler<LogEventArgs> LogEvent;

        public ManualLogSource(string sourceName)
        {
            SourceName = sourceName;
        }

        public void Log(LogLevel level, object data) => LogEvent?.Invoke(this, new LogEventArgs(data, level, this));
        public void LogFatal(object data) => Log(LogLevel.Fatal, data);
        public void LogError(object data) => Log(LogLevel.Error, data);
        public void LogWarning(object data) => Log(LogLevel.Warning, data);
        public void LogMessage(object data) => Log(LogLevel.Message, data);
        public void LogInfo(object data) => Log(LogLevel.Info, data);
        public void LogDebug(object data) => Log(LogLevel.Debug, data);

        public void Dispose() => Logger.Sources.Remove(this);
    }

    // The hub: every source created here forwards its messages to every listener.
    public static partial class Logger
    {
        public static readonly List<ILogListener> Listeners = new List<ILogListener>();
        public static readonly LogSourceList Sources = new LogSourceList();
        private static readonly object Gate = new object();

        static Logger()
        {
            // A console listener is registered as soon as Logger is first used; in BepInEx, the
            // loader adds its listeners itself during start-up.
            Listeners.Add(new ConsoleLogListener());
        }

        public static ManualLogSource CreateLogSource(string sourceName)
        {
            var source = new ManualLogSource(sourceName);
            Sources.Add(source);
            return source;
        }

        internal static void Dispatch(object sender, LogEventArgs args)
        {
            lock (Gate)
            {
                foreach (var listener in Listeners.ToArray())
                {
                    try { listener.LogEvent(sender, args); }
                    catch (Exception e) { System.Console.Error.WriteLine("Log listener failed: " + e.Message); }
                }
            }
        }

        // Logs through the loader's own source ("BepInEx").
        public static void Log(LogLevel level, object data) => LoaderSource.Log(level, data);

        private static ManualLogSource _loaderSource;
        internal static ManualLogSource LoaderSource => _loaderSource ??= CreateLogSource("BepInEx");
    }

    // Hooks each added source up to the listeners, and unhooks a removed one.
    public partial class LogSourceList : List<ILogSource>
    {
        public new void Add(ILogSource source)
        {
            base.Add(source);
            source.LogEvent += Logger.Dispatch;
        }

        public new bool Remove(ILogSource source)
        {
            source.LogEvent -= Logger.Dispatch;
            return base.Remove(source);
        }
    }

    // Prints every message but Debug to stdout.
    public partial class ConsoleLogListener : ILogListener
    {
        public LogLevel DisplayedLevels = LogLevel.All & ~LogLevel.Debug;

        public void LogEvent(object sender, LogEventArgs eventArgs)
        {
            if ((eventArgs.Level & DisplayedLevels) == 0) return;
            // The text goes to Console.Out without the colour by level that the BepInEx console
            // listener gives.
            System.Console.Out.WriteLine(eventArgs.ToString());
            System.Console.Out.Flush();
        }

        public void Dispose() { }
    }
}
