/*
 * Links one buy and one sell transaction for a paired quantity and stores the resulting
 * purchase-and-sale amount. A pair's identity rests on the two transaction ids. Discard and
 * Archive both detach the pair from its transactions, and Archive also records the quantity as
 * hidden paired on each.
 */
using System;

namespace DALLANIX.FuturesPairer
{
    internal class Pair
    {
        /// <summary>
        /// Rebuilds a pair from stored ids and values; the transaction references stay unset until
        /// DataLoad.PreparePairs links them.
        /// </summary>
        public Pair(int iBuyTransactionId, int iSellTransactionId, long lQuantity, decimal dPurchaseAndSale, decimal dCurrencyExchangeRate, bool bIsNew)
        {
            IsNew = false;
            BuyTransactionId = iBuyTransactionId;
            SellTransactionId = iSellTransactionId;
            Quantity = lQuantity;
            PurchaseAndSale = dPurchaseAndSale;
            CurrencyExchangeRate = dCurrencyExchangeRate;
            IsNew = bIsNew;
        }

        /// <summary>
        /// Pairs as much as both transactions still have unpaired; the amount stays 0 until
        /// CalculatePurchaseAndSale runs.
        /// </summary>
        public Pair(Transaction bought, Transaction sold)
        {
            BuyTransaction = bought;
            SellTransaction = sold;
            Quantity = Math.Min(bought.UnpairedQty, sold.UnpairedQty);
            CurrencyExchangeRate = 0;
            PurchaseAndSale = 0;
        }

        public override bool Equals(object obj)
        {
            var other = obj as Pair;
            if (other == null) return false;
            return this.BuyTransactionId == other.BuyTransactionId && this.SellTransactionId == other.SellTransactionId;
        }

        /// <summary>
        /// Uses only the ids that Equals compares, so equal pairs hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            return this.BuyTransactionId % 135 + this.SellTransactionId;
        }

        public void CalculatePurchaseAndSale(decimal currencyRate)
        {
            CurrencyExchangeRate = currencyRate;
            PurchaseAndSale = CalculatePurchaseAndSales(BuyTransaction, SellTransaction, Quantity, CurrencyExchangeRate);
        }

        /// <summary>
        /// Signed prices cancel out. A buy at 100 with positive quantity and a sell at 105 with
        /// negative quantity give -(100 - 105) = 5. Times contract size 10, quantity 2 and rate 1,
        /// that is an amount of 100. The contract size is taken from the first transaction.
        /// </summary>
        public static decimal CalculatePurchaseAndSales(Transaction oTransaction1, Transaction oTransaction2, long lQuantity, decimal dCurrencyExchangeRate)
        {
            return
                -(oTransaction1.Price * Math.Sign(oTransaction1.Quantity) + oTransaction2.Price * Math.Sign(oTransaction2.Quantity)) *
                oTransaction1.ContractSize * lQuantity * dCurrencyExchangeRate;
        }

        public bool Discarded { get; private set; }

        public Transaction BuyTransaction
        {
            get
            {
                return mBuyTransaction;
            }
            set
            {
                mBuyTransaction = value;
                // The id follows the reference; assigning null keeps the previous id.
                if (mBuyTransaction != null) BuyTransactionId = mBuyTransaction.Id;
            }
        }
        Transaction mBuyTransaction = null;

        public Transaction SellTransaction
        {
            get
            {
                return mSellTransaction;
            }
            set
            {
                mSellTransaction = value;
                if (mSellTransaction != null) SellTransactionId = mSellTransaction.Id;
            }
        }
        Transaction mSellTransaction = null;

        /// <summary>
        /// Returns the later of the two business days, or the only one present; with no buy
        /// transaction, the sell transaction must be set.
        /// </summary>
        public DateTime LatestBusinessDate
        {
            get
            {
                if (BuyTransaction != null)
                {
                    if (SellTransaction == null) return BuyTransaction.BusinessDay;
                    if (DateTime.Compare(BuyTransaction.BusinessDay, SellTransaction.BusinessDay) >= 0) return BuyTransaction.BusinessDay;
                }

                return SellTransaction.BusinessDay;
            }
        }

        public override string ToString()
        {
            if (SellTransaction != null && BuyTransaction != null) return string.Format("{0} - {1}: {2} @ {3}", BuyTransaction, SellTransaction, Quantity, PurchaseAndSale);
            return string.Format("{0} - {1}: {2} @ {3}", BuyTransactionId, SellTransactionId, Quantity, PurchaseAndSale);
        }

        /// <summary>
        /// Runs once; later calls do nothing.
        /// </summary>
        internal void Discard()
        {
            if (!Discarded)
            {
                Discarded = true;
                if (SellTransaction != null) SellTransaction.Unpair(this);
                if (BuyTransaction != null) BuyTransaction.Unpair(this);
            }
        }

        public int BuyTransactionId { get; private set; }
        public decimal CurrencyExchangeRate { get; private set; }
        public bool IsNew { get; private set; }
        public decimal PurchaseAndSale { get; private set; }
        public long Quantity { get; private set; }
        public int SellTransactionId { get; private set; }

        /// <summary>
        /// The copy keeps ids and values but not the transaction links, and is never marked new.
        /// </summary>
        public Pair Clone()
        {
            return new Pair(this.BuyTransactionId, this.SellTransactionId, this.Quantity, this.PurchaseAndSale, this.CurrencyExchangeRate, false);
        }

        /// <summary>
        /// Both transactions must be set.
        /// </summary>
        public void Archive()
        {
            SellTransaction.HiddenPairedQty += Quantity;
            BuyTransaction.HiddenPairedQty += Quantity;
            SellTransaction.Unpair(this);
            BuyTransaction.Unpair(this);
        }
    }
}
