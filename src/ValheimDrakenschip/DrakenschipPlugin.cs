/*
 * Adds a new buildable ship by cloning the Longship, applying the speed, cargo size and health
 * settings, and by default replacing its look with a 3D model loaded from an asset bundle beside
 * the plugin. Awake binds the settings and subscribes VoegSchipToe to Jotunn's vanilla-prefab
 * event; that handler clones and tunes the ship, calls VervangUiterlijk, registers the hammer
 * piece, renders an icon and then unsubscribes. VervangUiterlijk measures and hides the Longship
 * meshes, places the model at the Longship's waterline and swaps its materials. It then calls
 * RichtIn, PasTestToe and VerlegTouwen in that order. PasTestToe can undo RichtIn's water-mask
 * swap, and VerlegTouwen reads where ZetKernhoutMast (called from RichtIn) put the custom mast.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Managers;
using Jotunn.Utils;
using UnityEngine;

namespace Drakenschip
{
    /// <summary>
    /// Jotunn refuses to connect peers unless every one of them has this mod, with versions that
    /// agree down to the minor number.
    /// </summary>
    [BepInPlugin(PluginGUID, PluginName, PluginVersion)]
    [BepInDependency(Jotunn.Main.ModGuid)]
    [NetworkCompatibility(CompatibilityLevel.EveryoneMustHaveMod, VersionStrictness.Minor)]
    internal class DrakenschipPlugin : BaseUnityPlugin
    {
        /// <summary>
        /// The GUID identifies the plugin to BepInEx; PluginName is also the display name of the
        /// build piece.
        /// </summary>
        public const string PluginGUID = "solrotra.drakenschip";
        public const string PluginName = "Warship";
        public const string PluginVersion = "1.0.0";

        private const string BasisSchip = "VikingShip"; // = Longship

        /// <summary>
        /// These entries are read only while the prefab is built in VoegSchipToe and its helpers,
        /// so a changed value takes effect on the next game start.
        /// </summary>
        private ConfigEntry<float> snelheid;
        private ConfigEntry<int> opslagBreedte;
        private ConfigEntry<int> opslagHoogte;
        private ConfigEntry<float> levenspunten;

        private ConfigEntry<bool> eigenModel;
        private ConfigEntry<float> modelSchaal, modelHoogte, modelVooruit;
        private ConfigEntry<bool> kapiteinZit, kernhoutMast;
        private ConfigEntry<float> zitHoogte;

        /// <summary>
        /// File name of the asset bundle, looked up in the folder the plugin DLL was loaded from.
        /// </summary>
        private const string BundelNaam = "drakenschip";
        internal const string ModelNaam = "DrakenschipModel";
        private const string ZeilTexture = "zeil";
        private const float MastTegels = 14f; // texture tiling along the length of the mast
        private const float MastBovenRa = 0.6f; // mast top 0.6 m above the yard
        private const float OntwerpWaterlijn = 0.35f; // waterline height in the model when it has no Waterlijn marker
        private const float ZitDiepte = 0.42f; // attach point below the seat surface
        /// <summary>
        /// Both statics are assigned at the start of Awake and are null before it runs.
        /// </summary>
        internal static DrakenschipPlugin Instance;
        internal static BepInEx.Logging.ManualLogSource Log;

        /// <summary>
        /// Keyed by the Dutch group names in Groepen. PasTestToe indexes it with the same names, so
        /// every group must get an entry in Awake.
        /// </summary>
        private readonly Dictionary<string, ConfigEntry<bool>> verberg = new Dictionary<string, ConfigEntry<bool>>();
        /// <summary>
        /// Each name must equal a transform name in the model exactly, because Zoek compares names
        /// with ==. "Ladders" has no case in EngelseGroep, so its setting is called HideLadders.
        /// </summary>
        private static readonly string[] Groepen =
            { "Drakenschip", "Interieur", "Vellen", "Ladders", "Draak", "Schilden" };
        private ConfigEntry<bool> verbergRoeispanen, testEigenMasker, testSchaduwen, testValheimShader, testRelief;

        private void Awake()
        {
            Instance = this;
            Log = Logger;
            CommandManager.Instance.AddConsoleCommand(new AllesCommando());
            CommandManager.Instance.AddConsoleCommand(new TestCommando());
            CommandManager.Instance.AddConsoleCommand(new FilmCommando());
            // Config.Bind returns the existing entry from the BepInEx config file, or creates it
            // with the given default when the file has no such key.
            snelheid = Config.Bind("Ship", "Speed", 1.4f, "Multiplier for the sail force (1 = as fast as the Longship)");
            opslagBreedte = Config.Bind("Ship", "StorageWidth", 8, "Number of columns in the cargo chest (Longship: 6, max 8)");
            opslagHoogte = Config.Bind("Ship", "StorageHeight", 4, "Number of rows in the cargo chest (Longship: 3)");
            levenspunten = Config.Bind("Ship", "Health", 1750f, "How much damage the ship can take (Longship: 1000)");
            eigenModel = Config.Bind("Model", "CustomModel", true, "Use our own 3D model (false = the regular Longship look)");
            modelSchaal = Config.Bind("Model", "Scale", 1f, "Size of the model (1 = as designed in Blender)");
            modelHoogte = Config.Bind("Model", "Height", 0f, "Move the model up (+) or down (-), in meters");
            modelVooruit = Config.Bind("Model", "Forward", 0f, "Move the model forward (+) or backward (-), in meters");
            kernhoutMast = Config.Bind("Model", "CorewoodMast", true, "Slim mast and yard made of Corewood (false = the regular Longship mast)");
            kapiteinZit = Config.Bind("Seating", "CaptainSits", true, "The captain sits on the captain's bench while steering (false = steer standing up)");
            zitHoogte = Config.Bind("Seating", "SeatHeight", 0f, "Move seated players up (+) or down (-), in meters");
            foreach (var groep in Groepen)
            {
                // For example, "Vellen" becomes the key HideFurs, and "Ladders" falls through the
                // switch to HideLadders.
                var naam = "Hide" + EngelseGroep(groep);
                verberg[groep] = Config.Bind("Test", naam, false,
                    "Test: make the group '" + EngelseGroep(groep) + "' invisible (restart the game after changing)");
            }
            verbergRoeispanen = Config.Bind("Test", "HideOars", false, "Test: make the oars invisible");
            testEigenMasker = Config.Bind("Test", "CustomWaterMask", true,
                "Test: use our water mask (false = the Longship's)");
            testSchaduwen = Config.Bind("Test", "Shadows", true, "Test: ship shadows on (false = no shadows, test for shadow flickering)");
            testValheimShader = Config.Bind("Test", "ValheimShader", true,
                "Test: use Valheim's building shader (false = the plain Unity shader)");
            testRelief = Config.Bind("Test", "NormalMaps", true, "Test: normal maps (grain, nails) on");
            // The ship is not built here because its base prefab VikingShip is only reachable once
            // Jotunn reports that vanilla prefabs are available. The handler removes itself after
            // a successful run.
            PrefabManager.OnVanillaPrefabsAvailable += VoegSchipToe;
        }

        // English names of the model's groups, used in the settings and the log
        internal static string EngelseGroep(string groep)
        {
            // Unknown names are returned unchanged, so a group without a case still gets a
            // readable key.
            switch (groep)
            {
                case "Drakenschip": return "Hull";
                case "Interieur": return "Interior";
                case "Vellen": return "Furs";
                case "Draak": return "Dragon";
                case "Schilden": return "Shields";
                default: return groep;
            }
        }

        private void VoegSchipToe()
        {
            // Jotunn copies VikingShip under the name Drakenschip. If the base is missing, the
            // early return skips the unsubscribe at the end, so the handler runs again on the next
            // event.
            var schip = PrefabManager.Instance.CreateClonedPrefab("Drakenschip", BasisSchip);
            if (schip == null)
            {
                Logger.LogError("Base ship '" + BasisSchip + "' not found");
                return;
            }

            var ship = schip.GetComponent<Ship>();
            // Speed scales the Longship's own sail force. A value of 1.4 gives 40% more force than
            // the base ship.
            if (ship != null)
                ship.m_sailForceFactor *= snelheid.Value;

            // The true argument also finds the Container on inactive children. RichtIn later moves
            // this same Container into the model's sea chest.
            var kist = schip.GetComponentInChildren<Container>(true);
            if (kist != null)
            {
                kist.m_name = "Warship hold";
                kist.m_width = opslagBreedte.Value;
                kist.m_height = opslagHoogte.Value;
            }

            var wearNTear = schip.GetComponent<WearNTear>();
            if (wearNTear != null)
                wearNTear.m_health = levenspunten.Value;

            // The && short-circuits, so with CustomModel off no bundle is loaded. The flag is
            // false both when the setting is off and when the bundle or model cannot be found; in
            // either case the ship keeps the Longship look and icon.
            var eigenModelGevonden = eigenModel.Value && VervangUiterlijk(schip);

            var piece = new PieceConfig();
            piece.Name = PluginName;
            piece.Description = "A larger, faster ship with a spacious cargo hold.";
            piece.PieceTable = PieceTables.Hammer;
            piece.Category = PieceCategories.Misc;
            piece.CraftingStation = CraftingStations.Workbench;
            // Each requirement is item, amount, zero extra per upgrade level, and true so the
            // materials are returned when the piece is deconstructed.
            piece.Requirements = new[]
            {
                new RequirementConfig("FineWood", 50, 0, true),
                new RequirementConfig("ElderBark", 40, 0, true),
                new RequirementConfig("IronNails", 120, 0, true),
                new RequirementConfig("TrollHide", 12, 0, true),
                new RequirementConfig("DeerHide", 16, 0, true),
                new RequirementConfig("Coal", 10, 0, true),
                new RequirementConfig("RoundLog", 10, 0, true)
            };

            // The piece is registered even when the custom model failed, so the ship can always be
            // built.
            PieceManager.Instance.AddPiece(new CustomPiece(schip, true, piece));
            Logger.LogInfo("Warship added to the hammer build menu");

            // The icon is set on the Piece component of the prefab that was just registered, which
            // is why this runs after AddPiece.
            if (eigenModelGevonden) MaakIcoon(schip);
            // The handler removes itself so the ship is cloned and registered only once.
            PrefabManager.OnVanillaPrefabsAvailable -= VoegSchipToe; // only once
        }

        // Takes a screenshot of our ship (without the water and waves) for the build menu icon
        private void MaakIcoon(GameObject schip)
        {
            // Without a Piece component there is nowhere to put an icon, so the method returns and
            // the Longship icon stays.
            var stuk = schip.GetComponent<Piece>();
            if (stuk == null) return;

            var verborgen = new List<Renderer>();
            // Disabled renderers are skipped and are not listed, so only the renderers hidden here
            // are switched back on afterwards. Particle and other non-mesh renderers are hidden as
            // well as the water mask.
            foreach (var r in schip.GetComponentsInChildren<Renderer>(true))
                // only actual 3D meshes and lines stay visible;
                // the water mask cuts a round hole in the water - shows as a black disc in the icon
                if (r.enabled && (!(r is MeshRenderer || r is SkinnedMeshRenderer || r is LineRenderer) ||
                                  IsWaterMasker(r)))
                {
                    r.enabled = false;
                    verborgen.Add(r);
                }

            // Quaternion products apply the right-hand rotation first: the ship is turned 125°
            // about the vertical axis, then tilted 18° about x. UseCache false makes Jotunn render
            // a fresh image each time instead of reusing a cached one.
            var request = new RenderManager.RenderRequest(schip)
            {
                // seen slightly from the front-left, a bit from above
                Rotation = Quaternion.Euler(18f, 0f, 0f) * Quaternion.Euler(0f, 125f, 0f),
                Width = 256,
                Height = 256,
                UseCache = false
            };
            Sprite icoon = null;
            // The finally block re-enables the hidden renderers even when Render throws. Without
            // it the prefab, and every ship built from it, would keep them switched off.
            try
            {
                icoon = RenderManager.Instance.Render(request);
            }
            catch (System.Exception ex)
            {
                Logger.LogWarning(ex);
            }
            finally
            {
                foreach (var r in verborgen)
                    r.enabled = true;
            }
            // A failed or empty render leaves the m_icon that was cloned from the Longship.
            if (icoon == null)
            {
                Logger.LogWarning("Could not render the build menu icon, keeping the Longship icon");
                return;
            }
            stuk.m_icon = icoon;
            // The PNG is rewritten next to the plugin on every start. A write failure is only
            // logged, because the icon has already been assigned.
            try
            {
                // also save as a PNG next to the plugin, for checking
                var png = icoon.texture.EncodeToPNG();
                File.WriteAllBytes(
                    Path.Combine(Path.GetDirectoryName(Info.Location), "buildmenu_icon.png"), png);
            }
            catch (System.Exception ex)
            {
                Logger.LogWarning("Could not save buildmenu_icon.png: " + ex.Message);
            }
            Logger.LogInfo("Build menu icon rendered from our own model");
        }

        // Hides the Longship's visual mesh and replaces it with our own 3D model.
        // All physics objects (collider mesh, movement collider, floater, pivots) are left untouched.
        private bool VervangUiterlijk(GameObject schip)
        {
            // LoadFromFile gives null for a missing or unreadable file. Both that case and a
            // bundle without the model end in the same error, and the caller keeps the Longship
            // look.
            var pad = Path.Combine(Path.GetDirectoryName(Info.Location), BundelNaam);
            var bundel = AssetBundle.LoadFromFile(pad);
            var prefab = bundel != null ? bundel.LoadAsset<GameObject>(ModelNaam) : null;
            if (prefab == null)
            {
                Logger.LogError("Model '" + ModelNaam + "' not found in " + pad + ", keeping the Longship look");
                return false;
            }

            // This measurement must happen before the loop below disables renderers. MeetModel
            // with alleenZichtbaar skips disabled renderers, so afterwards it would see only the
            // sail, mast and rudder.
            var origineel = MeetModel(schip.transform, schip, true);
            var ship = schip.GetComponent<Ship>();
            var zeilTexture = bundel.LoadAsset<Texture2D>(ZeilTexture);
            // Only the sail, the mast and the rudder stay visible - all the rest belongs to our model
            var blijven = new[] { ship.m_sailObject?.transform, ship.m_mastObject?.transform, ship.m_rudderObject?.transform };

            Shader valheimShader = null;
            Material valheimMateriaal = null;
            Renderer oudMasker = null;
            foreach (var r in schip.GetComponentsInChildren<Renderer>(true))
            {
                // Line renderers such as the rigging are left alone here; VerlegTouwen moves them
                // later.
                if (!(r is MeshRenderer) && !(r is SkinnedMeshRenderer)) continue; // keep the piece's marker lines
                // The Longship water mask is remembered but left on. RichtIn disables it only when
                // the model brings its own mask.
                if (IsWaterMasker(r)) { oudMasker = r; continue; }
                // && binds tighter than ||. A renderer counts as sail when it lies under
                // m_sailObject, or when its path below the ship contains "sail" in any letter
                // case.
                var isZeil = ship.m_sailObject != null && r.transform.IsChildOf(ship.m_sailObject.transform) ||
                             Pad(r.transform, schip.transform).ToLower().Contains("sail");
                // The sail is retextured only when the bundle contains the texture named by
                // ZeilTexture; otherwise it stays visible with its Longship texture.
                if (isZeil && zeilTexture != null)
                    GeefZeilTexture(r, zeilTexture, Pad(r.transform, schip.transform));
                if (isZeil || HoortBij(r.transform, blijven))
                {
                    Logger.LogInfo("Stays visible: " + Pad(r.transform, schip.transform) +
                                   " [" + r.sharedMaterial?.shader.name + "]");
                    continue;
                }
                if (r.sharedMaterial != null)
                {
                    // The piece's own shader or, failing that, the first one found
                    if (valheimShader == null || r.sharedMaterial.shader.name == "Custom/Piece")
                    {
                        valheimShader = r.sharedMaterial.shader;
                        valheimMateriaal = r.sharedMaterial;
                    }
                }
                // Renderers are only disabled, not destroyed, so the Longship's colliders, floater
                // and other components on these objects keep working.
                r.enabled = false;
            }

            // With worldPositionStays false, the prefab's local transform is kept relative to the
            // ship root.
            var nieuw = Object.Instantiate(prefab, schip.transform, false);
            nieuw.name = ModelNaam;
            schip.AddComponent<Roeiers>();
            // The model is measured before its scale is set, so these bounds are at design size.
            // The placement below multiplies them by schaal.
            var model = MeetModel(schip.transform, nieuw, false);
            // Scale 0 or a negative Scale falls back to 1.
            var schaal = modelSchaal.Value > 0f ? modelSchaal.Value : 1f;
            nieuw.transform.localScale = Vector3.one * schaal;
            // Waterline: the float collider in the Longship is where the real water line is - the model's
            // Waterlijn marker is placed exactly there
            var waterhoogte = ship.m_floatCollider != null
                ? schip.transform.InverseTransformPoint(ship.m_floatCollider.transform.position).y
                : origineel.min.y + 1f; // fallback: just above the keel
            var waterline = Zoek(nieuw.transform, "Waterlijn");
            // The marker's local height is taken at design scale, which is why it is multiplied by
            // schaal below.
            var ontwerp = waterline != null ? waterline.localPosition.y : OntwerpWaterlijn;
            // Example: waterline 0.5, marker at 0.35 and scale 1.2 give y = 0.5 − 0.42 = 0.08,
            // which puts the scaled marker at 0.5. Height then shifts this. The z term lines up
            // the scaled model's centre with the Longship's centre before Forward is added, and x
            // stays on the ship's centreline.
            nieuw.transform.localPosition = new Vector3(
                0f,
                waterhoogte - ontwerp * schaal + modelHoogte.Value,
                origineel.center.z - model.center.z * schaal + modelVooruit.Value);
            Logger.LogInfo("Longship waterline at height " + waterhoogte.ToString("0.00"));

            // With no Valheim material found, or with the ValheimShader test switch off, the model
            // keeps the materials from the bundle.
            if (valheimMateriaal != null && testValheimShader.Value)
            {
                LogMateriaal(valheimMateriaal);
                // One swap per source material - shared among parts
                var swaps = new Dictionary<Material, Material>();
                foreach (var r in nieuw.GetComponentsInChildren<Renderer>(true))
                {
                    // The water mask later gets the Longship mask material, and the Botsing_
                    // meshes become colliders in RichtIn, so both keep their own materials.
                    if (r.name == "Watermasker" || r.name.StartsWith("Botsing_")) continue; // special shader, collision meshes
                    var mats = r.sharedMaterials;
                    for (var i = 0; i < mats.Length; i++)
                    {
                        var eigen = mats[i];
                        if (eigen == null) continue;
                        if (!swaps.TryGetValue(eigen, out var nieuwMat))
                        {
                            nieuwMat = MaakValheimMateriaal(valheimMateriaal, eigen);
                            swaps[eigen] = nieuwMat;
                        }
                        mats[i] = nieuwMat;
                    }
                    // sharedMaterials hands out a copy of the array, so the edited array must be
                    // assigned back for the swap to take effect.
                    r.sharedMaterials = mats;
                }
            }
            // RichtIn needs the model already placed and scaled, because it reads and sets world
            // positions. PasTestToe runs after it so that it can reverse RichtIn's water-mask
            // swap.
            RichtIn(schip, ship, nieuw, schaal, oudMasker);
            PasTestToe(nieuw, oudMasker);
            VerlegTouwen(schip, nieuw.transform);
            Logger.LogInfo("Custom model placed: Longship " + origineel.size + " (bottom " +
                           origineel.min.y.ToString("0.00") + "), " +
                           "model " + model.size + ", scale " + schaal.ToString("0.00") +
                           ", shader " + valheimShader?.name);
            return true;
        }

        // Wires the old Longship's mechanics into our model: collision blocks, rowing benches, the captain's
        // bench that steers, the Longship's storage in our sea chest, the bow station, the mast step,
        // our own ladders and our own water mask.
        private void RichtIn(GameObject schip, Ship ship, GameObject nieuw, float schaal, Renderer oudMasker)
        {
            var model = nieuw.transform;
            // Seats, chest, ladders and the helm bench go on the non-solid piece layer.
            var nietSolideLaag = LayerMask.NameToLayer("piece_nonsolid");
            var shipMechanismenLaag = LayerMask.NameToLayer("vehicle");
            // The fallback layer is replaced by the layer of the first solid Longship collider
            // outside the model that is not the float collider. This puts the collision blocks on
            // the same layer as the hull.
            foreach (var c in schip.GetComponentsInChildren<Collider>(true))
                if (!c.isTrigger && c != ship.m_floatCollider && !c.transform.IsChildOf(model))
                { shipMechanismenLaag = c.gameObject.layer; break; }

            // The model's collision meshes become disabled box colliders on the ship's layer
            var botsingen = 0;
            // A Botsing_ mesh's local bounds become a BoxCollider of the same centre and size on
            // the same object, so that part's position, rotation and scale carry over. The
            // renderer and filter are removed at once, and the box is created disabled.
            foreach (var mf in nieuw.GetComponentsInChildren<MeshFilter>(true))
            {
                if (!mf.name.StartsWith("Botsing_") || mf.sharedMesh == null) continue;
                var deel = mf.gameObject;
                var grenzen = mf.sharedMesh.bounds;
                Object.DestroyImmediate(deel.GetComponent<MeshRenderer>());
                Object.DestroyImmediate(mf);
                var box = deel.AddComponent<BoxCollider>();
                box.center = grenzen.center;
                box.size = grenzen.size;
                box.enabled = false;
                deel.layer = shipMechanismenLaag;
                botsingen++;
            }
            schip.AddComponent<Botsingen>();

            // One seat per rowing bench
            var zitplekken = 0;
            // Each Zitplek marker becomes a seat rotated 180° from the ship's heading, so the
            // player faces the stern, and its attach point sits ZitDiepte below the marker.
            foreach (var t in model.GetComponentsInChildren<Transform>(true))
            {
                if (!t.name.StartsWith("Zitplek")) continue;
                MaakStoel(t.gameObject, "Rowing bench",
                    schip.transform.rotation * Quaternion.Euler(0f, 180f, 0f), nietSolideLaag,
                    "attach_chair", ZitDiepte);
                zitplekken++;
            }

            // Captain's bench: the captain sits on it while steering the ship (if CaptainSits is on)
            var roerplek = schip.GetComponentInChildren<ShipControlls>(true);
            var stuurplek = Zoek(model, "Stuurplek");
            if (roerplek != null && roerplek.m_attachPoint != null && stuurplek != null && kapiteinZit.Value)
            {
                // With SeatHeight 0, the attach point lies 0.42 m below the Stuurplek marker, the
                // same offset MaakStoel gives the rowing benches.
                roerplek.m_attachPoint.position = stuurplek.position + Vector3.up * (zitHoogte.Value - ZitDiepte);
                roerplek.m_attachPoint.rotation = schip.transform.rotation; // looks at the bow
                // Seated like on the rowing benches
                roerplek.m_attachAnimation = "attach_chair";
                stuurplek.gameObject.layer = nietSolideLaag;
                // The box on the non-solid layer gives the bench a surface the player can aim at.
                var box = stuurplek.gameObject.AddComponent<BoxCollider>();
                box.size = new Vector3(1.4f, 0.5f, 0.5f);
                box.center = new Vector3(0f, 0.1f, 0f);
                stuurplek.gameObject.AddComponent<StuurGreep>();
            }

            // Sea chest: the Longship's Container is our storage
            var longshipKist = schip.GetComponentInChildren<Container>(true);
            var kist = Zoek(model, "Kist");
            if (longshipKist != null && kist != null)
            {
                // When the Container sits on the ship root, moving it would move the whole ship,
                // so it stays where it is and only the log says so.
                if (longshipKist.gameObject != schip) // never move the whole ship
                    longshipKist.transform.position = kist.position;
                Logger.LogInfo("Storage " + (longshipKist.gameObject != schip
                    ? "moved into the sea chest"
                    : "is on the ship itself and could not be moved") +
                    " (" + Pad(longshipKist.transform, schip.transform) + ")");
                kist.gameObject.layer = nietSolideLaag;
                // The chest gets its own box on the non-solid layer, so the player can target it
                // at the sea chest.
                kist.gameObject.AddComponent<BoxCollider>().size = new Vector3(1.1f, 0.5f, 0.7f);
                kist.gameObject.AddComponent<KistGreep>();
            }
            // A lid marker is handled on its own, even when the chest marker is missing.
            var deksel = Zoek(model, "Kistdeksel");
            if (deksel != null)
                deksel.gameObject.AddComponent<KistDeksel>();

            // Bow station at the dragon head
            var boegPlek = Zoek(model, "Boegplek");
            if (boegPlek != null)
            {
                var stoel = MaakStoel(boegPlek.gameObject, "Hold the dragon head", schip.transform.rotation, nietSolideLaag, "", 0f);
                // This is the box MaakStoel just added. It is enlarged to 1.2 × 2 × 1.4 m, moved
                // 0.7 m along its forward axis and 0.6 m up, and gets a 3 m reach instead of 2 m.
                var boegColl = boegPlek.GetComponent<BoxCollider>();
                boegColl.size = new Vector3(1.2f, 2f, 1.4f);
                boegColl.center = new Vector3(0f, 0.6f, 0.7f);
                stoel.m_useDistance = 3f;
            }

            // The mast step is placed under the Longship's mast
            var mastvoet = Zoek(model, "Mastvoet");
            var mastbalk = Zoek(model, "Mastbalk");
            // ZoekMesh compares lower-cased names with "mast", so a filter named Mast also
            // matches.
            var oudeMast = ship.m_mastObject != null ? ZoekMesh(ship.m_mastObject.transform, "mast") : null;
            if (mastvoet != null && oudeMast != null)
            {
                var mast = MeetModel(schip.transform, oudeMast.gameObject, false);
                var dek = schip.transform.InverseTransformPoint(mastvoet.position);
                // The step reaches from the deck to 0.4 m above the mast bottom, with a minimum of
                // 0.3 m. Mast bottom 1.0 and deck 0.5 give 0.9 m; mast bottom 0.2 and deck 0.5
                // give −0.1, which is raised to 0.3.
                var hoogte = Mathf.Max(0.3f, mast.min.y + 0.4f - dek.y); // base in the deck, top past the mast bottom
                mastvoet.position = schip.transform.TransformPoint(new Vector3(mast.center.x, dek.y, mast.center.z));
                // Dividing by schaal offsets the scale of the model the step sits in.
                mastvoet.localScale = new Vector3(1f, hoogte / schaal, 1f);
                if (mastbalk != null)
                {
                    var b = schip.transform.InverseTransformPoint(mastbalk.position);
                    // The mast beam keeps its own x and height but moves onto the mast's fore-aft
                    // position.
                    mastbalk.position = schip.transform.TransformPoint(new Vector3(b.x, b.y, mast.center.z));
                }
                Logger.LogInfo("Mast step placed under the mast: mast bottom " + mast.min.y.ToString("0.00") +
                               ", deck " + dek.y.ToString("0.00"));
                // Runs only when both the step and the Longship mast mesh are found; otherwise the
                // Corewood mast parts stay as placed by the model.
                ZetKernhoutMast(schip, ship, model, oudeMast, mast, dek.y, schaal);
            }

            // Ladders: the Longship's own ladders are switched off, ours on both flanks take over
            foreach (var l in schip.GetComponentsInChildren<Ladder>(true))
                if (!l.transform.IsChildOf(model))
                    l.gameObject.SetActive(false);
            var ladders = 0;
            // Two ladder/target pairs are looked up. A side is skipped when either marker is
            // missing.
            foreach (var side in new[] { "S", "B" })
            {
                var ladder = Zoek(model, "Ladder_" + side);
                var doel = Zoek(model, "LadderDoel_" + side);
                if (ladder == null || doel == null) continue;
                // The target faces across the ship, away from its own side
                var kant = schip.transform.InverseTransformPoint(doel.position);
                doel.rotation = Quaternion.LookRotation(schip.transform.TransformDirection(
                    new Vector3(-Mathf.Sign(kant.x), 0f, 0f)));
                ladder.gameObject.layer = nietSolideLaag;
                ladder.gameObject.AddComponent<BoxCollider>().size = new Vector3(0.3f, 1.8f, 0.8f);
                var l = ladder.gameObject.AddComponent<Ladder>();
                l.m_targetPos = doel;
                l.m_name = "Ladder";
                l.m_useDistance = 2.5f;
                ladders++;
            }

            // Our water mask replaces the Longship's
            var masker = Zoek(model, "Watermasker");
            if (masker != null && oudMasker != null)
            {
                masker.GetComponent<Renderer>().sharedMaterial = oudMasker.sharedMaterial;
                oudMasker.enabled = false;
            }
            Logger.LogInfo("Fit-out: " + botsingen + " collision blocks, " + zitplekken + " seats, " + ladders +
                           " ladders, helm bench " + (stuurplek != null ? "yes" : "no") +
                           ", chest " + (longshipKist != null && kist != null ? "yes" : "no") +
                           ", water mask " + (masker != null && oudMasker != null ? "replaced" : "not replaced"));
        }

        // Copy of Valheim's building material with our own texture and normal map; the other texture
        // slots except _NoiseTex are cleared. _BumpMap is set again after the copy.
        private Material MaakValheimMateriaal(Material valheim, Material eigen)
        {
            // The copy keeps the Valheim shader and all its settings, and takes the bundle
            // material's name so that the logs stay readable.
            var m = new Material(valheim) { name = eigen.name };
            var textuur = eigen.mainTexture;
            // The bundle's textures are read before any slot is cleared. A material without
            // _BumpMap gives null, and that null later clears the normal map taken over from
            // Valheim.
            var reliëf = eigen.HasProperty("_BumpMap") ? eigen.GetTexture("_BumpMap") : null;
            // Every filled texture slot except albedo, normal map and _NoiseTex is emptied, so
            // Valheim's other maps do not end up on our model.
            foreach (var p in m.GetTexturePropertyNames())
                if (m.GetTexture(p) != null && p != "_MainTex" && p != "_BumpMap" && p != "_NoiseTex")
                    m.SetTexture(p, null);
            // An untextured bundle material gets plain white, so its colour comes entirely from
            // _Color below.
            m.mainTexture = textuur != null ? textuur : Texture2D.whiteTexture;
            // Tiling and offset are reset to 1 and 0 so that our UVs map the texture one to one
            // instead of inheriting the Valheim material's values.
            m.mainTextureScale = Vector2.one;
            m.mainTextureOffset = Vector2.zero;
            if (m.HasProperty("_BumpMap"))
            { m.SetTextureScale("_BumpMap", Vector2.one); m.SetTextureOffset("_BumpMap", Vector2.zero); }
            if (m.HasProperty("_MoveableObject")) m.SetFloat("_MoveableObject", 1f);
            if (m.HasProperty("_BumpMap")) m.SetTexture("_BumpMap", reliëf);
            // Textured materials get a white tint so the texture shows unaltered. Untextured ones
            // keep the bundle colour, for example a red cloth stays red on white.
            if (m.HasProperty("_Color")) m.color = textuur != null ? Color.white : eigen.color; // untextured materials keep their colour
            return m;
        }

        // Everything this shader exposes - so we know which properties it accepts
        private void LogMateriaal(Material m)
        {
            var info = new List<string>();
            foreach (var naam in m.GetTexturePropertyNames())
                info.Add(naam + "=" + (m.GetTexture(naam) != null ? m.GetTexture(naam).name : "-"));
            // Floats are shown with at most three decimals, such as 0.5 or 1.25.
            foreach (var naam in m.GetPropertyNames(MaterialPropertyType.Float))
                info.Add(naam + "=" + m.GetFloat(naam).ToString("0.###"));
            foreach (var naam in m.GetPropertyNames(MaterialPropertyType.Vector))
                info.Add(naam + "=" + m.GetVector(naam));
            Logger.LogInfo("Longship material " + m.name + " [" + m.shader.name + "]: " + string.Join(", ", info.ToArray()));
        }

        // Applies the test switches to the model
        private void PasTestToe(GameObject nieuw, Renderer oudMasker)
        {
            var gedaan = new List<string>();
            foreach (var groep in Groepen)
            {
                // Hiding only disables renderers. Colliders and components in the group keep
                // working.
                var deel = Zoek(nieuw.transform, groep);
                // The indexer needs an entry for every name in Groepen, which Awake binds.
                if (verberg[groep].Value && deel != null)
                {
                    foreach (var r in deel.GetComponentsInChildren<Renderer>(true))
                        r.enabled = false;
                    gedaan.Add("hide " + EngelseGroep(groep));
                }
            }
            if (verbergRoeispanen.Value)
            {
                // Oars are found by their Roeispaan_ name prefix anywhere in the model.
                foreach (var r in nieuw.GetComponentsInChildren<Renderer>(true))
                    if (r.name.StartsWith("Roeispaan_"))
                        r.enabled = false;
                gedaan.Add("hide Oars");
            }
            // This reverses RichtIn's water-mask swap: our mask is turned off and the Longship's
            // is turned back on.
            if (!testEigenMasker.Value)
            {
                var masker = Zoek(nieuw.transform, "Watermasker");
                if (masker != null) masker.GetComponent<Renderer>().enabled = false;
                if (oudMasker != null) oudMasker.enabled = true;
                gedaan.Add("Longship water mask");
            }
            foreach (var r in nieuw.GetComponentsInChildren<Renderer>(true))
            {
                if (!testSchaduwen.Value)
                {
                    r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                    r.receiveShadows = false;
                }
                // These are shared materials, mostly the copies made by MaakValheimMateriaal, so
                // one change applies to every renderer using them. Disabling _NORMALMAP selects
                // the shader variant without normal mapping.
                if (!testRelief.Value)
                    foreach (var m in r.sharedMaterials)
                        if (m != null && m.HasProperty("_BumpMap"))
                        {
                            m.SetTexture("_BumpMap", null);
                            m.DisableKeyword("_NORMALMAP");
                        }
            }
            if (!testSchaduwen.Value) gedaan.Add("no shadows");
            if (!testValheimShader.Value) gedaan.Add("Unity shader");
            if (!testRelief.Value) gedaan.Add("no normal maps");
            Logger.LogInfo("Test switches: " + (gedaan.Count == 0 ? "all normal" : string.Join(", ", gedaan.ToArray())));
        }

        // Hides the Longship's mast and puts our own Corewood mast in its place, from the deck up to
        // 0.6 m above the yard (never higher than the Longship's mast). The yard sits at the Longship's
        // sail top (Sail_Top) and is linked to the mast, so it moves along with the sail.
        private void ZetKernhoutMast(GameObject schip, Ship ship, Transform model, MeshFilter oudeMast, Bounds mast,
            float dekY, float schaal)
        {
            var kernMast = Zoek(model, "Kernhoutmast");
            var kernRa = Zoek(model, "Kernhoutra");
            // With the setting off or either marker missing, both Corewood parts are deactivated
            // and the Longship mast stays visible. VerlegTouwen then leaves the ropes at the mast
            // top.
            if (!kernhoutMast.Value || kernMast == null || kernRa == null)
            {
                kernMast?.gameObject.SetActive(false);
                kernRa?.gameObject.SetActive(false);
                return;
            }
            // The yard as long as the Longship's sail, measured from the sail mesh
            var lengte = mast.size.x;
            if (ship.m_sailObject != null)
                foreach (var smr in ship.m_sailObject.GetComponentsInChildren<SkinnedMeshRenderer>(true))
                    if (smr.sharedMesh != null)
                    {
                        var sail = smr.sharedMesh.bounds;
                        var lh = schip.transform.InverseTransformPoint(smr.transform.TransformPoint(
                            new Vector3(sail.min.x, sail.center.y, sail.center.z)));
                        var rh = schip.transform.InverseTransformPoint(smr.transform.TransformPoint(
                            new Vector3(sail.max.x, sail.center.y, sail.center.z)));
                        lengte = Mathf.Max(Vector3.Distance(lh, rh), 2f);
                        break;
                    }
            // The sail's own top; without the marker, estimated from the top of the mast
            var sailTop = ship.m_mastObject != null
                ? Zoek(ship.m_mastObject.transform, "Sail_Top") : null;
            // Sail_Top is searched under the mast object. Without it, the yard is estimated 2.4 m
            // below the Longship's mast top.
            var raY = sailTop != null
                ? schip.transform.InverseTransformPoint(sailTop.position).y
                : mast.max.y - 2.4f; // fallback if the Longship ever changes
            // The top is 0.6 m above the yard but never above the Longship mast. Mast top 10 and
            // yard 8 give 8.6; a yard at 9.8 gives 10.
            var topY = Mathf.Min(mast.max.y, raY + MastBovenRa);
            oudeMast.GetComponent<Renderer>().enabled = false;
            kernMast.position = schip.transform.TransformPoint(new Vector3(mast.center.x, dekY, mast.center.z));
            // Deck at 0.5 and top at 8.6 with scale 1 give a height of 8.1.
            kernMast.localScale = new Vector3(1f, (topY - dekY) / schaal, 1f); // bottom at the deck, top above the yard
            // The yard sits 0.15 m along +z, the same direction the Forward setting moves the
            // model, so it is just ahead of the mast.
            kernRa.position = schip.transform.TransformPoint(new Vector3(mast.center.x, raY, mast.center.z + 0.15f));
            // A 6 m sail gives a 6.5 m yard, divided by schaal to offset the model's scale.
            kernRa.localScale = new Vector3((lengte + 0.5f) / schaal, 1f, 1f); // 0.25 past each yardarm
            // Reparenting with worldPositionStays true keeps the yard where it was placed, while
            // it now moves with the mast object and the sail.
            if (ship.m_mastObject != null) kernRa.SetParent(ship.m_mastObject.transform, true); // linked to the mast
            var kernRenderer = kernMast.GetComponent<Renderer>();
            // Gloss and metallic taken from Valheim's own log material
            var kern = ZoekKernhoutRenderer("RoundLog", "wood_pole_log", "wood_pole_log_4", "wood_wall_log");
            if (kernRenderer != null && kernRenderer.sharedMaterial != null)
            {
                // A single copy is shared by mast and yard, so both get the same tiling: the
                // texture repeats 14 times along the mast's length.
                var m = new Material(kernRenderer.sharedMaterial) { name = "Kernhout" };
                var scale = m.mainTextureScale;
                m.mainTextureScale = new Vector2(scale.x, scale.y * MastTegels); // tile along the length of the mast
                // Each value is copied only when both materials have that property. Without a log
                // renderer, the bundle's own values stay.
                foreach (var p in new[] { "_Glossiness", "_Metallic" })
                    if (kern != null && m.HasProperty(p) && kern.sharedMaterial.HasProperty(p))
                        m.SetFloat(p, kern.sharedMaterial.GetFloat(p));
                kernRenderer.sharedMaterial = m;
                kernRa.GetComponent<Renderer>().sharedMaterial = m;
            }
            Logger.LogInfo("Corewood mast: top " + topY.ToString("0.00") + " (Valheim " + mast.max.y.ToString("0.00") +
                           "), yard at " + raY.ToString("0.00") + " (" +
                           (sailTop != null ? "Sail_Top" : "Sail_Top not found, estimate") + "), yard " +
                           (lengte + 0.5f).ToString("0.0") + " m, gloss from " + (kern != null ? kern.name : "not found"));
        }

        // Moves the Longship's rope points onto our model: points above the top of our mast and close
        // to it go to the mast top; other points that stick out past the dragon's mesh at their height
        // are moved to just outside the nearest vertex of that mesh.
        private void VerlegTouwen(GameObject schip, Transform model)
        {
            // Transform.Find looks only at direct children, so Draak must sit directly under the
            // model root. Only readable meshes count, because vertices of a mesh not marked
            // readable cannot be read.
            var draak = model.Find("Draak");
            var stam = new List<Vector3>();
            if (draak != null)
                foreach (var mf in draak.GetComponentsInChildren<MeshFilter>(true))
                    if (mf.sharedMesh != null && mf.sharedMesh.isReadable)
                        stam.AddRange(mf.sharedMesh.vertices.Select(v =>
                            schip.transform.InverseTransformPoint(mf.transform.TransformPoint(v))));
            // Without any dragon vertices the method stops, and no rope is moved, including those
            // at the mast.
            if (stam.Count == 0)
            {
                Logger.LogWarning("Ropes not moved: stem shape not readable");
                return;
            }
            var kernmast = Zoek(model, "Kernhoutmast");
            // The point one local unit above the mast pivot, in ship space, is used as the top of
            // the Corewood mast. It is used only when ZetKernhoutMast left the mast active.
            Vector3? deTop = kernmast != null && kernmast.gameObject.activeSelf
                ? schip.transform.InverseTransformPoint(kernmast.TransformPoint(Vector3.up))
                : null; // no custom mast, the ropes stay at the Longship's place
            foreach (var lr in schip.GetComponentsInChildren<LineRenderer>(true))
            {
                // Lines under the model are skipped, so only the Longship's rigging is changed.
                if (lr.transform.IsChildOf(model)) continue; // only the Longship's rigging
                var pos = new Vector3[lr.positionCount];
                lr.GetPositions(pos);
                var verzet = 0;
                for (var i = 0; i < pos.Length; i++)
                {
                    // Points are converted to ship space whether the line uses world or local
                    // coordinates, and are converted back the same way before they are stored.
                    var v = lr.useWorldSpace ? schip.transform.InverseTransformPoint(pos[i])
                                           : schip.transform.InverseTransformPoint(lr.transform.TransformPoint(pos[i]));
                    // Points above the mast top and close to the mast go to the mast top
                    if (deTop != null && v.y > deTop.Value.y &&
                        new Vector2(v.x - deTop.Value.x, v.z - deTop.Value.z).magnitude < 0.6f)
                    {
                        var nieuw = deTop.Value + Vector3.down * 0.05f; // just below the mast top
                        pos[i] = lr.useWorldSpace ? schip.transform.TransformPoint(nieuw)
                                                  : lr.transform.InverseTransformPoint(schip.transform.TransformPoint(nieuw));
                        verzet++;
                        continue;
                    }
                    // The sign of z picks the point's half of the ship along its length.
                    // Mathf.Sign(0) is 1.
                    var kant = Mathf.Sign(v.z);
                    float dichtst = float.NaN;
                    // Of the dragon vertices on the same half and within 0.2 m of the point's
                    // height, the one closest to the middle (smallest |z|) is kept.
                    foreach (var sp in stam)
                        if (Mathf.Sign(sp.z) == kant && Mathf.Abs(sp.y - v.y) < 0.2f
                            && (float.IsNaN(dichtst) || Mathf.Abs(sp.z) < Mathf.Abs(dichtst)))
                            dichtst = sp.z;
                    // Points with no vertex at their height, or lying within 0.05 m past that
                    // vertex, are left alone. Example: nearest vertex at z = 8.4 and a point at z
                    // = 9.0; since 9.0 > 8.45 the point moves.
                    if (float.IsNaN(dichtst) || Mathf.Abs(v.z) <= Mathf.Abs(dichtst) + 0.05f) continue;
                    // The moved point goes onto the centreline at its own height, 0.05 m beyond
                    // the innermost vertex: z = 8.45 in the example.
                    var nieuw2 = new Vector3(0f, v.y, dichtst + kant * 0.05f); // just outside the stem
                    pos[i] = lr.useWorldSpace ? schip.transform.TransformPoint(nieuw2)
                                             : lr.transform.InverseTransformPoint(schip.transform.TransformPoint(nieuw2));
                    verzet++;
                }
                // The positions are always written back, even when no point moved.
                lr.SetPositions(pos);
                Logger.LogInfo("Rope " + Pad(lr.transform, schip.transform) + ": " + pos.Length +
                               " points, " + verzet + " moved to stem or mast");
            }
        }

        // First textured MeshRenderer of the given Valheim prefabs, tried one after another
        private static Renderer ZoekKernhoutRenderer(params string[] prefabs)
        {
            // Prefabs are tried in the order given, and the first MeshRenderer with a main texture
            // whose name does not contain "spark" is returned. Null means none matched, and
            // ZetKernhoutMast then keeps the bundle's gloss and metallic values.
            foreach (var prefabNaam in prefabs)
            {
                var prefab = PrefabManager.Instance.GetPrefab(prefabNaam);
                if (prefab == null) continue;
                foreach (var gevonden in prefab.GetComponentsInChildren<MeshRenderer>(true))
                {
                    var m = gevonden.sharedMaterial;
                    if (m != null && m.mainTexture != null && !m.mainTexture.name.ToLower().Contains("spark"))
                        return gevonden;
                }
            }
            return null;
        }

        /// <summary>
        /// The search includes the starting transform itself and inactive children, and returns the
        /// first exact name match. Duplicate names under one model therefore resolve to whichever
        /// comes first, and an unknown name gives null.
        /// </summary>
        internal static Transform Zoek(Transform model, string naam)
        {
            foreach (var t in model.GetComponentsInChildren<Transform>(true))
                if (t.name == naam) return t;
            return null;
        }

        /// <summary>
        /// The filter's name is lower-cased before the comparison, so naam must be given in lower
        /// case to ever match.
        /// </summary>
        private static MeshFilter ZoekMesh(Transform deel, string naam)
        {
            foreach (var mf in deel.GetComponentsInChildren<MeshFilter>(true))
                if (mf.name.ToLower() == naam) return mf;
            return null;
        }

        // Makes a seat on the given spot with its own collider and an attach point
        // voetenOnderZitvlak below the seat (raised by the SeatHeight setting)
        private Chair MaakStoel(GameObject plek, string naam, Quaternion richting, int laag,
                                string houding = "attach_chair", float voetenOnderZitvlak = ZitDiepte)
        {
            // The rotation is set in world space, while the scale is reset relative to the parent.
            plek.layer = laag;
            plek.transform.rotation = richting;
            plek.transform.localScale = Vector3.one;
            var collider = plek.AddComponent<BoxCollider>();
            // A small 0.7 × 0.3 × 0.5 m box, 0.1 m below the marker, gives the seat something to
            // target.
            collider.size = new Vector3(0.7f, 0.3f, 0.5f);
            collider.center = new Vector3(0f, -0.1f, 0f);
            var bevestiging = new GameObject("attach");
            bevestiging.transform.SetParent(plek.transform, false);
            // With SeatHeight 0 and the default depth, the attach point is 0.42 m below the
            // marker; SeatHeight 0.1 makes that 0.32 m.
            bevestiging.transform.localPosition = Vector3.up * (zitHoogte.Value - voetenOnderZitvlak);
            var stoel = plek.AddComponent<Chair>();
            stoel.m_name = naam;
            stoel.m_useDistance = 2f;
            stoel.m_attachPoint = bevestiging.transform;
            // On standing up, the player is placed 0.5 m above the attach point.
            stoel.m_detachOffset = new Vector3(0f, 0.5f, 0f);
            stoel.m_attachAnimation = houding;
            stoel.m_inShip = true;
            return stoel;
        }

        // Puts our sail texture on a copy of each of the sail's materials
        private void GeefZeilTexture(Renderer r, Texture2D zeil, string pad)
        {
            var mats = r.sharedMaterials;
            for (var i = 0; i < mats.Length; i++)
            {
                if (mats[i] == null) continue;
                // Each material is copied, so the Longship's own sail materials stay unchanged.
                var m = new Material(mats[i]);
                var vervangen = new List<string>();
                foreach (var prop in m.GetTexturePropertyNames())
                {
                    var was = m.GetTexture(prop);
                    // Only albedo slots get the new texture; normal and other maps keep the copied
                    // values.
                    if (prop == "_MainTex" || prop == "_BaseMap" || prop == "_Albedo") // albedo only
                    {
                        m.SetTexture(prop, zeil);
                        vervangen.Add(prop + " (" + (was != null ? was.name : "empty") + ")");
                    }
                }
                if (m.HasProperty("_Color")) m.color = Color.white; // tint off
                mats[i] = m;
                Logger.LogInfo("Sail " + pad + " [" + m.shader.name + "]: replaced " + string.Join(", ", vervangen.ToArray()));
            }
            // The array holding the copies must be assigned back, because sharedMaterials returns
            // a new array.
            r.sharedMaterials = mats;
        }

        /// <summary>
        /// The result is the path below schip without the ship's own name, for example
        /// Sail/sail_full. For a transform outside schip the path climbs to the scene root.
        /// </summary>
        private static string Pad(Transform t, Transform schip)
        {
            var pad = t.name;
            t = t.parent;
            while (t != null && t != schip)
            {
                pad = t.name + "/" + pad;
                t = t.parent;
            }
            return pad;
        }

        /// <summary>
        /// IsChildOf is also true when t is deel itself, so a kept part's own renderer stays
        /// visible too.
        /// </summary>
        private static bool HoortBij(Transform t, Transform[] delen)
        {
            foreach (var deel in delen)
                if (deel != null && t.IsChildOf(deel)) return true;
            return false;
        }

        private static bool IsWaterMasker(Renderer r) =>
            r.sharedMaterial != null && r.sharedMaterial.shader.name.Contains("WaterMask");

        /// <summary>
        /// Only activeSelf on the chain up to, but not including, schip decides the result;
        /// renderer states are not checked.
        /// </summary>
        private static bool IsZichtbaar(Transform t, Transform schip)
        {
            while (t != null && t != schip)
            {
                if (!t.gameObject.activeSelf) return false;
                t = t.parent;
            }
            return true;
        }

        // Bounding-box of all (visible) meshes in the ship's own coordinates
        private static Bounds MeetModel(Transform schip, GameObject deel, bool alleenZichtbaar)
        {
            // The first corner found initialises the box. When no mesh qualifies, the result is an
            // empty Bounds at the ship origin.
            var eerste = true;
            var bounds = new Bounds();
            foreach (var mf in deel.GetComponentsInChildren<MeshFilter>(true))
            {
                if (mf.sharedMesh == null) continue;
                // With alleenZichtbaar false, meshes without a renderer and disabled ones count
                // too, so the model measurement also includes its Botsing_ meshes.
                if (alleenZichtbaar)
                {
                    var r = mf.GetComponent<Renderer>();
                    if (r == null || !r.enabled || IsWaterMasker(r) || !IsZichtbaar(mf.transform, schip)) continue;
                }
                var mesh = mf.sharedMesh.bounds;
                // Bits 0, 1 and 2 of i pick min or max on x, y and z. For example i = 5 (binary
                // 101) gives (max.x, min.y, max.z). All eight corners are moved into ship space,
                // so a rotated part is measured by its real extent.
                for (var i = 0; i < 8; i++)
                {
                    var punt = new Vector3((i & 1) == 0 ? mesh.min.x : mesh.max.x,
                                           (i & 2) == 0 ? mesh.min.y : mesh.max.y,
                                           (i & 4) == 0 ? mesh.min.z : mesh.max.z);
                    var p = schip.InverseTransformPoint(mf.transform.TransformPoint(punt));
                    if (eerste) { bounds = new Bounds(p, Vector3.zero); eerste = false; }
                    else bounds.Encapsulate(p);
                }
            }
            return bounds;
        }
    }
}
