using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace TORLAFEN.API.Bases
{
    /// <summary>
    /// Basic presentation of set that is based on SortedList with the same keys and values.
    /// </summary>
    /// <typeparam name="T">Item type.</typeparam>
    [ComVisible(false)]
    internal class Set<T> : SortedList<T, T>, IEnumerable<T>
    {
        /// <summary>
        /// Adding an item already present throws ArgumentException from SortedList.Add.
        /// </summary>
        public new void Add(T item)
        {
            base.Add(item, item);
        }

        /// <summary>
        /// Yields items in sort order. This hides the pair enumerator only when the static type is
        /// Set&lt;T&gt;.
        /// </summary>
        public new IEnumerator<T> GetEnumerator()
        {
            return Values.GetEnumerator();
        }
    }
}
