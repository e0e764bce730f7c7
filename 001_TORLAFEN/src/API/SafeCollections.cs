using System.Collections.Generic;

namespace TORLAFEN
{
    /// <summary>
    /// A plain dictionary, the base type the API's keyed stores are declared with.
    /// </summary>
    internal class BaseDictionary<K, V> : Dictionary<K, V>
    {
    }

    /// <summary>
    /// Reading a missing key creates its value with the factory and stores it.
    /// </summary>
    internal class CreatingDictionary<K, V> : Dictionary<K, V>
    {
        private readonly System.Func<K, V> _factory;

        public CreatingDictionary(System.Func<K, V> factory)
        {
            _factory = factory;
        }

        public new V this[K key]
        {
            get
            {
                V value;
                if (!TryGetValue(key, out value))
                    base[key] = value = _factory(key);
                return value;
            }
            set { base[key] = value; }
        }
    }

    /// <summary>
    /// A map whose every operation takes its lock. Reading a missing key gives the default value.
    /// </summary>
    internal abstract class SafeMap<K, V, TMap> where TMap : IDictionary<K, V>, new()
    {
        protected readonly object Lock = new object();
        protected TMap Items = new TMap();

        public V this[K key]
        {
            get
            {
                lock (Lock)
                {
                    V value;
                    return Items.TryGetValue(key, out value) ? value : default(V);
                }
            }
            set
            {
                lock (Lock)
                    Items[key] = value;
            }
        }

        public int Count
        {
            get
            {
                lock (Lock)
                    return Items.Count;
            }
        }

        /// <summary>
        /// A copy of the values (in key order for a sorted map), taken under the lock.
        /// </summary>
        public IEnumerable<V> LockedValues
        {
            get
            {
                lock (Lock)
                    return new List<V>(Items.Values);
            }
        }

        public void Add(K key, V value)
        {
            lock (Lock)
                Items.Add(key, value);
        }

        public bool TryGetValue(K key, out V value)
        {
            lock (Lock)
                return Items.TryGetValue(key, out value);
        }

        public bool Remove(K key)
        {
            lock (Lock)
                return Items.Remove(key);
        }

        public void Clear()
        {
            lock (Lock)
                Items.Clear();
        }
    }

    /// <summary>
    /// A dictionary whose every operation takes its lock.
    /// </summary>
    internal class SafeDictionary<K, V> : SafeMap<K, V, Dictionary<K, V>>
    {
        /// <summary>
        /// Calls action with the key's value (default when missing) while holding the lock, so a
        /// read and the write that follows it are one step.
        /// </summary>
        public void Execute(K key, System.Action<V> action)
        {
            lock (Lock)
                action(this[key]);
        }

        /// <summary>
        /// Removes the key and returns its value, or default when it is missing.
        /// </summary>
        public V Extract(K key)
        {
            lock (Lock)
            {
                V value;
                if (!Items.TryGetValue(key, out value)) return default(V);
                Items.Remove(key);
                return value;
            }
        }

        public void RemoveAllIf(System.Predicate<V> match)
        {
            lock (Lock)
            {
                var keys = new List<K>();
                foreach (KeyValuePair<K, V> pair in Items)
                    if (match(pair.Value)) keys.Add(pair.Key);
                foreach (K key in keys)
                    Items.Remove(key);
            }
        }
    }

    /// <summary>
    /// A queue whose every operation takes its lock.
    /// </summary>
    internal class SafeQue<T> where T : class
    {
        private readonly Queue<T> _items = new Queue<T>();

        public void Enqueue(T item)
        {
            lock (_items)
                _items.Enqueue(item);
        }

        /// <summary>
        /// The first item, or null when the queue is empty.
        /// </summary>
        public T DequeueOrNull()
        {
            lock (_items)
                return _items.Count > 0 ? _items.Dequeue() : null;
        }
    }

    /// <summary>
    /// A sorted list whose every operation takes its lock.
    /// </summary>
    internal class SafeSortedList<K, V> : SafeMap<K, V, SortedList<K, V>>
    {
        /// <summary>
        /// Empties the list and returns what it held.
        /// </summary>
        public SortedList<K, V> ClearDictionary()
        {
            lock (Lock)
            {
                SortedList<K, V> items = Items;
                Items = new SortedList<K, V>();
                return items;
            }
        }
    }
}
