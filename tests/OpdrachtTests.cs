/*
 * Runs the console commands warship_test, warship_film and warship_all in a started world and
 * checks the folders and files each one writes under the plug-in folder. It also checks the chat
 * replies and how many placed ships are left when a command finishes. Each test first clears that
 * command's folder with Ruim, so that Uitvoer's first subfolder is the new run.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Drakenschip.Tests
{
    /// De drie opdrachten in de console: hun mappen en bestanden, en wanneer ze weigeren.
    public class OpdrachtTests
    {
        /// <summary>
        /// Only clones are counted, by the "(Clone)" suffix Instantiate gives, so the prefab itself
        /// never adds to the count.
        /// </summary>
        private static int Schepen() => Object.FindObjectsOfType<Ship>().Count(s => s.name == "Drakenschip(Clone)");

        [Fact]
        public void WarshipTestMaaktDeVariantenEnLaatHetSchipMetKeepLiggen()
        {
            Haven.Start();
            Haven.Ruim("test");
            var voor = Schepen();

            // The test command is started without stepping frames, so warship_film arrives while
            // it still runs; Typ then steps frames until none are left or 5000 have run.
            Console.instance.TryRunCommand("warship_test keep");
            Haven.Typ("warship_film"); // terwijl de test nog loopt

            Assert.Contains("[Warship] A test is already running.", Console.instance.m_chatBuffer);
            var map = Haven.Uitvoer("test");
            // 11 variants with 4 x 4 images each gives 176, the number in the Done message; with
            // keep one extra ship stays in the water.
            Assert.Equal(11 * 4 * 4, Directory.GetFiles(map, "*.jpg").Length);
            Assert.True(File.Exists(Path.Combine(map, "11_no_normal_maps_waterline_3.jpg")));
            Assert.Contains("Variants: 01_normal, 02_no_shadows, 03_longship_water_mask", File.ReadAllText(Path.Combine(map, "info.txt")));
            Assert.Equal(voor + 1, Schepen());
            Assert.Contains("[Warship] Done! 176 images saved in " + map, Console.instance.m_chatBuffer);
        }

        [Fact]
        public void WarshipFilmFilmtVijfShotsVanVijfSeconden()
        {
            Haven.Start();
            Haven.Ruim("film");
            var voor = Schepen();

            Haven.Typ("warship_film");

            var map = Haven.Uitvoer("film");
            var beelden = Directory.GetFiles(map, "*.jpg");
            // Only a range is required for all frames, but the orbit shot must give exactly 150;
            // the far_away frame must start with the JPEG marker FF D8.
            Assert.InRange(beelden.Length, 745, 755);
            Assert.Equal(150, beelden.Count(b => Path.GetFileName(b).StartsWith("orbit_")));
            var jpg = File.ReadAllBytes(Path.Combine(map, "far_away_0000.jpg"));
            Assert.Equal((0xFF, 0xD8), (jpg[0], jpg[1]));
            Assert.Contains("Shots: orbit, follow, along_hull, deck, far_away", File.ReadAllText(Path.Combine(map, "info.txt")));
            Assert.Equal(voor, Schepen());
        }

        [Fact]
        public void WarshipAllMaaktFotosVormenFilmEnVerslag()
        {
            Haven.Start();
            Haven.Ruim("all");
            var voor = Schepen();

            Haven.Typ("warship_all");

            var map = Haven.Uitvoer("all");
            Assert.Equal(14, Directory.GetFiles(map, "photo_*.jpg").Length);
            Assert.InRange(Directory.GetFiles(Path.Combine(map, "film"), "*.jpg").Length, 745, 755);
            Assert.Contains("g rope_rope_bow", File.ReadAllText(Path.Combine(map, "shapes.obj")));
            var verslag = File.ReadAllText(Path.Combine(map, "report.txt"));
            Assert.Contains("Daylight locked: yes", verslag);
            Assert.Contains("Sail_Top (top of the sail cloth) at 9.20 m above the ship", verslag);
            Assert.Equal(voor, Schepen());
        }

        [Fact]
        public void OpdrachtenWeigerenZonderWereldOfDiepWater()
        {
            Haven.Start();
            var speler = Player.m_localPlayer;
            // At x -200 and 80 m high there is no deep water within 60 m, so warship_test refuses;
            // with no local player warship_all asks for a world, and no test stays marked as
            // running.
            speler.transform.position = new Vector3(-200f, 80f, 0f);
            Haven.Typ("warship_test");
            Assert.Contains("[Warship] No deep water found within 60 m. Stand at the edge of a lake or the sea.", Console.instance.m_chatBuffer);

            Player.m_localPlayer = null;
            Haven.Typ("warship_all");
            Assert.Contains("[Warship] Load a world first.", Console.instance.m_chatBuffer);
            Assert.False(SchipTest.Bezig);
        }
    }
}
