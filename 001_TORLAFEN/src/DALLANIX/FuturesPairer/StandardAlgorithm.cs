using System;
using System.Collections.Generic;

namespace DALLANIX.FuturesPairer
{
    /// <summary>
    /// Pairs by business-day sessions: a batch changes its earliest day's session, and every later
    /// session is paired again with what the session before it carries forward.
    /// </summary>
    internal class StandardAlgorithm : Algorithm<TradingActivity>
    {
        private Logger Logger;

        public void SetLogger(Logger logger)
        {
            Logger = logger;
        }

        public TradingActivity Preprocess(DataLoad dataLoad)
        {
            return TradingActivity.Load(dataLoad);
        }

        /// <summary>
        /// Inserts the batch's fills and drops the busted ones, then pairs from the earliest
        /// touched session to the last. Every session of the activity must already exist for the
        /// days of the batch's fills (the pairer reloads the activity otherwise).
        /// </summary>
        public DataPatch Pair(TradingActivity loadedDataUnit, TransactionBatch transactionBatch)
        {
            var patch = new DataPatch();
            var added = new Dictionary<TradingSession, List<Transaction>>();
            var removed = new Dictionary<TradingSession, List<Transaction>>();
            TradingSession first = null;
            foreach (var transaction in transactionBatch.Transactions)
            {
                if (transaction.IsBust)
                {
                    // The busted fill is dropped from the first session that holds it; the
                    // sessions after it then no longer receive it.
                    TradingSession holder = null;
                    Transaction busted = null;
                    foreach (var session in loadedDataUnit.Sessions)
                    {
                        busted = Find(session, transaction.Id);
                        if (busted != null) { holder = session; break; }
                    }
                    if (busted == null)
                    {
                        if (Logger != null) Logger.Warn("Bust of unknown transaction {0}", transaction.Id);
                        continue;
                    }
                    Add(removed, holder, busted);
                    patch.RemovedTransactions.Add(busted);
                    first = Earlier(first, holder);
                }
                else
                {
                    var session = loadedDataUnit[transaction.BusinessDay];
                    if (session == null) throw new InvalidOperationException("No session loaded for " + transaction);
                    var known = Find(session, transaction.Id);
                    if (known != null && !ReferenceEquals(known, transaction))
                    {
                        if (Logger != null) Logger.Warn("Transaction {0} is already paired", transaction.Id);
                        continue;
                    }
                    Add(added, session, transaction);
                    patch.NewTransactions.Add(transaction);
                    first = Earlier(first, session);
                }
            }
            if (first == null) return patch;

            // Pairs reaching past the first session are undone, since every later session is
            // paired again.
            patch.DiscardedPairs.AddRange(first.DiscardNextSessionPairs());
            TradingSession prev = null;
            for (var session = first; session != null; prev = session, session = session.NextSession)
            {
                List<Transaction> list;
                if (removed.TryGetValue(session, out list))
                    foreach (var transaction in list)
                    {
                        patch.DiscardedPairs.AddRange(TORLAFEN.Tools.NotNull<Pair>((transaction.IsBuy ? session.Bought : session.Sold).Remove(transaction)));
                        patch.DiscardedPairs.AddRange(transaction.DiscardPairs(x => true));
                    }
                if (added.TryGetValue(session, out list))
                    foreach (var transaction in list)
                    {
                        var side = transaction.IsBuy ? session.Bought : session.Sold;
                        // A fill the reload already placed is taken out first, so inserting it
                        // undoes the same pairs as for a fill never seen.
                        patch.DiscardedPairs.AddRange(TORLAFEN.Tools.NotNull<Pair>(side.Remove(transaction)));
                        patch.DiscardedPairs.AddRange(TORLAFEN.Tools.NotNull<Pair>(side.Add(transaction)));
                    }
                if (prev == null) patch.NewPairs.AddRange(session.Zip());
                else
                {
                    var nextDay = session.PositionKey.BusinessDay;
                    patch.Add(session.ReplacePast(TORLAFEN.Tools.ToList<Transaction>(TORLAFEN.Tools.Filter<Transaction>(prev.AllTransactions,
                        x => x.UnpairedQty != 0 || x.HasPairedWith(y => y.BusinessDay >= nextDay)))));
                }
            }

            // A pair made and undone within this step is reported in neither list.
            var transient = patch.NewPairs.FindAll(x => x.Discarded);
            patch.NewPairs.RemoveAll(x => x.Discarded);
            patch.DiscardedPairs.RemoveAll(x => transient.Exists(y => ReferenceEquals(x, y)));
            if (Logger != null) Logger.Debug("{0}: {1} new pairs, {2} discarded", loadedDataUnit.Key, patch.NewPairs.Count, patch.DiscardedPairs.Count);
            return patch;
        }

        private static Transaction Find(TradingSession session, int id)
        {
            foreach (var transaction in session.AllTransactions)
                if (transaction.Id == id) return transaction;
            return null;
        }

        private static void Add(Dictionary<TradingSession, List<Transaction>> map, TradingSession session, Transaction transaction)
        {
            List<Transaction> list;
            if (!map.TryGetValue(session, out list)) map[session] = list = new List<Transaction>();
            list.Add(transaction);
        }

        private static TradingSession Earlier(TradingSession x, TradingSession y)
        {
            return x == null || y.PositionKey.BusinessDay < x.PositionKey.BusinessDay ? y : x;
        }
    }
}
