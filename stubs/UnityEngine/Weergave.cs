// Stand-in for Unity's meshes, renderers, shaders and materials (UnityEngine). Nothing is drawn: a mesh, a
// renderer and a material hold what the scripts read and write; bounds are computed from the vertices.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public sealed class Mesh : Object
    {
        private Vector3[] punten = new Vector3[0];
        private readonly List<int[]> driehoeken = new List<int[]> { new int[0] };

        public Vector3[] vertices { get => (Vector3[])punten.Clone(); set => punten = (Vector3[])value.Clone(); }
        public int vertexCount => punten.Length;
        public int subMeshCount => driehoeken.Count;
        /// <summary>
        /// Always true here; Unity gives false for a mesh imported without read/write access.
        /// </summary>
        public bool isReadable => true;
        public int[] GetTriangles(int submesh) => (int[])driehoeken[submesh].Clone();

        public void SetTriangles(int[] triangles, int submesh)
        {
            while (driehoeken.Count <= submesh) driehoeken.Add(new int[0]);
            driehoeken[submesh] = (int[])triangles.Clone();
        }

        public Bounds bounds
        {
            get
            {
                if (punten.Length == 0) return new Bounds();
                var b = new Bounds(punten[0], Vector3.zero);
                foreach (var p in punten) b.Encapsulate(p);
                return b;
            }
        }

        // A box of this size around the origin
        internal static Mesh Blok(string naam, Vector3 maat)
        {
            var h = maat * 0.5f;
            var mesh = new Mesh { name = naam };
            mesh.vertices = Enumerable.Range(0, 8).Select(i =>
                new Vector3((i & 1) == 0 ? -h.x : h.x, (i & 2) == 0 ? -h.y : h.y, (i & 4) == 0 ? -h.z : h.z)).ToArray();
            mesh.SetTriangles(new[] { 0, 2, 1, 1, 2, 3, 4, 5, 6, 5, 7, 6, 0, 1, 4, 1, 5, 4, 2, 6, 3, 3, 6, 7, 0, 4, 2, 2, 4, 6, 1, 3, 5, 3, 7, 5 }, 0);
            return mesh;
        }

        // The 8 corners of a local box, in world space
        internal static Bounds InWereld(Transform t, Bounds lokaal)
        {
            var b = new Bounds(t.TransformPoint(lokaal.min), Vector3.zero);
            for (var i = 1; i < 8; i++)
                b.Encapsulate(t.TransformPoint(new Vector3((i & 1) == 0 ? lokaal.min.x : lokaal.max.x,
                    (i & 2) == 0 ? lokaal.min.y : lokaal.max.y, (i & 4) == 0 ? lokaal.min.z : lokaal.max.z)));
            return b;
        }
    }

    public sealed class MeshFilter : Component
    {
        public Mesh sharedMesh;
    }

    public class Renderer : Component
    {
        private Material[] materialen = new Material[0];

        public bool enabled = true;
        public ShadowCastingMode shadowCastingMode = ShadowCastingMode.On;
        public bool receiveShadows = true;

        public Material sharedMaterial
        {
            get => materialen.Length > 0 ? materialen[0] : null;
            set => materialen = new[] { value };
        }

        public Material[] sharedMaterials { get => (Material[])materialen.Clone(); set => materialen = (Material[])value.Clone(); }

        public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);
    }

    public sealed class MeshRenderer : Renderer
    {
        public override Bounds bounds
        {
            get
            {
                var mesh = GetComponent<MeshFilter>()?.sharedMesh;
                return mesh != null ? Mesh.InWereld(transform, mesh.bounds) : base.bounds;
            }
        }
    }

    public sealed class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh;
        public Transform[] bones = new Transform[0];

        public override Bounds bounds => sharedMesh != null ? Mesh.InWereld(transform, sharedMesh.bounds) : base.bounds;

        // The mesh in its present pose (no bone moves here), in the renderer's space, scaled when asked
        public void BakeMesh(Mesh mesh, bool useScale)
        {
            var schaal = useScale ? transform.lossyScale : Vector3.one;
            // Copies only the shared vertices, scaled, and its triangles; Unity's BakeMesh also
            // applies the blend shape weights.
            mesh.vertices = sharedMesh.vertices.Select(v => Vector3.Scale(schaal, v)).ToArray();
            for (var i = 0; i < sharedMesh.subMeshCount; i++) mesh.SetTriangles(sharedMesh.GetTriangles(i), i);
        }
    }

    public sealed class LineRenderer : Renderer
    {
        private Vector3[] punten = new Vector3[0];

        public bool useWorldSpace = true;

        public int positionCount
        {
            get => punten.Length;
            set => Array.Resize(ref punten, value);
        }

        public int GetPositions(Vector3[] positions)
        {
            var n = Math.Min(positions.Length, punten.Length);
            Array.Copy(punten, positions, n);
            return n;
        }

        /// <summary>
        /// Replaces the whole array, so positionCount becomes positions.Length; Unity keeps
        /// positionCount and copies only as many points as it allows.
        /// </summary>
        public void SetPositions(Vector3[] positions) => punten = (Vector3[])positions.Clone();
    }

    public enum MaterialPropertyType
    {
        Float,
        Int,
        Vector,
        Matrix,
        Texture,
        ConstantBuffer,
        ComputeBuffer
    }

    public sealed class Shader : Object
    {
        internal readonly Dictionary<string, MaterialPropertyType> eigenschappen = new Dictionary<string, MaterialPropertyType>();

        internal Shader(string naam, string[] texturen, string[] getallen, string[] vectoren)
        {
            name = naam;
            foreach (var t in texturen) eigenschappen[t] = MaterialPropertyType.Texture;
            foreach (var g in getallen) eigenschappen[g] = MaterialPropertyType.Float;
            foreach (var v in vectoren) eigenschappen[v] = MaterialPropertyType.Vector;
        }
    }

    // A table of the shader's properties
    public sealed class Material : Object
    {
        private readonly Dictionary<string, Texture> texturen = new Dictionary<string, Texture>();
        private readonly Dictionary<string, Vector2> schalen = new Dictionary<string, Vector2>();
        private readonly Dictionary<string, Vector2> verschuivingen = new Dictionary<string, Vector2>();
        private readonly Dictionary<string, float> getallen = new Dictionary<string, float>();
        private readonly Dictionary<string, Vector4> vectoren = new Dictionary<string, Vector4>();
        private readonly HashSet<string> sleutelwoorden = new HashSet<string>();

        public Shader shader { get; }

        /// <summary>
        /// Starts with every property unset, so the getters give 0, default or null; Unity fills a
        /// new material with the shader's default values.
        /// </summary>
        public Material(Shader shader) => this.shader = shader;

        public Material(Material source) : this(source.shader)
        {
            name = source.name;
            texturen = new Dictionary<string, Texture>(source.texturen);
            schalen = new Dictionary<string, Vector2>(source.schalen);
            verschuivingen = new Dictionary<string, Vector2>(source.verschuivingen);
            getallen = new Dictionary<string, float>(source.getallen);
            vectoren = new Dictionary<string, Vector4>(source.vectoren);
            sleutelwoorden = new HashSet<string>(source.sleutelwoorden);
        }

        public bool HasProperty(string naam) => shader.eigenschappen.ContainsKey(naam);
        public string[] GetTexturePropertyNames() => GetPropertyNames(MaterialPropertyType.Texture);

        public string[] GetPropertyNames(MaterialPropertyType type) =>
            shader.eigenschappen.Where(e => e.Value == type).Select(e => e.Key).ToArray();

        public Texture GetTexture(string naam) => texturen.TryGetValue(naam, out var t) ? t : null;
        public void SetTexture(string naam, Texture waarde) => texturen[naam] = waarde;
        public void SetTextureScale(string naam, Vector2 waarde) => schalen[naam] = waarde;
        public void SetTextureOffset(string naam, Vector2 waarde) => verschuivingen[naam] = waarde;
        public float GetFloat(string naam) => getallen.TryGetValue(naam, out var f) ? f : 0f;
        public void SetFloat(string naam, float waarde) => getallen[naam] = waarde;
        public Vector4 GetVector(string naam) => vectoren.TryGetValue(naam, out var v) ? v : default;
        public void SetVector(string naam, Vector4 waarde) => vectoren[naam] = waarde;
        public void DisableKeyword(string sleutel) => sleutelwoorden.Remove(sleutel);

        public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }
        public Color color { get => GetVector("_Color"); set => SetVector("_Color", value); }

        public Vector2 mainTextureScale
        {
            get => schalen.TryGetValue("_MainTex", out var s) ? s : Vector2.one;
            set => SetTextureScale("_MainTex", value);
        }

        public Vector2 mainTextureOffset
        {
            get => verschuivingen.TryGetValue("_MainTex", out var s) ? s : Vector2.zero;
            set => SetTextureOffset("_MainTex", value);
        }
    }

    public static class LayerMask
    {
        private static readonly string[] lagen =
        {
            "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "", "effect", "character", "piece",
            "terrain", "item", "ghost", "character_trigger", "static_solid", "piece_nonsolid", "character_ghost",
            "hitbox", "skybox", "Default_small", "WaterVolume", "weapon", "blocker", "pathblocker", "viewblock",
            "character_net", "character_noenv", "vehicle", "", "", "smoke"
        };

        /// <summary>
        /// Layer names come from this fixed table; Unity reads them from the project's settings.
        /// </summary>
        public static int NameToLayer(string layerName) => Array.IndexOf(lagen, layerName);
    }

    public static class QualitySettings
    {
        public static readonly string[] names = { "Low", "Medium", "High", "Very High" };
        public static float shadowDistance = 150f;

        /// <summary>
        /// Always level 2, "High" in names; Unity returns the level currently chosen.
        /// </summary>
        public static int GetQualityLevel() => 2;
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode
    {
        Off,
        On,
        TwoSided,
        ShadowsOnly
    }
}
