/*
 * Wraps the pairing engine for a single contract, with a repository that keeps transactions and
 * pairs in memory. Process splits fills into batches, resets the running totals and feeds each
 * batch to the base pairer. It then reports cash difference, average price and net position from
 * what the repository accumulated. Each patch the repository applies is forwarded to the callback
 * given at construction, after the repository's own lists are updated. The cache keeps one item,
 * the logging methods do nothing, and currency rates are fixed at 1.
 */
using System;
using System.Collections.Generic;
using DALLANIX.FuturesPairer;

namespace TORLAFEN.API.FuturesPairer
{
    class PositionPairer : Pairer<StandardAlgorithm, TradingActivity, SingleThreadTaskDispatcher, InMemoryCache<AccountAndContract, TradingActivity>, PositionDataRepository>
    {
        private readonly Contract Contract;

        public PositionPairer(Contract Contract, Action<DataPatch> applyDataPatch)
            : base(new NoTransactionSource(), new PositionDataRepository(applyDataPatch), new Logger())
        {
            this.Contract = Contract;
        }

        /// <summary>
        /// Maps a timestamp to its trading business day in local time: moments later than two
        /// seconds after the contract's daily close belong to the next date. With a close of 16:00,
        /// a fill at 16:00:03 rolls to the next date, while 16:00:02 stays on the same date because
        /// the comparison is strict.
        /// </summary>
        private DateTime GetBusinessDay(DateTime dateTime)
        {
            dateTime = dateTime.ToLocalTime();
            var date = dateTime.Date;
            var time = dateTime.TimeOfDay;
            if (Contract.BaseContract.DayClose.Add(TimeSpan.FromSeconds(2)) < time) date = date.AddDays(1);
            return date;
        }

        public PairingResult Process(IEnumerable<PositionFill> fills)
        {
            return Process(GroupBatch(fills));
        }

        /// <summary>
        /// PreProcess must run first so the returned totals describe only this call's batches.
        /// </summary>
        private PairingResult Process(IEnumerable<TransactionBatch> batchs)
        {
            DataRepository.PreProcess();
            foreach (var batch in batchs) base.Process(batch);

            return new PairingResult
            {
                CashDiff = DataRepository.CurrentPurchaseAndSalesDifference.Total,
                AvgPrice = (double)DataRepository.CurrentCostBasis.AvgPrice,
                NetPos = (int)DataRepository.CurrentCostBasis.NetPos,
            };
        }

        /// <summary>
        /// Inactive fills each become a separate bust batch, yielded before one batch holding all
        /// active fills. No active batch is yielded when there are no active fills. The sequence is
        /// lazy and enumerates fills twice, once per filter.
        /// </summary>
        private IEnumerable<TransactionBatch> GroupBatch(IEnumerable<PositionFill> fills)
        {
            foreach (var fill in Tools.Filter(fills, x => !x.Active))
            {
                var outTrans = new TransactionBatch(new List<DALLANIX.FuturesPairer.Transaction> { DALLANIX.FuturesPairer.Transaction.CreateBustTransaction(fill.ID) });
                yield return outTrans;
            }

            var transactions = Tools.ToList(Tools.Convert(Tools.Filter(fills, x => x.Active), ToTransaction));
            if (transactions.Count > 0) yield return new TransactionBatch(transactions);
        }

        private DALLANIX.FuturesPairer.Transaction ToTransaction(PositionFill fill)
        {
            var qty = fill.Quantity;
            // Quantity keeps its sign, price and contract size become decimal, and the business
            // day comes from GetBusinessDay.
            return new DALLANIX.FuturesPairer.Transaction(fill.ID, 0, 0, fill.Timestamp, Contract.ID, qty, (decimal)fill.Price, GetBusinessDay(fill.Timestamp), (decimal)Contract.ContractSize, Contract.BaseContract.Currency.ID);
        }

        /// <summary>
        /// Sums the realised purchase-and-sale amounts of pairs whose latest business date is on or
        /// after the current business day.
        /// </summary>
        public double RealizedPnL
        {
            get
            {
                var businessDate = GetBusinessDay(DateTime.UtcNow);

                return DataRepository.GetRealizedPnL(businessDate);
            }
        }
    }

    /// <summary>
    /// Holds a single item: Get ignores its key and returns whatever Set stored last, or the type's
    /// default before any Set.
    /// </summary>
    class InMemoryCache<KeyT, ItemT> : Cache<KeyT, ItemT> where ItemT : CacheItem<KeyT>
    {

        public ItemT Get(KeyT key)
        {
            return Data;
        }

        public void Set(ItemT item)
        {
            Data = item;
        }

        private ItemT Data = default(ItemT);
    }

    /// <summary>
    /// Keeps the engine's transactions and pairs in lists that start empty, and tracks the running
    /// totals that Process reports.
    /// </summary>
    class PositionDataRepository : DALLANIX.FuturesPairer.DataRepository
    {
        private readonly List<DALLANIX.FuturesPairer.Transaction> Transactions;
        private readonly List<DALLANIX.FuturesPairer.Pair> Pairs; //перечень пар
        private readonly Action<DataPatch> ApplyDataPatch;

        public DALLANIX.FuturesPairer.PurchaseAndSalesDifference CurrentPurchaseAndSalesDifference;
        public DALLANIX.FuturesPairer.CostBasis CurrentCostBasis;

        public PositionDataRepository(Action<DataPatch> ApplyDataPatch)
        {
            this.ApplyDataPatch = ApplyDataPatch;
            Transactions = new List<Transaction>();
            Pairs = new List<Pair>();
            DataLoad.PreparePairs(Transactions, Pairs);
            Pairs.RemoveAll(x => x.SellTransaction == null && x.BuyTransaction == null);
        }

        /// <summary>
        /// Loads transactions from the key's business day onward, plus older ones that still hold
        /// unpaired quantity or are paired with the next session. It also loads pairs whose latest
        /// business date reaches that day, and DataLoad then links the two sets.
        /// </summary>
        public DataLoad Load(PositionKey positionKey)
        {
            return new DataLoad(
                positionKey,
                Tools.Filter(Transactions, x => x.BusinessDay >= positionKey.BusinessDay || (x.BusinessDay < positionKey.BusinessDay && (x.UnpairedQty != 0 || x.HasPairedWithNextSession))),
                Tools.Filter(Pairs, x => x.LatestBusinessDate >= positionKey.BusinessDay)
                );
        }

        /// <summary>
        /// Resets both totals to their zero defaults.
        /// </summary>
        public void PreProcess()
        {
            CurrentPurchaseAndSalesDifference = default(PurchaseAndSalesDifference);
            CurrentCostBasis = default(CostBasis);
        }

        /// <summary>
        /// The difference is accumulated across patches, while the cost basis is replaced by each
        /// patch's value.
        /// </summary>
        public void Apply(DataPatch dataPatch)
        {
            CurrentPurchaseAndSalesDifference = CurrentPurchaseAndSalesDifference.Add(dataPatch.PurchaseAndSalesDifference);
            CurrentCostBasis = dataPatch.CostBasis;

            // A first new transaction with zero quantity marks a bust patch: it updates the totals
            // but neither changes the lists nor reaches the callback.
            if (dataPatch.NewTransactions.Count > 0 && dataPatch.NewTransactions[0].Quantity == 0)
            {
                //bust
                return;
            }

            if (dataPatch.DiscardedPairs.Count > 0)
            {
                // Lookups use Pair equality, which compares buy and sell transaction ids, so any
                // pair object with the same ids matches.
                var discardedPairs = Tools.ToDictionary(dataPatch.DiscardedPairs, x => x);
                Pairs.RemoveAll(x => discardedPairs.ContainsKey(x));
            }

            if (dataPatch.RemovedTransactions.Count > 0)
            {
                var removedTrans = Tools.ToDictionary(dataPatch.RemovedTransactions, x => x.Id);
                Transactions.RemoveAll(x => removedTrans.ContainsKey(x.Id));
            }

            // Removals happen before additions, and the callback runs only after both lists are
            // updated.
            Transactions.AddRange(dataPatch.NewTransactions);
            Pairs.AddRange(dataPatch.NewPairs);
            ApplyDataPatch(dataPatch);
        }


        public DateTime GetLastSweepBusinessDate(Transaction transaction)
        {
            return DateTime.MinValue;
        }

        public decimal GetCurrencyRate(int contractID)
        {
            // Every rate is 1, so amounts are not converted.
            return 1.0m;
        }

        internal double GetRealizedPnL(DateTime businessDay)
        {
            // Same filter as RealizedPnL: pairs whose latest business date is on or after the
            // given day. An empty match yields 0.
            var filtered = Tools.ToList(Tools.Filter(Pairs, x => businessDay <= x.LatestBusinessDate));
            if (filtered.Count > 0) return Tools.Sum(filtered, x => (double)x.PurchaseAndSale);
            return 0;
        }

        public IEnumerable<Transaction> Archive(DateTime tradeDate)
        {
            // Walks backwards so RemoveAt does not shift entries not yet visited. Archiving moves
            // a pair's quantity into both transactions' hidden paired quantity and unpairs them.
            for (int i = Pairs.Count - 1; i >= 0; i--)
            {
                var pair = Pairs[i];
                if (pair.LatestBusinessDate < tradeDate)
                {
                    pair.Archive();
                    Pairs.RemoveAt(i);
                }
            }
            // Transactions whose whole quantity is now hidden-paired are dropped, and the live
            // list itself is returned.
            Transactions.RemoveAll(x => x.HiddenPairedQty == x.Quantity);

            return Transactions;
        }
    }

    /// <summary>
    /// Every logging call does nothing, and Stack returns null, which a using statement accepts.
    /// </summary>
    class Logger : DALLANIX.FuturesPairer.Logger
    {
        public void Error(Exception ex)
        {
        }

        public void Error(string fmt, params object[] args)
        {
        }

        public void Warn(string fmt, params object[] args)
        {
        }

        public void Info(string fmt, params object[] args)
        {
        }

        public void Debug(string fmt, params object[] args)
        {
        }

        public IDisposable Stack<T>(string property, T item)
        {
            return null;
        }
    }
}
