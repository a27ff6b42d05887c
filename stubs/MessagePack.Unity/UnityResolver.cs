// Stand-in for MessagePack.Unity (MessagePack-CSharp's Unity add-on): formatters for the Unity value types the save data holds,
// each written as a MessagePack array of its components (BoundsInt as [position, size]).
using System;
using MessagePack.Formatters;
using UnityEngine;

namespace MessagePack.Unity
{
    public sealed class UnityResolver : IFormatterResolver
    {
        public static readonly UnityResolver Instance = new UnityResolver();

        private UnityResolver() { }

        public IMessagePackFormatter<T> GetFormatter<T>() => Cache<T>.Formatter;

        private static class Cache<T>
        {
            public static readonly IMessagePackFormatter<T> Formatter = (IMessagePackFormatter<T>)Create(typeof(T));
        }

        private static object Create(Type t)
        {
            if (t == typeof(Vector2)) return new Vector2Formatter();
            if (t == typeof(Vector3)) return new Vector3Formatter();
            if (t == typeof(Vector2Int)) return new Vector2IntFormatter();
            if (t == typeof(Vector3Int)) return new Vector3IntFormatter();
            if (t == typeof(BoundsInt)) return new BoundsIntFormatter();
            // MessagePack.Unity has no formatter for engine objects; here any UnityEngine.Object
            // type resolves to ObjectReferenceFormatter, so it is written as its name alone.
            if (typeof(UnityEngine.Object).IsAssignableFrom(t)) return Activator.CreateInstance(typeof(ObjectReferenceFormatter<>).MakeGenericType(t));
            return null;
        }

        // Reads an array of components into parts; extra elements are skipped, missing ones stay 0.
        internal static void ReadFloats(ref MessagePackReader reader, scoped Span<float> parts)
        {
            int n = ReadHeader(ref reader);
            for (int i = 0; i < n; i++) { if (i < parts.Length) parts[i] = reader.ReadSingle(); else reader.Skip(); }
        }

        internal static void ReadInts(ref MessagePackReader reader, scoped Span<int> parts)
        {
            int n = ReadHeader(ref reader);
            for (int i = 0; i < n; i++) { if (i < parts.Length) parts[i] = reader.ReadInt32(); else reader.Skip(); }
        }

        internal static int ReadHeader(ref MessagePackReader reader)
        {
            if (reader.IsNil) throw new MessagePackSerializationException("typecode is null, struct not supported");
            return reader.ReadArrayHeader();
        }
    }

    public sealed class Vector2Formatter : IMessagePackFormatter<Vector2>
    {
        public void Serialize(ref MessagePackWriter writer, Vector2 value, MessagePackSerializerOptions options)
        {
            writer.WriteArrayHeader(2); writer.Write(value.x); writer.Write(value.y);
        }

        public Vector2 Deserialize(ref MessagePackReader reader, MessagePackSerializerOptions options)
        {
            Span<float> p = stackalloc float[2];
            UnityResolver.ReadFloats(ref reader, p);
            return new Vector2(p[0], p[1]);
        }
    }

    public sealed class Vector3Formatter : IMessagePackFormatter<Vector3>
    {
        public void Serialize(ref MessagePackWriter writer, Vector3 value, MessagePackSerializerOptions options)
        {
            writer.WriteArrayHeader(3); writer.Write(value.x); writer.Write(value.y); writer.Write(value.z);
        }

        public Vector3 Deserialize(ref MessagePackReader reader, MessagePackSerializerOptions options)
        {
            Span<float> p = stackalloc float[3];
            UnityResolver.ReadFloats(ref reader, p);
            return new Vector3(p[0], p[1], p[2]);
        }
    }

    public sealed class Vector2IntFormatter : IMessagePackFormatter<Vector2Int>
    {
        public void Serialize(ref MessagePackWriter writer, Vector2Int value, MessagePackSerializerOptions options)
        {
            writer.WriteArrayHeader(2); writer.Write(value.x); writer.Write(value.y);
        }

        public Vector2Int Deserialize(ref MessagePackReader reader, MessagePackSerializerOptions options)
        {
            Span<int> p = stackalloc int[2];
            UnityResolver.ReadInts(ref reader, p);
            return new Vector2Int(p[0], p[1]);
        }
    }

    public sealed class Vector3IntFormatter : IMessagePackFormatter<Vector3Int>
    {
        public void Serialize(ref MessagePackWriter writer, Vector3Int value, MessagePackSerializerOptions options)
        {
            writer.WriteArrayHeader(3); writer.Write(value.x); writer.Write(value.y); writer.Write(value.z);
        }

        public Vector3Int Deserialize(ref MessagePackReader reader, MessagePackSerializerOptions options)
        {
            Span<int> p = stackalloc int[3];
            UnityResolver.ReadInts(ref reader, p);
            return new Vector3Int(p[0], p[1], p[2]);
        }
    }

    public sealed class BoundsIntFormatter : IMessagePackFormatter<BoundsInt>
    {
        private static readonly Vector3IntFormatter part = new Vector3IntFormatter();

        public void Serialize(ref MessagePackWriter writer, BoundsInt value, MessagePackSerializerOptions options)
        {
            writer.WriteArrayHeader(2);
            part.Serialize(ref writer, value.position, options);
            part.Serialize(ref writer, value.size, options);
        }

        public BoundsInt Deserialize(ref MessagePackReader reader, MessagePackSerializerOptions options)
        {
            int n = UnityResolver.ReadHeader(ref reader);
            BoundsInt b = new BoundsInt();
            for (int i = 0; i < n; i++)
            {
                if (i == 0) b.position = part.Deserialize(ref reader, options);
                else if (i == 1) b.size = part.Deserialize(ref reader, options);
                else reader.Skip();
            }
            return b;
        }
    }
}

namespace MessagePack.Unity.Extension { internal static class NamespaceAnchor { } }

namespace MessagePack.Unity
{
    /// <summary>A reference to an engine object (an asset such as a Sprite or a ScriptableObject): nil, or the asset's name.</summary>
    public sealed class ObjectReferenceFormatter<T> : IMessagePackFormatter<T> where T : UnityEngine.Object
    {
        public void Serialize(ref MessagePackWriter writer, T value, MessagePackSerializerOptions options)
        {
            if (value == null) writer.WriteNil(); else writer.Write(value.name);
        }

        public T Deserialize(ref MessagePackReader reader, MessagePackSerializerOptions options)
        {
            if (reader.TryReadNil()) return null;
            // Reading creates a fresh instance through its constructor that carries only the name
            // and none of the written asset's other data, so the result is never the asset that
            // was written.
            var asset = (T)Activator.CreateInstance(typeof(T), true);
            asset.name = reader.ReadString();
            return asset;
        }
    }
}
