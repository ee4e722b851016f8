// Stand-in for the Unity engine: Object with fake null, the GameObject tree, components, Instantiate and Destroy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;
        internal string objName = "";

        public string name
        {
            get { return this is Component c && c.go is not null ? c.go.objName : objName; }
            set
            {
                if (this is Component c && c.go is not null) c.go.objName = value;
                else objName = value;
            }
        }

        public static implicit operator bool(Object o)
        {
            return o is not null && !o.destroyed;
        }

        public static bool operator ==(Object a, Object b)
        {
            bool an = a is null, bn = b is null;
            if (an && bn) return true;
            if (bn) return a.destroyed;
            if (an) return b.destroyed;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public override bool Equals(object other)
        {
            if (other is not null && other is not Object) return false;
            return this == (Object)other;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public override string ToString()
        {
            return name + " (" + GetType().FullName + ")";
        }

        // A copy of a non-scene object (an asset such as a texture or an animator controller).
        internal Object CloneAsset()
        {
            Object o = (Object)MemberwiseClone();
            o.destroyed = false;
            return o;
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            return Instantiate(original, null, false);
        }

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            return Instantiate(original, parent, false);
        }

        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
        {
            if (original is null) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject srcGo = original as GameObject ?? (original as Component)?.go;
            if (srcGo is null)
            {
                Object a = original.CloneAsset();
                a.objName = original.objName + "(Clone)";
                return (T)a;
            }
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            GameObject clone = Cloner.CloneTree(srcGo, map);
            Cloner.RemapFields(map);
            clone.objName = srcGo.objName + "(Clone)";
            clone.tf.SetParentInternal(parent, worldPositionStays, false);
            if (clone.activeInHierarchy) GameObject.ActivateTree(clone);
            return (T)map[original];
        }

        public static void Destroy(Object obj)
        {
            if (obj is null || obj.destroyed) return;
            FrameRunner.pendingDestroy.Add(obj);
        }

        public static void DestroyImmediate(Object obj)
        {
            if (obj is null || obj.destroyed) return;
            DestroyNow(obj);
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj.destroyed) return;
            if (obj is GameObject go)
            {
                var list = new List<GameObject>();
                GameObject.Collect(go, list, true);
                foreach (GameObject g in list)
                {
                    foreach (Component c in g.components.ToArray())
                    {
                        if (c is MonoBehaviour mb) mb.Deactivate();
                    }
                }
                foreach (GameObject g in list)
                {
                    foreach (Component c in g.components.ToArray())
                    {
                        if (c is MonoBehaviour mb && mb.awakened) mb.Call("OnDestroy");
                    }
                }
                go.tf.Detach();
                foreach (GameObject g in list)
                {
                    g.destroyed = true;
                    foreach (Component c in g.components) c.destroyed = true;
                }
            }
            else if (obj is Component comp)
            {
                // A Transform is left in place here without any message. Unity logs an error
                // saying a Transform cannot be destroyed and that Destroy should be called on the
                // GameObject instead.
                if (comp is Transform || comp.go is null) return;
                if (comp is MonoBehaviour mb)
                {
                    mb.Deactivate();
                    if (mb.awakened) mb.Call("OnDestroy");
                }
                comp.go.components.Remove(comp);
                comp.destroyed = true;
            }
            else
            {
                obj.destroyed = true;
            }
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            foreach (GameObject root in GameObject.roots.ToArray())
            {
                var list = new List<GameObject>();
                GameObject.Collect(root, list, false);
                foreach (GameObject g in list)
                {
                    if (g is T tg) return tg;
                    foreach (Component c in g.components)
                    {
                        if (c is T t) return t;
                    }
                }
            }
            return null;
        }

        public static T[] FindObjectsOfType<T>(bool includeInactive = false) where T : Object
        {
            var result = new List<T>();
            foreach (GameObject root in GameObject.roots.ToArray())
            {
                var list = new List<GameObject>();
                GameObject.Collect(root, list, includeInactive);
                foreach (GameObject g in list)
                {
                    if (g is T tg) result.Add(tg);
                    foreach (Component c in g.components)
                    {
                        if (c is T t) result.Add(t);
                    }
                }
            }
            return result.ToArray();
        }
    }

    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> roots = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();
        internal Transform tf;
        internal bool activeFlag = true;

        public GameObject(string name) : this(name, true)
        {
        }

        public GameObject(string name, params Type[] components) : this(name, true)
        {
            foreach (Type t in components) AddComponent(t);
        }

        internal GameObject(string name, bool register, Transform transform = null)
        {
            objName = name;
            tf = transform ?? new Transform();
            tf.go = this;
            components.Add(tf);
            if (register) roots.Add(this);
        }

        public Transform transform
        {
            get { return tf; }
        }

        public GameObject gameObject
        {
            get { return this; }
        }

        public bool activeSelf
        {
            get { return activeFlag; }
        }

        public bool activeInHierarchy
        {
            get { return activeFlag && (tf.parentTf is null || tf.parentTf.go.activeInHierarchy); }
        }

        public void SetActive(bool value)
        {
            if (activeFlag == value) return;
            bool was = activeInHierarchy;
            activeFlag = value;
            ActivationChanged(was);
        }

        internal void ActivationChanged(bool was)
        {
            bool now = activeInHierarchy;
            if (was == now) return;
            if (now) ActivateTree(this);
            else DeactivateTree(this);
        }

        // Pre-order list of the subtree; with all == false only the objects active in the hierarchy.
        internal static void Collect(GameObject go, List<GameObject> list, bool all)
        {
            if (!all && !go.activeInHierarchy) return;
            list.Add(go);
            foreach (Transform child in go.tf.children.ToArray())
            {
                if (all || child.go.activeFlag) Collect(child.go, list, all);
            }
        }

        internal static void ActivateTree(GameObject root)
        {
            var list = new List<GameObject>();
            Collect(root, list, false);
            foreach (GameObject g in list)
            {
                foreach (Component c in g.components.ToArray())
                {
                    if (c is MonoBehaviour mb && !mb.destroyed && g.activeInHierarchy) mb.Activate();
                }
            }
        }

        internal static void DeactivateTree(GameObject root)
        {
            var list = new List<GameObject>();
            Collect(root, list, true);
            foreach (GameObject g in list)
            {
                foreach (Component c in g.components.ToArray())
                {
                    if (c is MonoBehaviour mb && !g.activeInHierarchy) mb.Deactivate();
                }
            }
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type type)
        {
            if (typeof(Transform).IsAssignableFrom(type))
            {
                if (type == typeof(RectTransform) && tf is not RectTransform) ReplaceTransform(new RectTransform());
                return tf;
            }
            if (type.Namespace == "UnityEngine.UI" && tf is not RectTransform) ReplaceTransform(new RectTransform());
            // Attributes on the component type, such as RequireComponent, are not read here, so no
            // required components are added. Unity adds them along with the requested component.
            var c = (Component)Activator.CreateInstance(type, true);
            c.go = this;
            components.Add(c);
            if (c is MonoBehaviour mb && activeInHierarchy) mb.Activate();
            return c;
        }

        void ReplaceTransform(RectTransform rt)
        {
            Transform old = tf;
            rt.go = this;
            rt.parentTf = old.parentTf;
            rt.children.AddRange(old.children);
            rt.localPosition = old.localPosition;
            rt.localRotation = old.localRotation;
            rt.localScale = old.localScale;
            foreach (Transform child in rt.children) child.parentTf = rt;
            if (old.parentTf is not null) old.parentTf.children[old.parentTf.children.IndexOf(old)] = rt;
            components[components.IndexOf(old)] = rt;
            tf = rt;
            old.destroyed = true;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in components)
            {
                if (c is T t) return t;
            }
            return default;
        }

        public T[] GetComponents<T>()
        {
            var result = new List<T>();
            foreach (Component c in components)
            {
                if (c is T t) result.Add(t);
            }
            return result.ToArray();
        }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            var list = new List<GameObject>();
            Collect(this, list, includeInactive);
            foreach (GameObject g in list)
            {
                T t = g.GetComponent<T>();
                if (t is not null) return t;
            }
            return default;
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var list = new List<GameObject>();
            Collect(this, list, includeInactive);
            var result = new List<T>();
            foreach (GameObject g in list) result.AddRange(g.GetComponents<T>());
            return result.ToArray();
        }

        // Finds an active object by name, or by a path from a root when the name holds '/'.
        public static GameObject Find(string name)
        {
            // Leading slashes are trimmed, so "/Name" searches every active object for Name. In
            // Unity, a leading slash limits the match to objects that have no parent.
            string path = name.TrimStart('/');
            int slash = path.IndexOf('/');
            foreach (GameObject root in roots.ToArray())
            {
                if (slash >= 0)
                {
                    if (root.objName != path.Substring(0, slash) || !root.activeInHierarchy) continue;
                    Transform t = root.tf.Find(path.Substring(slash + 1));
                    if (t is not null && t.go.activeInHierarchy) return t.go;
                    continue;
                }
                var list = new List<GameObject>();
                Collect(root, list, false);
                foreach (GameObject g in list)
                {
                    if (g.objName == path) return g;
                }
            }
            return null;
        }
    }

    public class Component : Object
    {
        internal GameObject go;

        public GameObject gameObject
        {
            get { return go; }
        }

        public Transform transform
        {
            get { return go?.tf; }
        }

        public T GetComponent<T>()
        {
            return go.GetComponent<T>();
        }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            return go.GetComponentInChildren<T>(includeInactive);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            return go.GetComponentsInChildren<T>(includeInactive);
        }
    }

    public class Transform : Component, IEnumerable
    {
        internal Transform parentTf;
        internal List<Transform> children = new List<Transform>();
        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;

        public Transform parent
        {
            get { return parentTf; }
            set { SetParent(value); }
        }

        public Transform root
        {
            get { return parentTf is null ? this : parentTf.root; }
        }

        public int childCount
        {
            get { return children.Count; }
        }

        public Transform GetChild(int index)
        {
            return children[index];
        }

        public void SetSiblingIndex(int index)
        {
            if (parentTf is null)
            {
                GameObject.roots.Remove(go);
                GameObject.roots.Insert(Math.Clamp(index, 0, GameObject.roots.Count), go);
                return;
            }
            parentTf.children.Remove(this);
            parentTf.children.Insert(Math.Clamp(index, 0, parentTf.children.Count), this);
        }

        // Finds a child by name or by a path "a/b/c" below this transform, active or not.
        public Transform Find(string n)
        {
            Transform t = this;
            foreach (string part in n.Split('/'))
            {
                Transform next = null;
                foreach (Transform c in t.children)
                {
                    if (c.go.objName == part)
                    {
                        next = c;
                        break;
                    }
                }
                if (next is null) return null;
                t = next;
            }
            return t;
        }

        public IEnumerator GetEnumerator()
        {
            return children.ToArray().GetEnumerator();
        }

        public void SetParent(Transform p)
        {
            SetParentInternal(p, true, true);
        }

        public void SetParent(Transform p, bool worldPositionStays)
        {
            SetParentInternal(p, worldPositionStays, true);
        }

        internal void SetParentInternal(Transform p, bool worldPositionStays, bool notify)
        {
            bool was = go.activeInHierarchy;
            Vector3 wp = position;
            Quaternion wr = rotation;
            Detach();
            parentTf = p;
            if (p is null) GameObject.roots.Add(go);
            else p.children.Add(this);
            if (worldPositionStays)
            {
                position = wp;
                rotation = wr;
            }
            if (notify) go.ActivationChanged(was);
        }

        internal void Detach()
        {
            if (parentTf is null) GameObject.roots.Remove(go);
            else parentTf.children.Remove(this);
            parentTf = null;
        }

        public Vector3 lossyScale
        {
            get { return parentTf is null ? localScale : Vector3.Scale(parentTf.lossyScale, localScale); }
        }

        public Vector3 position
        {
            get { return parentTf is null ? localPosition : parentTf.TransformPoint(localPosition); }
            set { localPosition = parentTf is null ? value : parentTf.InverseTransformPoint(value); }
        }

        public Quaternion rotation
        {
            get { return parentTf is null ? localRotation : parentTf.rotation * localRotation; }
            set { localRotation = parentTf is null ? value : Quaternion.Inverse(parentTf.rotation) * value; }
        }

        public Vector3 eulerAngles
        {
            get { return rotation.eulerAngles; }
            set { rotation = Quaternion.Euler(value); }
        }

        public Vector3 localEulerAngles
        {
            get { return localRotation.eulerAngles; }
            set { localRotation = Quaternion.Euler(value); }
        }

        public Vector3 forward
        {
            get { return rotation * Vector3.forward; }
        }

        public Vector3 right
        {
            get { return rotation * Vector3.right; }
        }

        public Vector3 TransformPoint(Vector3 p)
        {
            return position + rotation * Vector3.Scale(lossyScale, p);
        }

        public Vector3 InverseTransformPoint(Vector3 p)
        {
            Vector3 s = lossyScale;
            Vector3 v = Quaternion.Inverse(rotation) * (p - position);
            return new Vector3(s.x == 0 ? 0 : v.x / s.x, s.y == 0 ? 0 : v.y / s.y, s.z == 0 ? 0 : v.z / s.z);
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 sizeDelta;
    }

    public class Behaviour : Component
    {
        internal bool enabledFlag = true;

        public bool enabled
        {
            get { return enabledFlag; }
            set
            {
                if (enabledFlag == value) return;
                enabledFlag = value;
                if (this is MonoBehaviour mb && go is not null && go.activeInHierarchy)
                {
                    if (value) mb.Activate();
                    else mb.DisableOnly();
                }
            }
        }

        public bool isActiveAndEnabled
        {
            get { return enabledFlag && go is not null && go.activeInHierarchy; }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        internal bool awakened, started, onEnableCalled;

        internal MethodInfo Find(string method, Type arg)
        {
            Type type = GetType();
            if (methods.TryGetValue((type, method), out MethodInfo found)) return found;
            Type[] args = arg is null ? Type.EmptyTypes : new[] { arg };
            for (Type t = type; t is not null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                found = t.GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, args, null);
                if (found is not null) break;
            }
            methods[(type, method)] = found;
            return found;
        }

        // Calls a Unity message method by name, as the engine does; an exception is shown and the frame goes on.
        internal void Call(string method, object arg = null, Type argType = null)
        {
            MethodInfo m = Find(method, argType);
            if (m is null) return;
            try
            {
                m.Invoke(this, argType is null ? null : new[] { arg });
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
            }
        }

        internal void Activate()
        {
            if (!awakened)
            {
                awakened = true;
                Call("Awake");
            }
            if (enabledFlag && !onEnableCalled && !destroyed && go.activeInHierarchy)
            {
                onEnableCalled = true;
                Call("OnEnable");
            }
        }

        internal void DisableOnly()
        {
            if (!onEnableCalled) return;
            onEnableCalled = false;
            Call("OnDisable");
        }

        internal void Deactivate()
        {
            DisableOnly();
            StopAllCoroutines();
        }

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine is null) return null;
            if (go is null || !go.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            var co = new Coroutine(this, routine);
            FrameRunner.coroutines.Add(co);
            co.Step();
            return co;
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine is not null && ReferenceEquals(routine.owner, this)) routine.done = true;
        }

        public void StopCoroutine(IEnumerator routine)
        {
            foreach (Coroutine co in FrameRunner.coroutines)
            {
                if (ReferenceEquals(co.owner, this) && ReferenceEquals(co.root, routine)) co.done = true;
            }
        }

        public void StopAllCoroutines()
        {
            foreach (Coroutine co in FrameRunner.coroutines)
            {
                if (ReferenceEquals(co.owner, this)) co.done = true;
            }
        }
    }

    // Deep copy of a GameObject subtree whose references into the source tree are pointed at the copy.
    static class Cloner
    {
        const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly MethodInfo memberwise = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);

        internal static GameObject CloneTree(GameObject src, Dictionary<object, object> map)
        {
            var tf = (Transform)memberwise.Invoke(src.tf, null);
            ResetComponent(tf);
            tf.parentTf = null;
            tf.children = new List<Transform>();
            var dst = new GameObject(src.objName, false, tf);
            dst.activeFlag = src.activeFlag;
            map[src] = dst;
            map[src.tf] = tf;
            foreach (Component c in src.components)
            {
                if (c is Transform) continue;
                var copy = (Component)memberwise.Invoke(c, null);
                ResetComponent(copy);
                copy.go = dst;
                dst.components.Add(copy);
                map[c] = copy;
            }
            foreach (Transform child in src.tf.children)
            {
                GameObject cc = CloneTree(child.go, map);
                cc.tf.parentTf = tf;
                tf.children.Add(cc.tf);
            }
            return dst;
        }

        static void ResetComponent(Component c)
        {
            c.destroyed = false;
            if (c is MonoBehaviour mb)
            {
                mb.awakened = false;
                mb.started = false;
                mb.onEnableCalled = false;
            }
        }

        internal static void RemapFields(Dictionary<object, object> map)
        {
            var done = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            foreach (object o in new List<object>(map.Values))
            {
                if (o is Component c && o is not Transform) RemapObject(c, typeof(Component), map, done);
            }
        }

        static void RemapObject(object obj, Type stop, Dictionary<object, object> map, Dictionary<object, object> done)
        {
            for (Type t = obj.GetType(); t is not null && t != stop && t != typeof(object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(Fields))
                {
                    if (f.IsInitOnly && f.FieldType.IsValueType) continue;
#pragma warning disable SYSLIB0050
                    if ((f.Attributes & FieldAttributes.NotSerialized) != 0)
#pragma warning restore SYSLIB0050
                    {
                        f.SetValue(obj, f.FieldType.IsValueType ? Activator.CreateInstance(f.FieldType) : null);
                        continue;
                    }
                    object v = f.GetValue(obj);
                    object nv = Remap(v, map, done);
                    if (!ReferenceEquals(v, nv)) f.SetValue(obj, nv);
                }
            }
        }

        static object Remap(object v, Dictionary<object, object> map, Dictionary<object, object> done)
        {
            if (v is null || v is string || v.GetType().IsValueType) return v;
            if (v is Object) return map.TryGetValue(v, out object m) ? m : v;
            if (done.TryGetValue(v, out object prior)) return prior;
            if (v is Array arr)
            {
                var copy = (Array)arr.Clone();
                done[v] = copy;
                for (int i = 0; i < copy.Length; i++) copy.SetValue(Remap(copy.GetValue(i), map, done), i);
                return copy;
            }
            Type type = v.GetType();
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(type);
                done[v] = list;
                foreach (object item in (IList)v) list.Add(Remap(item, map, done));
                return list;
            }
            if (v is Events.UnityEventBase ev)
            {
                Events.UnityEventBase copy = ev.CloneEvent(d => RemapDelegate(d, map));
                done[v] = copy;
                return copy;
            }
            // A plain object that holds no reference into the copied tree stays shared by the
            // source and the clone. Unity's Instantiate gives the clone its own copy of a
            // serialized field of a Serializable class type.
            if (v is Delegate || !PointsInto(v, map, new HashSet<object>(ReferenceEqualityComparer.Instance))) return v;
            object clone = memberwise.Invoke(v, null);
            done[v] = clone;
            RemapObject(clone, typeof(object), map, done);
            return clone;
        }

        static Delegate RemapDelegate(Delegate d, Dictionary<object, object> map)
        {
            if (d.Target is not null && map.TryGetValue(d.Target, out object target)) return Delegate.CreateDelegate(d.GetType(), target, d.Method);
            return d;
        }

        // True when a plain object (not an engine object) holds, through its fields, a reference into the copied tree.
        static bool PointsInto(object v, Dictionary<object, object> map, HashSet<object> seen)
        {
            if (v is null || v is string || v.GetType().IsValueType || v is Delegate) return false;
            if (v is Object) return map.ContainsKey(v);
            if (!seen.Add(v)) return false;
            if (v is IList list && (v is Array || v.GetType().IsGenericType && v.GetType().GetGenericTypeDefinition() == typeof(List<>)))
            {
                foreach (object item in list)
                {
                    if (PointsInto(item, map, seen)) return true;
                }
                return false;
            }
            string ns = v.GetType().Namespace ?? "";
            if (ns.StartsWith("System")) return false;
            for (Type t = v.GetType(); t is not null && t != typeof(object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(Fields))
                {
                    if (PointsInto(f.GetValue(v), map, seen)) return true;
                }
            }
            return false;
        }
    }
}
