/*
 * Checks, through Haven, how the plug-in turns the Longship from Wereld into the "Drakenschip"
 * prefab. Each test writes an optional BepInEx config text, loads the plug-in, starts the world
 * and then reads the prefab's components, renderers, colliders and named parts, which Haven.Deel
 * finds. The expected numbers follow from that config: the same prefab gets sail force 0.2 with
 * Speed = 2 and 0.14 without a config. The tests share static state (Console, ZNetScene,
 * Haven.Log), which is why the assembly turns off parallel test runs. The Touw helper brings rope
 * points into ship space so rope ends can be compared with model parts.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering;
using Xunit;

namespace Drakenschip.Tests
{
    /// Het laden, het stuk in het bouwmenu, het eigen model, de inrichting, de touwen, de testschakelaars en het icoon.
    public class BouwTests
    {
        /// <summary>
        /// Loading alone must not build the ship, because the build waits for the vanilla prefabs;
        /// help must list each of the three commands as "Name - Help".
        /// </summary>
        [Fact]
        public void LadenBindtInstellingenEnOpdrachtenEnWachtOpDePrefabs()
        {
            Haven.LaadPlugin("[Ship]\nSpeed = 2\nStorageWidth = 6\n[Test]\nHideOars = true\n");
            Assert.DoesNotContain("Warship added", Haven.Log.ToString());

            Haven.Typ("help");
            foreach (var opdracht in new Jotunn.Entities.ConsoleCommand[] { new AllesCommando(), new TestCommando(), new FilmCommando() })
                Assert.Contains(opdracht.Name + " - " + opdracht.Help, Console.instance.m_chatBuffer);

            // Starting the world after the plug-in is loaded is what triggers the build; the
            // config then shows through: Speed 2 gives sail force 0.2, StorageWidth 6 sets the
            // width while the height keeps its default of 4, and HideOars is logged as a test
            // switch.
            Wereld.Start();
            var schip = ZNetScene.instance.GetPrefab("Drakenschip");
            Assert.Equal(0.2f, schip.GetComponent<Ship>().m_sailForceFactor, 4);
            Assert.Equal(6, schip.GetComponentInChildren<Container>(true).m_width);
            Assert.Equal(4, schip.GetComponentInChildren<Container>(true).m_height);
            Assert.Contains("Test switches: hide Oars", Haven.Log.ToString());
        }

        /// <summary>
        /// With no config every value is a default: the Longship's float collider is kept and its
        /// health goes from 1000 to 1750. Its hold goes from "$msg_longshipstorage" 6 x 3 to
        /// "Warship hold" 8 x 4. The prefab joins the hammer's pieces.
        /// </summary>
        [Fact]
        public void WarshipIsEenKloonVanHetLangschipInHetMenuVanDeHamer()
        {
            var schip = Haven.Start();

            Assert.NotNull(schip.GetComponent<Ship>().m_floatCollider);
            Assert.Equal(0.14f, schip.GetComponent<Ship>().m_sailForceFactor, 4);
            Assert.Equal(1750f, schip.GetComponent<WearNTear>().m_health);
            var kist = schip.GetComponentInChildren<Container>(true);
            Assert.Equal(("Warship hold", 8, 4), (kist.m_name, kist.m_width, kist.m_height));
            Assert.Contains(schip, ZNetScene.instance.GetPrefab("_HammerPieceTable").GetComponent<PieceTable>().m_pieces);
            var stuk = schip.GetComponent<Piece>();
            Assert.Equal("Warship", stuk.m_name);
            // The cost is compared in the order of m_resources, which is not the order of Wereld's
            // item list (TrollHide comes before DeerHide in both, but IronNails comes third here).
            Assert.Equal("FineWood 50, ElderBark 40, IronNails 120, TrollHide 12, DeerHide 16, Coal 10, RoundLog 10",
                string.Join(", ", stuk.m_resources.Select(r => r.m_resItem.name + " " + r.m_amount)));
            // Assert.Same requires the workbench's own CraftingStation component from ZNetScene,
            // not an equal copy.
            Assert.Same(ZNetScene.instance.GetPrefab("piece_workbench").GetComponent<CraftingStation>(), stuk.m_craftingStation);
        }

        [Fact]
        public void ZonderLangschipGeenWarshipMaarEenFout()
        {
            // With VikingShip left out of the prefab list no Drakenschip prefab is registered, so
            // GetPrefab gives null and the error names the missing base ship; the log text,
            // including its two spaces, must match exactly.
            Assert.Null(Haven.Start(null, "VikingShip"));
            Assert.Contains("[Error  :Warship] Base ship 'VikingShip' not found", Haven.Log.ToString());
        }

        [Fact]
        public void EigenModelOpDeWaterlijnMetHetZeilVanHetLangschip()
        {
            // Scale 1.2 becomes a uniform localScale and Forward 0.5 becomes the model's z. Height
            // is added to the Longship's waterline, which is the float collider's height in ship
            // space: -0.2 in Wereld, so Waterlijn is expected at -0.2 + 0.3 = 0.1.
            var schip = Haven.Start("[Model]\nScale = 1.2\nHeight = 0.3\nForward = 0.5\n");
            var model = schip.transform.Find("DrakenschipModel");
            var ship = schip.GetComponent<Ship>();

            Assert.Equal(Vector3.one * 1.2f, model.localScale);
            Assert.Equal(0.5f, model.localPosition.z, 3);
            var zweef = schip.transform.InverseTransformPoint(ship.m_floatCollider.transform.position).y;
            Assert.Contains("Longship waterline at height " + zweef.ToString("0.00"), Haven.Log.ToString());
            Assert.Equal(zweef + 0.3f, schip.transform.InverseTransformPoint(Haven.Deel(schip, "Waterlijn").position).y, 3);
            // The Longship hull is hidden under the model, but the rudder blade and the sail cloth
            // stay visible. The sail gets the "zeil" texture, and the model's Romp uses the same
            // Custom/Piece shader as Wereld's building materials.
            Assert.False(Haven.Deel(schip, "hull").GetComponent<Renderer>().enabled);
            Assert.True(Haven.Deel(schip, "rudder_blade").GetComponent<Renderer>().enabled);
            var zeil = ship.m_sailObject.GetComponentInChildren<SkinnedMeshRenderer>(true);
            Assert.True(zeil.enabled);
            Assert.Equal("zeil", zeil.sharedMaterial.mainTexture.name);
            Assert.Equal("Custom/Piece", Haven.Deel(schip, "Romp").GetComponent<Renderer>().sharedMaterial.shader.name);
        }

        [Fact]
        public void ZonderEigenModelOfBundelBlijftHetLangschipUiterlijk()
        {
            var schip = Haven.Start("[Model]\nCustomModel = false\n");
            Assert.Null(schip.transform.Find("DrakenschipModel"));
            Assert.True(Haven.Deel(schip, "hull").GetComponent<Renderer>().enabled);

            // The bundle file is moved aside to take the missing-bundle path. The finally block
            // moves it back even if Start throws, so the tests after this one still find the
            // model.
            var bundel = Path.Combine(Haven.Map, "drakenschip");
            File.Move(bundel, bundel + ".weg");
            try
            {
                schip = Haven.Start();
            }
            finally
            {
                File.Move(bundel + ".weg", bundel);
            }
            // Without the bundle the plug-in logs the missing model and keeps the Longship hull
            // and its "longship_icon" icon.
            Assert.Contains("Model 'DrakenschipModel' not found", Haven.Log.ToString());
            Assert.Null(schip.transform.Find("DrakenschipModel"));
            Assert.True(Haven.Deel(schip, "hull").GetComponent<Renderer>().enabled);
            Assert.Equal("longship_icon", schip.GetComponent<Piece>().m_icon.texture.name);
        }

        [Fact]
        public void InrichtingNeemtDeMechaniekVanHetLangschipOver()
        {
            var schip = Haven.Start();
            var ship = schip.GetComponent<Ship>();

            // The three Botsing_ boxes are disabled on the prefab and have no MeshRenderer;
            // VarenTests shows that they become enabled once the ship is placed.
            var botsingen = schip.GetComponentsInChildren<BoxCollider>(true).Where(b => b.name.StartsWith("Botsing_")).ToArray();
            Assert.Equal(3, botsingen.Length);
            Assert.All(botsingen, b => Assert.True(!b.enabled && b.GetComponent<MeshRenderer>() == null));
            var banken = schip.GetComponentsInChildren<Chair>(true).Where(c => c.name.StartsWith("Zitplek_")).ToArray();
            Assert.Equal(4, banken.Length);
            Assert.All(banken, c => Assert.Equal("Rowing bench", c.m_name));
            Assert.Equal(3f, Haven.Deel(schip, "Boegplek").GetComponent<Chair>().m_useDistance);

            // The steering seat sits 0.42 below Stuurplek and uses the chair animation, and
            // Stuurplek carries the StuurGreep that seats the player there.
            var stuur = schip.GetComponentInChildren<ShipControlls>(true);
            var stuurplek = Haven.Deel(schip, "Stuurplek");
            Assert.Equal("attach_chair", stuur.m_attachAnimation);
            Assert.Equal(stuurplek.position.y - 0.42f, stuur.m_attachPoint.position.y, 3);
            Assert.NotNull(stuurplek.GetComponent<StuurGreep>());

            // The Longship's container is moved onto the model's Kist, which has a greep for the
            // hold and a lid part.
            Assert.Equal(Haven.Deel(schip, "Kist").position, schip.GetComponentInChildren<Container>(true).transform.position);
            Assert.NotNull(Haven.Deel(schip, "Kist").GetComponent<KistGreep>());
            Assert.NotNull(Haven.Deel(schip, "Kistdeksel").GetComponent<KistDeksel>());

            // The Longship mast renderer is switched off, and Mastvoet lines up with it along z.
            // The corewood mast is active, and Kernhoutra hangs under m_mastObject so it follows
            // that object. Its Kernhout material has gloss 0.3.
            var mast = ship.m_mastObject.GetComponentInChildren<MeshRenderer>(true);
            Assert.Equal(mast.transform.position.z, Haven.Deel(schip, "Mastvoet").position.z, 3);
            Assert.False(mast.enabled);
            Assert.True(Haven.Deel(schip, "Kernhoutmast").gameObject.activeSelf);
            Assert.Same(ship.m_mastObject.transform, Haven.Deel(schip, "Kernhoutra").parent);
            var kernhout = Haven.Deel(schip, "Kernhoutmast").GetComponent<Renderer>().sharedMaterial;
            Assert.Equal(("Kernhout", 0.3f), (kernhout.name, kernhout.GetFloat("_Glossiness")));

            var ladders = schip.GetComponentsInChildren<Ladder>(true);
            // Assert.Equal on sequences checks order, so the two new ladders must be found
            // starboard first; the two inactive ones are the Longship's ladders.
            Assert.Equal(new[] { "Ladder_S", "Ladder_B" }, ladders.Where(l => l.gameObject.activeSelf).Select(l => l.name));
            Assert.Equal(2, ladders.Count(l => !l.gameObject.activeSelf));
            Assert.Equal("Custom/WaterMask", Haven.Deel(schip, "Watermasker").GetComponent<Renderer>().sharedMaterial.shader.name);
            Assert.False(Haven.Deel(schip, "watermask").GetComponent<Renderer>().enabled);
        }

        [Fact]
        public void ZonderKapiteinsbankEnKernhoutmastBlijvenRoerEnMastVanHetLangschip()
        {
            // Turning both switches off leaves the Longship setup: the attach_ship animation, no
            // StuurGreep, the corewood mast inactive, the Longship mast visible, and the bow rope
            // still starting at Wereld's 10.4.
            var schip = Haven.Start("[Model]\nCorewoodMast = false\n[Seating]\nCaptainSits = false\n");

            var stuur = schip.GetComponentInChildren<ShipControlls>(true);
            Assert.Equal("attach_ship", stuur.m_attachAnimation);
            Assert.Null(Haven.Deel(schip, "Stuurplek").GetComponent<StuurGreep>());
            Assert.False(Haven.Deel(schip, "Kernhoutmast").gameObject.activeSelf);
            Assert.True(schip.GetComponent<Ship>().m_mastObject.GetComponentInChildren<MeshRenderer>(true).enabled);
            Assert.Equal(10.4f, Touw(schip, "rope_bow")[0].y, 3); // de mast top blijft waar hij was
        }

        [Fact]
        public void TouwenGaanNaarDeStevenEnDeMasttop()
        {
            var schip = Haven.Start();
            // The rope targets are taken from the model itself: one unit up the corewood mast, and
            // the lowest z of the Kop mesh's vertices.
            var top = Haven.Deel(schip, "Kernhoutmast").TransformPoint(Vector3.up);
            var kop = Haven.Deel(schip, "Kop").GetComponent<MeshFilter>().sharedMesh.vertices.Min(v => Haven.Deel(schip, "Kop").TransformPoint(v).z);

            var touw = Touw(schip, "rope_bow");
            // Each end sits 0.05 short of its target: the bow rope starts 0.05 below the mast top
            // and ends 0.05 past Kop's lowest z. The side rope's end (2, 1.5, 0.5) is left exactly
            // as Wereld made it.
            Assert.Equal(top.y - 0.05f, touw[0].y, 3);
            Assert.Equal(kop + 0.05f, touw[1].z, 3);
            Assert.Equal(new Vector3(2f, 1.5f, 0.5f), Touw(schip, "rope_side")[1]); // binnen de steven: blijft
        }

        [Fact]
        public void TestschakelaarsVerbergenEnSchakelenUit()
        {
            // Every switch here is compared against the same model: shields and oars are hidden
            // while Romp stays on, and the model's water mask gives way to the Longship's. Shadow
            // casting is off and _BumpMap is cleared on each renderer and material of the model.
            var schip = Haven.Start("[Test]\nHideShields = true\nHideOars = true\nCustomWaterMask = false\nShadows = false\nNormalMaps = false\n");
            var model = schip.transform.Find("DrakenschipModel");
            var alles = model.GetComponentsInChildren<Renderer>(true);

            Assert.All(alles.Where(r => r.name.StartsWith("Schild_") || r.name.StartsWith("Roeispaan_")), r => Assert.False(r.enabled));
            Assert.True(Haven.Deel(schip, "Romp").GetComponent<Renderer>().enabled);
            Assert.False(Haven.Deel(schip, "Watermasker").GetComponent<Renderer>().enabled);
            Assert.True(Haven.Deel(schip, "watermask").GetComponent<Renderer>().enabled);
            Assert.All(alles, r => Assert.Equal(ShadowCastingMode.Off, r.shadowCastingMode));
            Assert.All(alles.SelectMany(r => r.sharedMaterials), m => Assert.Null(m.GetTexture("_BumpMap")));
        }

        [Fact]
        public void IcoonVoorHetBouwmenuUitHetEigenModel()
        {
            // The PNG is deleted first, so finding it afterwards proves this start wrote it.
            var png = Path.Combine(Haven.Map, "buildmenu_icon.png");
            File.Delete(png);
            var schip = Haven.Start();

            Assert.Equal(256, schip.GetComponent<Piece>().m_icon.texture.width);
            // In a PNG the width and height are big-endian 32-bit values at bytes 16 to 19 and 20
            // to 23. Only the low two bytes are checked, so 256 means byte 18 = 1 and byte 19 = 0.
            var kop = File.ReadAllBytes(png).Take(24).ToArray();
            Assert.Equal("PNG", System.Text.Encoding.ASCII.GetString(kop, 1, 3));
            Assert.Equal(256, kop[18] * 256 + kop[19]);
            Assert.Equal(256, kop[22] * 256 + kop[23]);
        }

        // De punten van een touw in de ruimte van het schip
        private static Vector3[] Touw(GameObject schip, string naam)
        {
            var touw = Haven.Deel(schip, naam).GetComponent<LineRenderer>();
            var punten = new Vector3[touw.positionCount];
            touw.GetPositions(punten);
            // Each point goes from the rope's local space to world space and then into the ship's
            // space. This holds because Wereld sets useWorldSpace to false.
            return punten.Select(p => schip.transform.InverseTransformPoint(touw.transform.TransformPoint(p))).ToArray();
        }
    }
}
