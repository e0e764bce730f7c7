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
    /// A dictionary whose every operation takes its lock. Reading a missing key gives the default
    /// value.
    /// </summary>
    internal class SafeDictionary<K, V>
    {
        private readonly Dictionary<K, V> _items = new Dictionary<K, V>();

        public V this[K key]
        {
            get
            {
                lock (_items)
                {
                    V value;
                    return _items.TryGetValue(key, out value) ? value : default(V);
                }
            }
            set
            {
                lock (_items)
                    _items[key] = value;
            }
        }

        public int Count
        {
            get
            {
                lock (_items)
                    return _items.Count;
            }
        }

        /// <summary>
        /// A copy of the values, taken under the lock.
        /// </summary>
        public IEnumerable<V> LockedValues
        {
            get
            {
                lock (_items)
                    return new List<V>(_items.Values);
            }
        }

        /// <summary>
        /// Calls action with the key's value (default when missing) while holding the lock, so a
        /// read and the write that follows it are one step.
        /// </summary>
        public void Execute(K key, System.Action<V> action)
        {
            lock (_items)
                action(this[key]);
        }

        public bool ContainsKey(K key)
        {
            lock (_items)
                return _items.ContainsKey(key);
        }

        public bool Remove(K key)
        {
            lock (_items)
                return _items.Remove(key);
        }

        /// <summary>
        /// Removes the key and returns its value, or default when it is missing.
        /// </summary>
        public V Extract(K key)
        {
            lock (_items)
            {
                V value;
                if (!_items.TryGetValue(key, out value)) return default(V);
                _items.Remove(key);
                return value;
            }
        }

        public void RemoveAllIf(System.Predicate<V> match)
        {
            lock (_items)
            {
                var keys = new List<K>();
                foreach (KeyValuePair<K, V> pair in _items)
                    if (match(pair.Value)) keys.Add(pair.Key);
                foreach (K key in keys)
                    _items.Remove(key);
            }
        }

        public void Clear()
        {
            lock (_items)
                _items.Clear();
        }
    }

    /// <summary>
    /// A queue whose every operation takes its lock.
    /// </summary>
    internal class SafeQue<T> where T : class
    {
        private readonly Queue<T> _items = new Queue<T>();

        public int Count
        {
            get
            {
                lock (_items)
                    return _items.Count;
            }
        }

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
    /// A sorted list whose every operation takes its lock. Reading a missing key gives the default
    /// value.
    /// </summary>
    internal class SafeSortedList<K, V>
    {
        private readonly object _lock = new object();
        private SortedList<K, V> _items = new SortedList<K, V>();

        public V this[K key]
        {
            get
            {
                lock (_lock)
                {
                    V value;
                    return _items.TryGetValue(key, out value) ? value : default(V);
                }
            }
            set
            {
                lock (_lock)
                    _items[key] = value;
            }
        }

        public int Count
        {
            get
            {
                lock (_lock)
                    return _items.Count;
            }
        }

        /// <summary>
        /// A copy of the values in key order, taken under the lock.
        /// </summary>
        public IEnumerable<V> LockedValues
        {
            get
            {
                lock (_lock)
                    return new List<V>(_items.Values);
            }
        }

        public void Add(K key, V value)
        {
            lock (_lock)
                _items.Add(key, value);
        }

        public bool TryGetValue(K key, out V value)
        {
            lock (_lock)
                return _items.TryGetValue(key, out value);
        }

        public bool Remove(K key)
        {
            lock (_lock)
                return _items.Remove(key);
        }

        public void Clear()
        {
            lock (_lock)
                _items.Clear();
        }

        /// <summary>
        /// Empties the list and returns what it held.
        /// </summary>
        public SortedList<K, V> ClearDictionary()
        {
            lock (_lock)
            {
                SortedList<K, V> items = _items;
                _items = new SortedList<K, V>();
                return items;
            }
        }
    }
}
