using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace MyDirtyHoe.Tests
{
    public class TextTests
    {
        public TextTests() { World.Start(); }

        // The watcher reports off the main thread; Translations.Tick reads again 0.5 s (25 frames) after.
        private static string RoadBuiltOnceRead(string expected)
        {
            for (int i = 0; i < 60 && RampText.Get("road_built") != expected; i++)
            {
                Thread.Sleep(50);
                World.Frames(5);
            }
            return RampText.Get("road_built");
        }

        [Fact]
        public void EnglishIsShownAndAnEnglishFileOverridesIt()
        {
            Assert.Equal("Too steep: 30° (max 20°)", RampText.Get("ramp_err_slope", 30, 20));
            Assert.Equal("Point 3 set. Click it again to build the road", RampText.Get("road_point_set", 3));
            Piece flatten = World.Player.m_buildPieces.m_pieces.Single(p => p.name == "mm_flatten").GetComponent<Piece>();
            Assert.Equal("Flatten Terrain", Localization.instance.Localize(flatten.m_name));
            // Every name and description of the hoe's own pieces has its English.
            foreach (Piece piece in World.Player.m_buildPieces.m_pieces.Select(p => p.GetComponent<Piece>()).Where(p => !PlantingCategory.IsPlantingPiece(p)))
            {
                Assert.DoesNotContain("[", Localization.instance.Localize(piece.m_name + " " + piece.m_description));
            }

            string folder = Path.Combine(MyDirtyHoeMod.TranslationFilePath, "English");
            string file = Path.Combine(folder, "x.json");
            // The watcher watches a new folder only once it has seen it made.
            Directory.CreateDirectory(folder);
            Thread.Sleep(300);
            try
            {
                File.WriteAllText(file, "{ \"road_built\": \"The road is done\" }");
                Assert.Equal("The road is done", RoadBuiltOnceRead("The road is done"));
                // The next world's scene wakes and Jotunn puts its words in again: the file still wins.
                ZNetScene.instance.Awake();
                Assert.Equal("The road is done", RampText.Get("road_built"));
            }
            finally
            {
                File.Delete(file);
            }
            Assert.Equal("Road built", RoadBuiltOnceRead("Road built"));
        }
    }
}
