/*
 * Collects the changes one pairing step makes: pairs and transactions to drop and to add. It also
 * carries the resulting purchase-and-sale difference, cost basis and account-contract key.
 */
using System.Collections.Generic;

namespace DALLANIX.FuturesPairer
{
    class DataPatch
    {
        public readonly List<Pair> DiscardedPairs = new List<Pair>();
        public readonly List<Pair> NewPairs = new List<Pair>();
        public readonly List<Transaction> RemovedTransactions = new List<Transaction>();
        public readonly List<Transaction> NewTransactions = new List<Transaction>();

        public PurchaseAndSalesDifference PurchaseAndSalesDifference;
        public CostBasis CostBasis;
        public AccountAndContract AccountAndContract;

        /// <summary>
        /// Only the four lists count; totals alone do not mark a change.
        /// </summary>
        public bool HasChanges { get { return DiscardedPairs.Count > 0 || NewPairs.Count > 0 || RemovedTransactions.Count > 0 || NewTransactions.Count > 0; } }

        /// <summary>
        /// Appends the other patch's lists; the value fields keep this patch's values.
        /// </summary>
        internal void Add(DataPatch dataPatch)
        {
            DiscardedPairs.AddRange(dataPatch.DiscardedPairs);
            NewPairs.AddRange(dataPatch.NewPairs);
            RemovedTransactions.AddRange(dataPatch.RemovedTransactions);
            NewTransactions.AddRange(dataPatch.NewTransactions);
        }
    }
}
