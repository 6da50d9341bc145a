// Stand-in for the Unity engine's object model: Object, GameObject, components, Transform, MonoBehaviour, coroutines and attributes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        static int lastId;
        internal int id = System.Threading.Interlocked.Increment(ref lastId);
        internal bool destroyed, dying;
        string nm = "";

        public string name
        {
            get => this is Component c && (object)c.go != null ? c.go.name : nm;
            set { if (this is Component c && (object)c.go != null) c.go.name = value; else nm = value ?? ""; }
        }

        internal static bool Alive(Object o) => (object)o != null && !o.destroyed;
        public static bool operator ==(Object a, Object b)
        {
            if ((object)a == (object)b) return true;
            if ((object)a == null) return !Alive(b);
            if ((object)b == null) return !Alive(a);
            return false;
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => Alive(o);
        public override bool Equals(object other) => other is Object o ? this == o : other == null && !Alive(this);
        public override int GetHashCode() => id;
        public override string ToString() => Alive(this) ? name + " (" + GetType().FullName + ")" : "null";

        // A field-for-field copy with fresh engine state.
        internal Object CloneRaw()
        {
            // MemberwiseClone copies every field, private and non-serialized ones included, and
            // leaves reference-type values such as lists shared with the original. Unity's
            // Instantiate copies only serialized fields, so non-serialized fields of its clones
            // start from their initial values.
            var o = (Object)MemberwiseClone();
            o.id = System.Threading.Interlocked.Increment(ref lastId); o.destroyed = o.dying = false;
            if (o is MonoBehaviour m) { m.awoken = m.started = false; m.routines = new List<Coroutine>(); }
            return o;
        }

        public static void Destroy(Object obj)
        {
            if (obj == null || obj.dying) return;
            obj.dying = true;
            Host.pending.Add(obj);
        }
        /// <summary>
        /// An empty body in this stub. Unity keeps the target alive across scene loads, which has
        /// no effect here.
        /// </summary>
        public static void DontDestroyOnLoad(Object target) { }

        public static T Instantiate<T>(T original, Transform parent) where T : Object => Instantiate(original, parent, false);
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject src = original as GameObject ?? (original as Component)?.go;
            if ((object)src == null)
            {
                var c = original.CloneRaw(); c.name = original.name + "(Clone)";
                return (T)c;
            }
            var map = new Dictionary<object, Object>(ReferenceEqualityComparer.Instance);
            var copy = GameObject.CloneTree(src, map);
            copy.name = src.name + "(Clone)";
            if (worldPositionStays) { copy.tr.lp = src.tr.position; copy.tr.lr = src.tr.rotation; }
            foreach (var o in map.Values) if (o is Component nc && !(nc is Transform)) Remap(nc, map);
            copy.tr.SetParent(parent, worldPositionStays);
            Host.Awaken(copy);
            return (T)map[original];
        }

        // Points references to objects of the copied hierarchy at their copies (fields and arrays).
        static void Remap(Component c, Dictionary<object, Object> map)
        {
            for (var t = c.GetType(); t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    var v = f.GetValue(c);
                    // Only plain fields and arrays are remapped here, so a List of objects in the
                    // copied hierarchy still points at the originals. Unity also remaps references
                    // held in serialized lists.
                    if (v is Object o && map.TryGetValue(o, out var n)) f.SetValue(c, n);
                    else if (v is Object[] arr && typeof(Object).IsAssignableFrom(f.FieldType.GetElementType()))
                    {
                        var a = (Object[])arr.Clone();
                        for (int i = 0; i < a.Length; i++) if ((object)a[i] != null && map.TryGetValue(a[i], out var m)) a[i] = m;
                        f.SetValue(c, a);
                    }
                }
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> comps = new List<Component>();
        internal Transform tr;
        internal bool self = true, inScene = true;
        static Material defaultMat;

        public GameObject(string name) : this(name, true) { }
        internal GameObject(string name, bool scene)
        {
            this.name = name; inScene = scene;
            tr = (Transform)Add(typeof(Transform));
            if (scene) Host.objects.Add(this);
        }

        public Transform transform => tr;
        public string tag { get; set; } = "Untagged";
        public bool activeSelf => self;
        public bool activeInHierarchy => self && ((object)tr.par == null || tr.par.go.activeInHierarchy);
        public void SetActive(bool value)
        {
            if (self == value) return;
            bool was = activeInHierarchy;
            self = value;
            if (!was && activeInHierarchy) Host.Awaken(this);
            else if (was && !activeInHierarchy)
                foreach (var m in GetComponentsInChildren<MonoBehaviour>(true)) m.StopAllCoroutines();
        }

        public T AddComponent<T>() where T : Component => (T)Add(typeof(T));
        internal Component Add(Type t)
        {
            if (t == typeof(Transform) && (object)tr != null) return tr;
            Host.constructing = this;
            Component c;
            try { c = (Component)Activator.CreateInstance(t, true); }
            finally { Host.constructing = null; }
            c.go = this;
            comps.Add(c);
            if (c is ParticleSystem && GetComponent<ParticleSystemRenderer>() == null) Add(typeof(ParticleSystemRenderer));
            if (c is MonoBehaviour mb)
            {
                Host.behaviours.Add(mb);
                if (inScene && activeInHierarchy) Host.Awake(mb);
            }
            return c;
        }

        public T GetComponent<T>()
        {
            foreach (var c in comps) if (c is T t) return t;
            return default;
        }
        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive)
        {
            var l = new List<T>(); Collect(l, includeInactive, activeInHierarchy, true);
            return l.Count > 0 ? l[0] : default;
        }
        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var l = new List<T>(); Collect(l, includeInactive, activeInHierarchy, false);
            return l.ToArray();
        }
        // Depth-first in sibling order, this object first; inactive ones only when asked.
        bool Collect<T>(List<T> l, bool inc, bool act, bool first)
        {
            if (inc || act)
                foreach (var c in comps) if (c is T t) { l.Add(t); if (first) return true; }
            foreach (var k in tr.kids) if (k.go.Collect(l, inc, act && k.go.self, first)) return true;
            return false;
        }

        public static GameObject Find(string name)
        {
            // Compares the whole name only, so a path such as "Parent/Child" finds nothing here.
            // Unity treats a name containing '/' as a path through the hierarchy.
            foreach (var g in Host.objects) if (!g.destroyed && g.name == name && g.activeInHierarchy) return g;
            return null;
        }

        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var g = new GameObject(type.ToString());
            g.AddComponent<MeshFilter>().sharedMesh = Mesh.Primitive(type);
            if (defaultMat == null) defaultMat = new Material(Shader.Find("Standard")) { name = "Default-Material" };
            g.AddComponent<MeshRenderer>().sharedMaterial = defaultMat;
            if (type == PrimitiveType.Cube) g.AddComponent<BoxCollider>();
            else if (type == PrimitiveType.Sphere) g.AddComponent<SphereCollider>();
            else if (type == PrimitiveType.Quad) g.AddComponent<MeshCollider>();
            else g.AddComponent<CapsuleCollider>();
            return g;
        }

        // Copies a hierarchy into the scene (not awake yet), recording original -> copy.
        internal static GameObject CloneTree(GameObject s, Dictionary<object, Object> map)
        {
            var g = new GameObject(s.name) { tag = s.tag, self = s.self };
            map[s] = g; map[s.tr] = g.tr;
            g.tr.lp = s.tr.lp; g.tr.lr = s.tr.lr; g.tr.ls = s.tr.ls;
            foreach (var c in s.comps)
            {
                if (c is Transform) continue;
                var n = (Component)c.CloneRaw();
                n.go = g; g.comps.Add(n); map[c] = n;
                if (n is MonoBehaviour m) Host.behaviours.Add(m);
            }
            foreach (var k in s.tr.kids)
            {
                var kg = CloneTree(k.go, map);
                kg.tr.par = g.tr; g.tr.kids.Add(kg.tr);
            }
            return g;
        }
    }

    public enum PrimitiveType { Sphere = 0, Capsule = 1, Cylinder = 2, Cube = 3, Quad = 5 }

    public class Component : Object
    {
        internal GameObject go;
        public Component() { go = Host.constructing; }
        public GameObject gameObject => go;
        public Transform transform => go?.tr;
        public T GetComponent<T>() => go.GetComponent<T>();
        public T GetComponentInChildren<T>() => go.GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive) => go.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>() => go.GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) => go.GetComponentsInChildren<T>(includeInactive);
    }

    public class Behaviour : Component
    {
        /// <summary>
        /// A plain property in this stub, so changing it calls no OnEnable or OnDisable. Unity
        /// calls them when a behaviour of an active object is toggled.
        /// </summary>
        public bool enabled { get; set; } = true;
        public bool isActiveAndEnabled => enabled && go != null && go.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started;
        internal int guiDepth;
        internal List<Coroutine> routines = new List<Coroutine>();
        Host.Messages msgs;
        internal Host.Messages Msg => msgs ?? (msgs = Host.MessagesOf(GetType()));

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (!go.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
                return null;
            }
            var c = new Coroutine { owner = this, frame = Time.frameCount };
            c.stack.Push(routine);
            routines.Add(c);
            Host.Step(c);
            return c;
        }
        public void StopAllCoroutines()
        {
            foreach (var c in routines) c.done = true;
            routines.Clear();
        }
    }

    public class ScriptableObject : Object
    {
        /// <summary>
        /// Only constructs the object. Unity also calls Awake and OnEnable on the new instance,
        /// which this stub never does.
        /// </summary>
        public static T CreateInstance<T>() where T : ScriptableObject => (T)Activator.CreateInstance(typeof(T), true);
    }

    public class Transform : Component, IEnumerable
    {
        internal Transform par;
        internal readonly List<Transform> kids = new List<Transform>();
        internal Vector3 lp, ls = Vector3.one;
        internal Quaternion lr = Quaternion.identity;

        public Vector3 localPosition { get => lp; set => lp = value; }
        public Quaternion localRotation { get => lr; set => lr = value; }
        public Vector3 localScale { get => ls; set => ls = value; }
        public Vector3 position
        {
            get => (object)par == null ? lp : par.TransformPoint(lp);
            set => lp = (object)par == null ? value : par.InverseTransformPoint(value);
        }
        public Quaternion rotation
        {
            get => (object)par == null ? lr : par.rotation * lr;
            set => lr = (object)par == null ? value : Quaternion.Inverse(par.rotation) * value;
        }
        public Vector3 eulerAngles => rotation.eulerAngles;
        public Vector3 lossyScale
        {
            get { var s = ls; for (var p = par; (object)p != null; p = p.par) s = Vector3.Scale(s, p.ls); return s; }
        }
        public Vector3 forward => rotation * Vector3.forward;
        public Vector3 right => rotation * Vector3.right;
        public Vector3 up => rotation * Vector3.up;

        public Transform parent { get => par; set => SetParent(value, true); }
        public void SetParent(Transform parent, bool worldPositionStays)
        {
            if (!Alive(parent)) parent = null;
            if ((object)parent == par) return;
            for (var p = parent; (object)p != null; p = p.par) if ((object)p == this) return;
            bool was = go.activeInHierarchy;
            Vector3 wp = position, sc = lossyScale; Quaternion wr = rotation;
            par?.kids.Remove(this);
            par = parent;
            par?.kids.Add(this);
            if (worldPositionStays)
            {
                position = wp; rotation = wr;
                var ps = (object)par == null ? Vector3.one : par.lossyScale;
                ls = new Vector3(Div(sc.x, ps.x), Div(sc.y, ps.y), Div(sc.z, ps.z));
            }
            if (!was && go.activeInHierarchy) Host.Awaken(go);
            else if (was && !go.activeInHierarchy)
                foreach (var m in go.GetComponentsInChildren<MonoBehaviour>(true)) m.StopAllCoroutines();
        }
        static float Div(float a, float b) => b == 0f ? 0f : a / b;

        public int childCount => kids.Count;
        public Transform GetChild(int index) => kids[index];
        public Transform Find(string n)
        {
            var t = this;
            foreach (var part in n.Split('/'))
            {
                Transform hit = null;
                foreach (var k in t.kids) if (k.name == part) { hit = k; break; }
                if (hit == null) return null;
                t = hit;
            }
            return t;
        }
        public IEnumerator GetEnumerator() => kids.ToArray().GetEnumerator();

        public Vector3 TransformPoint(Vector3 position)
        {
            var q = lp + lr * Vector3.Scale(ls, position);
            return (object)par == null ? q : par.TransformPoint(q);
        }
        public Vector3 InverseTransformPoint(Vector3 position)
        {
            if ((object)par != null) position = par.InverseTransformPoint(position);
            var q = Quaternion.Inverse(lr) * (position - lp);
            return new Vector3(Div(q.x, ls.x), Div(q.y, ls.y), Div(q.z, ls.z));
        }
        public Vector3 TransformDirection(Vector3 direction) => rotation * direction;
        public Vector3 InverseTransformDirection(Vector3 direction) => Quaternion.Inverse(rotation) * direction;

        public void Rotate(float xAngle, float yAngle, float zAngle) => Rotate(xAngle, yAngle, zAngle, Space.Self);
        public void Rotate(float xAngle, float yAngle, float zAngle, Space relativeTo)
        {
            var q = Quaternion.Euler(xAngle, yAngle, zAngle);
            if (relativeTo == Space.Self) lr = lr * q; else rotation = q * rotation;
        }
        public void Rotate(Vector3 axis, float angle, Space relativeTo)
        {
            var q = Quaternion.AngleAxis(angle, axis);
            if (relativeTo == Space.Self) lr = lr * q; else rotation = q * rotation;
        }
        public void RotateAround(Vector3 point, Vector3 axis, float angle)
        {
            var q = Quaternion.AngleAxis(angle, axis);
            position = point + q * (position - point);
            rotation = q * rotation;
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class DefaultExecutionOrder : Attribute
    {
        public DefaultExecutionOrder(int order) { this.order = order; }
        public int order { get; }
    }

    public enum RuntimeInitializeLoadType { AfterSceneLoad = 0, BeforeSceneLoad = 1 }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class RuntimeInitializeOnLoadMethodAttribute : Attribute
    {
        public RuntimeInitializeOnLoadMethodAttribute() { }
        public RuntimeInitializeOnLoadMethodAttribute(RuntimeInitializeLoadType loadType) { this.loadType = loadType; }
        public RuntimeInitializeLoadType loadType { get; set; } = RuntimeInitializeLoadType.AfterSceneLoad;
    }

    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal object wait;
        internal bool done;
        internal int frame;
        internal MonoBehaviour owner;
        internal Coroutine() { }
    }

    public class AsyncOperation : YieldInstruction
    {
        /// <summary>
        /// With no setter or override, this base always reports false. In Unity, isDone turns true
        /// once the operation finishes.
        /// </summary>
        public virtual bool isDone { get; }
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }

    public sealed class WaitForSecondsRealtime : CustomYieldInstruction
    {
        double until = -1;
        public WaitForSecondsRealtime(float time) { waitTime = time; }
        public float waitTime { get; set; }
        public override bool keepWaiting
        {
            get
            {
                if (until < 0) until = Time.ut + waitTime;
                bool w = Time.ut < until;
                if (!w) until = -1;
                return w;
            }
        }
        public override void Reset() { until = -1; }
    }
}
