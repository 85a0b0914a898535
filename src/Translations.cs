using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using UnityEngine;

namespace MyDirtyHoe
{
    /// <summary>
    /// Keeps the mod's text in the game's Localization: files are read into Languages, merged with
    /// runtime groups and placeholder values, and pushed in through AddWord.
    /// </summary>
    internal static class Translations
    {
        public static readonly string[] Shipped = {
            "English", "Russian", "German", "Chinese", "Portuguese_Brazilian", "Spanish", "French", "Polish", "Turkish",
        };

        /// <summary>
        /// Language folder name to its keys; the folder name is matched without regard to case, so
        /// "english" and "English" are one language.
        /// </summary>
        private static readonly Dictionary<string, Dictionary<string, string>> Languages
            = new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);

        private static string _folder;
        private static string _modName;
        private static bool _hooked;
        private static FileSystemWatcher _watcher;
        /// <summary>
        /// Set by the watcher's events, which come off the main thread; Tick reads and clears it on
        /// the main thread.
        /// </summary>
        private static volatile bool _changed;

        /// <summary>
        /// The English embedded in the assembly, the last fallback for a key no English file has.
        /// </summary>
        private static Dictionary<string, string> _builtIn = new Dictionary<string, string>();

        // The fallback for a key a file doesn't cover: the file's English first.
        private static Dictionary<string, string> _english = new Dictionary<string, string>();

        // Reading again waits a moment after the last change in a burst of file writes.
        private static float _reloadAt = -1f;

        /// <summary>
        /// Both are looked up by name through reflection and may be null; every user checks before
        /// calling.
        /// </summary>
        private static readonly MethodInfo AddWord = AccessTools.Method(typeof(Localization), "AddWord");
        private static readonly FieldInfo Cache = AccessTools.Field(typeof(Localization), "m_cache");

        // The one Localize reads, in every language.
        private static readonly FieldInfo GameWords = AccessTools.Field(typeof(Localization), "m_translations");

        // The current language's replacements, so an edit or a placeholder's setting applies at
        // once.
        private static Dictionary<string, string> _given = new Dictionary<string, string>();
        /// <summary>
        /// The text the files alone give the current language, without runtime groups, so Unload
        /// can restore a key a group overrode.
        /// </summary>
        private static Dictionary<string, string> _files = new Dictionary<string, string>();

        // What a mod translates itself, in every language.
        private static readonly Dictionary<string, Dictionary<string, Dictionary<string, string>>> Runtime
            = new Dictionary<string, Dictionary<string, Dictionary<string, string>>>();

        // Every key in Runtime, so Unload can put it back.
        private static readonly HashSet<string> _runtimeGiven = new HashSet<string>();

        /// <summary>
        /// Key without "$" to its placeholders; a key may have several, each with a different tag.
        /// </summary>
        private static readonly Dictionary<string, List<Blank>> Fills = new Dictionary<string, List<Blank>>();

        /// <summary>
        /// Reads the mod's translation files: the English built into the assembly, then every
        /// .json under &lt;config&gt;/&lt;mod&gt;/Translations/&lt;language&gt;/, kept open for changes.
        /// </summary>
        public static void Load(BaseUnityPlugin plugin)
        {
            // Used only as a log prefix and as the folder name under the config path.
            _modName = plugin.Info.Metadata.Name;
            using (var stream = plugin.GetType().Assembly.GetManifestResourceStream("translations/English.json"))
                _builtIn = stream != null ? Parse(new StreamReader(stream).ReadToEnd()) : LocalisedText.Localization.GetTranslations("English").ToDictionary(p => p.Key, p => p.Value);
            _folder = Path.Combine(Paths.ConfigPath, _modName, "Translations");
            try
            {
                // A failure here is only logged; ReadFiles and Watch both check the folder exists
                // and do nothing without it.
                Directory.CreateDirectory(_folder);
            }
            catch (Exception e)
            {
                Debug.LogWarning($"[{_modName}] Could not make the translations folder {_folder}: {e.Message}");
            }

            ReadFiles();
            // Counts built-in keys that no English file overrides, e.g. 40 built-in keys with 35
            // in the files gives 5.
            var missing = _builtIn.Keys.Count(k => !Languages.TryGetValue("English", out var file) || !file.ContainsKey(k));
            if (missing > 0)
                Debug.LogWarning($"[{_modName}] {missing} English translation(s) missing from {_folder}, using the built-in text for them.");
            Watch();
            // Load may run more than once; the flag keeps Apply from being subscribed twice. Jotunn
            // puts the mods' words in again on its own, so the files are laid over them after it.
            if (!_hooked)
            {
                Localization.OnLanguageChange += Apply;
                Jotunn.Managers.LocalizationManager.OnLocalizationAdded += Apply;
                _hooked = true;
            }
            Apply();
        }

        /// <summary>
        /// Read the files again when they change, a moment after the last change of a burst of
        /// saves, so the text changes without a restart. Run every frame.
        /// </summary>
        public static void Tick()
        {
            // Each new change pushes the deadline back, so a save that fires three events in 0.2 s
            // reads the files once, 0.5 s after the last.
            if (_changed)
            {
                _changed = false;
                // Unscaled time, so the delay still runs out while the game is paused or slowed.
                _reloadAt = Time.unscaledTime + 0.5f;
            }
            if (_reloadAt < 0f || Time.unscaledTime < _reloadAt)
                return;
            _reloadAt = -1f;
            try
            {
                // Read and Apply are caught together so a bad edit only logs and the previous text
                // stays in the game until the next change.
                ReadFiles();
                Apply();
                Debug.Log($"[{_modName}] Translations read again from {_folder}");
            }
            catch (Exception e)
            {
                Debug.LogWarning($"[{_modName}] Could not read the translations again: {e.Message}");
            }
        }

        // One language folder per language, with an entry for each translation. Loading reads every
        // file again, from the first, so a changed file overwrites rather than adds.
        private static void ReadFiles()
        {
            // Starting empty means a deleted file or key disappears rather than lingering from the
            // last read.
            Languages.Clear();
            if (_folder != null && Directory.Exists(_folder))
            {
                // Trimmed so it compares equal to GetDirectoryName's result, which has no trailing
                // separator.
                var root = Path.GetFullPath(_folder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
                foreach (var file in Directory.GetFiles(_folder, "*.json", SearchOption.AllDirectories))
                {
                    var directory = Path.GetDirectoryName(Path.GetFullPath(file));
                    // A file directly in Translations has no language folder to take its language
                    // from.
                    if (string.Equals(directory, root, StringComparison.OrdinalIgnoreCase))
                    {
                        Debug.LogWarning($"[{_modName}] Skipping {file}: translation files must be in a language folder, e.g. Translations{Path.DirectorySeparatorChar}English.");
                        continue;
                    }
                    // Only the immediate folder names the language, so
                    // Translations/German/sub/a.json counts as "sub".
                    var language = new DirectoryInfo(directory).Name;
                    try
                    {
                        // Several files in one language folder merge; on a duplicate key the file
                        // read later wins, in the order GetFiles returns them.
                        if (!Languages.TryGetValue(language, out var words))
                            Languages[language] = words = new Dictionary<string, string>();
                        foreach (var pair in Parse(File.ReadAllText(file)))
                            words[pair.Key] = pair.Value;
                    }
                    catch (Exception e)
                    {
                        // One unreadable file skips only itself; the others in the folder still
                        // load.
                        Debug.LogWarning($"[{_modName}] Could not read {file}: {e.Message}");
                    }
                }
            }

            // The file English is laid over the built-in English, so a file can change a built-in
            // text but missing keys still have one.
            _english = new Dictionary<string, string>(_builtIn);
            if (Languages.TryGetValue("English", out var english))
                foreach (var pair in english)
                    _english[pair.Key] = pair.Value;
        }

        private static void Watch()
        {
            // Load may run again, so an earlier watcher is disposed before a new one is made.
            _watcher?.Dispose();
            _watcher = null;
            if (_folder == null || !Directory.Exists(_folder))
                return;
            try
            {
                _watcher = new FileSystemWatcher(_folder, "*.json")
                {
                    IncludeSubdirectories = true,
                    NotifyFilter = NotifyFilters.FileName | NotifyFilters.DirectoryName | NotifyFilters.LastWrite,
                };
                // Handlers only set a flag; the game objects are touched later on the main thread
                // in Tick.
                _watcher.Changed += (_, __) => _changed = true;
                _watcher.Created += (_, __) => _changed = true;
                _watcher.Deleted += (_, __) => _changed = true;
                _watcher.Renamed += (_, __) => _changed = true;
                _watcher.EnableRaisingEvents = true;
            }
            catch (Exception e)
            {
                Debug.LogWarning($"[{_modName}] Could not watch the translation files: {e.Message}");
            }
        }

        /// <summary>Stops watching and restores the translations the mod changed, for when it unloads.</summary>
        public static void Unload()
        {
            // Stopped first so no reload is scheduled while the state is torn down.
            _watcher?.Dispose();
            _watcher = null;
            if (_hooked)
            {
                Localization.OnLanguageChange -= Apply;
                Jotunn.Managers.LocalizationManager.OnLocalizationAdded -= Apply;
                _hooked = false;
            }
            // Unhooks every SettingChanged handler Fill added, so a setting change can no longer
            // call Show after unloading.
            foreach (var blanks in Fills.Values)
                foreach (var blank in blanks)
                    blank.Unhook?.Invoke();
            Fills.Clear();
            Runtime.Clear();

            // Put every translation a group set back to the file's text, or take it out, and
            // clear the cache, which holds the old ones.
            var loc = _runtimeGiven.Count > 0 ? Localization.instance : null;
            // Runs only if a group set any key; with none, the game's words are left as they are.
            if (loc != null && AddWord != null)
            {
                var words = GameWords?.GetValue(loc) as Dictionary<string, string>;
                foreach (var key in _runtimeGiven)
                {
                    // A key the files also have gets their text back; one only a group supplied is
                    // removed from the game entirely.
                    if (_files.TryGetValue(key, out var text))
                        AddWord.Invoke(loc, new object[] { key, text });
                    else
                        words?.Remove(key);
                }
                // Without clearing, Localize would keep returning the removed or replaced text
                // from its cache.
                EvictCache(loc);
            }
            _runtimeGiven.Clear();
        }

        /// <summary>
        /// The current game language's text for this key, the file's English when it translates
        /// nothing, the key itself when neither does, with any {n} formatted in.
        /// </summary>
        public static string T(string key, params object[] args)
        {
            // The game returns "[key]" for a key it doesn't know; that and empty fall through to
            // English.
            var text = Localization.instance?.Localize("$" + key);
            if (string.IsNullOrEmpty(text) || text == $"[{key}]")
                text = _english.TryGetValue(key, out var english) ? FillIn(key, english) : key;
            if (args == null || args.Length == 0)
                return text;
            try
            {
                // A translation with a bad format, such as an unmatched brace, falls back to
                // formatting the English instead.
                return string.Format(text, args);
            }
            catch (FormatException)
            {
                // If the English fails too, SafeFormat returns it unformatted rather than
                // throwing.
                return _english.TryGetValue(key, out var english) ? SafeFormat(FillIn(key, english), args) : text;
            }
        }

        private static string SafeFormat(string text, object[] args)
        {
            try { return string.Format(text, args); }
            catch (FormatException) { return text; }
        }

        /// <summary>
        /// Fills a marked spot with the value of a config setting, whenever it changes, whether the
        /// file's text comes before the setting is bound or after.
        /// </summary>
        public static void Fill<TValue>(string key, string placeholder, ConfigEntry<TValue> setting,
            Func<TValue, string> format = null)
        {
            if (setting == null)
                return;
            // The lambda reads setting.Value on each fill, so the current value is used, not the
            // one at binding time.
            Fill(key, placeholder, () => format == null ? Text(setting.Value) : format(setting.Value), setting);
        }

        /// <summary>
        /// Fills a marked spot with a method's result, whenever any of the config settings given
        /// changes.
        /// </summary>
        public static void Fill(string key, string placeholder, Func<string> value, params ConfigEntryBase[] settings)
        {
            if (string.IsNullOrEmpty(key) || string.IsNullOrEmpty(placeholder) || value == null)
                return;
            // Keys are stored without "$", matching the keys passed to AddWord.
            key = key.TrimStart('$');
            // "count" and "{count}" name the same tag.
            var tag = placeholder.StartsWith("{") ? placeholder : "{" + placeholder + "}";
            if (!Fills.TryGetValue(key, out var blanks))
                Fills[key] = blanks = new List<Blank>();
            // Filling the same tag again replaces it and drops the old setting handlers, so they
            // don't pile up.
            var existing = blanks.FindIndex(b => b.Tag == tag);
            if (existing >= 0)
            {
                blanks[existing].Unhook?.Invoke();
                blanks.RemoveAt(existing);
            }
            var blank = new Blank { Tag = tag, Value = value };

            if (settings != null)
            {
                // Reflection finds the event on each concrete ConfigEntry<T>, as the handler is
                // added through the base type.
                EventHandler changed = (s, e) => Show(key);
                // Distinct keeps one setting listed twice from hooking the same handler twice.
                foreach (var setting in settings.Where(s => s != null).Distinct())
                {
                    var ev = setting.GetType().GetEvent("SettingChanged");
                    if (ev == null)
                        continue;
                    ev.AddEventHandler(setting, changed);
                    blank.Unhook += () => ev.RemoveEventHandler(setting, changed);
                }
            }
            blanks.Add(blank);
            // If the key's text isn't given yet, Show does nothing and Apply fills it in later.
            Show(key);
        }

        /// <summary>
        /// Puts every translation with a placeholder into the game again, with the placeholders'
        /// current values.
        /// </summary>
        public static void Refresh()
        {
            var loc = Localization.instance;
            if (loc == null || AddWord == null)
                return;
            // Only keys with placeholders that the current language gives are written again.
            foreach (var key in Fills.Keys)
                if (_given.TryGetValue(key, out var text))
                    AddWord.Invoke(loc, new object[] { key, FillIn(key, text) });
            EvictCache(loc);
        }

        /// <summary>
        /// Puts the key's translation into the game now, with every placeholder it uses filled in.
        /// </summary>
        private static void Show(string key)
        {
            var loc = Localization.instance;
            // A key the mod never gave is left to the game.
            if (loc == null || AddWord == null || !_given.TryGetValue(key, out var text))
                return;
            AddWord.Invoke(loc, new object[] { key, FillIn(key, text) });
            EvictCache(loc);
        }

        private static string FillIn(string key, string text)
        {
            if (text == null || !Fills.TryGetValue(key, out var blanks))
                return text;
            foreach (var blank in blanks)
            {
                // A tag missing from this language's text is skipped without calling its value.
                if (text.IndexOf(blank.Tag, StringComparison.Ordinal) < 0)
                    continue;
                try
                {
                    // Read each time, so a method's current answer is the new text.
                    text = text.Replace(blank.Tag, blank.Value() ?? "");
                }
                catch (Exception e)
                {
                    // A throwing value leaves its tag as written and the rest of the blanks still
                    // fill.
                    Debug.LogWarning($"Translations: filling {blank.Tag} in {key}: {e.Message}");
                }
            }
            return text;
        }

        // Invariant, so a number in a translated sentence uses the same decimal point
        // in every country.
        private static string Text(object value)
            => value is IFormattable f ? f.ToString(null, CultureInfo.InvariantCulture) : value?.ToString() ?? "";

        /// <summary>
        /// Translations a mod adds at runtime, under a group: a second AddWords for the same group
        /// and language replaces the first, and RemoveWords takes the group away.
        /// </summary>
        public static void AddWords(string group, string language, IDictionary<string, string> words)
        {
            if (string.IsNullOrEmpty(group) || string.IsNullOrEmpty(language))
                return;
            // An empty or null set removes that language from the group.
            SetWords(group, language, words);
            Apply();
        }

        /// <summary>A group's translations in every language, replacing the group's earlier ones.</summary>
        public static void AddWords(string group, IDictionary<string, Dictionary<string, string>> languages)
        {
            if (string.IsNullOrEmpty(group))
                return;
            // Replaces the whole group, so a language left out of the new set no longer has the
            // group's text.
            Runtime.Remove(group);
            if (languages != null)
                foreach (var language in languages)
                    if (!string.IsNullOrEmpty(language.Key))
                        SetWords(group, language.Key, language.Value);
            Apply();
        }

        /// <summary>Takes a mod's translations out again.</summary>
        public static void RemoveWords(string group)
        {
            // Apply runs only if the group existed.
            if (group != null && Runtime.Remove(group))
                Apply();
        }

        /// <summary>A language file's text, read into its keys and translations.</summary>
        public static Dictionary<string, string> ParseJson(string json)
            => string.IsNullOrEmpty(json) ? new Dictionary<string, string>() : Parse(json);

        /// <summary>
        /// Keys lose their "$" and entries with an empty key or null text are dropped.
        /// </summary>
        private static void SetWords(string group, string language, IDictionary<string, string> words)
        {
            if (!Runtime.TryGetValue(group, out var languages))
                Runtime[group] = languages = new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);
            if (words == null || words.Count == 0)
            {
                languages.Remove(language);
                return;
            }
            var set = new Dictionary<string, string>();
            foreach (var pair in words)
                if (!string.IsNullOrEmpty(pair.Key) && pair.Value != null)
                    set[pair.Key.TrimStart('$')] = pair.Value;
            languages[language] = set;
        }

        /// <summary>
        /// Groups are laid over the words in Runtime's order; where two set one key, the later
        /// group wins.
        /// </summary>
        private static void AddRuntime(Dictionary<string, string> words, string language)
        {
            foreach (var group in Runtime.Values)
                if (group.TryGetValue(language, out var set))
                    foreach (var pair in set)
                        words[pair.Key] = pair.Value;
        }

        // Puts the current language's text into the game: the English first, then the language's
        // files and the groups added at runtime over it.
        private static void Apply()
        {
            var loc = Localization.instance;
            if (loc == null || AddWord == null)
                return;
            var language = loc.GetSelectedLanguage();
            // Order: file English, group English, then the language's files, then its groups, each
            // overriding the last.
            var desired = new Dictionary<string, string>(_english);
            // The same layering without groups, kept for Unload.
            var files = new Dictionary<string, string>(_english);
            AddRuntime(desired, "English");
            // For English, the English file text is already in both sets, so the language step
            // would only repeat it.
            if (!string.Equals(language, "English", StringComparison.OrdinalIgnoreCase))
            {
                if (Languages.TryGetValue(language, out var words))
                    foreach (var pair in words)
                    {
                        desired[pair.Key] = pair.Value;
                        files[pair.Key] = pair.Value;
                    }
                AddRuntime(desired, language);
            }

            // Remove from the game's dictionary translations this mod added that this language no
            // longer has.
            var gameWords = GameWords?.GetValue(loc) as Dictionary<string, string>;
            // Keys given last time but absent now are removed, so a key deleted from a file stops
            // showing.
            foreach (var key in _given.Keys)
                if (!desired.ContainsKey(key))
                    gameWords?.Remove(key);

            // Remember every key the groups set, so Unload can put them back.
            _runtimeGiven.Clear();
            foreach (var group in Runtime.Values)
                foreach (var words in group.Values)
                    foreach (var key in words.Keys)
                        _runtimeGiven.Add(key);

            _given = desired;
            _files = files;
            foreach (var pair in desired)
                AddWord.Invoke(loc, new object[] { pair.Key, FillIn(pair.Key, pair.Value) });
            EvictCache(loc);
        }

        // A setting's value is substituted when a translation is picked, so changing one afterwards
        // wouldn't show without the cache going.
        private static void EvictCache(Localization loc)
        {
            var cache = Cache?.GetValue(loc);
            cache?.GetType().GetMethod("EvictAll")?.Invoke(cache, null);
        }

        // Pairs of strings; escapes are \uXXXX and single characters.
        private static Dictionary<string, string> Parse(string json)
        {
            var result = new Dictionary<string, string>();
            foreach (Match match in Regex.Matches(json, "\"((?:[^\"\\\\]|\\\\.)*)\"\\s*:\\s*\"((?:[^\"\\\\]|\\\\.)*)\""))
                result[Unescape(match.Groups[1].Value)] = Unescape(match.Groups[2].Value);
            return result;
        }

        private static string Unescape(string s) => Regex.Replace(s, @"\\(u[0-9a-fA-F]{4}|.)", m =>
        {
            var code = m.Groups[1].Value;
            switch (code[0])
            {
                case 'n': return "\n";
                case 't': return "\t";
                case 'r': return "\r";
                case 'b': return "\b";
                case 'f': return "\f";
                // Four hex digits make one UTF-16 unit, so a surrogate pair needs two escapes.
                case 'u': return ((char)Convert.ToInt32(code.Substring(1), 16)).ToString();
                default: return code; // \" \\ \/ as written
            }
        });

        // A marked spot in a key's text that a value goes into.
        private sealed class Blank
        {
            public string Tag;
            public Func<string> Value;
            public Action Unhook;
        }
    }
}
