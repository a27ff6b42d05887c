// Stand-in for the Unity engine's JsonUtility and PlayerPrefs: JSON read by Unity's field rules (public or [SerializeField] instance fields; [Serializable] nested classes, lists and arrays; Unity's value types by their components) and preferences kept in a file.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine
{
    /// <summary>
    /// Only FromJson exists in this stub. Unity's JsonUtility also has ToJson and
    /// FromJsonOverwrite.
    /// </summary>
    public static class JsonUtility
    {
        // Unity's own value types are written as their components.
        static readonly Dictionary<Type, string[]> unityTypes = new Dictionary<Type, string[]>
        {
            { typeof(Vector2), new[] { "x", "y" } }, { typeof(Vector3), new[] { "x", "y", "z" } },
            { typeof(Vector4), new[] { "x", "y", "z", "w" } }, { typeof(Quaternion), new[] { "x", "y", "z", "w" } },
            { typeof(Vector2Int), new[] { "x", "y" } }, { typeof(Vector3Int), new[] { "x", "y", "z" } },
            { typeof(Color), new[] { "r", "g", "b", "a" } }, { typeof(Rect), new[] { "x", "y", "width", "height" } },
            { typeof(RectInt), new[] { "x", "y", "width", "height" } }, { typeof(BoundsInt), new[] { "position", "size" } },
        };

        public static T FromJson<T>(string json)
        {
            if (string.IsNullOrEmpty(json)) return default;
            using JsonDocument doc = JsonDocument.Parse(json);
            return (T)ReadObject(doc.RootElement, typeof(T));
        }

        // The members Unity serializes: public or [SerializeField] instance fields, not readonly or [NonSerialized].
        static IEnumerable<MemberInfo> Members(Type t)
        {
            if (unityTypes.TryGetValue(t, out string[] names))
            {
                foreach (string n in names)
                    yield return (MemberInfo)t.GetField(n, BindingFlags.Public | BindingFlags.Instance) ?? t.GetProperty(n, BindingFlags.Public | BindingFlags.Instance);
                yield break;
            }
            for (Type b = t; b != null && b != typeof(object); b = b.BaseType)
                foreach (FieldInfo f in b.GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly))
                    if ((f.IsPublic || f.IsDefined(typeof(SerializeField))) && !f.IsInitOnly && !f.IsNotSerialized && Serializable(f.FieldType))
                        yield return f;
        }

        static Type MemberType(MemberInfo m) => m is FieldInfo f ? f.FieldType : ((PropertyInfo)m).PropertyType;

        static Type ElementType(Type t) =>
            t.IsArray ? t.GetElementType() : t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) ? t.GetGenericArguments()[0] : null;

        static bool Serializable(Type t)
        {
            Type e = ElementType(t);
            if (e != null) return ElementType(e) == null && Serializable(e);
            return t.IsPrimitive || t.IsEnum || t == typeof(string) || unityTypes.ContainsKey(t)
                || (t.IsSerializable && !typeof(Object).IsAssignableFrom(t) && !t.IsGenericType && t.Namespace?.StartsWith("System") != true);
        }

        static object ReadObject(JsonElement e, Type t)
        {
            object obj = Activator.CreateInstance(t, true);
            foreach (MemberInfo m in Members(t))
            {
                if (m == null || !e.TryGetProperty(m.Name, out JsonElement v)) continue;
                object value = Read(v, MemberType(m));
                if (m is FieldInfo f) f.SetValue(obj, value); else ((PropertyInfo)m).SetValue(obj, value);
            }
            return obj;
        }

        static object Read(JsonElement e, Type t)
        {
            if (t == typeof(string)) return e.ValueKind == JsonValueKind.String ? e.GetString() : null;
            if (t == typeof(bool)) return e.ValueKind == JsonValueKind.True;
            if (t.IsEnum) return Enum.ToObject(t, e.GetInt64());
            if (t == typeof(float)) return e.GetSingle();
            if (t == typeof(double)) return e.GetDouble();
            if (t == typeof(ulong)) return e.GetUInt64();
            if (t.IsPrimitive) return Convert.ChangeType(e.TryGetInt64(out long l) ? l : (object)e.GetDouble(), t, CultureInfo.InvariantCulture);
            Type et = ElementType(t);
            if (et != null)
            {
                var list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(et));
                if (e.ValueKind == JsonValueKind.Array)
                    foreach (JsonElement item in e.EnumerateArray()) list.Add(Read(item, et));
                if (!t.IsArray) return list;
                Array array = Array.CreateInstance(et, list.Count);
                list.CopyTo(array, 0);
                return array;
            }
            return e.ValueKind == JsonValueKind.Object ? ReadObject(e, t) : Activator.CreateInstance(t, true);
        }
    }

    // Kept as "key=value" lines in a file of the persistent data folder, so they last from one run to the next.
    public static class PlayerPrefs
    {
        static string FilePath => System.IO.Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt");

        static Dictionary<string, int> Read()
        {
            var ints = new Dictionary<string, int>();
            if (System.IO.File.Exists(FilePath))
                foreach (string line in System.IO.File.ReadAllLines(FilePath))
                {
                    int eq = line.LastIndexOf('=');
                    if (eq > 0) ints[line.Substring(0, eq)] = int.Parse(line.Substring(eq + 1), CultureInfo.InvariantCulture);
                }
            return ints;
        }

        /// <summary>
        /// Unity also has a GetInt overload that takes a default value, along with float and string
        /// preferences, HasKey, DeleteKey and Save. Here only int values exist, and a missing key
        /// always gives 0.
        /// </summary>
        public static int GetInt(string key) => Read().TryGetValue(key, out int v) ? v : 0;

        /// <summary>
        /// Unity holds changes in memory until PlayerPrefs.Save or a normal quit. Here every SetInt
        /// reads the whole file, changes one entry and writes all the lines back at once, so each
        /// call touches the disk.
        /// </summary>
        public static void SetInt(string key, int value)
        {
            var ints = Read();
            ints[key] = value;
            var lines = new List<string>();
            foreach (var kv in ints) lines.Add(kv.Key + "=" + kv.Value.ToString(CultureInfo.InvariantCulture));
            System.IO.File.WriteAllLines(FilePath, lines);
        }
    }
}
