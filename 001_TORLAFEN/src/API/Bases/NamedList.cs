/*
 * Defines objects whose sort key is their non-null name, and a list that indexes them by ID and by
 * name. By default names are ordered with string.CompareTo, which compares using the current
 * culture; another comparer can be passed in.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace TORLAFEN.API.Bases
{
    [ComVisible(false)]
    public class NamedObject : IDObject, INamed, IKeyed<string>
    {
        public NamedObject(int id, string name)
            : base(id)
        {
            if (name == null)
                throw new ArgumentNullException("name");

            Name = name;
        }

        /// <summary>
        /// The setter is internal; the list files an item in the name index under the name it has
        /// when added, so a later change to Name doesn't move it.
        /// </summary>
        public string Name { get; internal set; }

        public override string ToString()
        {
            return Name;
        }

        string IKeyed<string>.Key
        {
            get { return Name; }
        }
    }

    /// <summary>
    /// List of objects that are keyed by their name and by their id.
    /// </summary>
    /// <typeparam name="T">Value type.</typeparam>
    [ComVisible(false)]
    public class NamedList<T> : IDKeyList<int, string, T> where T : NamedObject
    {
        private class ComparerImpl : MarshalByRefObject, IComparer<string>
        {
            public int Compare(string x, string y)
            {
                return x.CompareTo(y);
            }
        }

        private static readonly ComparerImpl Comparer = new ComparerImpl();

        public NamedList()
            : base(Comparer)
        {
        }

        public NamedList(IComparer<string> comparer)
            : base(comparer)
        {
        }
    }
}
