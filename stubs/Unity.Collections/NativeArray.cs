// Stand-in for Unity.Collections NativeArray<T> (Unity package): a managed array behind a struct handle; copies share the storage, as in Unity.
using System;

namespace Unity.Collections
{
    public enum Allocator
    {
        TempJob = 3,
        Persistent = 4
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Parameter)]
    public sealed class ReadOnlyAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Parameter)]
    public sealed class WriteOnlyAttribute : Attribute { }

    public struct NativeArray<T> : IDisposable where T : struct
    {
        private T[] buffer;

        public NativeArray(int length, Allocator allocator)
        {
            if (length < 0) throw new ArgumentOutOfRangeException(nameof(length), "Length must be >= 0");
            buffer = new T[length];
        }

        public NativeArray(T[] array, Allocator allocator)
        {
            if (array == null) throw new ArgumentNullException(nameof(array));
            buffer = (T[])array.Clone();
        }

        public bool IsCreated => buffer != null;
        public int Length => buffer == null ? 0 : buffer.Length;

        public T this[int index]
        {
            get => Buffer[index];
            set => Buffer[index] = value;
        }

        private T[] Buffer => buffer ?? throw new ObjectDisposedException("The NativeArray has been deallocated, it is not allowed to access it");

        public void CopyFrom(T[] array)
        {
            if (array.Length != Length) throw new ArgumentException("source and destination length must be the same");
            Array.Copy(array, Buffer, array.Length);
        }

        public void Dispose()
        {
            if (buffer == null) throw new ObjectDisposedException("The NativeArray is already disposed.");
            // Only this copy lets go of the storage: other copies of the handle keep reading it,
            // where Unity's safety checks would throw for every copy.
            buffer = null;
        }
    }
}
