using System;
using System.Collections.Generic;

namespace DALLANIX.FuturesPairer
{
    /// <summary>
    /// Loads a data unit in the form it pairs in, and pairs a batch of fills into it.
    /// </summary>
    internal interface Algorithm<T> where T : AlgorithmDataUnit
    {
        T Preprocess(DataLoad dataLoad);
        DataPatch Pair(T loadedDataUnit, TransactionBatch transactionBatch);
        void SetLogger(Logger logger);
    }

    /// <summary>
    /// The loaded fills of one account and contract.
    /// </summary>
    internal interface AlgorithmDataUnit
    {
        /// <summary>
        /// True when the unit does not hold that business day, so it has to be loaded again.
        /// </summary>
        bool IncompleteData(DateTime businessDay);
        IEnumerable<Transaction> UnpairedTransactions { get; }
    }

    internal interface CacheItem<K>
    {
        K Key { get; }
    }

    internal interface Cache<K, V> where V : CacheItem<K>
    {
        /// <summary>
        /// Returns the item or null.
        /// </summary>
        V Get(K key);
        void Set(V item);
    }

    /// <summary>
    /// Where fills and pairs are kept between pairing steps.
    /// </summary>
    internal interface DataRepository
    {
        /// <summary>
        /// The fills and pairs that can still change from the key's business day on.
        /// </summary>
        DataLoad Load(PositionKey positionKey);
        void Apply(DataPatch dataPatch);
        /// <summary>
        /// Pairs up to this day have been swept into cash.
        /// </summary>
        DateTime GetLastSweepBusinessDate(Transaction transaction);
        decimal GetCurrencyRate(int contractID);
        /// <summary>
        /// Stores away the pairs closed before the trade date; returns the fills kept.
        /// </summary>
        IEnumerable<Transaction> Archive(DateTime tradeDate);
    }

    internal interface Logger
    {
        void Error(Exception ex);
        void Error(string fmt, params object[] args);
        void Warn(string fmt, params object[] args);
        void Info(string fmt, params object[] args);
        void Debug(string fmt, params object[] args);
        /// <summary>
        /// Adds a context property to the log lines until disposed; may return null.
        /// </summary>
        IDisposable Stack<T>(string property, T item);
    }

    /// <summary>
    /// Supplies batches to pull and learns how each one ended.
    /// </summary>
    internal interface TransactionSource
    {
        IEnumerable<TransactionBatch> GetTransactions();
        void Complete(TransactionBatch transactionBatch, bool successful);
    }

    /// <summary>
    /// Runs the pairing of one account and contract.
    /// </summary>
    internal interface TaskDispatcher
    {
        void Dispatch(AccountAndContract key, Action task);
    }

    /// <summary>
    /// Runs every task at once on the calling thread, one at a time, so Process returns with all
    /// work done.
    /// </summary>
    internal class SingleThreadTaskDispatcher : TaskDispatcher
    {
        private readonly object Sync = new object();

        public void Dispatch(AccountAndContract key, Action task)
        {
            lock (Sync) task();
        }
    }

    internal struct ZipResult<T>
    {
        public T Result;
        public bool ShiftLeft;
        public bool ShiftRight;
    }

    internal static class EnumerableExt
    {
        /// <summary>
        /// Walks two lists together: the step sees both heads, may yield a result (null is
        /// skipped) and says which heads to move past. It stops at the end of either list, or
        /// when a step moves neither.
        /// </summary>
        public static IEnumerable<R> Zip<T, R>(List<T> left, List<T> right, Func<T, T, ZipResult<R>> step) where R : class
        {
            int i = 0, j = 0;
            while (i < left.Count && j < right.Count)
            {
                var result = step(left[i], right[j]);
                if (result.Result != null) yield return result.Result;
                if (!result.ShiftLeft && !result.ShiftRight) yield break;
                if (result.ShiftLeft) i++;
                if (result.ShiftRight) j++;
            }
        }
    }
}
