// Stand-in for BepInEx.Configuration.ConfigFile: the settings of one plug-in, read from and written
// to a real .cfg file ("[Section]", "## description" comments, "Key = value" lines). Lines that no
// bound setting claims are kept in the non-public OrphanedEntries and written back on Save.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using BepInEx.Logging;
using Logger = BepInEx.Logging.Logger;

namespace BepInEx.Configuration
{
    public partial class ConfigFile : IDictionary<ConfigDefinition, ConfigEntryBase>
    {
        private readonly object _ioLock = new object();

        protected Dictionary<ConfigDefinition, ConfigEntryBase> Entries { get; } = new Dictionary<ConfigDefinition, ConfigEntryBase>();

        // Read by the plug-in through reflection (it is not public in the loader either).
        protected Dictionary<ConfigDefinition, string> OrphanedEntries { get; } = new Dictionary<ConfigDefinition, string>();

        public string ConfigFilePath { get; }
        public BepInPlugin OwnerMetadata { get; }
        public bool SaveOnConfigSet { get; set; } = true;
        public bool GenerateSettingDescriptions { get; set; } = true;

        public event EventHandler ConfigReloaded;
        public event EventHandler<SettingChangedEventArgs> SettingChanged;

        // Stand-in detail: the file text as this object last read or wrote it, so a file watcher
        // can tell an outside edit from the object's own save.
        internal string LastFileText { get; private set; }

        public ConfigFile(string configPath, bool saveOnInit) : this(configPath, saveOnInit, null) { }

        public ConfigFile(string configPath, bool saveOnInit, BepInPlugin ownerMetadata)
        {
            if (configPath == null) throw new ArgumentNullException(nameof(configPath));
            ConfigFilePath = Path.GetFullPath(configPath);
            OwnerMetadata = ownerMetadata;

            if (File.Exists(ConfigFilePath)) Reload();
            else if (saveOnInit) Save();
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description) =>
            Bind(new ConfigDefinition(section, key), defaultValue, new ConfigDescription(description));

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription = null) =>
            Bind(new ConfigDefinition(section, key), defaultValue, configDescription);

        // Binding twice returns the same entry. A value read from the file for this section and key
        // (kept as an orphan until now) becomes the entry's value.
        public ConfigEntry<T> Bind<T>(ConfigDefinition configDefinition, T defaultValue, ConfigDescription configDescription = null)
        {
            if (!TomlTypeConverter.CanConvert(typeof(T)))
                throw new ArgumentException($"Type {typeof(T)} is not supported by the config system.");

            lock (_ioLock)
            {
                if (Entries.TryGetValue(configDefinition, out var existing))
                {
                    // A second Bind with another type throws InvalidOperationException here.
                    // BepInEx casts the stored entry instead and throws InvalidCastException.
                    return existing as ConfigEntry<T>
                        ?? throw new InvalidOperationException($"{configDefinition} is already bound with type {existing.SettingType.Name}");
                }

                var entry = new ConfigEntry<T>(this, configDefinition, defaultValue, configDescription);
                Entries[configDefinition] = entry;

                if (OrphanedEntries.TryGetValue(configDefinition, out var text))
                {
                    entry.SetSerializedValue(text);
                    OrphanedEntries.Remove(configDefinition);
                }

                if (SaveOnConfigSet) Save();
                return entry;
            }
        }

        // Reads the file again: bound settings take the file's values (raising SettingChanged when
        // a value differs), the other lines become orphans. Does not save.
        public void Reload()
        {
            lock (_ioLock)
            {
                string text = File.ReadAllText(ConfigFilePath);
                LastFileText = text;
                OrphanedEntries.Clear();

                bool saveOnSet = SaveOnConfigSet;
                SaveOnConfigSet = false;
                try
                {
                    string section = string.Empty;
                    foreach (var rawLine in text.Split('\n'))
                    {
                        string line = rawLine.Trim();
                        if (line.Length == 0 || line.StartsWith("#")) continue;

                        if (line.StartsWith("[") && line.EndsWith("]"))
                        {
                            section = line.Substring(1, line.Length - 2).Trim();
                            continue;
                        }

                        int split = line.IndexOf('=');
                        if (split < 0) continue;
                        string key = line.Substring(0, split).Trim();
                        string value = line.Substring(split + 1).Trim();
                        if (key.Length == 0) continue;

                        ConfigDefinition definition;
                        try { definition = new ConfigDefinition(section, key); }
                        catch (ArgumentException) { continue; }

                        if (Entries.TryGetValue(definition, out var entry)) entry.SetSerializedValue(value);
                        else OrphanedEntries[definition] = value;
                    }
                }
                finally
                {
                    SaveOnConfigSet = saveOnSet;
                }
            }
            // Handlers are called directly, so an exception in one skips the rest and leaves
            // Reload. BepInEx calls each handler in turn and logs what it throws.
            ConfigReloaded?.Invoke(this, EventArgs.Empty);
        }

        // Writes every setting and every orphaned line, grouped by section, sections by name.
        public void Save()
        {
            lock (_ioLock)
            {
                string directory = Path.GetDirectoryName(ConfigFilePath);
                if (!string.IsNullOrEmpty(directory)) Directory.CreateDirectory(directory);

                var lines = Entries.Select(x => (x.Key, Entry: x.Value, Value: x.Value.GetSerializedValue()))
                    .Concat(OrphanedEntries.Select(x => (x.Key, Entry: (ConfigEntryBase)null, Value: x.Value)));

                var buffer = new MemoryStream();
                // Here every line ends in "\n" on every platform, and sections sort ordinally.
                // BepInEx writes straight to the file with the platform's line ending and sorts
                // section names with the default string comparer.
                using (var writer = new StreamWriter(buffer, new UTF8Encoding(false)) { NewLine = "\n" })
                {
                    if (OwnerMetadata != null)
                    {
                        writer.WriteLine($"## Settings file was created by plugin {OwnerMetadata.Name} v{OwnerMetadata.Version}");
                        writer.WriteLine($"## Plugin GUID: {OwnerMetadata.GUID}");
                        writer.WriteLine();
                    }

                    foreach (var section in lines.GroupBy(x => x.Key.Section).OrderBy(x => x.Key, StringComparer.Ordinal))
                    {
                        writer.WriteLine("[" + section.Key + "]");
                        foreach (var line in section)
                        {
                            writer.WriteLine();
                            if (GenerateSettingDescriptions) line.Entry?.WriteDescription(writer);
                            writer.WriteLine(line.Key.Key + " = " + line.Value);
                        }
                        writer.WriteLine();
                    }
                }

                string text = Encoding.UTF8.GetString(buffer.ToArray());
                File.WriteAllText(ConfigFilePath, text, new UTF8Encoding(false));
                LastFileText = text;
            }
        }

        protected internal void OnSettingChanged(object sender, ConfigEntryBase changedEntryBase)
        {
            // The event is raised before the save. A handler's exception leaves through the Value
            // setter, and the file is then not saved. BepInEx saves first, then calls each handler
            // in turn and logs any exception.
            SettingChanged?.Invoke(sender, new SettingChangedEventArgs(changedEntryBase));
            if (SaveOnConfigSet) Save();
        }

        // The dictionary view over the bound settings. Settings are only added through Bind.
        public ConfigEntryBase this[ConfigDefinition key]
        {
            get { lock (_ioLock) return Entries[key]; }
        }

        public ConfigEntryBase this[string section, string key] => this[new ConfigDefinition(section, key)];

        ConfigEntryBase IDictionary<ConfigDefinition, ConfigEntryBase>.this[ConfigDefinition key]
        {
            get => this[key];
            set => throw new InvalidOperationException("Directly setting a config entry is not supported");
        }

        public ICollection<ConfigDefinition> Keys { get { lock (_ioLock) return Entries.Keys.ToList(); } }
        public ICollection<ConfigEntryBase> Values { get { lock (_ioLock) return Entries.Values.ToList(); } }
        public int Count { get { lock (_ioLock) return Entries.Count; } }
        public bool IsReadOnly => false;

        public bool ContainsKey(ConfigDefinition key) { lock (_ioLock) return Entries.ContainsKey(key); }
        public bool TryGetValue(ConfigDefinition key, out ConfigEntryBase value) { lock (_ioLock) return Entries.TryGetValue(key, out value); }
        public bool Contains(KeyValuePair<ConfigDefinition, ConfigEntryBase> item) { lock (_ioLock) return ((ICollection<KeyValuePair<ConfigDefinition, ConfigEntryBase>>)Entries).Contains(item); }
        public bool Remove(ConfigDefinition key) { lock (_ioLock) return Entries.Remove(key); }
        public bool Remove(KeyValuePair<ConfigDefinition, ConfigEntryBase> item) { lock (_ioLock) return ((ICollection<KeyValuePair<ConfigDefinition, ConfigEntryBase>>)Entries).Remove(item); }
        public void Clear() { lock (_ioLock) Entries.Clear(); }

        public void Add(ConfigDefinition key, ConfigEntryBase value) => throw new InvalidOperationException("Directly adding a config entry is not supported; use Bind");
        public void Add(KeyValuePair<ConfigDefinition, ConfigEntryBase> item) => Add(item.Key, item.Value);

        public void CopyTo(KeyValuePair<ConfigDefinition, ConfigEntryBase>[] array, int arrayIndex)
        {
            lock (_ioLock) ((ICollection<KeyValuePair<ConfigDefinition, ConfigEntryBase>>)Entries).CopyTo(array, arrayIndex);
        }

        public IEnumerator<KeyValuePair<ConfigDefinition, ConfigEntryBase>> GetEnumerator()
        {
            lock (_ioLock) return Entries.ToList().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
