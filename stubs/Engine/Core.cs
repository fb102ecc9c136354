// Stand-in for Unity's engine core (UnityEngine): objects and the null rule, game objects, components, hierarchy, prefabs, Instantiate/Destroy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine.Events;

namespace UnityEngine
{
    public class Object
    {
        static int lastId;
        readonly int id = ++lastId;
        string objName = string.Empty;
        internal bool destroyed;

        public virtual string name { get => objName; set => objName = value; }
        public int GetInstanceID() => id;

        // The engine null rule: a destroyed object compares equal to null and tests false.
        static bool IsNull(Object o) => (object)o == null || o.destroyed;
        public static implicit operator bool(Object o) => !IsNull(o);
        public static bool operator ==(Object a, Object b)
        {
            if ((object)a == null) return IsNull(b);
            if ((object)b == null) return IsNull(a);
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other) => other is Object o ? this == o : other == null && IsNull(this);
        public override int GetHashCode() => id;
        public override string ToString() => name + " (" + GetType().FullName + ")";

        public static T Instantiate<T>(T original) where T : Object
            => (T)Cloner.Instantiate(original, null, false, default, default, true);
        public static T Instantiate<T>(T original, Transform parent) where T : Object
            => (T)Cloner.Instantiate(original, parent, false, default, default, false);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
            => (T)Cloner.Instantiate(original, null, true, position, rotation, true);

        // Immediate: OnDisable/OnDestroy run now and the object tests false from here on.
        public static void Destroy(Object obj)
        {
            if (IsNull(obj)) return;
            // Unity defers Destroy to the end of the frame and refuses to destroy a Transform on
            // its own; here a Transform is torn down and detached like any other component, and a
            // ScriptableObject, being neither a GameObject nor a Component, is left as it was and
            // still tests true.
            if (obj is GameObject go) go.DestroyTree();
            else if (obj is Component c) c.DestroyComponent();
        }
        public static void DestroyImmediate(Object obj) => Destroy(obj);

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            // Any object in a hierarchy marks its whole tree through the root here, while Unity
            // only accepts a root GameObject or a component on one and logs a warning for a child.
            if (go) go.transform.root.gameObject.keepOnLoad = true;
        }

        // Live objects in the scene (active in hierarchy), plus created ScriptableObjects.
        public static T[] FindObjectsOfType<T>() where T : Object
        {
            var found = new List<T>();
            foreach (Object o in EngineLoop.LiveObjects(typeof(T))) found.Add((T)o);
            return found.ToArray();
        }
        public static T FindObjectOfType<T>() where T : Object
        {
            var all = EngineLoop.LiveObjects(typeof(T));
            return all.Count > 0 ? (T)all[0] : null;
        }

        internal void MarkDestroyed() { destroyed = true; }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal Transform tf;
        bool activeSelfFlag = true;
        internal bool isPrefab, keepOnLoad;

        public GameObject(string name) : this(name, false) { }
        public GameObject(string name, params Type[] components) : this(name, Array.Exists(components ?? Type.EmptyTypes, t => typeof(RectTransform).IsAssignableFrom(t)))
        {
            foreach (Type t in components ?? Type.EmptyTypes)
                if (!typeof(Transform).IsAssignableFrom(t)) AddComponent(t);
        }
        internal GameObject(string name, bool rect)
        {
            this.name = name;
            tf = rect ? new RectTransform() : new Transform();
            Attach(tf);
            EngineLoop.objects.Add(this);
        }

        public Transform transform => tf;
        public bool activeSelf => activeSelfFlag;
        public bool activeInHierarchy => !destroyed && activeSelfFlag && (tf.parentTf == null || tf.parentTf.go.activeInHierarchy);

        // In the scene unless it or an ancestor was marked as a prefab.
        internal bool inScene
        {
            get
            {
                if (destroyed) return false;
                for (Transform t = tf; t != null; t = t.parentTf) if (t.go.isPrefab) return false;
                return true;
            }
        }
        internal bool live => inScene && activeInHierarchy;

        public void SetActive(bool value)
        {
            if (activeSelfFlag == value || destroyed) return;
            var before = Activation.Snapshot(this);
            activeSelfFlag = value;
            Activation.Apply(before);
        }

        // Stand-in only: the object and its children leave the scene (no messages, not found) and serve as a prefab.
        public GameObject MarkAsPrefab()
        {
            var before = Activation.Snapshot(this);
            isPrefab = true;
            Activation.Apply(before);
            return this;
        }

        internal void Attach(Component c)
        {
            c.go = this;
            components.Add(c);
        }
        internal void SetActiveSilently(bool value) { activeSelfFlag = value; }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type componentType)
        {
            if (destroyed) throw new InvalidOperationException("AddComponent on a destroyed GameObject '" + name + "'.");
            var c = (Component)Activator.CreateInstance(componentType, true);
            Attach(c);
            if (c is MonoBehaviour mb && live)
            {
                mb.awoken = true;
                Messages.Send(mb, "Awake");
                if (!mb.destroyed && mb.enabledFlag && live) Messages.Send(mb, "OnEnable");
            }
            return c;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in components) if (c is T t && !c.destroyed) return t;
            return default;
        }
        public Component GetComponent(Type type)
        {
            if (type == null) return null;
            foreach (Component c in components) if (type.IsInstanceOfType(c) && !c.destroyed) return c;
            return null;
        }
        public T[] GetComponents<T>()
        {
            var found = new List<T>();
            foreach (Component c in components) if (c is T t && !c.destroyed) found.Add(t);
            return found.ToArray();
        }
        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            foreach (T t in Descend<T>(includeInactive)) return t;
            return default;
        }
        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var found = new List<T>();
            foreach (T t in Descend<T>(includeInactive)) found.Add(t);
            return found.ToArray();
        }
        public T GetComponentInParent<T>(bool includeInactive = false)
        {
            for (Transform t = tf; t != null; t = t.parentTf)
            {
                if (!includeInactive && !t.go.activeInHierarchy) continue;
                T c = t.go.GetComponent<T>();
                if (c != null) return c;
            }
            return default;
        }

        // Self first, then depth-first through the children; inactive objects only when asked.
        IEnumerable<T> Descend<T>(bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) yield break;
            foreach (Component c in components.ToArray()) if (c is T t && !c.destroyed) yield return t;
            foreach (Transform child in tf.children.ToArray())
                foreach (T t in child.go.Descend<T>(includeInactive)) yield return t;
        }

        internal void CollectTree(List<GameObject> into)
        {
            into.Add(this);
            foreach (Transform child in tf.children) child.go.CollectTree(into);
        }

        internal void DestroyTree()
        {
            var tree = new List<GameObject>();
            CollectTree(tree);
            foreach (GameObject g in tree)
            {
                bool wasLive = g.live;
                foreach (Component c in g.components.ToArray()) c.Teardown(wasLive);
            }
            if (tf.parentTf != null) tf.parentTf.children.Remove(tf);
            foreach (GameObject g in tree)
            {
                foreach (Component c in g.components) c.MarkDestroyed();
                g.MarkDestroyed();
                EngineLoop.objects.Remove(g);
            }
        }
    }

    public class Component : Object
    {
        internal GameObject go;

        public GameObject gameObject => go;
        public Transform transform => go?.tf;
        /// <summary>
        /// Only the getter is overridden, so setting a component's name writes the base field and
        /// leaves the GameObject's name unchanged; in Unity, setting a component's name renames its
        /// GameObject.
        /// </summary>
        public override string name => go != null ? go.name : base.name;

        public T GetComponent<T>() => go.GetComponent<T>();
        public Component GetComponent(Type type) => go.GetComponent(type);
        public T[] GetComponents<T>() => go.GetComponents<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => go.GetComponentInChildren<T>(includeInactive);
        public T GetComponentInChildren<T>() => go.GetComponentInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => go.GetComponentsInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>() => go.GetComponentsInChildren<T>(false);
        public T GetComponentInParent<T>() => go.GetComponentInParent<T>(false);

        // Hooks for the engine's own components.
        internal virtual void AfterClone() { }
        internal virtual void OnEngineDestroy() { }

        // OnDisable/OnDestroy and engine clean-up, without marking or detaching.
        internal void Teardown(bool wasLive)
        {
            if (this is MonoBehaviour mb)
            {
                if (mb.awoken && mb.enabledFlag && wasLive) Messages.Send(mb, "OnDisable");
                if (mb.awoken) Messages.Send(mb, "OnDestroy");
                EngineLoop.StopCoroutines(mb);
            }
            OnEngineDestroy();
        }

        internal void DestroyComponent()
        {
            Teardown(go != null && go.live);
            MarkDestroyed();
            go?.components.Remove(this);
        }
    }

    public class Behaviour : Component
    {
        internal bool enabledFlag = true;

        public bool enabled
        {
            get => enabledFlag;
            set
            {
                if (enabledFlag == value) return;
                enabledFlag = value;
                if (this is MonoBehaviour mb && mb.awoken && !destroyed && go != null && go.live)
                    Messages.Send(mb, value ? "OnEnable" : "OnDisable");
            }
        }
        public bool isActiveAndEnabled => !destroyed && enabledFlag && go != null && go.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) throw new ArgumentNullException(nameof(routine));
            if (destroyed || go == null || !go.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
                return null;
            }
            var co = new Coroutine(this, routine);
            EngineLoop.coroutines.Add(co);
            co.Advance();
            if (co.done) EngineLoop.coroutines.Remove(co);
            return co;
        }
    }

    public class Transform : Component
    {
        internal Transform parentTf;
        internal readonly List<Transform> children = new List<Transform>();
        Vector3 localPos = Vector3.zero;
        Quaternion localRot = Quaternion.identity;
        Vector3 localScl = Vector3.one;

        public Transform parent => parentTf;
        public Transform root { get { Transform t = this; while (t.parentTf != null) t = t.parentTf; return t; } }

        public void SetParent(Transform p) => SetParent(p, true);
        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (p == parentTf) return;
            if (p != null && (p == this || p.IsChildOf(this)))
            {
                Debug.LogError("SetParent: '" + name + "' can't become a child of itself or of its own child.");
                return;
            }
            Vector3 pos = position, scale = lossyScale;
            Quaternion rot = rotation;
            var before = Activation.Snapshot(go);
            parentTf?.children.Remove(this);
            parentTf = p;
            p?.children.Add(this);
            if (worldPositionStays)
            {
                position = pos;
                rotation = rot;
                Vector3 ps = p != null ? p.lossyScale : Vector3.one;
                localScl = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
            }
            Activation.Apply(before);
        }
        static float Div(float a, float b) => b == 0f ? a : a / b;

        public bool IsChildOf(Transform p)
        {
            for (Transform t = this; t != null; t = t.parentTf) if (t == p) return true;
            return false;
        }

        // Path of child names separated by '/', each step among the direct children.
        public Transform Find(string path)
        {
            if (path == null) throw new ArgumentNullException(nameof(path));
            Transform at = this;
            foreach (string part in path.Split('/'))
            {
                if (part.Length == 0) continue;
                Transform next = null;
                foreach (Transform c in at.children) if (c.go.name == part) { next = c; break; }
                if (next == null) return null;
                at = next;
            }
            return at;
        }

        public Vector3 localPosition { get => localPos; set => localPos = value; }
        public Vector3 localScale { get => localScl; set => localScl = value; }

        public Vector3 position
        {
            get => parentTf == null ? localPos : parentTf.TransformPoint(localPos);
            set => localPos = parentTf == null ? value : parentTf.InverseTransformPoint(value);
        }
        public Quaternion rotation
        {
            get => parentTf == null ? localRot : parentTf.rotation * localRot;
            set => localRot = parentTf == null ? value : Quaternion.Inverse(parentTf.rotation) * value;
        }
        public Vector3 lossyScale => parentTf == null ? localScl : Vector3.Scale(parentTf.lossyScale, localScl);

        public Vector3 forward => rotation * Vector3.forward;

        public Vector3 TransformPoint(Vector3 p) => position + rotation * Vector3.Scale(lossyScale, p);
        public Vector3 InverseTransformPoint(Vector3 p)
        {
            Vector3 local = Quaternion.Inverse(rotation) * (p - position);
            Vector3 s = lossyScale;
            return new Vector3(Div(local.x, s.x), Div(local.y, s.y), Div(local.z, s.z));
        }

        internal virtual void CopyLocal(Transform from)
        {
            localPos = from.localPos;
            localRot = from.localRot;
            localScl = from.localScl;
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);

        // The rectangle in its own local space: stretched with the parent's rect between the anchors, around the pivot.
        public Rect rect
        {
            get
            {
                Vector2 size = sizeDelta;
                if (parentTf is RectTransform p)
                {
                    Vector2 ps = p.rect.size;
                    size += new Vector2(ps.x * (anchorMax.x - anchorMin.x), ps.y * (anchorMax.y - anchorMin.y));
                }
                return new Rect(-pivot.x * size.x, -pivot.y * size.y, size.x, size.y);
            }
        }

        // Position of the pivot relative to the anchors' reference point in the parent's rect.
        public Vector2 anchoredPosition
        {
            // Only a setter is given here, so the value can't be read back; Unity's
            // anchoredPosition can also be read.
            set
            {
                Vector2 p = AnchorReference() + value;
                localPosition = new Vector3(p.x, p.y, localPosition.z);
            }
        }

        Vector2 AnchorReference()
        {
            if (!(parentTf is RectTransform p)) return Vector2.zero;
            Rect pr = p.rect;
            float ax = anchorMin.x + (anchorMax.x - anchorMin.x) * pivot.x;
            float ay = anchorMin.y + (anchorMax.y - anchorMin.y) * pivot.y;
            return new Vector2(pr.x + pr.width * ax, pr.y + pr.height * ay);
        }

        internal override void CopyLocal(Transform from)
        {
            base.CopyLocal(from);
            if (from is RectTransform r)
            {
                anchorMin = r.anchorMin;
                anchorMax = r.anchorMax;
                pivot = r.pivot;
                sizeDelta = r.sizeDelta;
            }
        }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            EngineLoop.assets.Add(so);
            Messages.Send(so, "Awake");
            Messages.Send(so, "OnEnable");
            return so;
        }
    }

    // Message methods (Awake, Start, Update, ...) found by name on the script's own classes, public or not.
    internal static class Messages
    {
        static readonly Dictionary<(Type, string), MethodInfo> cache = new Dictionary<(Type, string), MethodInfo>();

        internal static MethodInfo Find(Type type, string message)
        {
            if (cache.TryGetValue((type, message), out MethodInfo found)) return found;
            found = null;
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject) && t != typeof(object); t = t.BaseType)
            {
                MethodInfo m = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly,
                    null, Type.EmptyTypes, null);
                if (m != null && !m.IsAbstract) { found = m; break; }
            }
            cache[(type, message)] = found;
            return found;
        }

        // Runs the message if the script has it; an exception is logged, as the engine does, and not passed on.
        internal static object Send(Object target, string message)
        {
            MethodInfo m = Find(target.GetType(), message);
            if (m == null) return null;
            try { return m.Invoke(target, null); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); return null; }
        }
    }

    // Awake/OnEnable/OnDisable when objects enter or leave the live scene (activation, parenting, prefab marking).
    internal static class Activation
    {
        internal static List<(GameObject, bool)> Snapshot(GameObject root)
        {
            var tree = new List<GameObject>();
            root.CollectTree(tree);
            var list = new List<(GameObject, bool)>();
            foreach (GameObject g in tree) list.Add((g, g.live));
            return list;
        }

        internal static void Apply(List<(GameObject, bool)> before)
        {
            foreach ((GameObject g, bool wasLive) in before)
            {
                bool isLive = g.live;
                if (isLive == wasLive) continue;
                foreach (Component c in g.components.ToArray())
                {
                    if (!(c is MonoBehaviour mb) || mb.destroyed) continue;
                    if (isLive)
                    {
                        if (!g.live) break;
                        if (!mb.awoken) { mb.awoken = true; Messages.Send(mb, "Awake"); }
                        if (!mb.destroyed && mb.enabledFlag && g.live) Messages.Send(mb, "OnEnable");
                    }
                    else
                    {
                        if (mb.awoken && mb.enabledFlag) Messages.Send(mb, "OnDisable");
                        EngineLoop.StopCoroutines(mb);
                    }
                }
            }
        }
    }

    // Instantiate: copies a hierarchy, remapping references inside the copy to the copy.
    internal static class Cloner
    {
        internal static Object Instantiate(Object original, Transform parent, bool posed, Vector3 position, Quaternion rotation, bool worldSpace)
        {
            if (!original) throw new ArgumentException("The Object you want to instantiate is null.");
            var map = new Dictionary<Object, Object>();
            // Only a GameObject can be cloned in this stub: a component or ScriptableObject passed
            // in fails this cast with InvalidCastException, whereas Unity clones a component's
            // whole GameObject and returns the copy's matching component, and clones a
            // ScriptableObject on its own.
            var source = (GameObject)original;
            var pairs = new List<(GameObject, GameObject)>();
            GameObject copy = CreateCopy(source, map, pairs);
            copy.name = source.name + "(Clone)";
            foreach ((GameObject from, GameObject to) in pairs)
                for (int i = 1; i < from.components.Count; i++) CopyComponent(from.components[i], to.components[i], map);
            foreach (var (_, to) in pairs)
                foreach (Component c in to.components) c.AfterClone();

            // Place the root, then let the copies wake up if they are in the live scene.
            var before = Activation.Snapshot(copy);
            for (int i = 0; i < before.Count; i++) before[i] = (before[i].Item1, false);
            Transform t = copy.transform;
            if (parent != null) { t.parentTf = parent; parent.children.Add(t); }
            if (posed) { t.position = position; t.rotation = rotation; }
            else if (parent == null || worldSpace) { t.position = source.transform.position; t.rotation = source.transform.rotation; }
            Activation.Apply(before);
            return copy;
        }

        static GameObject CreateCopy(GameObject from, Dictionary<Object, Object> map, List<(GameObject, GameObject)> pairs)
        {
            var to = new GameObject(from.name, from.transform is RectTransform);
            to.SetActiveSilently(from.activeSelf);
            to.transform.CopyLocal(from.transform);
            map[from] = to;
            map[from.transform] = to.transform;
            for (int i = 1; i < from.components.Count; i++)
            {
                Component c = (Component)Activator.CreateInstance(from.components[i].GetType(), true);
                to.Attach(c);
                map[from.components[i]] = c;
            }
            pairs.Add((from, to));
            foreach (Transform child in from.transform.children)
            {
                GameObject childCopy = CreateCopy(child.gameObject, map, pairs);
                childCopy.transform.parentTf = to.transform;
                to.transform.children.Add(childCopy.transform);
            }
            return to;
        }

        static void CopyComponent(Component from, Component to, Dictionary<Object, Object> map)
        {
            if (from is Behaviour b) ((Behaviour)to).enabledFlag = b.enabledFlag;
            CopyFields(from, to, map);
        }

        // Every instance field declared below the engine's base classes, public or private.
        static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
        {
            // Every declared field is copied here, private ones included; Unity copies only
            // serialized fields (public or marked SerializeField, of serializable types), so the
            // others start at their defaults in a Unity clone.
            for (Type t = from.GetType(); !IsEngineBase(t); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    f.SetValue(to, CopyValue(f.GetValue(from), map));
        }

        static bool IsEngineBase(Type t) => t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour);

        internal static object CopyValue(object value, Dictionary<Object, Object> map)
        {
            switch (value)
            {
                case null: return null;
                case Object o: return map.TryGetValue(o, out Object mapped) ? mapped : o;
                case UnityEventBase e: return e.CloneFor(map);
                case Array a when a.Rank == 1:
                {
                    Array copy = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                    for (int i = 0; i < a.Length; i++) copy.SetValue(CopyValue(a.GetValue(i), map), i);
                    return copy;
                }
            }
            Type type = value.GetType();
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var copy = (IList)Activator.CreateInstance(type);
                foreach (object item in (IList)value) copy.Add(CopyValue(item, map));
                return copy;
            }
            // Any other reference value, such as an instance of a plain class, is handed back as
            // it is and so is shared by original and copy; Unity's serializer gives each clone its
            // own instance of a serializable class.
            return value;
        }

        // A listener bound to an object of the copied hierarchy (directly, or captured by a lambda) is re-bound to its copy.
        internal static Delegate Remap(Delegate d, Dictionary<Object, Object> map)
        {
            object target = d.Target, newTarget = target;
            if (target is Object o && map.TryGetValue(o, out Object mapped)) newTarget = mapped;
            else if (target != null && target.GetType().IsDefined(typeof(CompilerGeneratedAttribute), false)) newTarget = RemapClosure(target, map);
            return ReferenceEquals(newTarget, target) ? d : Delegate.CreateDelegate(d.GetType(), newTarget, d.Method);
        }

        static readonly MethodInfo memberwiseClone = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);

        static object RemapClosure(object closure, Dictionary<Object, Object> map)
        {
            FieldInfo[] fields = closure.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (!Array.Exists(fields, f => f.GetValue(closure) is Object o && map.ContainsKey(o))) return closure;
            object copy = memberwiseClone.Invoke(closure, null);
            foreach (FieldInfo f in fields)
                if (f.GetValue(closure) is Object o && map.TryGetValue(o, out Object mapped)) f.SetValue(copy, mapped);
            return copy;
        }
    }
}
