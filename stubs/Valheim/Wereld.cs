// Stand-in for Valheim's world: one static start builds it as the game would have it when a world is loaded
// (the vanilla prefabs with the Longship "VikingShip", the water and a shore, the player, the camera, the HUD
// and the console), then tells Jotunn that the vanilla prefabs are available.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Builds a small world in the game's static singletons. Start first destroys the roots that an
/// earlier call made through Maak. It then creates the net scene, zone system, environment, camera,
/// HUD, console and local player, and fills ZNetScene's prefab list from an inactive Prefabs
/// holder. That list holds a Longship "VikingShip" assembled from boxes with Onder, Blok and Touw,
/// seven item drops (RoundLog with a log mesh), a workbench and the hammer's piece table, minus any
/// name passed in zonder. Start ends by calling PrefabManager.MeldVanillaPrefabs, so a plug-in has
/// to be loaded before it to react.
/// </summary>
public static class Wereld
{
    private static readonly List<GameObject> delen = new List<GameObject>();
    private static readonly Shader stukShader = new Shader("Custom/Piece", new[] { "_MainTex", "_BumpMap", "_EmissionMap", "_NoiseTex" },
        new[] { "_Glossiness", "_Metallic", "_MoveableObject", "_BumpScale" }, new[] { "_Color", "_EmissionColor" });

    // Builds the world anew; the vanilla prefabs named in 'zonder' are left out
    public static void Start(params string[] zonder)
    {
        foreach (var deel in delen) Object.Destroy(deel);
        delen.Clear();
        var prefabs = Maak("Prefabs");
        prefabs.SetActive(false);

        ZNetScene.instance = Maak("_NetScene").AddComponent<ZNetScene>();
        ZoneSystem.instance = Maak("_ZoneSystem").AddComponent<ZoneSystem>();
        EnvMan.instance = Maak("_EnvMan").AddComponent<EnvMan>();
        GameCamera.instance = Maak("Main Camera").AddComponent<GameCamera>();
        GameCamera.instance.transform.position = new Vector3(-4f, 34f, -6f);
        Hud.instance = Maak("Hud").AddComponent<Hud>();
        Hud.instance.m_rootObject = Onder(Hud.instance.transform, "hudroot", Vector3.zero);
        Console.instance = Maak("Console").AddComponent<Console>();
        Player.m_localPlayer = Maak("Player").AddComponent<Player>();
        Player.m_localPlayer.transform.position = new Vector3(0f, 31f, 0f); // on the shore, looking out to sea
        Player.m_localPlayer.transform.rotation = Quaternion.Euler(0f, 90f, 0f);

        var lijst = new List<GameObject> { Langschip(prefabs.transform) };
        foreach (var item in new[] { "FineWood", "ElderBark", "IronNails", "TrollHide", "DeerHide", "Coal", "RoundLog" })
        {
            lijst.Add(Onder(prefabs.transform, item, Vector3.zero));
            lijst.Last().AddComponent<ItemDrop>();
        }
        Blok(lijst.Last().transform, "log", Vector3.zero, new Vector3(0.3f, 0.3f, 4f), Materiaal("RoundLog_mat", "RoundLog_d", 0.3f, 0.05f));
        var werkbank = Onder(prefabs.transform, "piece_workbench", Vector3.zero);
        werkbank.AddComponent<CraftingStation>().m_name = "$piece_workbench";
        werkbank.AddComponent<Piece>().m_name = "$piece_workbench";
        var hamer = Onder(prefabs.transform, "_HammerPieceTable", Vector3.zero);
        hamer.AddComponent<PieceTable>();
        lijst.Add(werkbank);
        lijst.Add(hamer);
        ZNetScene.instance.m_prefabs.AddRange(lijst.Where(p => !zonder.Contains(p.name)));
        Jotunn.Managers.PrefabManager.MeldVanillaPrefabs();
    }

    private static GameObject Maak(string naam)
    {
        var go = new GameObject(naam);
        delen.Add(go);
        return go;
    }

    // The Longship, laid out as in the game: x = starboard, y = up, z = bow
    private static GameObject Langschip(Transform prefabs)
    {
        var schip = Onder(prefabs, "VikingShip", Vector3.zero);
        schip.layer = LayerMask.NameToLayer("vehicle");
        var romp = Materiaal("shipyard_wood", "longship_d", 0.15f, 0f);
        var ship = schip.AddComponent<Ship>();
        schip.AddComponent<Rigidbody>();
        schip.AddComponent<WearNTear>().m_health = 1000f;
        var stuk = schip.AddComponent<Piece>();
        stuk.m_name = "$ship_longship";
        stuk.m_icon = new Sprite(new Texture2D(64, 64) { name = "longship_icon" });

        var visual = Onder(schip.transform, "ship", Vector3.zero).transform;
        Blok(visual, "hull", new Vector3(0f, 0.5f, 0f), new Vector3(4f, 2.5f, 20f), romp);
        Blok(visual, "watermask", Vector3.zero, new Vector3(3.5f, 1f, 18f), new Material(new Shader("Custom/WaterMask",
            new string[0], new string[0], new string[0])) { name = "WaterMask" });
        foreach (var z in new[] { -6f, 0f, 6f })
        {
            var botsing = Onder(visual, "collider", new Vector3(0f, 0f, z));
            botsing.layer = schip.layer;
            botsing.AddComponent<BoxCollider>().size = new Vector3(4f, 2f, 6f);
        }
        var zweef = Onder(schip.transform, "FloatCollider", new Vector3(0f, -0.2f, 0f));
        ship.m_floatCollider = zweef.AddComponent<BoxCollider>();
        ship.m_floatCollider.size = new Vector3(3f, 0.2f, 18f);

        ship.m_mastObject = Onder(schip.transform, "mast", new Vector3(0f, 0f, 0.5f));
        Blok(ship.m_mastObject.transform, "mast", new Vector3(0f, 5.5f, 0f), new Vector3(0.35f, 10f, 0.35f), romp);
        Onder(ship.m_mastObject.transform, "Sail_Top", new Vector3(0f, 9.2f, 0f));
        ship.m_sailObject = Onder(schip.transform, "sail", new Vector3(0f, 0f, 0.5f));
        var doek = Onder(ship.m_sailObject.transform, "sail_full", new Vector3(0f, 6f, 0.3f)).AddComponent<SkinnedMeshRenderer>();
        doek.sharedMesh = Mesh.Blok("sail", new Vector3(7f, 6f, 0.1f));
        doek.bones = new[] { Onder(doek.transform, "bone_top", Vector3.up * 3f).transform, Onder(doek.transform, "bone_bottom", Vector3.down * 3f).transform };
        var zeil = new Material(new Shader("Custom/Creature", new[] { "_MainTex" }, new string[0], new[] { "_Color" })) { name = "sail_mat" };
        zeil.mainTexture = new Texture2D(64, 64) { name = "sail_d" };
        doek.sharedMaterial = zeil;
        ship.m_rudderObject = Onder(schip.transform, "rudder", new Vector3(0f, 0.5f, -9.5f));
        Blok(ship.m_rudderObject.transform, "rudder_blade", Vector3.zero, new Vector3(0.2f, 2f, 1f), romp);

        var kist = Blok(schip.transform, "piece_chest", new Vector3(0f, 1.1f, -6f), new Vector3(1f, 0.6f, 0.6f), romp);
        kist.AddComponent<BoxCollider>();
        var hold = kist.AddComponent<Container>();
        hold.m_name = "$msg_longshipstorage";
        hold.m_width = 6;
        hold.m_height = 3;
        var roer = Onder(schip.transform, "rudder_controls", new Vector3(0f, 1.5f, -8.5f));
        roer.AddComponent<BoxCollider>();
        var stuur = roer.AddComponent<ShipControlls>();
        stuur.m_attachPoint = Onder(roer.transform, "attachpoint", new Vector3(0f, 0.2f, 0f)).transform;
        foreach (var x in new[] { -2f, 2f })
        {
            var ladder = Blok(schip.transform, "ladder", new Vector3(x, 0.8f, -2f), new Vector3(0.2f, 1.6f, 0.6f), romp);
            ladder.AddComponent<BoxCollider>();
            ladder.AddComponent<Ladder>().m_targetPos = Onder(ladder.transform, "target", new Vector3(-x / 2f, 1f, 0f)).transform;
        }
        var touwen = Onder(schip.transform, "ropes", Vector3.zero).transform;
        Touw(touwen, "rope_bow", new Vector3(0f, 10.4f, 0.5f), new Vector3(0f, 4.1f, 10.6f));
        Touw(touwen, "rope_stern", new Vector3(0f, 10.4f, 0.5f), new Vector3(0f, 4.1f, -10.6f));
        Touw(touwen, "rope_side", new Vector3(0f, 10.4f, 0.5f), new Vector3(2f, 1.5f, 0.5f));
        return schip;
    }

    private static GameObject Onder(Transform ouder, string naam, Vector3 plek)
    {
        var go = new GameObject(naam);
        go.transform.SetParent(ouder, false);
        go.transform.localPosition = plek;
        return go;
    }

    private static GameObject Blok(Transform ouder, string naam, Vector3 plek, Vector3 maat, Material materiaal)
    {
        var go = Onder(ouder, naam, plek);
        go.AddComponent<MeshFilter>().sharedMesh = Mesh.Blok(naam, maat);
        go.AddComponent<MeshRenderer>().sharedMaterial = materiaal;
        return go;
    }

    private static void Touw(Transform ouder, string naam, params Vector3[] punten)
    {
        var touw = Onder(ouder, naam, Vector3.zero).AddComponent<LineRenderer>();
        touw.useWorldSpace = false;
        touw.positionCount = punten.Length;
        touw.SetPositions(punten);
    }

    // A material of the game's building shader, with its textures, gloss and metal
    private static Material Materiaal(string naam, string textuur, float glans, float metaal)
    {
        var m = new Material(stukShader) { name = naam, color = Color.white };
        m.mainTexture = new Texture2D(256, 256) { name = textuur };
        m.SetTexture("_BumpMap", new Texture2D(256, 256) { name = textuur.Replace("_d", "_n") });
        m.SetTexture("_NoiseTex", new Texture2D(64, 64) { name = "noise" });
        m.SetFloat("_Glossiness", glans);
        m.SetFloat("_Metallic", metaal);
        m.SetVector("_EmissionColor", new Vector4(0f, 0f, 0f, 1f));
        return m;
    }
}
