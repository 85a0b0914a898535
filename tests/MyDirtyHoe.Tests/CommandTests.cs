using System.Reflection;
using UnityEngine;
using Xunit;

namespace MyDirtyHoe.Tests
{
    public class CommandTests
    {
        /// <summary>
        /// xUnit creates an instance per test, so the world is started before each one; this class
        /// keeps no selection to restore.
        /// </summary>
        public CommandTests() { World.Start(); }

        // With "Enable Console Commands" on, Awake registers the commands through its AddCommands;
        // the setting is read only at start, so the shared host registers them the same way.
        private static void EnableCommands()
        {
            MainConfig.enableCommands.Value = true;
            // If AddCommands is renamed or made static, GetMethod gives null and this line throws
            // NullReferenceException, failing the test here rather than at a later assertion.
            typeof(MyDirtyHoeMod).GetMethod("AddCommands", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(MyDirtyHoeMod.plugininstance, null);
        }

        private static void Run(string command)
        {
            // global:: picks the Console in the global namespace, so no type named Console in the
            // enclosing MyDirtyHoe namespaces can shadow it; two frames then run before the caller
            // checks the result.
            global::Console.instance.TryRunCommand(command);
            World.Frames(2);
        }

        [Fact]
        public void RemoveCommandsClearTheirRadiusOnlyAndSayWhenGroundIsProtected()
        {
            // The player's position is saved so finally can restore it. Measured from (65, 65),
            // the in tree and in bench lie 2 m and 3 m away, both out objects 10 m away, and the
            // warded bench 2 m away.
            Vector3 player = World.Player.transform.position;
            World.Player.transform.position = StandInWorld.OnGround(65f, 65f);
            float forest = MainConfig.forestRadius.Value, pieces = MainConfig.pieceRadius.Value;
            GameObject inTree = StandInWorld.Spawn("Beech1", StandInWorld.OnGround(67f, 65f));
            GameObject outTree = StandInWorld.Spawn("Beech1", StandInWorld.OnGround(75f, 65f));
            GameObject inPiece = StandInWorld.Spawn("piece_workbench", StandInWorld.OnGround(65f, 62f));
            GameObject outPiece = StandInWorld.Spawn("piece_workbench", StandInWorld.OnGround(65f, 55f));
            GameObject warded = StandInWorld.Spawn("piece_workbench", StandInWorld.OnGround(63f, 65f));
            GameObject ward = new GameObject("ward");
            ward.transform.position = warded.transform.position;
            try
            {
                EnableCommands();
                // With both radii at 5 m, remove_forestry must take only the 2 m tree; the 3 m
                // workbench must still stand afterwards.
                MainConfig.forestRadius.Value = 5f;
                MainConfig.pieceRadius.Value = 5f;
                Run("remove_forestry");
                Assert.True(inTree == null);
                Assert.False(outTree == null);
                Assert.False(inPiece == null);

                // The ward gets its PrivateArea only after the forestry run. Its 1 m radius covers
                // the warded bench at the same spot but not the in bench, which stands about 3.6 m
                // from it.
                ward.AddComponent<PrivateArea>().m_radius = 1f;
                Run("remove_pieces");
                Assert.True(inPiece == null);
                Assert.False(outPiece == null);
                Assert.False(warded == null);
                // The last message is compared against the same Localize call, so the check holds
                // whatever text the localization gives for $msg_privatezone.
                Assert.Equal(Localization.instance.Localize("$msg_privatezone"), World.LastMessage);
            }
            finally
            {
                MainConfig.enableCommands.Value = false;
                MainConfig.forestRadius.Value = forest;
                MainConfig.pieceRadius.Value = pieces;
                foreach (GameObject go in new[] { inTree, outTree, inPiece, outPiece, warded, ward })
                {
                    // Checked with UnityEngine.Object's null equality, so objects the commands
                    // already destroyed are skipped and only the survivors are destroyed here.
                    if (go != null) { Object.Destroy(go); }
                }
                World.Player.transform.position = player;
                World.Frames(2);
            }
        }
    }
}
