using System.Linq;
using UnityEngine;
using Xunit;

namespace MyDirtyHoe.Tests
{
    /// <summary>
    /// A rested player for each test (every click of a tool costs stamina, and a tired click does
    /// nothing), whose selected piece is given back afterwards.
    /// </summary>
    public abstract class RestoresSelection : System.IDisposable
    {
        /// <summary>
        /// Name of the piece selected when the test began, or null when none was; it is handed back
        /// to SelectPiece as it is.
        /// </summary>
        private readonly string selected;

        /// <summary>
        /// xUnit builds a new instance of the test class for each test, so this runs before every
        /// test, and it calls Dispose after each one because the class is IDisposable.
        /// </summary>
        protected RestoresSelection()
        {
            World.Start();
            selected = World.Player.GetSelectedPiece()?.name;
        }

        public void Dispose() { World.Player.SelectPiece(selected); }
    }

    public class ClutterTests : RestoresSelection
    {
        // The painted patch nearest the point, or null when none stands within a metre.
        private static ClutterPatch PatchAt(float x, float z)
        {
            // Takes the first patch found within 1 m by Utils.DistanceXZ, not necessarily the
            // closest one. FindObjectsSortMode.None gives no set order, so the tests keep their
            // patches at least 10 m apart to leave at most one patch in range.
            return Object.FindObjectsByType<ClutterPatch>(FindObjectsSortMode.None)
                .FirstOrDefault(patch => Utils.DistanceXZ(patch.transform.position, new Vector3(x, 0f, z)) < 1f);
        }

        /// <summary>
        /// Reads the integer stored under mdh_cl_count on the ZDO that the patch's ZNetView holds.
        /// </summary>
        private static int Count(ClutterPatch patch) => patch.GetComponent<ZNetView>().GetZDO().GetInt("mdh_cl_count");

        [Fact]
        public void BrushPaintsPatchByDensityAndRegrowsOnTerrainChange()
        {
            // Single throws when a brush name is missing or appears twice, so each clutter name
            // with the mm_clutter_ prefix, plus the eraser, must occur exactly once among the
            // player's build pieces and be filed under Paint.
            foreach (string name in ClutterCatalog.AllPrefabNames.Select(name => "mm_clutter_" + name).Append("mm_clutter_clear"))
            {
                GameObject brush = World.Player.m_buildPieces.m_pieces.Single(p => p.name == name);
                Assert.Equal("Paint", Jotunn.Managers.PieceManager.Instance.GetPieceCategoryName(brush.GetComponent<Piece>().m_category));
            }

            World.Aim("mm_clutter_instanced_heathgrass", StandInWorld.OnGround(-80f, 50f));
            // The static counter is shared by all tests, so it is read just before placing; the
            // later check then sees only whether this placement added draws.
            int draws = Graphics.InstancedDraws;
            World.Place();
            ClutterPatch patch = PatchAt(-80f, 50f);
            Assert.NotNull(patch);
            int single = Count(patch);
            // At the default density one patch must hold more than ten instances; this count is
            // kept as the base for the doubled-density check.
            Assert.True(single > 10, "count " + single);
            Assert.True(Graphics.InstancedDraws > draws);

            float density = MainConfig.clutterDensity.Value;
            try
            {
                // At density 2 the count must lie within one of double the base: with a base of
                // 40, the accepted range is 79 to 81. The finally block puts the earlier density
                // back even when this assertion fails.
                MainConfig.clutterDensity.Value = 2f;
                World.Aim("mm_clutter_instanced_heathgrass", StandInWorld.OnGround(-80f, 60f));
                World.Place();
                Assert.InRange(Count(PatchAt(-80f, 60f)), single * 2 - 1, single * 2 + 1);
            }
            finally
            {
                MainConfig.clutterDensity.Value = density;
            }

            // A bush patch stands its bushes on the ground, and stands them again once it is raised.
            World.Aim("mm_clutter_bush01_meadows", StandInWorld.OnGround(-80f, 70f));
            World.Place();
            // The first child under the patch's visuals object stands for one bush; its height
            // must equal the flat ground height to two decimal places.
            Transform bush = PatchAt(-80f, 70f).transform.Find("visuals").GetChild(0);
            Assert.Equal(StandInWorld.GroundHeight, bush.position.y, 2);
            // The raise tool is aimed at the bush's own x and z. Sixty frames then pass, and the
            // bush is looked up again by path rather than through the earlier reference, so a
            // replaced child would still be the one read.
            World.Aim("mm_raise", StandInWorld.OnGround(bush.position.x, bush.position.z));
            World.Place();
            World.Frames(60);
            bush = PatchAt(-80f, 70f).transform.Find("visuals").GetChild(0);
            // The bush must match the new terrain height at its spot and stand more than 0.1 above
            // the old flat ground, so a bush left at its first height fails here.
            Assert.Equal(World.Height(bush.position.x, bush.position.z), bush.position.y, 2);
            Assert.True(bush.position.y > StandInWorld.GroundHeight + 0.1f);
        }

        [Fact]
        public void EraserTrimsAPatchAtItsEdgeAndRemovesOneInsideIt()
        {
            // The patch is kept in a local so that its ZDO can still be read after the first
            // erase.
            World.Aim("mm_clutter_instanced_vass", StandInWorld.OnGround(-60f, 50f));
            World.Place();
            ClutterPatch patch = PatchAt(-60f, 50f);

            // The eraser lands 4 m from the patch centre at (-60, 50). The patch must survive and
            // keep an erase string of exactly three non-empty comma-separated fields, so an empty
            // string or a second circle fails the pattern.
            World.Aim("mm_clutter_clear", StandInWorld.OnGround(-56f, 50f));
            World.Place();
            Assert.NotNull(PatchAt(-60f, 50f));
            // One erased circle, "x,z,radius", kept with the patch.
            Assert.Matches("^[^;,]+,[^;,]+,[^;,]+$", patch.GetComponent<ZNetView>().GetZDO().GetString("mdh_cl_erase"));

            // An eraser aimed at the centre removes the whole patch, so nothing is found within 1
            // m any more.
            World.Aim("mm_clutter_clear", StandInWorld.OnGround(-60f, 50f));
            World.Place();
            Assert.Null(PatchAt(-60f, 50f));
        }

        [Fact]
        public void ClearForestryFromTheNextWorldRemovesTreesRocksAndPickablesInItsCircle()
        {
            try
            {
                // The setting takes effect the next time a world is loaded.
                MainConfig.enableClearForestry.Value = true;
                // The world is reloaded after the setting is turned on, and five frames run before
                // anything is spawned.
                StandInWorld.Load();
                World.Frames(5);
                // The three inside objects stand at x = -70, -69 and -68 on z = 80, about 2.24, 2
                // and 2.24 m from the aim point (-69, 82). The outside tree at (-70, 88) is about
                // 6.08 m away, so the test passes only if the cleared circle reaches past 2.24 m
                // but not to 6.08 m.
                GameObject[] inside = new[] { "Beech1", "Rock_destructible", "Pickable_Stone" }
                    .Select((name, i) => StandInWorld.Spawn(name, StandInWorld.OnGround(-70f + i, 80f))).ToArray();
                GameObject outside = StandInWorld.Spawn("Beech1", StandInWorld.OnGround(-70f, 88f));

                // Aimed at open ground beside them: the brush goes on the ground only.
                World.Aim("mm_clear_forestry", StandInWorld.OnGround(-69f, 82f));
                World.Place();
                // The array still holds the references, so go == null passes only through
                // UnityEngine.Object's equality, which reports destroyed objects as null;
                // Assert.Null would test the plain reference instead.
                Assert.All(inside, go => Assert.True(go == null));
                Assert.True(outside != null);
            }
            finally
            {
                MainConfig.enableClearForestry.Value = false;
            }
        }
    }
}
