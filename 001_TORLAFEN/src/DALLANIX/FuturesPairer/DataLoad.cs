/*
 * Copies a position's transactions and pairs into lists and links each pair to its two
 * transactions by id.
 */
using System.Collections.Generic;

namespace DALLANIX.FuturesPairer
{
    internal class DataLoad
    {
        public readonly PositionKey PositionKey;
        public readonly List<Pair> Pairs;
        public readonly List<Transaction> Transactions;

        public DataLoad(PositionKey positionKey, IEnumerable<Transaction> transactions, IEnumerable<Pair> pairs)
        {
            PositionKey = positionKey;
            Transactions = new List<Transaction>(transactions);
            Pairs = new List<Pair>(pairs);

            PreparePairs();
        }

        private void PreparePairs()
        {
            PreparePairs(Transactions, Pairs);
        }

        /// <summary>
        /// Indexes transactions by id. For each pair whose buy and sell ids are both present, it
        /// sets both transaction references and registers the pair with each transaction. Pairs
        /// with either id missing are left unlinked.
        /// </summary>
        public static void PreparePairs(IEnumerable<Transaction> transactions, IEnumerable<Pair> pairs)
        {
            var transactionById = TORLAFEN.Tools.ToDictionary(transactions, x => x.Id);
            foreach (var pair in pairs)
            {
                Transaction buyTransaction, sellTransaction;
                if (transactionById.TryGetValue(pair.BuyTransactionId, out buyTransaction)
                    && transactionById.TryGetValue(pair.SellTransactionId, out sellTransaction))
                {
                    pair.BuyTransaction = buyTransaction;
                    buyTransaction.AssignPair(pair);
                    pair.SellTransaction = sellTransaction;
                    sellTransaction.AssignPair(pair);
                }
            }
        }
    }
}
