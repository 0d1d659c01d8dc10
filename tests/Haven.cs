using System.IO;
using System.Reflection;
using Jotunn.Managers;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Drakenschip.Tests
{
    /// Doet in de tests wat de host doet: laadt de plug-in zoals BepInEx, start de wereld, typt in de console
    /// en draait beelden. De log en de console komen in Log terecht.
    internal static class Haven
    {
        public static StringWriter Log;
        public static string Map => Path.GetDirectoryName(typeof(DrakenschipPlugin).Assembly.Location);

        public static void LaadPlugin(string cfg = null)
        {
            // The config file is deleted every time, so no settings carry over from an earlier
            // test.
            var pad = Path.Combine(Directory.GetCurrentDirectory(), "BepInEx", "config", DrakenschipPlugin.PluginGUID + ".cfg");
            Directory.CreateDirectory(Path.GetDirectoryName(pad));
            File.Delete(pad);
            if (cfg != null) File.WriteAllText(pad, cfg);
            // Een plug-in uit een vorige test die nooit een schip kreeg, luistert niet meer mee
            typeof(PrefabManager).GetField(nameof(PrefabManager.OnVanillaPrefabsAvailable), BindingFlags.Static | BindingFlags.NonPublic)
                .SetValue(null, null);
            // Console output from each new load goes to a fresh writer, so the asserts see only
            // this test's log.
            Log = new StringWriter();
            System.Console.SetOut(Log);
            new GameObject("BepInEx_Manager").AddComponent(typeof(DrakenschipPlugin));
        }

        public static GameObject Start(string cfg = null, params string[] zonder)
        {
            LaadPlugin(cfg);
            Wereld.Start(zonder);
            return ZNetScene.instance.GetPrefab("Drakenschip");
        }

        // Een Warship in het water voor de speler, zoals de hamer hem neerzet
        public static GameObject Plaats(GameObject prefab) =>
            Object.Instantiate(prefab, new Vector3(30f, ZoneSystem.instance.m_waterLevel, 0f), Quaternion.Euler(0f, 90f, 0f));

        public static void Beelden(int aantal)
        {
            for (var i = 0; i < aantal; i++) Time.VolgendBeeld();
        }

        public static void Typ(string regel)
        {
            Console.instance.TryRunCommand(regel);
            // Frames are run while VolgendBeeld reports more to do, capped at 5000 so a command
            // that never ends cannot hang the test.
            for (var i = 0; i < 5000 && Time.VolgendBeeld(); i++)
            {
            }
        }

        // De hoek tussen twee standen, in graden
        public static double Hoek(Quaternion a, Quaternion b) =>
            2.0 * System.Math.Acos(System.Math.Min(1.0, System.Math.Abs(a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w))) * 180.0 / System.Math.PI;

        public static Transform Deel(GameObject schip, string naam) => DrakenschipPlugin.Zoek(schip.transform, naam);

        // De nieuwste map van een opdracht, na het opruimen van de vorige
        public static string Uitvoer(string soort) => Directory.GetDirectories(Path.Combine(Map, soort))[0];

        public static void Ruim(string soort)
        {
            if (Directory.Exists(Path.Combine(Map, soort))) Directory.Delete(Path.Combine(Map, soort), true);
        }
    }
}
