// Stand-in for the engine's scene loading (Unity engine): the start creates the scene's objects from the game's classes; serialized references that no scene file fills get blank placeholders.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Creates scene objects for game classes. Each serialized reference still null (public or [SerializeField]
    /// field of a UnityEngine.Object type) gets a blank placeholder; a game MonoBehaviour reference gets the one on the
    /// referring component's own object, or the scene object of that type; null serialized lists, arrays and strings
    /// get empty ones. A reference the editor leaves None (hidden or read-only in the inspector, or cleared by the
    /// game) stays null. A placeholder GameObject asked for a component or a child it lacks gains a blank one then and
    /// keeps it.
    /// </summary>
    public static class SceneBuilder
    {
        static readonly HashSet<Type> filling = new HashSet<Type>();
        static readonly Dictionary<Type, Type> concrete = new Dictionary<Type, Type>();

        /// <summary>
        /// Creates one scene GameObject per component type; all are created and filled, and layout then sets the scene's
        /// content as a scene file does, before any Awake runs: the objects it makes with Add wake with the scene.
        /// </summary>
        public static GameObject[] Create(Type[] componentTypes, Action<GameObject[]> layout)
        {
            PlayerLoopRunner.EnsureContext();
            var objects = new GameObject[componentTypes.Length];
            var components = new Component[componentTypes.Length];
            for (int i = 0; i < componentTypes.Length; i++)
            {
                objects[i] = new GameObject(componentTypes[i].Name, true) { placeholder = true, activeSelfRaw = false };
                components[i] = (Component)Object.CreateInstance(componentTypes[i]);
                components[i].placeholder = true;
                objects[i].Attach(components[i]);
            }
            sceneTypes = new HashSet<Type>(componentTypes);
            foreach (var c in components) Fill(c);
            var all = new List<GameObject>(objects);
            laidOut = all;
            try { layout?.Invoke(objects); }
            finally { laidOut = null; }
            // The whole scene is active before the first Awake, as in Unity: an Awake finds every scene object.
            foreach (var go in all) go.activeSelfRaw = true;
            foreach (var go in all) PlayerLoopRunner.Activate(go);
            return objects;
        }

        static List<GameObject> laidOut;
        static HashSet<Type> sceneTypes = new HashSet<Type>();
        internal static bool LayingOut => laidOut != null;

        /// <summary>A scene object holding a T; made by a layout, it wakes with the scene.</summary>
        public static T Add<T>(string name) where T : Component
        {
            GameObject go = NewObject(name);
            if (laidOut != null) { go.activeSelfRaw = false; laidOut.Add(go); }
            return go.GetComponent<T>();
        }

        /// <summary>A prefab asset, as the scene's references hold one: it runs only in its copies; its parts are blank until set.</summary>
        public static GameObject Prefab(string name) => new GameObject(name, true) { placeholder = true, asset = true };

        /// <summary>A [Serializable] class as a scene holds it: its references blank placeholders, its lists empty.</summary>
        public static T New<T>() where T : new()
        {
            var o = new T();
            Fill(o);
            return o;
        }

        internal static bool IsSerialized(FieldInfo f)
        {
            if (f.IsStatic || f.IsInitOnly || f.IsLiteral || f.IsNotSerialized || typeof(Delegate).IsAssignableFrom(f.FieldType)) return false;
            if (f.IsPublic) return true;
            foreach (var a in f.CustomAttributes) if (a.AttributeType.Name == "SerializeField") return true;
            return false;
        }

        // A reference the editor leaves None: one the inspector hides or shows read-only, or one the game's own code
        // clears (its run-time state: a held animal, a hovered home, the building to place).
        static bool RunTimeOnly(FieldInfo f)
        {
            foreach (var a in f.CustomAttributes) if (a.AttributeType.Name is "HideInInspector" or "ReadOnlyAttribute") return true;
            return Cleared(f.Module).Contains(f);
        }

        static readonly Dictionary<Module, HashSet<FieldInfo>> cleared = new Dictionary<Module, HashSet<FieldInfo>>();

        // The fields that some method of the module sets to null (IL: ldnull, stfld field).
        static HashSet<FieldInfo> Cleared(Module module)
        {
            if (cleared.TryGetValue(module, out var set)) return set;
            set = cleared[module] = new HashSet<FieldInfo>();
            const BindingFlags all = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            foreach (Type t in module.GetTypes())
                foreach (MethodBase m in t.GetMethods(all))
                {
                    byte[] il = m.GetMethodBody()?.GetILAsByteArray();
                    for (int i = 0; il != null && i + 6 <= il.Length; i++)
                        if (il[i] == 0x14 && il[i + 1] == 0x7D)
                            try { set.Add(module.ResolveField(BitConverter.ToInt32(il, i + 2), t.IsGenericType ? t.GetGenericArguments() : null, null)); }
                            catch (ArgumentException) { }
                }
            return set;
        }

        // [Serializable] classes and UnityEvents are what Unity writes inside a scene object (never null there).
        internal static bool IsSerializableClass(Type t) =>
            t.IsClass && !t.IsAbstract && (t.IsSerializable || t.Namespace == "UnityEngine.Events") && t.Assembly != typeof(object).Assembly && !typeof(Object).IsAssignableFrom(t)
            && t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null;

        // Fills the null serialized fields of one object, once; a type already being filled further up is left blank.
        internal static void Fill(object target)
        {
            Type type = target.GetType();
            if (!filling.Add(type)) return;
            try
            {
                for (Type t = type; t != null && t != typeof(object) && !PlayerLoopRunner.IsCoreType(t); t = t.BaseType)
                    foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (IsSerialized(f) && Unset(f.GetValue(target)) && !(typeof(Object).IsAssignableFrom(f.FieldType) && RunTimeOnly(f)))
                        {
                            object blank = Blank(f.FieldType, f.Name, (target as Component)?.gameObject);
                            if (blank != null) f.SetValue(target, blank);
                        }
            }
            finally { filling.Remove(type); }
        }

        // Null, or a component made with new (a field initializer's): on no object, so null to Unity, and the scene's value replaces it.
        static bool Unset(object value) => value == null || value is Component c && c.gameObject == null;

        static object Blank(Type t, string name, GameObject owner = null)
        {
            if (t == typeof(string)) return "";
            if (t.IsArray)
            {
                if (t.GetArrayRank() != 1) return null;
                var array = Array.CreateInstance(t.GetElementType(), IsArt(t.GetElementType()) ? ArtCount : 0);
                for (int i = 0; i < array.Length; i++) array.SetValue(Placeholder(t.GetElementType(), name + i), i);
                return array;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (System.Collections.IList)Activator.CreateInstance(t);
                Type element = t.GetGenericArguments()[0];
                if (IsArt(element)) for (int i = 0; i < ArtCount; i++) list.Add(Placeholder(element, name + i));
                return list;
            }
            if (typeof(Object).IsAssignableFrom(t)) return Placeholder(t, name, owner);
            if (!IsSerializableClass(t)) return null;
            object o = Object.CreateInstance(t);
            Fill(o);
            return o;
        }

        static Object Placeholder(Type t, string name, GameObject owner = null)
        {
            t = Concrete(t);
            if (t == null) return null;
            if (t == typeof(GameObject)) return NewObject(name);
            if (typeof(Transform).IsAssignableFrom(t)) return NewObject(name).transform;
            if (typeof(Component).IsAssignableFrom(t))
            {
                // One of the scene's own objects (a game MonoBehaviour of a type the scene is made of), or an engine
                // component the start made as a scene object (the camera), is shared.
                bool gameScript = t.Namespace == null && typeof(MonoBehaviour).IsAssignableFrom(t);
                // A game script on the referring component's own object is the one linked.
                if (gameScript && owner?.Get(t, false) is Component own) return own;
                foreach (var existing in PlayerLoopRunner.Find(t, true))
                    if (gameScript ? sceneTypes.Contains(existing.GetType()) : !existing.placeholder) return existing;
                // A game script the scene doesn't hold is a prefab reference: an asset that runs only once instantiated.
                GameObject holder = NewObject(name);
                holder.asset = gameScript;
                return holder.AddComponent(t, true);
            }
            var asset = (Object)Object.CreateInstance(t);
            asset.name = name;
            asset.placeholder = true;
            if (asset is ScriptableObject) Fill(asset);
            return asset;
        }

        // Missing art is blank: a serialized list of art (sprites, sounds, tiles, materials ...) holds this many blank ones.
        const int ArtCount = 64;
        static readonly HashSet<string> artTypes = new HashSet<string> { "Sprite", "AudioClip", "Texture", "Texture2D", "Material", "RuntimeAnimatorController", "AnimationClip", "TileBase", "Tile", "VideoClip" };
        static bool IsArt(Type t) => artTypes.Contains(t.Name) && typeof(Object).IsAssignableFrom(t);

        static GameObject NewObject(string name) => new GameObject(name, true) { placeholder = true };

        internal static Transform PlaceholderChild(Transform parent, string name)
        {
            Transform t = NewObject(name).transform;
            if (parent != null) t.AttachTo(parent);
            return t;
        }

        // An abstract type stands in by its first concrete subclass (by name) from the same assembly.
        internal static Type Concrete(Type t)
        {
            if (t.IsInterface) return null;
            if (!t.IsAbstract) return t;
            if (concrete.TryGetValue(t, out var c)) return c;
            foreach (var x in t.Assembly.GetTypes())
                if (!x.IsAbstract && t.IsAssignableFrom(x) && (c == null || string.CompareOrdinal(x.FullName, c.FullName) < 0)) c = x;
            return concrete[t] = c;
        }
    }
}
