using System;
using System.Collections.Generic;
using System.IO;
using Logger = Jotunn.Logger;

namespace MyDirtyHoe
{
    /// <summary>
    /// Watches files and folders on disk and runs a callback when something in them changes.
    /// </summary>
    internal class FileWatcher
    {
        // Keeps a reference to every watcher that was set up, so none of them is collected.
        private static readonly List<FileSystemWatcher> Watchers = new List<FileSystemWatcher>();

        /// <param name="onChanged">Called whenever a matching file is changed, created, deleted or renamed.</param>
        public static void WatchFileChanges(string path, Action onChanged, bool includeSubdirectories = false)
        {
            // A new watcher is made per call and never removed, so calling this twice for the same
            // path runs onChanged twice for each change.
            FileSystemWatcher watch = new FileSystemWatcher();
            // The path is split into folder and pattern, so it must end in a file name or wildcard
            // such as "*.*"; a bare folder path would watch its parent instead.
            string folder   = Path.GetDirectoryName(path);
            string fileName = Path.GetFileName(path);
            watch.Path = folder;
            watch.Filter = fileName;
            watch.IncludeSubdirectories = includeSubdirectories;
            // LastWrite covers edits and FileName covers create, delete and rename; attribute or
            // size-only changes are not reported.
            watch.NotifyFilter = NotifyFilters.LastWrite | NotifyFilters.FileName;
            // Every event kind runs the same callback, and a single save can raise more than one
            // event, so onChanged may run several times for one edit and should be safe to repeat.
            watch.Changed += delegate { RaiseChanged(onChanged); };
            watch.Deleted += delegate { RaiseChanged(onChanged); };
            watch.Created += delegate { RaiseChanged(onChanged); };
            watch.Renamed += delegate { RaiseChanged(onChanged); };
            // Events start only once this is set, so every filter and handler above must be in
            // place first.
            watch.EnableRaisingEvents = true;
            // Storing the watcher keeps it alive for the life of the process, since nothing else
            // holds it.
            Watchers.Add(watch);
        }

        /// <summary>Watches every file in the translation folder and its subfolders and runs
        /// onChanged when any of them changes. Does nothing if the translation folder is missing.</summary>
        public static void WatchTranslationChanges(string path, Action onChanged)
        {
            // The check is against the mod's own translation folder, not the path argument, so a
            // path elsewhere is skipped whenever that folder is missing.
            if (!Directory.Exists(MyDirtyHoeMod.TranslationFilePath))
                return;

            try
            {
                // "*.*" with subfolders included matches every file below path, whatever its
                // extension.
                WatchFileChanges(Path.Combine(path, "*.*"), onChanged, includeSubdirectories: true);
            }
            catch
            {
                // Any setup failure, such as an invalid path, is logged rather than thrown,
                // leaving the folder unwatched.
                Logger.LogError("There was an issue loading Translation files!");
            }
        }

        /// <summary>Runs onChanged, logging a warning if it throws.</summary>
        private static void RaiseChanged(Action onChanged)
        {
            try
            {
                // The watcher raises events on a thread-pool thread, not the game's main thread,
                // and an exception left to escape there would end the process, so it is caught
                // here.
                onChanged?.Invoke();
            }
            catch (Exception ex)
            {
                // Only the message is logged; the callback is not retried, so the next file change
                // is the next chance to reload.
                Logger.LogWarning($"[MyDirtyHoe] Failed to reload changed file: {ex.Message}");
            }
        }
    }
}
