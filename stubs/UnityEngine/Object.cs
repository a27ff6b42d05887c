// Stand-in for UnityEngine.Object (Unity engine): destroyed-object null semantics, names, Instantiate (a copy of the object tree), Destroy and the Find* family over the live objects.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public enum FindObjectsInactive { Exclude, Include }
    public enum FindObjectsSortMode { None, InstanceID }

    public class Object
    {
        static int nextInstanceID;
        readonly int instanceID = ++nextInstanceID;
        string m_Name = "";
        internal bool destroyed, dying;
        internal bool placeholder;

        public string name { get => GetName(); set => SetName(value); }
        internal virtual string GetName() => m_Name;
        internal virtual void SetName(string value) => m_Name = value;

        public int GetInstanceID() => instanceID;

        static bool IsNull(Object o) => ReferenceEquals(o, null) || o.destroyed;
        public static bool operator ==(Object a, Object b) => IsNull(a) || IsNull(b) ? IsNull(a) && IsNull(b) : ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !IsNull(o);
        public override bool Equals(object other) => other == null ? IsNull(this) : other is Object o && this == o;
        public override int GetHashCode() => instanceID;

        // ---- Instantiate: a copy of the object tree, references inside the tree pointed at the copies ----
        public static T Instantiate<T>(T original) where T : Object => Clone(original, null, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => Clone(original, parent, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => Clone(original, null, (position, rotation));
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => Clone(original, parent, (position, rotation));

        static T Clone<T>(T original, Transform parent, (Vector3, Quaternion)? pose) where T : Object
        {
            if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject root = original as GameObject ?? (original as Component)?.gameObject;
            if (root == null)
            {
                var copy = (T)CreateInstance(original.GetType());
                copy.name = original.name + "(Clone)";
                copy.placeholder = original.placeholder;
                CopyFields(original, copy, new Dictionary<Object, Object>());
                return copy;
            }
            var map = new Dictionary<Object, Object>();
            var pairs = new List<(Component, Component)>();
            GameObject rootCopy = CloneTree(root, map, pairs);
            rootCopy.name = root.name + "(Clone)";
            foreach (var (src, dst) in pairs) CopyFields(src, dst, map);
            Transform t = rootCopy.transform;
            if (parent != null) t.AttachTo(parent);
            if (pose.HasValue) t.SetPositionAndRotation(pose.Value.Item1, pose.Value.Item2);
            else if (parent == null) t.SetPositionAndRotation(root.transform.position, root.transform.rotation);
            PlayerLoopRunner.Activate(rootCopy);
            return (T)map[original];
        }

        static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map, List<(Component, Component)> pairs)
        {
            var go = new GameObject(src.name, src.transform is RectTransform);
            go.tag = src.tag; go.layer = src.layer; go.placeholder = src.placeholder;
            go.activeSelfRaw = src.activeSelf;
            map[src] = go;
            map[src.transform] = go.transform;
            go.transform.CopyLocalFrom(src.transform);
            foreach (var c in src.components)
            {
                if (c is Transform) continue;
                var copy = (Component)CreateInstance(c.GetType());
                copy.placeholder = c.placeholder;
                go.Attach(copy);
                map[c] = copy;
                pairs.Add((c, copy));
            }
            foreach (var child in src.transform.children)
                CloneTree(child.gameObject, map, pairs).transform.AttachTo(go.transform);
            return go;
        }

        internal static object CreateInstance(Type t) => Activator.CreateInstance(t, true);

        // Engine (stand-in) types copy their whole state; game types copy their serialized fields as Unity does.
        static void CopyFields(object src, object dst, Dictionary<Object, Object> map, int depth = 0)
        {
            if (src is Behaviour b) ((Behaviour)dst).enabledRaw = b.enabledRaw;
            for (Type t = src.GetType(); t != null && t != typeof(object) && !PlayerLoopRunner.IsCoreType(t); t = t.BaseType)
            {
                bool engine = t.Assembly == typeof(Object).Assembly;
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly) continue;
                    object v = f.GetValue(src);
                    if (engine)
                    {
                        if (v == null || f.FieldType.IsValueType || v is string) f.SetValue(dst, v);
                        else if (v is Object o) f.SetValue(dst, map.TryGetValue(o, out var m) ? m : o);
                    }
                    else if (SceneBuilder.IsSerialized(f) && TryCopyValue(v, map, depth, out object copy)) f.SetValue(dst, copy);
                }
            }
        }

        static bool TryCopyValue(object v, Dictionary<Object, Object> map, int depth, out object copy)
        {
            copy = v;
            // A null field holding a serializable class stays null in the copy here, whereas
            // Unity's serializer gives such a field a new default instance when it copies the
            // object.
            if (v == null || v is string || v.GetType().IsValueType) return true;
            if (v is Object o) { if (map.TryGetValue(o, out var m)) copy = m; return true; }
            if (depth > 8) return false;
            if (v is Array a)
            {
                var arr = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) if (TryCopyValue(a.GetValue(i), map, depth + 1, out var e)) arr.SetValue(e, i);
                copy = arr; return true;
            }
            if (v is IList list && v.GetType().IsGenericType && v.GetType().GetGenericTypeDefinition() == typeof(List<>))
            {
                var nl = (IList)Activator.CreateInstance(v.GetType());
                foreach (var item in list) nl.Add(TryCopyValue(item, map, depth + 1, out var e) ? e : null);
                copy = nl; return true;
            }
            if (SceneBuilder.IsSerializableClass(v.GetType()))
            {
                copy = CreateInstance(v.GetType());
                CopyFields(v, copy, map, depth + 1);
                return true;
            }
            return false;
        }

        // ---- Destroy ----
        public static void Destroy(Object obj)
        {
            if (!IsNull(obj)) PlayerLoopRunner.pendingDestroy.Add(obj);
        }

        public static void DestroyImmediate(Object obj) => PlayerLoopRunner.DestroyNow(obj);

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go != null) go.transform.root.gameObject.dontDestroyOnLoad = true;
        }

        // ---- Find* over the live scene objects ----
        public static T FindAnyObjectByType<T>() where T : Object => FindFirstObjectByType<T>(FindObjectsInactive.Exclude);
        public static T FindAnyObjectByType<T>(FindObjectsInactive findObjectsInactive) where T : Object => FindFirstObjectByType<T>(findObjectsInactive);
        public static T FindFirstObjectByType<T>() where T : Object => FindFirstObjectByType<T>(FindObjectsInactive.Exclude);

        static T FindFirstObjectByType<T>(FindObjectsInactive inactive) where T : Object
        {
            foreach (var o in PlayerLoopRunner.Find(typeof(T), inactive == FindObjectsInactive.Include)) return (T)o;
            return null;
        }

        public static T[] FindObjectsByType<T>(FindObjectsSortMode sortMode) where T : Object => FindObjectsByType<T>(FindObjectsInactive.Exclude, sortMode);

        /// <summary>
        /// The sort mode is ignored here. Results come grouped by the order in which their
        /// component types were first registered, while Unity sorts them by instance ID when
        /// InstanceID is asked for.
        /// </summary>
        public static T[] FindObjectsByType<T>(FindObjectsInactive findObjectsInactive, FindObjectsSortMode sortMode) where T : Object
        {
            var list = new List<T>();
            foreach (var o in PlayerLoopRunner.Find(typeof(T), findObjectsInactive == FindObjectsInactive.Include)) list.Add((T)o);
            return list.ToArray();
        }
    }
}
