/*
 * Immutable pair ordered by Left, then by Right on ties, using default comparers; for example
 * (1,"b") sorts after (1,"a").
 */
namespace TORLAFEN.Transport
{
using System;
using System.Collections.Generic;

class Pair<T, U> : IComparable<Pair<T, U>>
{
    public readonly T Left;
    public readonly U Right;

    public Pair(T left, U right)
    {
        Left = left;
        Right = right;
    }

    #region IComparable<Pair<T,U>> Members

    public int CompareTo(Pair<T, U> other)
    {
        int ret = Comparer<T>.Default.Compare(Left, other.Left);
        if (ret == 0)
            ret = Comparer<U>.Default.Compare(Right, other.Right);
        return ret;
    }

    #endregion

}

}
