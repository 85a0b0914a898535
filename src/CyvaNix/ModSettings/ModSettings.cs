/*
 * Adds a window for editing the plug-in's BepInEx config to the game's pause menu. Init attaches
 * the component to the plug-in's object; Update then waits, frame by frame, until the pause menu
 * dialog exists and adds one button that calls Toggle. Open builds the window under the top-level
 * canvas at the remembered position. It has a draggable title bar, a close button, and a scrolling
 * list of entries grouped by section, each with an editor chosen by its type. A non-null m_window
 * marks the window as open, and an edit writes the entry and saves the file at once.
 */
using System;
using System.Linq;
using BepInEx;
using BepInEx.Configuration;
using UnityEngine;
using UnityEngine.UI;

namespace CyvaNix.ModSettings;

/// <summary>
/// An in-game window for a plug-in's settings: a button in the game's pause menu opens it; it
/// lists the config entries by section, each in an editor fitting its type, and a change sets the
/// entry and saves the file. Dragged by its title bar (DragMove); it opens again where it was
/// dropped.
/// </summary>
internal sealed class ModSettings : MonoBehaviour
{
    /// <summary>
    /// The window size and the height of every row; Open places the title, the view and the rows
    /// from these three values.
    /// </summary>
    private const float Width = 640f;
    private const float Height = 720f;
    private const float RowHeight = 30f;

    private BaseUnityPlugin m_plugin;
    private GameObject m_button;
    private RectTransform m_window;
    /// <summary>
    /// Anchored position the window opens at; it starts at zero, the centre of its parent, and
    /// DragMove updates it through OnMoved.
    /// </summary>
    private Vector2 m_position;

    internal static void Init(BaseUnityPlugin plugin) {
        // Lives on the plug-in's own object, so it works with the mod enabled or not and needs no
        // patch of the game.
        plugin.gameObject.AddComponent<ModSettings>().m_plugin = plugin;
    }

    // The pause menu is made with each world; its button is added once it is there.
    private void Update() {
        // Destroyed Unity objects compare equal to null, so once a world's menu (and the button
        // inside it) is gone, the next menu gets a new button.
        if (m_button != null || Menu.instance == null || Menu.instance.m_menuDialog == null) {
            return;
        }

        Transform menu = Menu.instance.m_menuDialog.transform;
        m_button = NewButton(menu, m_plugin.Info.Metadata.Name + " Settings", Toggle);
        m_button.name = "ModSettingsButton";
    }

    private void Toggle() {
        if (m_window != null) {
            Close();
        } else {
            Open();
        }
    }

    private void Open() {
        Transform menu = Menu.instance.m_menuDialog.transform;
        Canvas canvas = menu.GetComponentInParent<Canvas>();
        // Places the window on the top-level canvas rather than inside the menu dialog; with no
        // canvas above the menu it falls back to the menu.
        Transform parent = canvas != null ? canvas.rootCanvas.transform : menu;

        m_window = NewRect("ModSettingsWindow", parent, new Vector2(Width, Height));
        m_window.anchoredPosition = m_position;
        m_window.gameObject.AddComponent<Image>().color = new Color(0.1f, 0.1f, 0.1f, 0.95f);

        RectTransform title = NewRect("Title", m_window, new Vector2(Width, RowHeight));
        // The bar's centre is 345 above the window's centre and the bar is 30 tall, so its top
        // edge meets the window's top at 360.
        title.anchoredPosition = new Vector2(0f, (Height - RowHeight) / 2f);
        title.gameObject.AddComponent<Image>().color = new Color(0.25f, 0.25f, 0.25f, 1f);
        NewText(title, m_plugin.Info.Metadata.Name, new Vector2(Width - RowHeight, RowHeight), Vector2.zero);
        DragMove drag = title.gameObject.AddComponent<DragMove>();
        drag.Target = m_window;
        drag.OnMoved = position => m_position = position;

        GameObject close = NewButton(title, "X", Close);
        RectTransform closeRect = (RectTransform)close.transform;
        closeRect.sizeDelta = new Vector2(RowHeight, RowHeight);
        // Centred at 305, the 30-wide button ends at 320, the window's right edge.
        closeRect.anchoredPosition = new Vector2((Width - RowHeight) / 2f, 0f);

        // The entries scroll inside the window below the title bar.
        RectTransform view = NewRect("View", m_window, new Vector2(Width, Height - RowHeight));
        // The 690-tall view sits 15 lower, so its bottom meets the window's bottom and its top
        // meets the title bar.
        view.anchoredPosition = new Vector2(0f, -RowHeight / 2f);
        view.gameObject.AddComponent<RectMask2D>();
        RectTransform content = NewRect("Content", view, new Vector2(Width, 0f));
        ScrollRect scroll = view.gameObject.AddComponent<ScrollRect>();
        scroll.content = content;
        scroll.horizontal = false;

        float y = 0f;
        // GroupBy keeps the order in which sections first appear, and keeps each section's entries
        // in the order they are enumerated.
        foreach (var section in m_plugin.Config.Select(pair => pair.Value).GroupBy(entry => entry.Definition.Section)) {
            NewText(content, section.Key, new Vector2(Width, RowHeight), new Vector2(0f, y)).fontStyle = FontStyle.Bold;
            y -= RowHeight;
            foreach (ConfigEntryBase entry in section) {
                // The key label sits in the left half (centre -160); the editor's centre is +160,
                // in the right half.
                NewText(content, entry.Definition.Key, new Vector2(Width / 2f, RowHeight), new Vector2(-Width / 4f, y));
                Editor(content, entry, new Vector2(Width / 4f, y));
                y -= RowHeight;
            }
        }
        // Example: one section with two entries puts rows at 0, -30 and -60 and leaves y at -90.
        // The content is then 90 tall, and each row moves up (90 - 30) / 2 = 30, centring the rows
        // at 30, 0 and -30.
        content.sizeDelta = new Vector2(Width, -y);
        foreach (RectTransform row in content) {
            row.anchoredPosition += new Vector2(0f, (-y - RowHeight) / 2f);
        }
    }

    private void Close() {
        if (m_window != null) {
            Destroy(m_window.gameObject);
            m_window = null;
        }
    }

    private void Changed(ConfigEntryBase entry, object value) {
        // The entry clamps to its acceptable range and runs its change handlers.
        entry.BoxedValue = value;
        // Saves after every change, so the file matches the window with no separate save step.
        m_plugin.Config.Save();
    }

    private void Editor(RectTransform parent, ConfigEntryBase entry, Vector2 position) {
        Vector2 size = new Vector2(Width / 2f - 10f, RowHeight - 4f);
        Type type = entry.SettingType;
        RectTransform rect = NewRect(entry.Definition.Key, parent, size);
        rect.anchoredPosition = position;

        if (type == typeof(bool)) {
            UnityEngine.UI.Toggle toggle = rect.gameObject.AddComponent<UnityEngine.UI.Toggle>();
            toggle.isOn = (bool)entry.BoxedValue;
            toggle.onValueChanged.AddListener(on => Changed(entry, on));
        } else if (type.IsEnum) {
            Dropdown dropdown = rect.gameObject.AddComponent<Dropdown>();
            string[] names = Enum.GetNames(type);
            dropdown.options = names.Select(name => new Dropdown.OptionData(name)).ToList();
            dropdown.value = Array.IndexOf(names, entry.BoxedValue.ToString());
            // The option index maps back to its name, and Enum.Parse turns that name into the enum
            // value stored.
            dropdown.onValueChanged.AddListener(index => Changed(entry, Enum.Parse(type, names[index])));
        } else {
            // Numbers, text and shortcuts are typed as the config file writes them.
            rect.gameObject.AddComponent<Image>().color = new Color(0f, 0f, 0f, 0.5f);
            InputField field = rect.gameObject.AddComponent<InputField>();
            field.textComponent = NewText(rect, "", size, Vector2.zero);
            field.text = entry.GetSerializedValue();
            // After the text is handed to the entry and saved, the field is rewritten from the
            // entry, so it shows what the entry now holds rather than text it did not take.
            field.onEndEdit.AddListener(text => {
                entry.SetSerializedValue(text);
                m_plugin.Config.Save();
                field.text = entry.GetSerializedValue();
            });
        }
    }

    private static RectTransform NewRect(string name, Transform parent, Vector2 size) {
        RectTransform rect = new GameObject(name).AddComponent<RectTransform>();
        // False keeps the new object's local size and position relative to the parent instead of
        // its world placement.
        rect.SetParent(parent, false);
        rect.sizeDelta = size;
        return rect;
    }

    private static Text NewText(Transform parent, string text, Vector2 size, Vector2 position) {
        RectTransform rect = NewRect("Text", parent, size);
        rect.anchoredPosition = position;
        Text label = rect.gameObject.AddComponent<Text>();
        label.font = Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");
        label.text = text;
        label.color = Color.white;
        return label;
    }

    private static GameObject NewButton(Transform parent, string text, Action onClick) {
        RectTransform rect = NewRect("Button", parent, new Vector2(240f, RowHeight));
        rect.gameObject.AddComponent<Image>().color = new Color(0.3f, 0.3f, 0.3f, 1f);
        rect.gameObject.AddComponent<Button>().onClick.AddListener(() => onClick());
        NewText(rect, text, rect.sizeDelta, Vector2.zero);
        return rect.gameObject;
    }
}
