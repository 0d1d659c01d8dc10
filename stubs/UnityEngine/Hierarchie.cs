// Stand-in for Unity's objects (UnityEngine): GameObjects, components and transforms, Instantiate and Destroy.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }

    public class Object
    {
        [NonSerialized] internal bool vernietigd;

        public virtual string name { get; set; } = "";

        public static bool operator ==(Object a, Object b)
        {
            var aLeeg = a is null || a.vernietigd;
            var bLeeg = b is null || b.vernietigd;
            return aLeeg || bLeeg ? aLeeg && bLeeg : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other) => ReferenceEquals(this, other);
        public override int GetHashCode() => base.GetHashCode();

        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object =>
            Kopieer(original, parent, worldPositionStays, null);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object =>
            Kopieer(original, null, false, (position, rotation));

        public static void DestroyImmediate(Object obj) => Destroy(obj);

        /// <summary>
        /// Unity's Destroy waits until the end of the frame and calls OnDestroy; this stub marks
        /// the object destroyed at once, as DestroyImmediate does, and calls no OnDestroy.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (obj == null) return;
            if (obj is GameObject go)
            {
                go.transform.ZetOuder(null);
                foreach (var c in go.GetComponentsInChildren<Component>(true)) c.vernietigd = true;
                foreach (var t in go.GetComponentsInChildren<Transform>(true)) t.gameObject.vernietigd = true;
            }
            else if (obj is Component c && !(c is Transform))
            {
                c.gameObject.onderdelen.Remove(c);
            }
            obj.vernietigd = true;
        }

        public static T[] FindObjectsOfType<T>() where T : MonoBehaviour =>
            Levensloop.Levend.OfType<T>().Where(b => b != null && b.gameObject.activeInHierarchy).ToArray();

        // Copies the whole hierarchy as Unity does: engine components with their whole state, scripts with their
        // public and [SerializeField] fields; references inside the copy point at the copies
        private static T Kopieer<T>(T original, Transform ouder, bool wereld, (Vector3, Quaternion)? plek) where T : Object
        {
            var bron = original as GameObject ?? ((Component)(Object)original).gameObject;
            var kaart = new Dictionary<Object, Object>();
            var kopie = KopieerBoom(bron, kaart);
            kopie.name = bron.name + "(Clone)";
            foreach (var paar in kaart)
                if (paar.Key is Component c && !(c is Transform))
                    KopieerVelden(c, (Component)paar.Value, kaart);
            if (plek != null)
            {
                kopie.transform.localPosition = plek.Value.Item1;
                kopie.transform.localRotation = plek.Value.Item2;
            }
            else if (ouder != null)
            {
                kopie.transform.SetParent(ouder, false);
                if (wereld)
                {
                    kopie.transform.position = bron.transform.position;
                    kopie.transform.rotation = bron.transform.rotation;
                }
            }
            Levensloop.Wek(kopie);
            return (T)kaart[original];
        }

        private static GameObject KopieerBoom(GameObject bron, Dictionary<Object, Object> kaart)
        {
            var kopie = new GameObject(bron.name) { layer = bron.layer };
            kopie.ZetActief(bron.activeSelf);
            kaart[bron] = kopie;
            kaart[bron.transform] = kopie.transform;
            kopie.transform.localPosition = bron.transform.localPosition;
            kopie.transform.localRotation = bron.transform.localRotation;
            kopie.transform.localScale = bron.transform.localScale;
            foreach (var c in bron.onderdelen)
            {
                if (c is Transform) continue;
                var nieuw = (Component)Activator.CreateInstance(c.GetType(), true);
                nieuw.gameObject = kopie;
                kopie.onderdelen.Add(nieuw);
                kaart[c] = nieuw;
            }
            foreach (var kind in bron.transform.kinderen)
                KopieerBoom(kind.gameObject, kaart).transform.ZetOuder(kopie.transform);
            return kopie;
        }

        private static void KopieerVelden(Component bron, Component doel, Dictionary<Object, Object> kaart)
        {
            for (var t = bron.GetType(); t != typeof(Component); t = t.BaseType)
            {
                var motor = t.Namespace == "UnityEngine"; // the engine's own components copy their whole state
                foreach (var veld in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (veld.IsDefined(typeof(NonSerializedAttribute), false) || veld.IsInitOnly) continue;
                    if (!motor && !veld.IsPublic && veld.GetCustomAttribute<SerializeField>() == null) continue;
                    // Lists and other reference fields are shared with the original here, and only
                    // arrays are copied; Unity serializes a List into a new one in the copy and
                    // leaves fields of types it cannot serialize at their defaults.
                    veld.SetValue(doel, Vertaal(veld.GetValue(bron), kaart));
                }
            }
        }

        private static object Vertaal(object waarde, Dictionary<Object, Object> kaart)
        {
            if (waarde is Object o) return kaart.TryGetValue(o, out var kopie) ? kopie : o;
            if (!(waarde is Array rij)) return waarde;
            var nieuw = (Array)rij.Clone();
            for (var i = 0; i < nieuw.Length; i++) nieuw.SetValue(Vertaal(rij.GetValue(i), kaart), i);
            return nieuw;
        }
    }

    public sealed class GameObject : Object
    {
        [NonSerialized] internal readonly List<Component> onderdelen = new List<Component>();
        private bool actief = true;

        public int layer;
        public Transform transform { get; }

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform { gameObject = this };
            onderdelen.Add(transform);
        }

        public bool activeSelf => actief;
        public bool activeInHierarchy => actief && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        /// <summary>
        /// Activating here only runs Awake on behaviours not yet woken; Unity also calls OnEnable
        /// on activation and OnDisable on deactivation.
        /// </summary>
        public void SetActive(bool value)
        {
            actief = value;
            if (value) Levensloop.Wek(this);
        }

        internal void ZetActief(bool value) => actief = value;

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            c.gameObject = this;
            onderdelen.Add(c);
            if (activeInHierarchy) Levensloop.Wek(c);
            return c;
        }

        public T GetComponent<T>() => onderdelen.OfType<T>().FirstOrDefault();
        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var lijst = new List<T>();
            Verzamel(transform, includeInactive, lijst);
            return lijst.ToArray();
        }

        private static void Verzamel<T>(Transform t, bool ookInactief, List<T> lijst)
        {
            if (!ookInactief && !t.gameObject.activeInHierarchy) return;
            lijst.AddRange(t.gameObject.onderdelen.OfType<T>());
            foreach (var kind in t.kinderen) Verzamel(kind, ookInactief, lijst);
        }

        /// <summary>
        /// Inactive objects are searched too in this stub; Unity's GetComponentInParent without
        /// includeInactive returns components only on active objects.
        /// </summary>
        public T GetComponentInParent<T>()
        {
            for (var t = transform; t != null; t = t.parent)
            {
                var c = t.gameObject.GetComponent<T>();
                if (c != null) return c;
            }
            return default;
        }
    }

    public class Component : Object
    {
        [NonSerialized] internal GameObject gameObjectVeld;

        public GameObject gameObject { get => gameObjectVeld; internal set => gameObjectVeld = value; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => gameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => gameObject.GetComponentInParent<T>();
    }

    public class Transform : Component
    {
        [NonSerialized] internal readonly List<Transform> kinderen = new List<Transform>();
        private Transform ouder;

        public Vector3 localPosition = Vector3.zero;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;

        public Transform parent => ouder;

        public Vector3 position
        {
            get => ouder == null ? localPosition : ouder.TransformPoint(localPosition);
            set => localPosition = ouder == null ? value : ouder.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => ouder == null ? localRotation : ouder.rotation * localRotation;
            set => localRotation = ouder == null ? value : Quaternion.Inverse(ouder.rotation) * value;
        }

        public Vector3 forward => rotation * Vector3.forward;
        public Vector3 up => rotation * Vector3.up;
        internal Vector3 lossyScale => ouder == null ? localScale : Vector3.Scale(ouder.lossyScale, localScale);

        public Vector3 TransformPoint(Vector3 punt)
        {
            var inOuder = localPosition + localRotation * Vector3.Scale(localScale, punt);
            return ouder == null ? inOuder : ouder.TransformPoint(inOuder);
        }

        public Vector3 InverseTransformPoint(Vector3 punt)
        {
            var inOuder = ouder == null ? punt : ouder.InverseTransformPoint(punt);
            var v = Quaternion.Inverse(localRotation) * (inOuder - localPosition);
            return new Vector3(v.x / localScale.x, v.y / localScale.y, v.z / localScale.z);
        }

        public Vector3 TransformDirection(Vector3 richting) => rotation * richting;

        public void SetParent(Transform p, bool worldPositionStays)
        {
            Vector3 pos = position, schaal = lossyScale;
            Quaternion rot = rotation;
            ZetOuder(p);
            if (worldPositionStays)
            {
                position = pos;
                rotation = rot;
                var ouderSchaal = p == null ? Vector3.one : p.lossyScale;
                localScale = new Vector3(schaal.x / ouderSchaal.x, schaal.y / ouderSchaal.y, schaal.z / ouderSchaal.z);
            }
            Levensloop.Wek(gameObject);
        }

        internal void ZetOuder(Transform p)
        {
            ouder?.kinderen.Remove(this);
            ouder = p;
            p?.kinderen.Add(this);
        }

        public Transform Find(string pad)
        {
            var t = this;
            foreach (var deel in pad.Split('/'))
            {
                t = t.kinderen.FirstOrDefault(k => k.name == deel);
                if (t == null) return null;
            }
            return t;
        }

        public bool IsChildOf(Transform p)
        {
            for (var t = this; t != null; t = t.ouder)
                if (t == p) return true;
            return false;
        }
    }

    public class Behaviour : Component
    {
        /// <summary>
        /// A plain field in this stub, so changing it runs no OnEnable or OnDisable, as Unity's
        /// enabled property does.
        /// </summary>
        public bool enabled = true;
    }
}
