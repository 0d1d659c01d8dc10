// Doet wat de host doet (Valheim met BepInEx): laadt de plug-in, start de wereld, zet één Warship in het water
// en typt elk argument als een regel in de console.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx;
using UnityEngine;

namespace Drakenschip.Voorbeeld
{
    internal static class Programma
    {
        private static void Main(string[] args)
        {
            // De plug-in laden zoals BepInEx: een GameObject met de [BepInPlugin]-klasse erop
            var dll = Assembly.LoadFrom(Path.Combine(AppContext.BaseDirectory, "Drakenschip.dll"));
            var plugin = dll.GetTypes().First(t => t.GetCustomAttribute<BepInPlugin>() != null);
            new GameObject("BepInEx_Manager").AddComponent(plugin);

            Wereld.Start();

            // Eén Warship in het water voor de speler, zoals de hamer hem zou bouwen
            var speler = Player.m_localPlayer.transform;
            var plek = speler.position + speler.forward * 30f;
            plek.y = ZoneSystem.instance.m_waterLevel;
            var hamer = ZNetScene.instance.GetPrefab("_HammerPieceTable").GetComponent<PieceTable>();
            var prefab = hamer.m_pieces.First(p => p.GetComponent<Piece>().m_name == "Warship");
            UnityEngine.Object.Instantiate(prefab, plek, speler.rotation);

            var stuk = prefab.GetComponent<Piece>();
            var kist = prefab.GetComponentInChildren<Container>(true);
            System.Console.WriteLine("Hammer: " + stuk.m_name + " - " + stuk.m_description);
            System.Console.WriteLine("  Cost: " + string.Join(", ", stuk.m_resources.Select(r => r.m_resItem.name + " " + r.m_amount)));
            System.Console.WriteLine("  Crafting station: " + stuk.m_craftingStation.m_name);
            System.Console.WriteLine("  Hold: " + kist.m_name + ", " + kist.m_width + " x " + kist.m_height);
            System.Console.WriteLine("  Health: " + prefab.GetComponent<WearNTear>().m_health);
            System.Console.WriteLine("  Sail force: " + prefab.GetComponent<Ship>().m_sailForceFactor);

            foreach (var regel in args)
            {
                Console.instance.TryRunCommand(regel);
                while (Time.VolgendBeeld())
                {
                }
            }
        }
    }
}
