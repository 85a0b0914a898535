// Stand-in for the Unity engine's Input: key, mouse button and scroll state. Host-facing:
// Hold/Release/Tap a key (mouse buttons as KeyCode.Mouse0..6), TapMouse(button), SetScroll(y),
// ReleaseAll. "Down"/"up"/scroll last for the next frame (Frames.Run clears them).
using System.Collections.Generic;

namespace UnityEngine
{
    public static partial class Input
    {
        public static readonly HashSet<KeyCode> s_held = new HashSet<KeyCode>();
        public static readonly HashSet<KeyCode> s_down = new HashSet<KeyCode>();
        public static readonly HashSet<KeyCode> s_up = new HashSet<KeyCode>();
        public static readonly HashSet<KeyCode> s_tapped = new HashSet<KeyCode>();
        public static Vector2 s_scroll;

        // ---- host-facing ----
        public static void Hold(KeyCode key) { if (s_held.Add(key)) s_down.Add(key); }
        public static void Release(KeyCode key) { if (s_held.Remove(key)) s_up.Add(key); s_tapped.Remove(key); }
        public static void Tap(KeyCode key) { Hold(key); s_down.Add(key); s_tapped.Add(key); }
        public static void TapMouse(int button) => Tap(KeyCode.Mouse0 + button);
        public static void SetScroll(float y) => s_scroll = new Vector2(0, y);
        public static void ReleaseAll() { s_held.Clear(); s_down.Clear(); s_up.Clear(); s_tapped.Clear(); s_scroll = Vector2.zero; }

        // Called by Frames.Run at the end of each frame.
        public static void EndFrame()
        {
            s_down.Clear();
            s_up.Clear();
            foreach (KeyCode k in s_tapped) { s_held.Remove(k); s_up.Add(k); }
            s_tapped.Clear();
            s_scroll = Vector2.zero;
        }

        // ---- what code reads ----
        public static bool GetKey(KeyCode key) => s_held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => s_down.Contains(key);
        public static bool GetKeyUp(KeyCode key) => s_up.Contains(key);
        public static Vector2 mouseScrollDelta => s_scroll;
    }
}
