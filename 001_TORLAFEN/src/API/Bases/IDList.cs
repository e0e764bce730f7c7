/*
 * Specializes the keyed list so each item is stored under its own ID, and hides the two-argument
 * Add so callers can't choose a different key. The int-keyed variant supplies one shared comparer
 * that orders IDs ascending.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace TORLAFEN.API.Bases
{
    /// <summary>
    /// List of objects that are keyed by their ID.
    /// </summary>
    /// <typeparam name="TKey">Type of ID.</typeparam>
    /// <typeparam name="T">Value type.</typeparam>
    [ComVisible(false)]
    public class IDList<TKey, T> : KeyedList<TKey, T> where T : IDObject<TKey>
    {
        public IDList() { }

        public IDList(IComparer<TKey> comparer)
            : base(comparer)
        {
        }

        internal void Add(T item)
        {
            Add(item.ID, item);
        }

        internal void Update(T item)
        {
            Update(item.ID, item);
        }

        private new void Add(TKey key, T item)
        {
            base.Add(key, item);
        }

        /// <summary>
        /// Re-keys an item: it is removed under oldID, its ID is changed, then it is added under
        /// newID. Returns null when oldID is absent, and Add throws if newID is already present.
        /// </summary>
        internal T UpdateID(TKey oldID, TKey newID)
        {
            var itemOld = this[oldID];
            if (itemOld == null)
                return null;
            Remove(oldID);
            itemOld.ID = newID;
            Add(itemOld);
            return itemOld;
        }
    }

    [ComVisible(false)]
    public class IDList<T> : IDList<int, T> where T : IDObject<int>
    {
        private class ComparerImpl : MarshalByRefObject, IComparer<int>
        {
            public int Compare(int x, int y)
            {
                return x.CompareTo(y);
            }
        }

        private static readonly ComparerImpl Comparer = new ComparerImpl();

        public IDList()
            : base(Comparer)
        {
        }
    }
}
