using System;
using System.Collections.Generic;

namespace DALLANIX.FuturesPairer
{
    /// <summary>
    /// Runs pairing: splits each batch by account and contract, brings the data unit of each into
    /// the cache (loading it from the repository when it lacks a day of the batch), lets the
    /// algorithm pair, prices the resulting patch and hands it to the repository.
    /// </summary>
    internal class Pairer<TAlgorithm, TDataUnit, TDispatcher, TCache, TRepository>
        where TAlgorithm : Algorithm<TDataUnit>, new()
        where TDataUnit : class, CacheItem<AccountAndContract>, AlgorithmDataUnit
        where TDispatcher : TaskDispatcher, new()
        where TCache : Cache<AccountAndContract, TDataUnit>, new()
        where TRepository : DataRepository
    {
        protected readonly TRepository DataRepository;
        private readonly Logger Log;
        private readonly TAlgorithm Algorithm = new TAlgorithm();
        private readonly TDispatcher Dispatcher = new TDispatcher();
        private readonly TCache Cache = new TCache();

        public Pairer(TransactionSource transactionSource, TRepository dataRepository, Logger logger)
        {
            DataRepository = dataRepository;
            Log = logger;
            Algorithm.SetLogger(logger);
        }

        public void Process(TransactionBatch transactionBatch)
        {
            var groups = new Dictionary<AccountAndContract, List<Transaction>>();
            foreach (var transaction in transactionBatch.Transactions)
            {
                List<Transaction> list;
                var key = transaction.PositionKey.AccountAndContract;
                if (!groups.TryGetValue(key, out list)) groups[key] = list = new List<Transaction>();
                list.Add(transaction);
            }
            foreach (var group in groups)
            {
                var key = group.Key;
                var transactions = group.Value;
                Dispatcher.Dispatch(key, () => Process(key, transactions));
            }
        }

        private void Process(AccountAndContract key, List<Transaction> transactions)
        {
            using (Log.Stack("Position", key))
            {
                var unit = GetDataUnit(key, transactions);
                var patch = Algorithm.Pair(unit, new TransactionBatch(transactions));
                patch.AccountAndContract = unit.Key;
                foreach (var pair in patch.NewPairs) pair.CalculatePurchaseAndSale(DataRepository.GetCurrencyRate(pair.BuyTransaction.ContractId));
                var difference = default(PurchaseAndSalesDifference);
                foreach (var pair in patch.NewPairs) difference = difference.Add(Amount(pair, 1));
                foreach (var pair in patch.DiscardedPairs) difference = difference.Add(Amount(pair, -1));
                patch.PurchaseAndSalesDifference = difference;
                patch.CostBasis = CostBasis.Of(unit.UnpairedTransactions);
                DataRepository.Apply(patch);

                // Pairs closed before the last sweep are settled and no longer needed.
                var sweep = DataRepository.GetLastSweepBusinessDate(transactions[0]);
                if (sweep > DateTime.MinValue) DataRepository.Archive(sweep);
            }
        }

        /// <summary>
        /// A pair's result counts as swept when it closed on or before the last sweep day.
        /// </summary>
        private PurchaseAndSalesDifference Amount(Pair pair, int sign)
        {
            var amount = sign * pair.PurchaseAndSale;
            bool swept = pair.LatestBusinessDate <= DataRepository.GetLastSweepBusinessDate(pair.BuyTransaction);
            return new PurchaseAndSalesDifference { Swept = swept ? amount : 0m, Unswept = swept ? 0m : amount };
        }

        /// <summary>
        /// Reloads the unit from the earliest day of the batch when it is not cached or misses a
        /// day (a bust needs the whole history, since its fill's day is unknown). The batch's new
        /// fills join the load, so their days get sessions.
        /// </summary>
        private TDataUnit GetDataUnit(AccountAndContract key, List<Transaction> transactions)
        {
            var unit = Cache.Get(key);
            bool hasBust = transactions.Exists(x => x.IsBust);
            // A bust carries no account or contract; it belongs to the cached unit.
            if (hasBust && unit != null) key = unit.Key;
            var day = DateTime.MaxValue;
            foreach (var transaction in transactions)
            {
                var businessDay = transaction.IsBust ? DateTime.MinValue : transaction.BusinessDay;
                if (businessDay < day) day = businessDay;
            }
            if (unit != null && !transactions.Exists(x => unit.IncompleteData(x.IsBust ? DateTime.MinValue : x.BusinessDay))) return unit;

            var dataLoad = DataRepository.Load(new PositionKey(key.Account, key.ContractID, day));
            var loadedIds = new HashSet<int>(dataLoad.Transactions.ConvertAll(x => x.Id));
            dataLoad.Transactions.AddRange(transactions.FindAll(x => !x.IsBust && !loadedIds.Contains(x.Id)));
            unit = Algorithm.Preprocess(dataLoad);
            Cache.Set(unit);
            return unit;
        }
    }
}
