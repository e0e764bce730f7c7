/*
 * Orders transactions by ascending Id.
 */
using System.Collections.Generic;

namespace DALLANIX.FuturesPairer
{
    internal class BasicComparer : IComparer<Transaction>
    {
        public int Compare(Transaction x, Transaction y)
        {
            return x.Id.CompareTo(y.Id);
        }
    }
}
