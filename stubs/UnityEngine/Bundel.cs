// Stand-in for Unity's AssetBundle (UnityEngine). It reads the placeholder bundle's text format (see README.md):
//   PATH [x y z [box sx sy sz]]   an object at that local position, with a box mesh and a plain material
//   texture NAME                  a blank texture
// Its prefabs sit under an inactive holder, as prefabs do.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public sealed class AssetBundle : Object
    {
        private readonly Dictionary<string, Object> inhoud = new Dictionary<string, Object>();

        public static AssetBundle LoadFromFile(string path)
        {
            if (!File.Exists(path)) return null;
            var bundel = new AssetBundle { name = Path.GetFileName(path) };
            var houder = new GameObject("AssetBundle " + bundel.name);
            houder.SetActive(false);
            var materiaal = new Material(new Shader("Standard", new[] { "_MainTex", "_BumpMap" },
                new[] { "_Glossiness", "_Metallic" }, new[] { "_Color" })) { name = "Plain", color = Color.white };
            foreach (var regel in File.ReadLines(path).Select(r => r.Trim()).Where(r => r.Length > 0 && !r.StartsWith("#")))
            {
                if (regel.Any(c => char.IsControl(c) && c != '\t' || c == '\uFFFD')) return null; // not text: another kind of file
                var w = regel.Split((char[])null, System.StringSplitOptions.RemoveEmptyEntries);
                if (w[0] == "texture" && w.Length == 2)
                {
                    bundel.inhoud[w[1]] = new Texture2D(64, 64) { name = w[1] };
                    continue;
                }
                var getallen = new float[w.Length];
                for (var i = 1; i < w.Length; i++)
                    if (i != 4 && !float.TryParse(w[i], NumberStyles.Float, CultureInfo.InvariantCulture, out getallen[i]))
                        return null;
                if (!(w.Length == 1 || w.Length == 4 || (w.Length == 8 && w[4] == "box"))) return null;
                var t = Plaats(bundel, houder.transform, w[0]);
                if (w.Length >= 4) t.localPosition = new Vector3(getallen[1], getallen[2], getallen[3]);
                if (w.Length < 8) continue;
                t.gameObject.AddComponent<MeshFilter>().sharedMesh = Mesh.Blok(t.name, new Vector3(getallen[5], getallen[6], getallen[7]));
                t.gameObject.AddComponent<MeshRenderer>().sharedMaterial = materiaal;
            }
            return bundel.inhoud.Count > 0 ? bundel : null;
        }

        // The object at this path, made with the objects above it where they are not there yet
        private static Transform Plaats(AssetBundle bundel, Transform houder, string pad)
        {
            var delen = pad.Split('/');
            if (!bundel.inhoud.TryGetValue(delen[0], out var wortel))
            {
                var go = new GameObject(delen[0]);
                go.transform.SetParent(houder, false);
                bundel.inhoud[delen[0]] = wortel = go;
            }
            var t = ((GameObject)wortel).transform;
            foreach (var deel in delen.Skip(1))
            {
                var kind = t.Find(deel);
                if (kind == null)
                {
                    kind = new GameObject(deel).transform;
                    kind.SetParent(t, false);
                }
                t = kind;
            }
            return t;
        }

        public T LoadAsset<T>(string name) where T : Object => inhoud.TryGetValue(name, out var o) ? o as T : null;
    }
}
