/*
 * Represents currencies that carry a current price and compare by ID. The currency named USD is
 * the reference currency: its price is 1.0 and it is exposed as the static Default.
 */
using TORLAFEN.API.Bases;
using TORLAFEN.Data;

namespace TORLAFEN.API
{
    public class Currency : NamedObject, System.IComparable<Currency>
    {
        private static Currency _default = new Currency(0, "USD");
        private double _currentPrice;
        internal bool Subscribed = false;

        public int CompareTo(Currency other)
        {
            // Ordering is by ID alone, so names play no part in sorting.
            return ID.CompareTo(other.ID);
        }

        internal Currency(Data.Currency cur)
            : this(cur.ID, cur.Name)
        {
        }

        internal Currency(int pID, string pName) : base(pID, pName)
        {
            // Each USD instance constructed replaces Default, so the most recent one wins. The
            // ID-0 instance from the static initializer serves until then.
            if (IsDefault)
            {
                _currentPrice = 1.0;
                _default = this;
            }
        }

        public double CurrentPrice
        {
            get { return _currentPrice; }
        }

        public bool IsDefault { get { return Name == "USD"; } }
        
        public static Currency Default { get { return _default; } }
        
        internal void SetPrice(double price)
        {
            _currentPrice = price;
        }
    }

    public class CurrencyList : NamedList<Currency>
    {
        public CurrencyList()
        {
        }

    }

}
