/*
 * Keeps every item in two indexes: the base ID dictionary and a SortedList keyed by the item's
 * IKeyed sort key. Each mutator here updates both, and enumeration and Values follow sort-key
 * order rather than ID order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace TORLAFEN.API.Bases
{
    /// <summary>
    /// List keyed by id and by sortkey.
    /// </summary>
    /// <typeparam name="TSortKey">Type of sortkey.</typeparam>
    /// <typeparam name="T">Value type.</typeparam>
    [ComVisible(false)]
    public class IDKeyList<TKey, TSortKey, T> : IDList<TKey, T>, IEnumerable<T>
        where TKey : IComparable<TKey>
        where TSortKey : IComparable<TSortKey>
        where T : IDObject<TKey>, IKeyed<TSortKey>
    {
        /// <summary>
        /// Holds one entry per sort key, so adding a second item with the same sort key replaces
        /// the first here while both stay in the ID index.
        /// </summary>
        protected SortedList<TSortKey, T> SortedList;

        public IDKeyList()
        {
            SortedList = new SortedList<TSortKey, T>();
        }

        public IDKeyList(IComparer<TSortKey> comparer)
        {
            SortedList = new SortedList<TSortKey, T>(comparer);
        }

        public new T this[TSortKey key]
        {
            // Returns default(T) instead of throwing when no item has that sort key.
            get { return SortedList.ContainsKey(key) ? SortedList[key] : default(T); }
        }

        public new IList<T> Values
        {
            get { return SortedList.Values; }
        }

        internal new int Capacity
        {
            get { return base.Capacity; }
            set
            {
                base.Capacity = value;
                SortedList.Capacity = value;
            }
        }

        /// <summary>
        /// The ID index is updated first, and it throws on a duplicate ID before the sort index is
        /// touched.
        /// </summary>
        internal new void Add(T item)
        {
            base.Add(item);
            SortedList[item.Key] = item;
        }

        internal new void Update(T item)
        {
            if (ContainsKey(item.ID))
            {
                var old = Dictionary[item.ID];
                // If the stored item's sort key compares equal to the new one, nothing changes and
                // the stored object is kept; otherwise the old entry leaves both indexes before
                // the new item is added.
                if (SortedList.Comparer.Compare(old.Key, item.Key) == 0)
                    return;
                Remove(item.ID);
            }
            Add(item);
        }

        internal new void Remove(TKey key)
        {
            if (!Dictionary.ContainsKey(key))
                return;
            // The stored item is read before removal because its sort key, not its ID, locates it
            // in the sort index.
            var old = Dictionary[key];
            SortedList.Remove(old.Key);
            base.Remove(key);
        }

        internal new void Clear()
        {
            base.Clear();
            SortedList.Clear();
        }

        IEnumerator<T> IEnumerable<T>.GetEnumerator()
        {
            // Enumerates the sort index directly, not through the counting enumerator of the base
            // list.
            return SortedList.Values.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return SortedList.Values.GetEnumerator();
        }
    }
}
