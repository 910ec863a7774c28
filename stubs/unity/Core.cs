// Stand-in for the Unity engine's object model (Object, GameObject, Component, Transform,
// RectTransform, MonoBehaviour, coroutines, Resources, AssetBundle). Not Unity: only what the game calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;
        string _name = "";
        public virtual string name { get { return _name; } set { _name = value; } }
        internal virtual bool Alive { get { return !destroyed; } }
        static bool Dead(Object o) { return (object)o == null || !o.Alive; }
        public static implicit operator bool(Object o) { return !Dead(o); }
        public static bool operator ==(Object a, Object b) { return Dead(a) || Dead(b) ? Dead(a) && Dead(b) : ReferenceEquals(a, b); }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        // Reference identity (so the stand-in's own lists never mix up two destroyed objects);
        // == and `if (obj)` give Unity's "a destroyed object is null".
        public override bool Equals(object o) { return o == null ? Dead(this) : ReferenceEquals(this, o); }
        public override int GetHashCode() { return base.GetHashCode(); }
        public override string ToString() { return name; }

        // Destroy takes effect at the end of the frame (or after t seconds of game time).
        public static void Destroy(Object obj) { Destroy(obj, 0); }
        public static void Destroy(Object obj, float t) { if (obj) Loop.destroys.Add(new KeyValuePair<double, Object>(Loop.time + t, obj)); }
        internal virtual void DestroyNow() { destroyed = true; }
        internal virtual Object Copy() { var o = (Object)MemberwiseClone(); return o; }

        public static T Instantiate<T>(T original) where T : Object { return (T)Instantiate((Object)original); }
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            T o = Instantiate(original);
            Transform t = o is GameObject g ? g.transform : (o as Component)?.transform;
            if ((object)t != null) { t.localPosition = position; t.localRotation = rotation; }
            return o;
        }
        public static Object Instantiate(Object original)
        {
            if (!original) throw new ArgumentException("The Object you want to instantiate is null.");
            if (original is GameObject g) { var c = g.Clone(null); c.name = g.name + "(Clone)"; return c; }
            if (original is Component comp)
            {
                int i = comp.gameObject.comps.IndexOf(comp);
                var c = comp.gameObject.Clone(null); c.name = comp.name + "(Clone)"; return c.comps[i];
            }
            return original.Copy();
        }
    }

    public sealed class GameObject : Object
    {
        internal List<Component> comps = new List<Component>();
        internal HashSet<Type> removed = new HashSet<Type>();
        // lenient: a placeholder prefab or a copy of one (Find and GetComponent invent what is asked for).
        internal bool lenient, ghost, inScene;
        bool _active = true;
        public string tag = "Untagged";
        public int layer;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, false, false, true) { }
        internal GameObject(string name, bool rect, bool lenient, bool inScene)
        {
            this.name = name; this.lenient = lenient;
            var t = rect ? new RectTransform() : new Transform();
            t.go = this; comps.Add(t);
            if (inScene) { this.inScene = true; Loop.scene.Add(this); }
        }

        public Transform transform { get { return (Transform)comps[0]; } }
        public GameObject gameObject { get { return this; } }
        public bool activeSelf { get { return _active; } }
        public bool activeInHierarchy { get { return Alive && _active && ((object)transform.parent == null || transform.parent.gameObject.activeInHierarchy); } }
        [Obsolete("Use activeSelf or activeInHierarchy.")] public bool active { get { return activeInHierarchy; } set { SetActive(value); } }
        public void SetActive(bool value) { transform.Touch(); _active = value; }
        internal override bool Alive { get { return !destroyed && !ghost; } }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
        public Component AddComponent(Type type)
        {
            transform.Touch();
            var c = (Component)Activator.CreateInstance(type, true);
            c.go = this; comps.Add(c);
            if (c is MonoBehaviour mb) Loop.Register(mb);
            c.Added();
            return c;
        }
        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
        public Component GetComponent(Type type)
        {
            transform.Touch();
            foreach (var c in comps) if (type.IsInstanceOfType(c) && !c.destroyed) return c;
            if (type == typeof(RectTransform) || !lenient || removed.Contains(type) || type.IsAbstract
                || type.Assembly != typeof(Object).Assembly || !typeof(Component).IsAssignableFrom(type)) return null;
            // On a placeholder object a missing component is created and returned here, unlike
            // Unity, where GetComponent gives null when the object lacks the component.
            return AddComponent(type);
        }

        // Never invents: only a component the object really has.
        public bool TryGetComponent<T>(out T component)
        {
            component = comps.OfType<T>().FirstOrDefault(c => !((Component)(object)c).destroyed);
            return component != null;
        }

        // An active object in the scene by name or by a path "a/b" (b whose parent is a); the oldest
        // first, as Unity's Find (a dialog replaced in the same frame is still the one found).
        public static GameObject Find(string name)
        {
            string[] parts = name.Split('/');
            for (int i = 0; i < Loop.scene.Count; i++)
            {
                var g = Loop.scene[i];
                if (!g.Alive || !g.activeInHierarchy || g.name != parts[parts.Length - 1]) continue;
                Transform t = g.transform; int k = parts.Length - 2;
                while (k >= 0 && (object)t.parent != null && t.parent.name == parts[k]) { t = t.parent; k--; }
                if (k < 0 || (k == 0 && parts[0] == "" && (object)t.parent == null)) return g;
            }
            return null;
        }
        /// <summary>
        /// An empty array comes back for any tag here, unlike Unity, which throws when the tag is
        /// not defined in the project.
        /// </summary>
        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            return Loop.scene.Where(g => g.Alive && g.tag == tag && g.activeInHierarchy).ToArray();
        }

        public void SendMessage(string methodName) { Send(methodName, null, false); }
        public void SendMessage(string methodName, object value) { Send(methodName, value, true); }
        void Send(string methodName, object value, bool hasValue)
        {
            foreach (var mb in comps.OfType<MonoBehaviour>().ToList())
                for (Type t = mb.GetType(); t != typeof(MonoBehaviour); t = t.BaseType)
                    foreach (var m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (m.Name != methodName) continue;
                        var ps = m.GetParameters();
                        object[] args;
                        if (ps.Length == 0) args = new object[0];
                        else if (ps.Length == 1 && hasValue && (value == null || ps[0].ParameterType.IsInstanceOfType(value))) args = new[] { value };
                        else continue;
                        try
                        {
                            var r = m.Invoke(mb, args);
                            if (r is IEnumerator e) mb.StartCoroutine(e);
                        }
                        catch (TargetInvocationException ex) { Loop.Error(ex.InnerException); }
                        // Only the first matching method on the first MonoBehaviour that has one
                        // is called here. Unity calls the method on every MonoBehaviour of the
                        // object that defines it.
                        return;
                    }
            Loop.Error("SendMessage " + methodName + " has no receiver!");
        }

        internal GameObject Clone(Transform parent)
        {
            var g = new GameObject(name, transform is RectTransform, lenient, true);
            g.tag = tag; g._active = _active; g.layer = layer;
            g.removed = new HashSet<Type>(removed);
            transform.CopyTo(g.transform);
            foreach (var c in comps.Skip(1))
            {
                var c2 = c.CloneFor(g); g.comps.Add(c2);
                if (c2 is MonoBehaviour mb) Loop.Register(mb);
            }
            if ((object)parent != null) g.transform.SetParent(parent);
            foreach (var ch in transform.children.ToList()) ch.gameObject.Clone(g.transform);
            return g;
        }

        internal override void DestroyNow()
        {
            if (destroyed) return;
            destroyed = true;
            foreach (var ch in transform.children.ToList()) ch.go.DestroyNow();
            foreach (var c in comps) c.destroyed = true;
            Loop.scene.Remove(this);
            var p = transform.parent;
            if ((object)p != null) { p.children.Remove(transform); if (p.go.lenient) p.gone.Add(name); }
        }
    }

    public class Component : Object
    {
        internal GameObject go;
        public GameObject gameObject { get { go.transform.Touch(); return go; } }
        public Transform transform { get { return go.transform; } }
        public override string name { get { return go.name; } set { go.name = value; } }
        public string tag { get { return go.tag; } set { go.tag = value; } }
        internal override bool Alive { get { return !destroyed && go.Alive; } }
        public T GetComponent<T>() { return go.GetComponent<T>(); }
        public Component GetComponent(Type type) { return go.GetComponent(type); }
        public bool TryGetComponent<T>(out T component) { return go.TryGetComponent(out component); }
        public void SendMessage(string methodName) { go.SendMessage(methodName); }
        public void SendMessage(string methodName, object value) { go.SendMessage(methodName, value); }
        internal virtual void Added() { }
        internal virtual Component CloneFor(GameObject g) { var c = (Component)MemberwiseClone(); c.go = g; return c; }
        internal override void DestroyNow()
        {
            if (this is Transform || destroyed) return;
            destroyed = true; go.comps.Remove(this);
            if (go.lenient) go.removed.Add(GetType());
        }
    }

    public class Transform : Component, IEnumerable
    {
        internal Transform _parent;
        internal List<Transform> children = new List<Transform>();
        internal Dictionary<string, Transform> ghosts = new Dictionary<string, Transform>();
        internal HashSet<string> gone = new HashSet<string>();
        Vector3 _pos, _scale = Vector3.one; Quaternion _rot = Quaternion.identity;
        public Vector3 localPosition { get { return _pos; } set { Touch(); _pos = value; } }
        public Vector3 localScale { get { return _scale; } set { Touch(); _scale = value; } }
        public Quaternion localRotation { get { return _rot; } set { Touch(); _rot = value; } }
        public Transform parent { get { return _parent; } set { SetParent(value); } }
        public int childCount { get { Touch(); return children.Count; } }
        public Transform GetChild(int index) { Touch(); return children[index]; }
        public IEnumerator GetEnumerator() { return children.ToList().GetEnumerator(); }

        public void SetParent(Transform p) { SetParent(p, true); }
        /// <summary>
        /// The worldPositionStays argument is ignored here: local position, rotation and scale stay
        /// as they were, unlike Unity, which adjusts them when the argument is true so that the
        /// world placement stays the same.
        /// </summary>
        public void SetParent(Transform p, bool worldPositionStays)
        {
            Touch();
            if ((object)p != null) p.Touch();
            if ((object)_parent != null) _parent.children.Remove(this);
            _parent = p;
            if ((object)p != null) p.children.Add(this);
        }

        // By name or "a/b" path among the children, whatever their active state. On a placeholder
        // (lenient) object a missing child is invented; it becomes real on first use, so a mere test
        // such as `if (t.Find("x"))` or `while (t.Find("x"))` sees nothing.
        public Transform Find(string path)
        {
            Touch();
            Transform t = this;
            foreach (string part in path.Split('/'))
            {
                Transform next = t.children.FirstOrDefault(c => c.go.name == part);
                if ((object)next == null && !t.ghosts.TryGetValue(part, out next))
                {
                    if (!t.go.lenient || t.gone.Contains(part)) return null;
                    var g = new GameObject(part, true, true, false) { ghost = true };
                    next = g.transform; next._parent = t; t.ghosts[part] = next;
                }
                t = next;
            }
            return t;
        }

        // Makes an invented child real: attached to its parent, in the scene when the parent is.
        internal void Touch()
        {
            if ((object)go == null || !go.ghost) return;
            go.ghost = false;
            _parent.Touch();
            _parent.ghosts.Remove(go.name);
            _parent.children.Add(this);
            if (_parent.go.inScene) { go.inScene = true; Loop.scene.Add(go); }
        }

        internal virtual void CopyTo(Transform t)
        {
            t._pos = _pos; t._scale = _scale; t._rot = _rot;
            t.gone = new HashSet<string>(gone);
        }
    }

    public class RectTransform : Transform
    {
        /// <summary>
        /// A new RectTransform starts at a size of 800 by 200 here, unlike Unity, where the default
        /// sizeDelta is 100 by 100.
        /// </summary>
        Vector2 _anch, _min, _max, _size = new Vector2(800, 200);
        public Vector2 anchoredPosition { get { return _anch; } set { Touch(); _anch = value; } }
        public Vector2 offsetMin { get { return _min; } set { Touch(); _min = value; } }
        public Vector2 offsetMax { get { return _max; } set { Touch(); _max = value; } }
        public Vector2 sizeDelta { get { return _size; } set { Touch(); _size = value; } }
        /// <summary>
        /// The rect is derived only from sizeDelta, centred on the origin, as if the pivot were at
        /// the middle and the anchors were together. Unity also takes the pivot and the anchor
        /// spread into account.
        /// </summary>
        public Rect rect { get { return new Rect(-_size.x / 2, -_size.y / 2, _size.x, _size.y); } }
        internal override void CopyTo(Transform t)
        {
            base.CopyTo(t);
            var r = (RectTransform)t; r._anch = _anch; r._min = _min; r._max = _max; r._size = _size;
        }
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool started;
        public Coroutine StartCoroutine(IEnumerator routine) { return Loop.StartCoroutine(this, routine); }
        public static void print(object message) { Debug.Log(message); }
    }

    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal object wait;
        internal double until;
        internal int resumeFrame;
        internal double born;
        internal bool done;
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public void Reset() { }
    }

    public class AsyncOperation : YieldInstruction
    {
        internal Func<bool> check;
        public bool isDone { get { return check(); } }
    }

    public static class Time
    {
        public static float deltaTime { get { return Loop.Step; } }
        public static float time { get { return (float)Loop.time; } }
    }

    public static class Debug
    {
        public static void Log(object message) { Loop.Log(message == null ? "Null" : message.ToString()); }
    }

    public class TextAsset : Object
    {
        string _text;
        public TextAsset() : this("") { }
        public TextAsset(string text) { _text = text; }
        public string text { get { return _text; } }
    }

    public static class Resources
    {
        internal static Dictionary<string, Object> cache = new Dictionary<string, Object>();

        // A TextAsset is read from <ResourcesDir>/<path>.txt (null when missing); anything else is a
        // blank placeholder of the asked type, the same object for the same path and type.
        public static Object Load(string path, Type systemTypeInstance)
        {
            string key = systemTypeInstance.Name + ":" + path;
            Object o;
            if (cache.TryGetValue(key, out o)) return o;
            if (systemTypeInstance == typeof(TextAsset))
            {
                string file = Path.Combine(Loop.ResourcesDir, path + ".txt");
                o = File.Exists(file) ? new TextAsset(File.ReadAllText(file)) { name = Path.GetFileName(path) } : null;
            }
            else o = Placeholder(Path.GetFileName(path), systemTypeInstance);
            if (o != null) cache[key] = o;
            return o;
        }
        /// <summary>
        /// Nothing is unloaded here and the operation reports done at once, unlike Unity, which
        /// frees unreferenced assets before isDone turns true.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation { check = () => true }; }

        // Children a prefab holds hidden: check marks the game reads with .active before it ever sets them.
        static readonly Dictionary<string, string[]> hidden = new Dictionary<string, string[]> {
            { "ui_recokeep", new[] { "ui_mainbt1/Image", "ui_mainbt2/Image", "ui_mainbt3/Image" } },
        };

        internal static Object Placeholder(string name, Type type)
        {
            if (type == typeof(GameObject) || type == typeof(Object))
            {
                var g = new GameObject(name, true, true, false);
                string[] paths;
                if (hidden.TryGetValue(name, out paths)) foreach (string p in paths) g.transform.Find(p).gameObject.SetActive(false);
                return g;
            }
            if (!typeof(Object).IsAssignableFrom(type) || type.IsAbstract || typeof(Component).IsAssignableFrom(type)) return null;
            var o = (Object)Activator.CreateInstance(type, true);
            o.name = name;
            return o;
        }
    }

    public class AssetBundle : Object
    {
        static List<AssetBundle> open = new List<AssetBundle>();
        // A bundle is a file on disk; its assets are placeholders (a TextAsset comes back empty).
        public static AssetBundle LoadFromFile(string path)
        {
            if (!File.Exists(path)) return null;
            var b = new AssetBundle { name = Path.GetFileName(path) };
            open.Add(b);
            return b;
        }
        public Object LoadAsset(string name, Type type)
        {
            if (type == typeof(TextAsset)) return new TextAsset("") { name = name };
            return Resources.Placeholder(name, type);
        }
        /// <summary>
        /// The unloadAllLoadedObjects argument is ignored and only the bundle is forgotten, unlike
        /// Unity, where true also destroys the objects loaded from the bundle.
        /// </summary>
        public void Unload(bool unloadAllLoadedObjects) { open.Remove(this); }
        /// <summary>
        /// As with Unload, the argument is ignored and objects already loaded from the bundles
        /// stay.
        /// </summary>
        public static void UnloadAllAssetBundles(bool unloadAllObjects) { open.Clear(); }
    }
}
