/*
 * Stores items in a Dictionary that answers lookups and Count, plus a SortedList built lazily from
 * it that gives key-ordered Keys, Values, First, Last and enumeration. Mutations change the
 * dictionary first and patch the sorted cache only when no enumerator is open. Otherwise, or if
 * patching throws, the cache is dropped and rebuilt from the dictionary on the next ordered
 * access. Enumerators are counted under a lock and uncounted when disposed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace TORLAFEN.API.Bases
{
    /// <summary>
    /// Base class of list that is keyed by some key.
    /// </summary>
    /// <typeparam name="TKey">Key type.</typeparam>
    /// <typeparam name="T">Value type.</typeparam>
    [ComVisible(false)]
    public class KeyedList<TKey, T> : MarshalByRefObject, IEnumerable<T>
    {
        private readonly IComparer<TKey> _comparer;
        protected Dictionary<TKey, T> Dictionary = new Dictionary<TKey, T>();
        /// <summary>
        /// Null means the sorted view must be rebuilt; it becomes non-null only when List is read.
        /// </summary>
        private SortedList<TKey, T> _list;

        /// <summary>
        /// Number of enumerators handed out and not yet disposed; guarded by _enumeratorSync.
        /// </summary>
        private int _enumeratorCounter;
        private object _enumeratorSync = new object();

        public KeyedList()
        {
            _comparer = Comparer<TKey>.Default;
        }

        public KeyedList(IComparer<TKey> comparer)
        {
            _comparer = comparer;
        }

        protected SortedList<TKey, T> List
        {
            // Builds the cache by copying the dictionary into a SortedList ordered by _comparer.
            get { return _list ?? (_list = new SortedList<TKey, T>(Dictionary, _comparer)); }
        }

        public T this[TKey key]
        {
            get
            {
                T result;
                // A missing key yields default(T) rather than an exception.
                Dictionary.TryGetValue(key, out result);
                return result;
            }
        }

        public int Count
        {
            get { return Dictionary.Count; }
        }

        public IList<TKey> Keys
        {
            get { return List.Keys; }
        }

        public IList<T> Values
        {
            get { return List.Values; }
        }

        /// <summary>
        /// Key order makes First the item with the smallest key and Last the one with the largest;
        /// both are default(T) when the list is empty.
        /// </summary>
        public T First
        {
            get { return Count > 0 ? Values[0] : default(T); }
        }

        public T Last
        {
            get { return Count > 0 ? Values[Count - 1] : default(T); }
        }

        internal int Capacity
        {
            // Reads always return 0; a write takes effect only while the dictionary is empty, and
            // then replaces it with one presized to the value.
            get { return 0; }
            set { if (Dictionary.Count == 0) Dictionary = new Dictionary<TKey, T>(value); }
        }

        IEnumerator<T> IEnumerable<T>.GetEnumerator()
        {
            lock (_enumeratorSync)
            {
                _enumeratorCounter++;
                // The counter rises before the enumerator is returned and falls only when Dispose
                // runs, which foreach does.
                return new Enumerator(Values.GetEnumerator(), this);
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            lock (_enumeratorSync)
            {
                _enumeratorCounter++;
                return new Enumerator(Values.GetEnumerator(), this);
            }
        }

        private void DisposeEnumerator()
        {
            lock (_enumeratorSync)
                _enumeratorCounter--;
        }

        private delegate void Action();

        /// <summary>
        /// Runs a cache patch only when the cache exists and no enumerator is open, because
        /// changing a SortedList during enumeration invalidates that enumeration; in every other
        /// case the cache is discarded instead. Example: an Add while a foreach is running updates
        /// the dictionary and sets _list to null, so the next Values read rebuilds it.
        /// </summary>
        private void SafeEnumeratorAction(Action action)
        {
            if (_list != null)
            {
                lock (_enumeratorSync)
                {
                    if (_enumeratorCounter == 0)
                    {
                        try
                        {
                            action();
                        }
                        catch
                        {
                            _list = null;
                        }
                    }
                    else
                    {
                        _list = null;
                    }
                }
            }
        }

        internal void Clear()
        {
            Dictionary.Clear();
            _list = null;
        }

        internal void Add(TKey key, T item)
        {
            Dictionary.Add(key, item);
            // Dictionary.Add throws on a duplicate key before the cache is touched; the cache uses
            // the indexer, so it overwrites rather than throws.
            SafeEnumeratorAction(() => _list[key] = item);
        }

        internal void Remove(TKey key)
        {
            Dictionary.Remove(key);
            SafeEnumeratorAction(() => _list.Remove(key));
        }

        internal void Update(TKey key, T item)
        {
            Dictionary[key] = item;
            SafeEnumeratorAction(() => _list[key] = item);
        }

        public bool ContainsKey(TKey key)
        {
            return Dictionary.ContainsKey(key);
        }

        public IList<T> SortedValues(Comparison<T> comparer)
        {
            // Sorts a copy, so the stored key order is unaffected.
            var list = new List<T>(Values);
            list.Sort(comparer);
            return list;
        }

        public virtual T GetByIndex(int index)
        {
            return Values[index];
        }

        private class Enumerator : MarshalByRefObject, IEnumerator<T>
        {
            private readonly IEnumerator<T> _aggregated;
            private readonly KeyedList<TKey, T> _container;

            public Enumerator(IEnumerator<T> enumerator, KeyedList<TKey, T> container)
            {
                _container = container;
                _aggregated = enumerator;
            }

            public T Current
            {
                get { return _aggregated.Current; }
            }

            public void Dispose()
            {
                _aggregated.Dispose();
                _container.DisposeEnumerator();
            }

            object IEnumerator.Current
            {
                get { return _aggregated.Current; }
            }

            public bool MoveNext()
            {
                return _aggregated.MoveNext();
            }

            public void Reset()
            {
                _aggregated.Reset();
            }
        }
    }
}
