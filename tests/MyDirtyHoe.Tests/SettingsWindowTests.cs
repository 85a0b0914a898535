/*
 * Drives the mod settings window opened from the pause menu. It checks that every MainConfig entry
 * gets a row, that a toggle writes through to the config file, that a drag moves the window and is
 * remembered, that typed numbers are clamped, and that unreadable text is ignored. Close removes
 * the window, hides the menu, saves the restored config and runs one frame.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Configuration;
using CyvaNix.ModSettings;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace MyDirtyHoe.Tests
{
    public class SettingsWindowTests
    {
        public SettingsWindowTests() { World.Start(); }

        /// <summary>
        /// Find returns null once the window has closed, which the assertions rely on.
        /// </summary>
        private static RectTransform Window => (RectTransform)Menu.instance.transform.Find("ModSettingsWindow");

        /// <summary>
        /// Finds exactly one button by name, inactive ones included, and invokes its onClick
        /// directly without pointer input.
        /// </summary>
        private static void Press(Transform parent, string name) =>
            parent.GetComponentsInChildren<Button>(true).Single(b => b.name == name).onClick.Invoke();

        private static void Close()
        {
            if (Window != null) { Object.Destroy(Window.gameObject); }
            Menu.instance.Hide();
            MyDirtyHoeMod.ConfigFile.Save();
            // Unity destroys objects at the end of a frame, so this frame lets the window actually
            // go.
            World.Frames(1);
        }

        [Fact]
        public void PauseMenuButtonOpensEverySettingSavesAChangeAndOpensWhereDropped()
        {
            World.Tap(KeyCode.Escape);
            Assert.True(Menu.IsVisible());
            try
            {
                Press(Menu.instance.m_menuDialog, "ModSettingsButton");
                Transform content = Window.Find("View/Content");
                // Reflection gathers every static ConfigEntryBase field, and each one must have a
                // row named by its key.
                foreach (ConfigEntryBase entry in typeof(MainConfig).GetFields(BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public)
                    .Select(field => field.GetValue(null)).OfType<ConfigEntryBase>())
                {
                    Assert.NotNull(content.Find(entry.Definition.Key));
                }

                // Setting isOn raises the toggle's change event, so the config value and file
                // update without any click.
                content.Find("Show Hotkeys In Tool Descriptions").GetComponent<Toggle>().isOn = false;
                Assert.False(MainConfig.showHotkeysInPieces.Value);
                Assert.Contains("Show Hotkeys In Tool Descriptions = false", File.ReadAllText(World.ConfigPath));

                // Dragged by the title bar as the EventSystem would, then closed: only the window goes.
                DragMove title = Window.Find("Title").GetComponent<DragMove>();
                // A left-button drag with a delta of (120, -40); the EventSystem argument is null
                // because the handlers are called directly.
                var drag = new PointerEventData(null) { button = PointerEventData.InputButton.Left, delta = new Vector2(120f, -40f) };
                title.OnBeginDrag(drag);
                title.OnDrag(drag);
                title.OnEndDrag(drag);
                // The window lands exactly at the delta, so it opened at the anchored origin.
                Assert.Equal(new Vector2(120f, -40f), Window.anchoredPosition);
                Press(Window, "Button");
                World.Frames(1);
                // After one frame the window is gone, but the pause menu stays open.
                Assert.Null(Window);
                Assert.True(Menu.IsVisible());

                Press(Menu.instance.m_menuDialog, "ModSettingsButton");
                // The reopened window starts where it was dropped.
                Assert.Equal(new Vector2(120f, -40f), Window.anchoredPosition);
            }
            finally
            {
                MainConfig.showHotkeysInPieces.Value = true;
                Close();
            }
        }
    
        [Fact]
        public void TypedValueIsClampedAndUnreadableTextLeavesIt()
        {
            World.Tap(KeyCode.Escape);
            Press(Menu.instance.m_menuDialog, "ModSettingsButton");
            try
            {
                InputField field = Window.Find("View/Content/Extra Plant Spacing").GetComponent<InputField>();
                // "9" is above the allowed range and is clamped to 5; the field text is rewritten
                // and the file saved.
                field.onEndEdit.Invoke("9");
                Assert.Equal(5f, MainConfig.farmGridPlantSpacing.Value);
                Assert.Equal("5", field.text);
                Assert.Contains("Extra Plant Spacing = 5", File.ReadAllText(World.ConfigPath));

                // Text that doesn't parse leaves both the value and the field at 5.
                field.onEndEdit.Invoke("lots");
                Assert.Equal(5f, MainConfig.farmGridPlantSpacing.Value);
                Assert.Equal("5", field.text);
            }
            finally
            {
                // Puts back the value used by the other tests.
                MainConfig.farmGridPlantSpacing.Value = 0.01f;
                Close();
            }
        }
    }
}
