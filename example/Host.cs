// The host's part of the stand-in game, and no more: starts the stand-in game, loads the plug-in
// as the mod loader does, loads a world with the local player holding the hoe, and runs frames.
using System.Reflection;
using BepInEx.Bootstrap;
using UnityEngine;

public static class Host
{
    public static string Root;

    // The mod loader starts the plug-in at game start, before any world is loaded.
    public static void Start(string root)
    {
        Root = root;
        // As from BepInEx/plugins: the plug-in assembly beside the host.
        Chainloader.LoadPlugins(root, Assembly.Load("MyDirtyHoe"));
        Frames.Run(1);
        StandInWorld.Load();
        Frames.Run(5);
    }
}
