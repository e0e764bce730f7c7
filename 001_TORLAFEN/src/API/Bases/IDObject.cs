/*
 * Gives objects an ID that must be non-null at construction and can be changed only inside the
 * assembly, and orders them by that ID through IComparable. The int form fixes its hash code to
 * the ID given at construction.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace TORLAFEN.API.Bases
{
    /// <summary>
    /// Base class for all ID-able objects
    /// </summary>
    [ComVisible(false)]
    public class IDObject<T> : MarshalByRefObject, IComparable
    {
        internal T _id;

        protected IDObject(T id)
        {
            if (id == null)
                throw new ArgumentNullException("id");
            ID = id;
        }

        public T ID
        {
            get { return _id; }
            internal set { _id = value; }
        }

        int IComparable.CompareTo(object obj)
        {
            // The argument is cast to IDObject<T>, so an argument of another type throws
            // InvalidCastException.
            var that = (IDObject<T>)obj;
            return DefaultComparer.Compare(ID, that.ID);
        }

        protected static Comparer<T> DefaultComparer = Comparer<T>.Default;
    }

    [ComVisible(false)]
    public class IDObject : IDObject<int>, IComparable
    {
        private readonly int _hashId;

        protected IDObject(int id)
            : base(id)
        {
            _hashId = id;
        }

        int IComparable.CompareTo(object obj)
        {
            var that = obj as IDObject;
            return ID.CompareTo(that.ID);
        }

        /// <summary>
        /// Hashes the ID captured at construction, so the hash stays the same after a later ID
        /// change such as UpdateID makes.
        /// </summary>
        public override int GetHashCode()
        {
            return _hashId.GetHashCode();
        }
    }
}
