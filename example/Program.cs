// Starts the host with the plug-in, hands each command-line argument to the game's console as a
// typed command, runs frames, and prints what the plug-in did (its log goes to the console as it
// runs; the messages shown and the console's lines are printed at the end).
using Out = System.Console;
using System.IO;
using UnityEngine;

string root = Path.Combine(Path.GetTempPath(), "MyDirtyHoe-example");
Host.Start(root);
Out.WriteLine("Config files: " + BepInEx.Paths.ConfigPath);
foreach (string guid in BepInEx.Bootstrap.Chainloader.PluginInfos.Keys)
{
    int patched = System.Linq.Enumerable.Count(HarmonyLib.Harmony.GetAllPatchedMethods(), method => HarmonyLib.Harmony.GetPatchInfo(method).Owners.Contains(guid));
    Out.WriteLine(guid + ": " + patched + " game methods patched");
}
ItemDrop.ItemData held = Player.m_localPlayer.RightItem;
Out.WriteLine("Holding " + held?.m_dropPrefab?.name + " (" + held?.m_shared.m_attack.m_attackStamina + " stamina, "
    + (held?.m_shared.m_useDurability == true ? held.m_shared.m_useDurabilityDrain : 0f) + " durability a use), "
    + Player.m_localPlayer.m_buildPieces?.m_pieces.Count + " pieces in its table");

foreach (string command in args)
{
    Out.WriteLine("> " + command);
    global::Console.instance.TryRunCommand(command);
    Frames.Run(5);
}
Frames.Run(10);

foreach (string line in global::Console.instance.m_chatBuffer) Out.WriteLine("console: " + line);
foreach (MessageHud.Shown shown in MessageHud.instance.m_shown) Out.WriteLine("message: " + shown);
