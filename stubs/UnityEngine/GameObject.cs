// Stand-in for UnityEngine.GameObject (Unity engine): active state, tag, layer and the components it holds.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeSelfRaw = true, dontDestroyOnLoad;
        // A prefab asset: not in the scene, so it gets no messages and no Find* finds it; an Instantiate copy is a scene object.
        internal bool asset;
        internal bool IsAsset => asset || (transform.parentRaw != null && transform.parentRaw.gameObject.IsAsset);

        public Transform transform { get; private set; }
        public GameObject gameObject => this;
        /// <summary>
        /// Any string is accepted as a tag here, and CompareTag simply compares strings. Unity
        /// throws when a tag that is not defined is assigned, and reports an error when such a tag
        /// is compared.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        public int layer { get; set; }

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, false) { }
        internal GameObject(string name, bool rectTransform)
        {
            this.name = name;
            Attach(rectTransform ? new RectTransform() : new Transform());
        }

        internal void Attach(Component c)
        {
            c.gameObject = this;
            components.Add(c);
            if (c is Transform t) transform = t;
            PlayerLoopRunner.Register(c);
        }

        public bool activeSelf => activeSelfRaw;
        public bool activeInHierarchy => activeSelfRaw && !destroyed && !asset && (transform.parentRaw == null || transform.parentRaw.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (activeSelfRaw == value) return;
            bool was = activeInHierarchy;
            activeSelfRaw = value;
            PlayerLoopRunner.ActiveChanged(this, was);
        }

        public bool CompareTag(string tag) => this.tag == tag;

        /// <summary>
        /// In Unity, a tag that is not defined makes this method throw. Here it just yields an
        /// empty array.
        /// </summary>
        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            var list = new List<GameObject>();
            foreach (GameObject go in PlayerLoopRunner.Find(typeof(GameObject), false)) if (go.tag == tag) list.Add(go);
            return list.ToArray();
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        // Added by the game at run time, a component starts with its fields empty; one the scene holds (added while the
        // scene is laid out, or asked of a placeholder) is filled as its file fills it.
        public Component AddComponent(Type type) => AddComponent(type, SceneBuilder.LayingOut);

        internal Component AddComponent(Type type, bool scenePart)
        {
            if (typeof(Transform).IsAssignableFrom(type))
            {
                if (type == typeof(RectTransform) && !(transform is RectTransform)) UseRectTransform();
                return transform;
            }
            var c = (Component)CreateInstance(type);
            Attach(c);
            if (placeholder) { c.placeholder = true; if (scenePart) SceneBuilder.Fill(c); }
            if (activeInHierarchy) PlayerLoopRunner.Awaken(c);
            return c;
        }

        void UseRectTransform()
        {
            Transform old = transform;
            var rt = new RectTransform { gameObject = this, parentRaw = old.parentRaw };
            rt.CopyLocalFrom(old);
            components[components.IndexOf(old)] = rt;
            transform = rt;
            if (old.parentRaw != null) old.parentRaw.children[old.parentRaw.children.IndexOf(old)] = rt;
            foreach (var child in old.children) { child.parentRaw = rt; rt.children.Add(child); }
            old.children.Clear();
            old.destroyed = true;
            PlayerLoopRunner.Unregister(old);
            PlayerLoopRunner.Register(rt);
        }

        internal Component Get(Type type, bool lazy = true)
        {
            foreach (var c in components) if (type.IsInstanceOfType(c) && !c.destroyed) return c;
            // Unlike Unity, where GetComponent gives null when no such component is present, a
            // placeholder object here creates and adds the missing component. This happens when
            // SceneBuilder.Concrete gives a component type for the requested one, and the new
            // component is filled from the scene. TryGetComponent and GetComponentInParent pass
            // lazy as false, so they still give nothing.
            if (!lazy || !placeholder) return null;
            Type t = SceneBuilder.Concrete(type);
            return t != null && typeof(Component).IsAssignableFrom(t) ? AddComponent(t, true) : null;
        }

        public T GetComponent<T>() => Get(typeof(T)) is T c ? c : default;

        public bool TryGetComponent<T>(out T component)
        {
            component = Get(typeof(T), false) is T c ? c : default;
            return component != null;
        }

        public T GetComponentInChildren<T>()
        {
            var found = new List<T>();
            Collect(this, found, false, true);
            return found.Count > 0 ? found[0] : placeholder ? GetComponent<T>() : default;
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var found = new List<T>();
            Collect(this, found, includeInactive, false);
            return found.ToArray();
        }

        static void Collect<T>(GameObject go, List<T> found, bool includeInactive, bool firstOnly)
        {
            if (!includeInactive && !go.activeInHierarchy) return;
            foreach (var c in go.components) if (c is T t && !c.destroyed) { found.Add(t); if (firstOnly) return; }
            foreach (var child in go.transform.children)
            {
                Collect(child.gameObject, found, includeInactive, firstOnly);
                if (firstOnly && found.Count > 0) return;
            }
        }

        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; t != null; t = t.parentRaw)
                if (t.gameObject.activeInHierarchy && t.gameObject.Get(typeof(T), false) is T c) return c;
            return default;
        }
    }
}
