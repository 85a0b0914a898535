// Stand-in for BepInEx.Configuration.KeyboardShortcut: a main key plus modifier keys, written as
// "LeftControl + F6" (modifiers first, the main key last; "None" when unset), and checked against
// UnityEngine.Input: the main key's state and every modifier held, with no other modifier key held.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace BepInEx.Configuration
{
    public partial struct KeyboardShortcut
    {
        public static readonly KeyboardShortcut Empty = new KeyboardShortcut();

        // Keys that count as modifiers: holding one that is not part of the shortcut stops it.
        public static readonly KeyCode[] ModifierKeys =
        {
            KeyCode.LeftControl, KeyCode.RightControl, KeyCode.LeftShift, KeyCode.RightShift,
            KeyCode.LeftAlt, KeyCode.RightAlt, KeyCode.LeftCommand, KeyCode.RightCommand,
        };

        private readonly KeyCode _mainKey;
        private readonly KeyCode[] _modifiers;

        public KeyboardShortcut(KeyCode mainKey, params KeyCode[] modifiers)
        {
            _mainKey = mainKey;
            _modifiers = mainKey == KeyCode.None
                ? Array.Empty<KeyCode>()
                : (modifiers ?? Array.Empty<KeyCode>()).Where(k => k != KeyCode.None && k != mainKey).Distinct().ToArray();
        }

        public KeyCode MainKey => _mainKey;
        public IEnumerable<KeyCode> Modifiers => _modifiers ?? Array.Empty<KeyCode>();

        public static KeyboardShortcut Deserialize(string str)
        {
            if (string.IsNullOrWhiteSpace(str)) return Empty;
            // A part that names no KeyCode makes Enum.Parse throw here, so only Parse gives Empty
            // for it; BepInEx's Deserialize catches the error itself, logs it and returns Empty.
            var keys = str.Split(new[] { '+', ',', ' ' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(part => (KeyCode)Enum.Parse(typeof(KeyCode), part.Trim(), true))
                .ToArray();
            if (keys.Length == 0) return Empty;
            return new KeyboardShortcut(keys[keys.Length - 1], keys.Take(keys.Length - 1).ToArray());
        }

        // Text that does not name keys gives Empty.
        public static KeyboardShortcut Parse(string str)
        {
            try { return Deserialize(str); }
            catch (ArgumentException) { return Empty; }
        }

        public string Serialize() =>
            MainKey == KeyCode.None ? KeyCode.None.ToString() : string.Join(" + ", Modifiers.Append(MainKey));

        public override string ToString() => Serialize();

        /// <summary>
        /// Only the eight keys in ModifierKeys can stop the shortcut in this stub, while BepInEx's
        /// KeyboardShortcut also refuses it when any other key is held.
        /// </summary>
        public bool IsDown() => MainKey != KeyCode.None && Input.GetKeyDown(MainKey) && ModifiersMatch();
        public bool IsPressed() => MainKey != KeyCode.None && Input.GetKey(MainKey) && ModifiersMatch();
        public bool IsUp() => MainKey != KeyCode.None && Input.GetKeyUp(MainKey) && ModifiersMatch();

        private bool ModifiersMatch()
        {
            var wanted = Modifiers.ToArray();
            var mainKey = MainKey;
            return wanted.All(Input.GetKey)
                && ModifierKeys.All(k => k == mainKey || wanted.Contains(k) || !Input.GetKey(k));
        }

        public override bool Equals(object obj) =>
            obj is KeyboardShortcut other && MainKey == other.MainKey && Modifiers.OrderBy(k => k).SequenceEqual(other.Modifiers.OrderBy(k => k));

        public override int GetHashCode() =>
            Modifiers.Aggregate(MainKey.GetHashCode(), (hash, key) => hash ^ key.GetHashCode() * 397);

        public static bool operator ==(KeyboardShortcut a, KeyboardShortcut b) => a.Equals(b);
        public static bool operator !=(KeyboardShortcut a, KeyboardShortcut b) => !a.Equals(b);
    }
}
