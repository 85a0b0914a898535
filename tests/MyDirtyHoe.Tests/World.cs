using System.Diagnostics;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MyDirtyHoe.Tests
{
    /// <summary>
    /// The one started host the tests share, and what a player does in it: aim, pick a piece,
    /// click, tap keys, run frames.
    /// </summary>
    internal static class World
    {
        private static bool started;

        internal static Player Player => global::Player.m_localPlayer;

        internal static string ConfigPath => MyDirtyHoeMod.ConfigFile.ConfigFilePath;

        /// <summary>Starts the host once; each test then begins with a rested player, no key held.</summary>
        internal static void Start()
        {
            if (!started)
            {
                started = true;
                string root = Path.Combine(Path.GetTempPath(), "MyDirtyHoe-tests-" + System.Environment.ProcessId);
                if (Directory.Exists(root)) { Directory.Delete(root, true); }
                Host.Start(root);
            }
            Input.ReleaseAll();
            UnityEngine.Frames.Run(100, 0.1f);
        }

        internal static void Frames(int count = 1)
        {
            UnityEngine.Frames.Run(count);
        }

        /// <summary>Stands the player beside the point, picks the piece and aims at the point.</summary>
        internal static void Aim(string piece, Vector3 point)
        {
            Player.transform.position = StandInWorld.OnGround(point.x - 2f, point.z);
            Assert.True(Player.SelectPiece(piece), piece);
            Player.SetAimPoint(point);
            Frames(2);
        }

        /// <summary>A place click at the aimed point.</summary>
        internal static void Place()
        {
            Input.TapMouse(0);
            Frames(1);
            Frames(15);
        }

        internal static void Tap(KeyCode key, KeyCode modifier = KeyCode.None)
        {
            if (modifier != KeyCode.None) { Input.Hold(modifier); }
            Input.Tap(key);
            Frames(1);
            Input.ReleaseAll();
            Frames(1);
        }

        internal static float Height(float x, float z)
        {
            Assert.True(Heightmap.GetHeight(new Vector3(x, 0f, z), out float height));
            return height;
        }

        internal static Color Paint(float x, float z)
        {
            Vector3 point = new Vector3(x, 0f, z);
            Heightmap heightmap = Heightmap.FindHeightmap(point);
            heightmap.WorldToVertexMask(point, out int px, out int py);
            return heightmap.GetPaintMask(px, py);
        }

        internal static string LastMessage => MessageHud.instance.LastMessage()?.m_text;

        /// <summary>Runs the example, a second host, with this config file there before its start; returns what it printed.</summary>
        internal static string RunExample(string config)
        {
            string temp = Path.Combine(Path.GetTempPath(), "MyDirtyHoe-second-" + System.Environment.ProcessId);
            string folder = Path.Combine(temp, "MyDirtyHoe-example", "BepInEx", "config");
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, MyDirtyHoeMod.PluginGUID + ".cfg"), config);
            var start = new ProcessStartInfo("dotnet", Path.Combine(System.AppContext.BaseDirectory, "Example.dll")) { RedirectStandardOutput = true };
            start.Environment["TMPDIR"] = temp;
            using (Process host = Process.Start(start))
            {
                string output = host.StandardOutput.ReadToEnd();
                host.WaitForExit();
                Assert.Equal(0, host.ExitCode);
                Directory.Delete(temp, true);
                return output;
            }
        }
    }
}
