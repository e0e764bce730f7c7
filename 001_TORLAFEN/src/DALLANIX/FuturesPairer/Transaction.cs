using System;
using System.Collections.Generic;

namespace DALLANIX.FuturesPairer
{
    /// <summary>
    /// One fill of an account in a contract: signed quantity (buys positive), price and business
    /// day, plus the pairs that currently use its quantity.
    /// </summary>
    internal class Transaction
    {
        private readonly List<Pair> Pairs = new List<Pair>();

        public Transaction(int id, int accountId, int orderId, DateTime executionDateTime, int contractId, long quantity, decimal price, DateTime businessDay, decimal contractSize, int currencyId)
        {
            Id = id;
            AccountId = accountId;
            ExecutionDateTime = executionDateTime;
            ContractId = contractId;
            Quantity = quantity;
            Price = price;
            BusinessDay = businessDay;
            ContractSize = contractSize;
            PositionKey = new PositionKey(accountId, contractId, businessDay);
        }

        /// <summary>
        /// A bust names only the fill it cancels; it has no quantity, contract or day.
        /// </summary>
        public static Transaction CreateBustTransaction(int id)
        {
            return new Transaction(id, 0, 0, DateTime.MinValue, 0, 0, 0m, DateTime.MinValue, 0m, 0) { IsBust = true };
        }

        public int Id { get; private set; }
        public int AccountId { get; private set; }
        public DateTime ExecutionDateTime { get; private set; }
        public int ContractId { get; private set; }
        public long Quantity { get; private set; }
        public decimal Price { get; private set; }
        public DateTime BusinessDay { get; private set; }
        public decimal ContractSize { get; private set; }
        public bool IsBust { get; private set; }
        public PositionKey PositionKey { get; private set; }

        /// <summary>
        /// Quantity of archived pairs: no longer linked, but still counted as paired.
        /// </summary>
        public long HiddenPairedQty { get; set; }

        public bool IsBuy { get { return Quantity > 0; } }

        public long UnpairedQty
        {
            get
            {
                long paired = HiddenPairedQty;
                foreach (var pair in Pairs) paired += pair.Quantity;
                return Math.Abs(Quantity) - paired;
            }
        }

        public long UnpairedQtySigned { get { return IsBuy ? UnpairedQty : -UnpairedQty; } }

        /// <summary>
        /// True when a pair joins this fill with a fill of a later business day.
        /// </summary>
        public bool HasPairedWithNextSession { get { return Pairs.Exists(x => BusinessDay < x.LatestBusinessDate); } }

        public bool IsSameSession(DateTime businessDay)
        {
            return BusinessDay == businessDay;
        }

        /// <summary>
        /// True when a pair joins this fill with a fill the predicate accepts.
        /// </summary>
        public bool HasPairedWith(Predicate<Transaction> predicate)
        {
            return Pairs.Exists(x => predicate(ReferenceEquals(x.BuyTransaction, this) ? x.SellTransaction : x.BuyTransaction));
        }

        /// <summary>
        /// Links the pair once; the same pair object assigned again (a reload) is ignored.
        /// </summary>
        public void AssignPair(Pair pair)
        {
            if (!Pairs.Exists(x => ReferenceEquals(x, pair))) Pairs.Add(pair);
        }

        public void Unpair(Pair pair)
        {
            int index = Pairs.FindIndex(x => ReferenceEquals(x, pair));
            if (index >= 0) Pairs.RemoveAt(index);
        }

        /// <summary>
        /// Pairs this fill with the opposite one for what both leave open.
        /// </summary>
        public Pair PairWith(Transaction opposite)
        {
            var pair = IsBuy ? new Pair(this, opposite) : new Pair(opposite, this);
            AssignPair(pair);
            opposite.AssignPair(pair);
            return pair;
        }

        /// <summary>
        /// Discards the pairs the predicate accepts, which frees their quantity on both sides, and
        /// returns them.
        /// </summary>
        public List<Pair> DiscardPairs(Predicate<Pair> predicate)
        {
            var result = Pairs.FindAll(predicate);
            foreach (var pair in result)
            {
                pair.Discard();
                // Pairs loaded without their other side are unlinked here too.
                Unpair(pair);
            }
            return result;
        }

        public override string ToString()
        {
            return string.Format("#{0} {1}@{2} {3:d}", Id, Quantity, Price, BusinessDay);
        }
    }
}
