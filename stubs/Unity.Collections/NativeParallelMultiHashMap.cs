// Stand-in for Unity.Collections NativeParallelMultiHashMap (Unity package): a multi-map (several values per key) behind a struct handle.
using System;
using System.Collections.Generic;

namespace Unity.Collections
{
    public struct NativeParallelMultiHashMapIterator<TKey> where TKey : struct
    {
        internal TKey key;
        internal int next;
    }

    public struct NativeParallelMultiHashMap<TKey, TValue> : IDisposable
        where TKey : struct, IEquatable<TKey>
        where TValue : struct
    {
        internal sealed class Storage
        {
            public readonly Dictionary<TKey, List<TValue>> map = new Dictionary<TKey, List<TValue>>();
            public int capacity;
            public int count;
        }

        private Storage data;

        public NativeParallelMultiHashMap(int capacity, Allocator allocator)
        {
            // The allocator is ignored and capacity is only a recorded number; no memory is
            // reserved.
            data = new Storage { capacity = capacity };
        }

        public bool IsCreated => data != null;
        public int Capacity => Data.capacity;

        private Storage Data => data ?? throw new ObjectDisposedException("The NativeParallelMultiHashMap has been deallocated.");

        public void Add(TKey key, TValue item)
        {
            Storage s = Data;
            if (!s.map.TryGetValue(key, out List<TValue> list)) s.map[key] = list = new List<TValue>();
            list.Add(item);
            if (++s.count > s.capacity) s.capacity = s.count;
        }

        public void Clear()
        {
            Data.map.Clear();
            data.count = 0;
        }

        public void Dispose()
        {
            if (data == null) throw new ObjectDisposedException("The NativeParallelMultiHashMap is already disposed.");
            // Only this handle forgets the storage; copies and ReadOnly views made earlier still
            // read it, where Unity's safety checks would throw.
            data = null;
        }

        public ReadOnly AsReadOnly() => new ReadOnly(Data);

        public struct ReadOnly
        {
            private readonly Storage data;

            internal ReadOnly(Storage data) { this.data = data; }

            public bool TryGetFirstValue(TKey key, out TValue item, out NativeParallelMultiHashMapIterator<TKey> it)
            {
                it = new NativeParallelMultiHashMapIterator<TKey> { key = key, next = 0 };
                return TryGetNextValue(out item, ref it);
            }

            public bool TryGetNextValue(out TValue item, ref NativeParallelMultiHashMapIterator<TKey> it)
            {
                if (data.map.TryGetValue(it.key, out List<TValue> list) && it.next < list.Count)
                {
                    item = list[it.next++];
                    return true;
                }
                item = default;
                return false;
            }
        }
    }
}
