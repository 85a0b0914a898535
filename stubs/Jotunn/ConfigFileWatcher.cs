// Stand-in for Jotunn.Utils.ConfigFileWatcher: reloads a ConfigFile when its file is changed on
// disk by someone else, once the file has been quiet for the given delay, then fires
// OnConfigFileReloaded. The file is checked from the frame loop (Jotunn's hidden frame object), so
// the reload and the events run on the game's thread.
using System;
using System.Collections.Generic;
using System.IO;
using BepInEx.Configuration;
using UnityEngine;

namespace Jotunn.Utils
{
    public partial class ConfigFileWatcher
    {
        private static readonly List<ConfigFileWatcher> Watchers = new List<ConfigFileWatcher>();

        public event Action OnConfigFileReloaded;

        public ConfigFile ConfigFile { get; }
        public int ReloadDelay { get; }
        public bool Enabled { get; set; } = true;

        private DateTime _lastWrite;
        private long _lastLength;
        private float _reloadAt = -1f;

        public ConfigFileWatcher(ConfigFile configFile, int reloadDelay = 1000)
        {
            ConfigFile = configFile ?? throw new ArgumentNullException(nameof(configFile));
            ReloadDelay = reloadDelay;
            Stamp(out _lastWrite, out _lastLength);
            lock (Watchers) Watchers.Add(this);
            GameHooks.EnsureFrames();
        }

        public void Dispose()
        {
            lock (Watchers) Watchers.Remove(this);
        }

        internal static void CheckAll()
        {
            ConfigFileWatcher[] watchers;
            lock (Watchers) watchers = Watchers.ToArray();
            foreach (var watcher in watchers) watcher.Check();
        }

        private void Check()
        {
            if (!Enabled) return;
            Stamp(out var write, out var length);
            if (write != _lastWrite || length != _lastLength)
            {
                _lastWrite = write;
                _lastLength = length;
                // Each change pushes the reload back, so a burst of writes reloads once.
                if (length >= 0 && !IsOwnWrite()) _reloadAt = Time.unscaledTime + ReloadDelay / 1000f;
            }

            if (_reloadAt < 0f || Time.unscaledTime < _reloadAt) return;
            _reloadAt = -1f;
            try
            {
                ConfigFile.Reload();
                Logger.LogInfo($"Reloaded {Path.GetFileName(ConfigFile.ConfigFilePath)} after it changed on disk");
                OnConfigFileReloaded?.Invoke();
            }
            catch (Exception e)
            {
                Logger.LogWarning($"Could not reload {ConfigFile.ConfigFilePath}: {e.Message}");
            }
        }

        // The file as the ConfigFile itself last wrote or read it is no outside change.
        private bool IsOwnWrite()
        {
            try { return File.ReadAllText(ConfigFile.ConfigFilePath) == ConfigFile.LastFileText; }
            catch (IOException) { return false; }
        }

        private void Stamp(out DateTime write, out long length)
        {
            var info = new FileInfo(ConfigFile.ConfigFilePath);
            info.Refresh();
            write = info.Exists ? info.LastWriteTimeUtc : DateTime.MinValue;
            length = info.Exists ? info.Length : -1;
        }
    }
}
