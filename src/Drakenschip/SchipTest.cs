/*
 * Spawns the custom ship prefab on deep water near the local player and records it: photos from
 * fixed viewpoints, a frame-by-frame film while it sails, and photos of rendering variants. The
 * three coroutine entry points (Alles, Film, Voer) follow the same pattern. ZetSchipNeer spawns
 * the ship, Bezig is raised, and CameraOvername detaches the game camera and hides the HUD. The
 * finally block then restores the camera, destroys the ship unless Alles or Voer was given "keep",
 * and lowers Bezig. Viewpoints are given in ship space and converted through the ship transform
 * every frame, so the camera follows the moving ship. Output goes to a timestamped folder beside
 * the plugin assembly.
 */
using BepInEx;
using HarmonyLib;
using Jotunn.Managers;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Unity.Collections;
using UnityEngine;
using UnityEngine.Experimental.Rendering;
using UnityEngine.Rendering;

namespace Drakenschip
{
    /// <summary>
    /// Meten en filmen van het schip: foto's van buitenaf met een obj van alle vormen,
    /// een video van het varende schip, en foto's van varianten (schaduw, maskers, onderdelen).
    /// </summary>
    internal static class SchipTest
    {
        /// <summary>
        /// Set only after a ship was spawned successfully, and cleared in the finally block of
        /// Alles, Film and Voer.
        /// </summary>
        public static bool Bezig;

        /// <summary>
        /// Each film shot lasts this many seconds of game time, so five shots make a 25 s film. The
        /// number of frames depends on the frame rate.
        /// </summary>
        private const float SecondenPerShot = 5f;
        /// <summary>
        /// Voer takes this many images per viewpoint, each turned a further 0.5 degrees around the
        /// ship's up axis (0, 0.5, 1, 1.5).
        /// </summary>
        private const int BeeldenPerHoek = 4;
        /// <summary>
        /// Each shot maps t, running from 0 to 1 over the shot, to a camera position and a look
        /// target in ship space. Example for orbit: at t = 0.25 the offset (0, 4, 14) is turned 90
        /// degrees to (14, 4, 0), which is the starboard side. For along_hull, z slides linearly
        /// from -11 to 11.
        /// </summary>
        private static readonly (string Naam, Func<float, Vector3> Pos, Func<float, Vector3> Blik)[] Shots =
        {
            ("orbit",
                t => Quaternion.Euler(0, t * 360f, 0) * new Vector3(0f, 4f, 14f),
                t => new Vector3(0f, 1.5f, 0f)),
            ("follow",
                t => new Vector3(Mathf.Sin(t * 6f) * 1.5f, 4f, -13f),
                t => new Vector3(0f, 1.5f, 4f)),
            ("along_hull",
                t => new Vector3(5f, 1.3f, Mathf.Lerp(-11f, 11f, t)),
                t => new Vector3(0f, 1f, Mathf.Lerp(-9f, 9f, t))),
            ("deck",
                t => new Vector3(Mathf.Sin(t * 4f) * 0.8f, 3.2f, -7f),
                t => new Vector3(0f, 1.2f, 5f)),
            ("far_away",
                t => Quaternion.Euler(0, 40f + t * 60f, 0) * new Vector3(0f, 8f, 45f),
                t => new Vector3(0f, 2f, 0f)),
        };

        // Foto's, vormen, video en een verslag in één keer.
        public static IEnumerator Alles(string[] args)
        {
            // Passing true points the bow away from the player, so the ship heads out from the
            // shore.
            var schip = ZetSchipNeer(true);
            if (schip == null) yield break;
            Bezig = true;
            Meld("Placing the ship. Close the console (F5) and don't touch anything; this takes about 1 minute.");

            var env = EnvMan.instance;
            // The previous values are read by reflection so the finally block can put them back. A
            // missing field reads as null, and Zet then skips its restore.
            var oudDag = Lees(env, "m_debugTimeOfDay");
            var oudTijd = Lees(env, "m_debugTime");
            var oudWeer = Lees(env, "m_debugEnv");
            // The result records only whether the daylight field exists; the report prints it as
            // "Daylight locked".
            var daglicht = Zet(env, "m_debugTimeOfDay", true);
            Zet(env, "m_debugTime", 0.5f);   // volle middag
            Zet(env, "m_debugEnv", "Clear");

            var ship = schip.GetComponent<Ship>();
            var body = schip.GetComponent<Rigidbody>();
            var map = MaakMap("all");
            // The camera is taken over only after the 8 s settle, so it stays null until then; the
            // finally block therefore uses ?. on it.
            CameraOvername cam = null;
            int fotos = 0;
            // Iterator methods cannot take ref or out parameters, so Filmen counts frames into
            // element 0 of this shared array and the caller reads the total afterwards.
            int[] frames = new int[1];
            try
            {
                // Eerst acht seconden stil laten liggen.
                float start = Time.time;
                // For 8 s of zero speed, Stuur clears horizontal velocity and yaw every physics
                // step so the ship settles in place before any photo.
                while (Time.time - start < 8f)
                {
                    Stuur(ship, body, 0f, 0f);
                    yield return new WaitForFixedUpdate();
                }

                cam = new CameraOvername();

                // Foto's van alle kanten.
                foreach (var hoek in FotoHoeken)
                {
                    // Three frames are used per viewpoint. The pose is set again each frame
                    // because the ship bobs. The first two yields wait one frame each, and the
                    // last waits for the end of the frame so the capture sees a fully rendered
                    // image.
                    for (int i = 0; i < 3; i++)
                    {
                        Stuur(ship, body, 0f, 0f);
                        var baas = schip.transform;
                        cam.Camera.position = baas.TransformPoint(hoek.Pos);
                        cam.Camera.rotation = Quaternion.LookRotation(baas.TransformPoint(hoek.Blik) - cam.Camera.position);
                        yield return i < 2 ? null : new WaitForEndOfFrame();
                    }

                    // The captured texture is encoded at JPG quality 90 and destroyed right away
                    // so textures don't pile up over the 14 viewpoints. ++fotos runs before
                    // formatting, so numbering starts at photo_01.
                    var foto = ScreenCapture.CaptureScreenshotAsTexture();
                    File.WriteAllBytes(Path.Combine(map, string.Format("photo_{0:00}_{1}.jpg", ++fotos, hoek.Naam)),
                        ImageConversion.EncodeToJPG(foto, 90));
                    UnityEngine.Object.Destroy(foto);
                }

                var vormen = new List<string>();
                // A failure while saving shapes does not stop the run. The error text takes the
                // place of the shape lines in the report.
                try { vormen = BewaarVormen(schip, Path.Combine(map, "shapes.obj")); }
                catch (Exception e) { vormen = new List<string> { "Saving shapes failed: " + e.Message }; DrakenschipPlugin.Log.LogWarning(e); }

                // ...en dan over de zee laten varen voor de video.
                Meld(string.Format("{0} photos taken, now sailing around and filming...", fotos));
                // Yielding an IEnumerator runs Filmen as a nested coroutine; this one resumes only
                // after the last shot. bochten = true gives the S-turn.
                yield return Filmen(schip, cam.Camera, Path.Combine(map, "film"), true, frames);

                var verslag = new List<string>
                {
                    string.Format("Time: {0}", DateTime.Now),
                    string.Format("Ship at {0}, water {1}", schip.transform.position, ZoneSystem.instance.m_waterLevel),
                    "Daylight locked: " + (daglicht ? "yes" : "no (field not found)"),
                    string.Format("Photos: {0}, film frames: {1} ({2} shots of {3} s, S-turn)",
                        fotos, frames[0], Shots.Length, SecondenPerShot),
                    string.Format("Recorded with {0}, shadow distance {1}",
                        QualitySettings.names[QualitySettings.GetQualityLevel()], QualitySettings.shadowDistance),
                    "",
                };
                // The mast, yard and sail lines come before the shape list, which Beschrijf and
                // BewaarVormen produced while the ship lay still.
                verslag.AddRange(Beschrijf(schip));
                verslag.Add("");
                verslag.Add("Shapes in shapes.obj (ship space: x = starboard, y = up, z = bow):");
                verslag.AddRange(vormen);
                File.WriteAllLines(Path.Combine(map, "report.txt"), verslag.ToArray());
            }
            finally
            {
                cam?.Herstel();
                Zet(env, "m_debugTimeOfDay", oudDag);
                Zet(env, "m_debugTime", oudTijd);
                Zet(env, "m_debugEnv", oudWeer);
                // The exact argument "keep" leaves the spawned ship in the world; otherwise it is
                // removed through ZNetScene.
                if (Array.IndexOf(args, "keep") < 0 && schip != null)
                    ZNetScene.instance.Destroy(schip);
                Bezig = false;
            }

            // Reached only when the try block completed, so a run stopped by an exception reports
            // nothing here.
            Meld(string.Format("Done! {0} photos and {1} film frames in {2}", fotos, frames[0], map));
        }

        // Mast, ra en zeilen beschreven voor het verslag.
        private static IEnumerable<string> Beschrijf(GameObject schip)
        {
            // Heights below are world y minus the ship origin's world y, not distances along the
            // ship's own up axis. The two differ when the hull tilts.
            float zee = schip.transform.position.y;

            foreach (var naam in new[] { "Kernhoutmast", "Kernhoutra" })
            {
                var deel = DrakenschipPlugin.Zoek(schip.transform, naam);
                var kijker = deel != null ? deel.GetComponent<Renderer>() : null;
                // A part that is missing, or has no Renderer, yields a "not found" line and the
                // loop moves on.
                if (kijker == null) { yield return naam + ": not found"; continue; }

                // Renderer.bounds is a world-space axis-aligned box, so the size x and z reported
                // here depend on the ship's heading, not only on the part itself.
                var maat = kijker.bounds;
                yield return string.Format("{0}: active {1}, visible {2}, ", naam, deel.gameObject.activeInHierarchy, kijker.enabled)
                    + "material " + kijker.sharedMaterial?.name + ", texture " + kijker.sharedMaterial?.mainTexture?.name + ", "
                    + string.Format("from {0:0.00} to {1:0.00} m above the ship, size {2:0.00} x {3:0.00} m",
                        maat.min.y - zee, maat.max.y - zee, maat.size.x, maat.size.z);
            }

            var ship = schip.GetComponent<Ship>();
            // Sail_Top is searched under Valheim's own mast object. Its height uses
            // InverseTransformPoint, so unlike the lines above it is measured along the ship's up
            // axis.
            var top = ship.m_mastObject != null ? DrakenschipPlugin.Zoek(ship.m_mastObject.transform, "Sail_Top") : null;
            if (top != null)
                yield return string.Format("Sail_Top (top of the sail cloth) at {0:0.00} m above the ship",
                    schip.transform.InverseTransformPoint(top.position).y);

            // De hoek van Valheims mast ten opzichte van het schip.
            if (ship.m_mastObject != null)
            {
                // The angle is signed around the ship's up axis. Example: 90 means the mast's
                // forward points to starboard, and 0 means the mast is aligned with the bow.
                float hoek = Vector3.SignedAngle(schip.transform.forward, ship.m_mastObject.transform.forward, schip.transform.up);
                yield return string.Format("Valheim mast rotated: {0:0} degrees relative to the ship", hoek);
            }

            // Inactive sail renderers are included (true), so hidden sails still get a line with
            // their active flag.
            if (ship.m_sailObject != null)
                foreach (var zeil in ship.m_sailObject.GetComponentsInChildren<SkinnedMeshRenderer>(true))
                {
                    var maat = zeil.bounds;
                    yield return string.Format("Sail {0}: active {1}, visible {2}, ", zeil.name, zeil.gameObject.activeInHierarchy, zeil.enabled)
                        + string.Format("from {0:0.00} to {1:0.00} m above the ship", maat.min.y - zee, maat.max.y - zee);
                }
        }

        // Schrijft alle vormen van het schip als obj in scheepsruimte en geeft per deel een regel voor het verslag.
        private static List<string> BewaarVormen(GameObject schip, string pad)
        {
            // The invariant culture keeps a decimal point even under a locale that writes commas,
            // which OBJ readers would misparse. At most four decimals are written.
            string Getal(float fl) => fl.ToString("0.####", CultureInfo.InvariantCulture);

            var baas = schip.transform;
            // Transform.Find looks only at direct children, so the model and the dragon group must
            // sit at those exact levels.
            var model = baas.Find("DrakenschipModel");
            var draak = model != null ? model.Find("Draak") : null;

            var verslag = new List<string>();
            var obj = new StringBuilder();
            // OBJ vertex indices are 1-based and count across the whole file. basis is the file
            // index of the current part's first vertex. Example: after a 100-vertex part, the next
            // part starts at 101.
            int basis = 1;

            // Alles buiten het eigen model, en van het eigen model alleen de draak.
            foreach (var deel in schip.GetComponentsInChildren<Renderer>(true))
            {
                // hetSchip is true for renderers outside the own model, or for every renderer when
                // the model is absent.
                bool hetSchip = model == null || !deel.transform.IsChildOf(model);
                bool deDraak = draak != null && deel.transform.IsChildOf(draak);

                // Vervormde vormen (zeilen) eerst in hun huidige stand bakken.
                Mesh mesh;
                Mesh gebakt = null;
                Vector3[] punten;
                // Skinned meshes outside the model are baked in their current pose with scale
                // applied. Their vertices are then moved by position and rotation only, with no
                // second scaling, into world space and then into ship space. The baked mesh is
                // destroyed after use.
                if (deel is SkinnedMeshRenderer kronkel && kronkel.sharedMesh != null && hetSchip)
                {
                    gebakt = new Mesh();
                    kronkel.BakeMesh(gebakt, true);
                    mesh = gebakt;
                    punten = gebakt.vertices
                        .Select(p => baas.InverseTransformPoint(deel.transform.position + deel.transform.rotation * p))
                        .ToArray();
                    verslag.Add(deel.name + " (skinned): " + mesh.vertexCount + " vertices, bones: "
                        + string.Join(", ", kronkel.bones.Select(b => b != null ? b.name : "-")));
                }
                else if (deel is MeshRenderer && (deDraak || (hetSchip && deel.enabled)))
                {
                    var filter = deel.GetComponent<MeshFilter>();
                    mesh = filter != null ? filter.sharedMesh : null;
                    // A mesh whose vertices the CPU cannot read is only logged. basis stays
                    // unchanged because no vertices were written for it.
                    if (mesh == null || !mesh.isReadable) { verslag.Add(deel.name + ": shape not readable"); continue; }
                    punten = mesh.vertices.Select(p => baas.InverseTransformPoint(deel.transform.TransformPoint(p))).ToArray();
                }
                else continue;

                foreach (var p in punten)
                    obj.Append("v ").Append(Getal(p.x)).Append(' ').Append(Getal(p.y)).Append(' ').Append(Getal(p.z)).Append('\n');

                for (int deelNr = 0; deelNr < mesh.subMeshCount; deelNr++)
                {
                    // A submesh without a matching material slot is labelled "none".
                    var materiaal = deelNr < deel.sharedMaterials.Length && deel.sharedMaterials[deelNr] != null
                        ? deel.sharedMaterials[deelNr].name : "none";
                    var driehoeken = mesh.GetTriangles(deelNr);
                    // The bounds in the report use only the vertices this submesh's triangles
                    // refer to, not the whole mesh.
                    var gebruikt = driehoeken.Distinct().Select(i => punten[i]).ToArray();
                    if (gebruikt.Length == 0) continue;

                    var laag = gebruikt.Aggregate(Vector3.Min);
                    var hoog = gebruikt.Aggregate(Vector3.Max);
                    verslag.Add(string.Format("  {0} part {1} [{2}]: {3} triangles, from {4} to {5}",
                        deel.name, deelNr, materiaal, driehoeken.Length / 3, laag, hoog));

                    // Spaces become underscores because OBJ splits a group name at whitespace.
                    obj.Append(string.Format("g {0}_{1}_{2}\n", deel.name.Replace(' ', '_'), deelNr, materiaal.Replace(' ', '_')));
                    // Triangle indices are local to the mesh, so each one is shifted by basis to
                    // point at the vertices written above.
                    for (int i = 0; i < driehoeken.Length; i += 3)
                        obj.Append(string.Format("f {0} {1} {2}\n", basis + driehoeken[i], basis + driehoeken[i + 1], basis + driehoeken[i + 2]));
                }

                // basis advances by the vertex count even when no submesh produced faces, because
                // the vertices were already written.
                basis += punten.Length;
                if (gebakt != null) UnityEngine.Object.Destroy(gebakt);
            }

            // Touwen zijn lijnen zonder dikte; die gaan als lijnen in de obj.
            foreach (var lijn in schip.GetComponentsInChildren<LineRenderer>(true))
            {
                var punten = new Vector3[lijn.positionCount];
                lijn.GetPositions(punten);
                // Points of a local-space line are first taken to world space by the line's own
                // transform; points of a world-space line are not. Both then go into ship space.
                var omgerekend = punten
                    .Select(p => baas.InverseTransformPoint(lijn.useWorldSpace ? p : lijn.transform.TransformPoint(p)))
                    .ToArray();
                verslag.Add(string.Format("Rope {0} (under {1}, visible {2}): ", lijn.name,
                    lijn.transform.parent?.name, lijn.enabled && lijn.gameObject.activeInHierarchy)
                    + string.Join(" -> ", omgerekend.Select(p => string.Format("({0:0.00}; {1:0.00}; {2:0.00})", p.x, p.y, p.z))));
                // A rope with fewer than two points still gets its report line, but no OBJ
                // polyline.
                if (omgerekend.Length < 2) continue;

                foreach (var p in omgerekend)
                    obj.Append("v ").Append(Getal(p.x)).Append(' ').Append(Getal(p.y)).Append(' ').Append(Getal(p.z)).Append('\n');
                // An OBJ "l" element joins the listed vertices in order, so the rope becomes one
                // polyline through its consecutive indices.
                obj.Append("g rope_" + lijn.name.Replace(' ', '_') + "\nl");
                for (int i = 0; i < omgerekend.Length; i++) obj.Append(' ').Append(basis + i);
                obj.Append('\n');
                basis += omgerekend.Length;
            }

            File.WriteAllText(pad, obj.ToString());
            return verslag;
        }

        // Zet het schip op volle vaart en geeft het een vaste snelheid vooruit en een vaste draai.
        private static void Stuur(Ship ship, Rigidbody body, float vooruit, float draai)
        {
            // m_speed is set by reflection to its enum value named "Full" on every call, which
            // keeps the ship in full-speed mode while the velocity is forced below.
            var snelheid = Traverse.Create(ship).Field("m_speed");
            if (snelheid.FieldExists())
                snelheid.SetValue(Enum.Parse(snelheid.GetValueType(), "Full"));

            if (body == null) return;
            // The heading is flattened, so vooruit acts only horizontally. Vertical velocity is
            // kept so buoyancy still lifts the ship. Example: vooruit 6 gives 6 m/s along the
            // bow's horizontal direction.
            var neus = ship.transform.forward; neus.y = 0;
            body.linearVelocity = new Vector3(0, body.linearVelocity.y, 0) + neus.normalized * vooruit;
            // Only the yaw rate is forced to draai, in radians per second. Pitch and roll spin
            // stay with the physics.
            body.angularVelocity = new Vector3(body.angularVelocity.x, draai, body.angularVelocity.z);
        }

        // Velden lezen en zetten via reflectie.
        private static object Lees(object doel, string veld)
        {
            var v = Traverse.Create(doel).Field(veld);
            // A missing field reads as null instead of throwing.
            return v.FieldExists() ? v.GetValue() : null;
        }
        private static bool Zet(object doel, string veld, object waarde)
        {
            var v = Traverse.Create(doel).Field(veld);
            // A null value is refused, so restoring a field that was missing or null does nothing.
            // The return value says whether the field was set.
            if (!v.FieldExists() || waarde == null) return false;
            v.SetValue(waarde);
            return true;
        }

        // Alleen de video.
        public static IEnumerator Film()
        {
            var schip = ZetSchipNeer(true);
            if (schip == null) yield break;
            Bezig = true;
            Meld("Placing the ship. Close the console (F5) and don't touch anything; filming takes about 40 seconds.");
            // The ship is placed with a random heading and then given 6 s to settle before filming
            // starts.
            yield return new WaitForSeconds(6f);   // Het schip gelijk laten opbouwen

            var map = MaakMap("film");
            var cam = new CameraOvername();
            int[] frames = new int[1];

            try
            {
                // bochten is false, so the ship sails straight at 6 m/s for the whole film.
                yield return Filmen(schip, cam.Camera, map, false, frames);

                File.WriteAllLines(Path.Combine(map, "info.txt"), new[]
                {
                    string.Format("Time: {0}", DateTime.Now),
                    string.Format("Frames: {0}, {1} s per shot", frames[0], SecondenPerShot),
                    "Shots: " + string.Join(", ", Array.ConvertAll(Shots, s => s.Naam)),
                    string.Format("Recorded with {0}, shadow distance {1}",
                        QualitySettings.names[QualitySettings.GetQualityLevel()], QualitySettings.shadowDistance),
                });
            }
            finally
            {
                cam.Herstel();
                // Unlike Alles and Voer, Film has no "keep" option: the ship is always removed.
                if (schip != null) ZNetScene.instance.Destroy(schip);
                Bezig = false;
            }

            Meld(string.Format("Done! {0} frames filmed in {1}", frames[0], map));
        }

        // Filmt alle shots op halve schermgrootte; met bochten vaart het schip een S-bocht
        // en draait het weg van ondiep water.
        private static IEnumerator Filmen(GameObject schip, Transform cam, string map, bool bochten, int[] frames)
        {
            Directory.CreateDirectory(map);
            var ship = schip.GetComponent<Ship>();
            var body = schip.GetComponent<Rigidbody>();

            // Frames are saved at half the screen size. Integer division drops an odd pixel: a
            // 1921-pixel-wide screen gives 960.
            int breed = Screen.width / 2, hoog = Screen.height / 2;
            // vol receives the full screenshot and Blit scales it down into half. Both textures
            // are released in the finally block.
            var vol = new RenderTexture(Screen.width, Screen.height, 0);
            var half = new RenderTexture(breed, hoog, 0);
            // filmStart measures progress across the whole film, while t restarts at 0 for every
            // shot.
            float filmStart = Time.time;
            float duur = Shots.Length * SecondenPerShot;

            try
            {
                foreach (var shot in Shots)
                {
                    float start = Time.time;
                    int nummer = 0;

                    while (Time.time - start < SecondenPerShot)
                    {
                        float t = (Time.time - start) / SecondenPerShot;

                        float hoek = 0f;
                        if (bochten)
                        {
                            var p = (Time.time - filmStart) / duur;
                            // For the first 15% of the film (3.75 s of 25) the yaw rate is zero.
                            // Over the remaining 85% it follows one full sine period with a peak
                            // of 0.2 rad/s, turning one way and then the other. Example: at p =
                            // 0.3625 the phase is a quarter period and the yaw rate is 0.2.
                            hoek = p < 0.15f ? 0f : Mathf.Sin((p - 0.15f) / 0.85f * Mathf.PI * 2f) * 0.2f;
                            // Draaien als er 15 m voor de boeg ondiep water is.
                            var voor = schip.transform.position + schip.transform.forward * 15f;
                            // When the ground 15 m ahead of the bow lies less than 2 m below the
                            // water level, the S-turn is replaced by a fixed 0.6 rad/s turn.
                            if (ZoneSystem.instance.m_waterLevel - ZoneSystem.instance.GetGroundHeight(voor) < 2f)
                                hoek = 0.6f;
                        }

                        Stuur(ship, body, 6f, hoek);

                        var baas = schip.transform;
                        cam.position = baas.TransformPoint(shot.Pos(t));
                        cam.rotation = Quaternion.LookRotation(baas.TransformPoint(shot.Blik(t)) - cam.position);

                        // Waiting for the end of the frame lets the screenshot contain the frame
                        // rendered with this camera pose.
                        yield return new WaitForEndOfFrame();

                        ScreenCapture.CaptureScreenshotIntoRenderTexture(vol);
                        Graphics.Blit(vol, half);
                        // The path is built and captured for each frame, so every asynchronous
                        // callback writes its own file even though it runs later. nummer restarts
                        // at 0 for each shot.
                        var pad = Path.Combine(map, string.Format("{0}_{1:0000}.jpg", shot.Naam, nummer++));
                        AsyncGPUReadback.Request(half, 0, TextureFormat.RGBA32, verzoek =>
                        {
                            // A failed readback is dropped silently, yet frames[0] still counts
                            // that frame.
                            if (verzoek.hasError) return;
                            using (var data = ImageConversion.EncodeNativeArrayToJPG(verzoek.GetData<byte>(0), GraphicsFormat.R8G8B8A8_SRGB,
                                (uint)breed, (uint)hoog, 0, 85))
                                File.WriteAllBytes(pad, data.ToArray());
                        });
                        frames[0]++;
                    }
                }

                // This blocks until every pending readback has finished, before the render
                // textures are released in the finally block.
                AsyncGPUReadback.WaitAllRequests();
            }
            finally
            {
                vol.Release();
                half.Release();
            }
        }

        public static void Meld(string tekst)
        {
            // The console may not exist, so the text is printed there only when it does; the log
            // always receives it.
            Console.instance?.Print("[Warship] " + tekst);
            DrakenschipPlugin.Log.LogInfo("Test: " + tekst);
        }

        public static IEnumerator Voer(string[] args)
        {
            // Passing false gives a random heading.
            var schip = ZetSchipNeer(false);
            if (schip == null) yield break;
            Bezig = true;
            Meld("Placing the ship. Close the console (F5) and don't touch anything; the test takes about 1 minute.");

            yield return new WaitForSeconds(8f);   // Het schip eerst gelijk laten opbouwen na het laden

            var map = MaakMap("test");
            var cam = new CameraOvername();
            int beelden = 0;
            var verslag = new List<string>();

            try
            {
                // Each variant is switched on, given 0.4 s to take effect, photographed and
                // switched off again before the next one, so the changes never stack.
                foreach (var variant in MaakVarianten(schip))
                {
                    variant.Aan();
                    yield return new WaitForSeconds(0.4f);

                    foreach (var hoek in Hoeken)
                        for (int i = 0; i < BeeldenPerHoek; i++)
                        {
                            // Each image is turned 0.5 degrees further around the ship's up axis.
                            // Files are named variant_viewpoint_index, for example
                            // 02_no_shadows_side_3.jpg.
                            var draai = Quaternion.Euler(0f, i * 0.5f, 0f);
                            var baas = schip.transform;
                            cam.Camera.position = baas.TransformPoint(draai * hoek.Pos);
                            cam.Camera.rotation = Quaternion.LookRotation(baas.TransformPoint(hoek.Blik) - cam.Camera.position);

                            yield return new WaitForEndOfFrame();

                            var foto = ScreenCapture.CaptureScreenshotAsTexture();
                            File.WriteAllBytes(Path.Combine(map, string.Format("{0}_{1}_{2}.jpg", variant.Naam, hoek.Naam, i)),
                                ImageConversion.EncodeToJPG(foto, 80));
                            UnityEngine.Object.Destroy(foto);
                            beelden++;
                        }

                    variant.Uit();
                    // Only variants that finished are listed, so the info file shows how far the
                    // run got.
                    verslag.Add(variant.Naam);
                }

                File.WriteAllLines(Path.Combine(map, "info.txt"), new[]
                {
                    string.Format("Time: {0}", DateTime.Now),
                    string.Format("Ship at {0}, water {1}", schip.transform.position, ZoneSystem.instance.m_waterLevel),
                    "Variants: " + string.Join(", ", verslag.ToArray()),
                });
            }
            finally
            {
                cam.Herstel();
                if (Array.IndexOf(args, "keep") < 0 && schip != null)
                    ZNetScene.instance.Destroy(schip);
                Bezig = false;
            }

            Meld(string.Format("Done! {0} images saved in {1}", beelden, map));
        }

        // Zet het schip op diep water bij de speler, met de boeg van de oever af of in een willekeurige richting.
        private static GameObject ZetSchipNeer(bool vanOeverWeg)
        {
            var speler = Player.m_localPlayer;
            if (speler == null) { Meld("Load a world first."); return null; }

            var plek = ZoekWater(speler.transform.position);
            if (plek == null) { Meld("No deep water found within 60 m. Stand at the edge of a lake or the sea."); return null; }

            // The direction runs from the player to the found water point, with its height
            // dropped, so with vanOeverWeg the bow faces away from where the player stands.
            var richting = plek.Value - speler.transform.position; richting.y = 0;
            var draai = vanOeverWeg ? Quaternion.LookRotation(richting.normalized) : Quaternion.Euler(0, UnityEngine.Random.Range(0f, 360f), 0);
            // The ship is placed at the water point, which ZoekWater already set 0.5 m above the
            // water level.
            return UnityEngine.Object.Instantiate(ZNetScene.instance.GetPrefab("Drakenschip"), plek.Value, draai);
        }

        private static string MaakMap(string soort)
        {
            // The folder is <plugin directory>/<soort>/<yyyyMMdd_HHmmss>, so two runs of the same
            // kind started within one second share a folder.
            var map = Path.Combine(Path.GetDirectoryName(DrakenschipPlugin.Instance.Info.Location), soort,
                DateTime.Now.ToString("yyyyMMdd_HHmmss"));
            Directory.CreateDirectory(map);
            return map;
        }

        // Zoekt op 18 tot 60 m van de speler een plek met meer dan 2,5 m water.
        private static Vector3? ZoekWater(Vector3 rond)
        {
            // The search checks rings from 18 m to 60 m in 6 m steps, with 12 directions 30
            // degrees apart on each ring. The nearest ring is searched first, so the first
            // qualifying point is also among the closest. Example: ring 18 at 0 degrees is 18 m
            // along world +z.
            float hoogte = ZoneSystem.instance.m_waterLevel;
            for (float straal = 18f; straal <= 60f; straal += 6f)
                for (int graad = 0; graad < 360; graad += 30)
                {
                    var punt = rond + Quaternion.Euler(0, graad, 0) * Vector3.forward * straal;
                    if (hoogte - ZoneSystem.instance.GetGroundHeight(punt) > 2.5f)
                        return new Vector3(punt.x, hoogte + 0.5f, punt.z);
                }
            // Null means none of the 96 sampled points had more than 2.5 m of water.
            return null;
        }

        /// <summary>
        /// The GameCamera component is disabled so it stops moving its own transform, which the
        /// recording code then steers directly. The field initializers capture the camera and the
        /// HUD root before the constructor body runs.
        /// </summary>
        private sealed class CameraOvername
        {
            private readonly GameCamera gc = GameCamera.instance;
            private readonly GameObject hud = Hud.instance != null ? Hud.instance.m_rootObject : null;
            private readonly bool hudWasAan;
            private readonly Vector3 pos;
            private readonly Quaternion rot;

            public Transform Camera => gc.transform;

            public CameraOvername()
            {
                // The HUD's current state and the camera pose are saved first, so Herstel can
                // return to exactly this state.
                hudWasAan = hud != null && hud.activeSelf;
                pos = gc.transform.position;
                rot = gc.transform.rotation;
                gc.enabled = false;
                if (hud != null) hud.SetActive(false);
            }

            public void Herstel()
            {
                gc.transform.position = pos;
                gc.transform.rotation = rot;
                gc.enabled = true;
                // The HUD returns to the state it had before, rather than being switched on
                // unconditionally.
                if (hud != null) hud.SetActive(hudWasAan);
            }
        }

        private static List<Variant> MaakVarianten(GameObject schip)
        {
            // The variants assume the own model exists: both Find here and the renderer lookup
            // below use it without a null check.
            var model = schip.transform.Find("DrakenschipModel");
            var alles = model.GetComponentsInChildren<Renderer>(true);
            // The first variant keeps the empty default actions, which gives an unchanged baseline
            // to compare against.
            var lijst = new List<Variant> { new Variant { Naam = "01_normal" } };

            // Zonder schaduw
            var schaduw = new Dictionary<Renderer, (ShadowCastingMode Werpt, bool Ontvangt)>();
            lijst.Add(new Variant
            {
                Naam = "02_no_shadows",
                Aan = () =>
                {
                    foreach (var r in alles)
                    {
                        // The original shadow settings are stored each time the variant switches
                        // on, and Uit restores them from this shared dictionary.
                        schaduw[r] = (r.shadowCastingMode, r.receiveShadows);
                        r.shadowCastingMode = ShadowCastingMode.Off;
                        r.receiveShadows = false;
                    }
                },
                Uit = () =>
                {
                    foreach (var kv in schaduw)
                    {
                        kv.Key.shadowCastingMode = kv.Value.Werpt;
                        kv.Key.receiveShadows = kv.Value.Ontvangt;
                    }
                },
            });

            // Het eigen watermasker tegenover dat van het langschip, en helemaal zonder watermasker
            var eigen = model.Find("Watermasker");
            Renderer oud = null;
            // If several renderers outside the model use a water-mask shader, the last one found
            // becomes oud.
            foreach (var r in schip.GetComponentsInChildren<Renderer>(true))
                if (!r.transform.IsChildOf(model) && r.sharedMaterial != null &&
                    r.sharedMaterial.shader.name.Contains("WaterMask"))
                    oud = r;

            // Variants 03 and 04 exist only when both masks are found; the group variants still
            // start at 05.
            if (eigen != null && oud != null)
            {
                var eigenR = eigen.GetComponent<Renderer>();
                lijst.Add(new Variant
                {
                    Naam = "03_longship_water_mask",
                    Aan = () => { eigenR.enabled = false; oud.enabled = true; },
                    Uit = () => { eigenR.enabled = true; oud.enabled = false; },
                });
                lijst.Add(new Variant
                {
                    Naam = "04_no_water_mask",
                    Aan = () => eigenR.enabled = false,
                    Uit = () => eigenR.enabled = true,
                });
            }

            // Elke groep van het model los weglaten
            int nr = 5;
            foreach (var naam in new[] { "Drakenschip", "Schilden", "Interieur", "Vellen", "Draak", "Ladders" })
            {
                var deel = model.Find(naam);
                if (deel == null) continue;
                var kijkers = deel.GetComponentsInChildren<Renderer>(true);
                lijst.Add(new Variant
                {
                    Naam = string.Format("{0:00}_without_{1}", nr++, DrakenschipPlugin.EngelseGroep(naam).ToLower()),
                    Aan = () => { foreach (var r in kijkers) r.enabled = false; },
                    Uit = () => { foreach (var r in kijkers) r.enabled = true; },
                });
            }

            // Zonder normal maps
            var reliefs = new Dictionary<Material, Texture>();
            lijst.Add(new Variant
            {
                Naam = string.Format("{0:00}_no_normal_maps", nr),
                Aan = () =>
                {
                    foreach (var r in alles)
                        foreach (var m in r.sharedMaterials)
                            if (m != null && m.HasProperty("_BumpMap") && !reliefs.ContainsKey(m))
                            {
                                reliefs[m] = m.GetTexture("_BumpMap");
                                m.SetTexture("_BumpMap", null);
                            }
                },
                Uit = () =>
                {
                    foreach (var kv in reliefs) kv.Key.SetTexture("_BumpMap", kv.Value);
                    // Clearing the dictionary lets a later Aan record fresh originals.
                    reliefs.Clear();
                },
            });

            return lijst;
        }

        /// <summary>
        /// One switchable state of the ship, applied by Aan and undone by Uit.
        /// </summary>
        private class Variant
        {
            public string Naam;
            /// <summary>
            /// Empty default delegates let the baseline variant be switched on and off without null
            /// checks.
            /// </summary>
            public Action Aan = delegate { };
            public Action Uit = delegate { };
        }

        // Standpunten voor de foto's, in scheepsruimte
        private static readonly (string Naam, Vector3 Pos, Vector3 Blik)[] FotoHoeken =
        {
            ("side_starboard", new Vector3(16f, 3f, 0f), new Vector3(0f, 3f, 0f)),
            ("side_port", new Vector3(-16f, 3f, 0f), new Vector3(0f, 3f, 0f)),
            ("angled_front", new Vector3(11f, 7f, 15f), new Vector3(0f, 2f, 0f)),
            ("angled_rear", new Vector3(-11f, 7f, -15f), new Vector3(0f, 2f, 0f)),
            ("top", new Vector3(0f, 24f, -8f), new Vector3(0f, 0f, 0f)),
            ("deck", new Vector3(0f, 5f, -12f), new Vector3(0f, 1f, 4f)),
            ("mast_full", new Vector3(20f, 6f, 3f), new Vector3(0f, 6f, 0f)),
            ("mast_top_and_yard", new Vector3(5f, 8f, -6f), new Vector3(0f, 10f, 0f)),
            ("mast_step", new Vector3(2.5f, 2.8f, -3f), new Vector3(0f, 1f, 0f)),
            ("dragon_head", new Vector3(4f, 3f, 13f), new Vector3(0f, 3f, 9f)),
            ("lookout_platform", new Vector3(0f, 4f, 2f), new Vector3(0f, 2f, 8f)),
            ("sternpost", new Vector3(5f, 3f, -12.5f), new Vector3(0f, 3f, -10f)),
            ("aft_deck_chest", new Vector3(2.5f, 3.5f, -4f), new Vector3(0f, 1.5f, -7.5f)),
            ("waterline", new Vector3(6f, 0.6f, -4f), new Vector3(0f, 0.5f, 0f)),
        };

        /// <summary>
        /// The four viewpoints Voer uses for every variant, given in ship space like the photo
        /// viewpoints.
        /// </summary>
        private static readonly (string Naam, Vector3 Pos, Vector3 Blik)[] Hoeken =
        {
            ("side", new Vector3(14f, 2.5f, 0f), new Vector3(0f, 1.5f, 0f)),
            ("angled", new Vector3(10f, 7f, 12f), new Vector3(0f, 1f, 0f)),
            ("deck", new Vector3(0f, 5f, -12f), new Vector3(0f, 1f, 4f)),
            ("waterline", new Vector3(6f, 0.6f, -4f), new Vector3(0f, 0.5f, 0f)),
        };
    }
}
