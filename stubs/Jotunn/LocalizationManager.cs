// Stand-in for Jotunn's LocalizationManager and CustomLocalization: each mod gets its own set of
// translations by language; Jotunn puts them into the game's Localization (AddWord) for the
// selected language, English where that language has none: at once when a word is added, again
// when the language changes and when the game's scene wakes, each time followed by
// OnLocalizationAdded.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BepInEx;
using Jotunn.Entities;

namespace Jotunn.Entities
{
    public partial class CustomLocalization : CustomEntity
    {
        public const string DefaultLanguage = "English";

        // Language -> key (without "$") -> text.
        private readonly Dictionary<string, Dictionary<string, string>> _map =
            new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);

        internal BepInPlugin Owner { get; set; }

        public IEnumerable<string> GetLanguages() => _map.Keys.ToList();

        public IReadOnlyDictionary<string, string> GetTranslations(string language) =>
            _map.TryGetValue(language ?? "", out var words) ? words : new Dictionary<string, string>();

        public bool Contains(string language, string token) =>
            _map.TryGetValue(language ?? "", out var words) && words.ContainsKey(Clean(token));

        public bool TryTranslate(string token, out string translation)
        {
            string language = Localization.instance != null ? Localization.instance.GetSelectedLanguage() : DefaultLanguage;
            token = Clean(token);
            if (_map.TryGetValue(language, out var words) && words.TryGetValue(token, out translation)) return true;
            if (_map.TryGetValue(DefaultLanguage, out words) && words.TryGetValue(token, out translation)) return true;
            translation = null;
            return false;
        }

        public string TryTranslate(string token) => TryTranslate(token, out var text) ? text : token;

        public void AddTranslation(string language, string token, string translation)
        {
            if (string.IsNullOrEmpty(language) || string.IsNullOrEmpty(token)) return;
            if (!_map.TryGetValue(language, out var words)) _map[language] = words = new Dictionary<string, string>();
            token = Clean(token);
            words[token] = translation ?? string.Empty;
            Managers.LocalizationManager.Instance.Apply(this, token);
        }

        public void AddTranslation(string language, Dictionary<string, string> tokenValues)
        {
            foreach (var pair in tokenValues ?? new Dictionary<string, string>()) AddTranslation(language, pair.Key, pair.Value);
        }

        private static string Clean(string token) => (token ?? string.Empty).TrimStart('$');
    }
}

namespace Jotunn.Managers
{
    public partial class LocalizationManager
    {
        private static LocalizationManager _instance;
        public static LocalizationManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new LocalizationManager();
                    GameHooks.Install();
                    Localization.OnLanguageChange += () => _instance.ApplyAll();
                }
                return _instance;
            }
        }

        private readonly List<CustomLocalization> _localizations = new List<CustomLocalization>();

        // Fired after every mod's words have been put into the game again.
        public static event Action OnLocalizationAdded;

        // The calling mod's own localization, made on first use.
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public CustomLocalization GetLocalization()
        {
            var owner = BepInExUtils.GetSourceModMetadata(Assembly.GetCallingAssembly());
            var existing = _localizations.FirstOrDefault(l => l.Owner?.GUID == owner?.GUID);
            if (existing != null) return existing;
            var created = new CustomLocalization { Owner = owner };
            _localizations.Add(created);
            return created;
        }

        public void AddLocalization(CustomLocalization localization)
        {
            if (localization != null && !_localizations.Contains(localization)) _localizations.Add(localization);
            ApplyAll();
        }

        // Every mod's words for the game's selected language.
        public void ApplyAll()
        {
            var game = Localization.instance;
            if (game == null) return;
            foreach (var localization in _localizations)
            {
                foreach (var token in localization.GetTranslations(CustomLocalization.DefaultLanguage).Keys
                    .Concat(localization.GetTranslations(game.GetSelectedLanguage()).Keys).Distinct().ToList())
                {
                    Push(game, localization, token);
                }
            }
            OnLocalizationAdded?.Invoke();
        }

        internal void Apply(CustomLocalization localization, string token)
        {
            if (!_localizations.Contains(localization)) _localizations.Add(localization);
            var game = Localization.instance;
            if (game == null) return;
            Push(game, localization, token);
        }

        private static void Push(Localization game, CustomLocalization localization, string token)
        {
            string language = game.GetSelectedLanguage();
            var words = localization.GetTranslations(language);
            if (!words.TryGetValue(token, out var text) && !localization.GetTranslations(CustomLocalization.DefaultLanguage).TryGetValue(token, out text)) return;
            game.AddWord(token, text);
        }
    }
}
