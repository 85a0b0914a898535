// Stand-in for the game's Localization: the words of the selected language (m_translations, key
// without "$"), Localize replacing each "$word" (an unknown word shows as "[word]") with a cache
// of localized texts (m_cache), AddWord, and OnLanguageChange when SetLanguage picks another one.
// The game's own English words are only those the stand-in and the plug-in show.
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

public partial class Localization
{
    // The texts Localize already worked out; emptied when words change.
    public partial class TextCache
    {
        public Dictionary<string, string> m_entries = new Dictionary<string, string>();
        public int m_capacity = 500;

        public bool TryGet(string key, out string value) => m_entries.TryGetValue(key, out value);

        public void Put(string key, string value)
        {
            if (m_entries.Count >= m_capacity) m_entries.Clear();
            m_entries[key] = value;
        }

        public void EvictAll() => m_entries.Clear();
    }

    public static Localization m_instance;
    public static Localization instance
    {
        get
        {
            if (m_instance == null) { m_instance = new Localization(); m_instance.SetupLanguage("English"); }
            return m_instance;
        }
    }

    public static event Action OnLanguageChange;

    public static readonly Regex s_word = new Regex(@"\$[A-Za-z0-9_]+");

    public string m_language = "English";
    public Dictionary<string, string> m_translations = new Dictionary<string, string>();
    public TextCache m_cache = new TextCache();

    // The game's own words, per language (English only in the stand-in).
    public static readonly Dictionary<string, Dictionary<string, string>> s_gameWords = new Dictionary<string, Dictionary<string, string>>
    {
        ["English"] = new Dictionary<string, string>
        {
            ["msg_privatezone"] = "Private zone",
            ["msg_nobuildzone"] = "Can't build here",
            ["msg_needspace"] = "Need more space",
            ["msg_invalidplacement"] = "Invalid placement",
            ["msg_missingrequirement"] = "Missing requirement",
            ["msg_missingstation"] = "Required crafting station not in range",
            ["msg_broken"] = "This item is broken",
            ["msg_skillup"] = "Skill improved",
            ["hud_nothingtobuild"] = "Nothing to build",
            ["item_wood"] = "Wood",
            ["item_stone"] = "Stone",
            ["item_grausten"] = "Grausten",
            ["item_frostwood"] = "Frostwood",
            ["item_hoe"] = "Hoe",
            ["item_cultivator"] = "Cultivator",
            ["piece_workbench"] = "Workbench",
            ["piece_stonecutter"] = "Stonecutter",
            ["skill_farming"] = "Farming",
            ["skill_run"] = "Run",
        },
    };

    public string GetSelectedLanguage() => m_language;

    public List<string> GetLanguages() => new List<string>(s_gameWords.Keys);

    public bool SetupLanguage(string language)
    {
        if (!s_gameWords.TryGetValue(language, out Dictionary<string, string> words)) return false;
        m_language = language;
        m_translations = new Dictionary<string, string>(words);
        m_cache.EvictAll();
        return true;
    }

    // Picks another language and tells everyone who added words to add them again.
    public void SetLanguage(string language)
    {
        if (!s_gameWords.ContainsKey(language)) s_gameWords[language] = new Dictionary<string, string>(s_gameWords["English"]);
        SetupLanguage(language);
        OnLanguageChange?.Invoke();
    }

    public void AddWord(string key, string value)
    {
        m_translations.Remove(key);
        m_translations.Add(key, value);
        m_cache.EvictAll();
    }

    public string Localize(string text)
    {
        if (string.IsNullOrEmpty(text)) return text ?? "";
        if (m_cache.TryGet(text, out string cached)) return cached;
        string result = s_word.Replace(text, m => Translate(m.Value.Substring(1)));
        m_cache.Put(text, result);
        return result;
    }

    public string Translate(string word) => m_translations.TryGetValue(word, out string value) ? value : "[" + word + "]";
}
