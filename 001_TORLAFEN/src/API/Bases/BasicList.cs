/*
 * Wraps a private List<T> so that code outside the assembly can only read it, through the indexer,
 * Count and enumeration, while code inside the assembly adds, removes, clears and sorts it.
 * Deriving from MarshalByRefObject lets instances be used by reference across application domains.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace TORLAFEN.API.Bases
{
    /// <summary>
    /// Simply aggregated List class.
    /// </summary>
    [ComVisible(false)]
    public class BasicList<T> : MarshalByRefObject, IEnumerable<T>
    {
        private readonly List<T> _list = new List<T>();

        internal BasicList() { }

        /// <summary>
        /// Copies the given items in their order; List.AddRange throws on a null sequence.
        /// </summary>
        public BasicList(IEnumerable<T> items)
        {
            _list.AddRange(items);
        }

        public T this[int index]
        {
            get { return _list[index]; }
        }

        public int Count
        {
            get { return _list.Count; }
        }

        internal void Add(T item)
        {
            _list.Add(item);
        }

        /// <summary>
        /// Removes only the first item equal to the argument under default equality; a missing item
        /// is ignored.
        /// </summary>
        internal void Remove(T item)
        {
            _list.Remove(item);
        }

        internal void RemoveAll(Predicate<T> predicate)
        {
            _list.RemoveAll(predicate);
        }

        internal void Clear()
        {
            _list.Clear();
        }

        internal void AddRange(IEnumerable<T> collection)
        {
            _list.AddRange(collection);
        }

        internal void Sort(Comparison<T> comparison)
        {
            _list.Sort(comparison);
        }

        IEnumerator<T> IEnumerable<T>.GetEnumerator()
        {
            return _list.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return _list.GetEnumerator();
        }
    }
}
