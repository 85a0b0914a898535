// Stand-in for the game's ZInput: named buttons over the engine's Input (the game's default
// bindings that the stand-in needs), and the mouse wheel, which the plug-in patches.
//   Attack = Mouse0 (place), Remove = Mouse1 (remove a piece), BuildMenu = Mouse2 (piece menu),
//   JoyPlace = none, AltPlace = LeftShift, Run = LeftShift, Forward/Backward/Left/Right = W/S/A/D,
//   Console = F5, Chat = Return, Escape = Escape.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public partial class ZInput
{
    public static ZInput instance = new ZInput();

    public static readonly Dictionary<string, KeyCode> m_buttons = new Dictionary<string, KeyCode>
    {
        { "Attack", KeyCode.Mouse0 },
        { "Remove", KeyCode.Mouse1 },
        { "BuildMenu", KeyCode.Mouse2 },
        { "JoyPlace", KeyCode.None },
        { "JoyRemove", KeyCode.None },
        { "AltPlace", KeyCode.LeftShift },
        { "Run", KeyCode.LeftShift },
        { "Forward", KeyCode.W },
        { "Backward", KeyCode.S },
        { "Left", KeyCode.A },
        { "Right", KeyCode.D },
        { "Console", KeyCode.F5 },
        { "Chat", KeyCode.Return },
        { "Escape", KeyCode.Escape },
    };

    public static KeyCode Key(string name) => m_buttons.TryGetValue(name, out KeyCode key) ? key : KeyCode.None;

    public static bool GetButtonDown(string name) { KeyCode k = Key(name); return k != KeyCode.None && Input.GetKeyDown(k); }
    public static bool GetButton(string name) { KeyCode k = Key(name); return k != KeyCode.None && Input.GetKey(k); }
    public static bool GetButtonUp(string name) { KeyCode k = Key(name); return k != KeyCode.None && Input.GetKeyUp(k); }

    public static bool GetKeyDown(KeyCode key, bool logWarning = true) => Input.GetKeyDown(key);
    public static bool GetKey(KeyCode key, bool logWarning = true) => Input.GetKey(key);
    public static bool GetKeyUp(KeyCode key, bool logWarning = true) => Input.GetKeyUp(key);

    // Patched by the plug-in (the hoe takes the wheel for its radius).
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static float GetMouseScrollWheel()
    {
        return Input.mouseScrollDelta.y;
    }
}
