/*
 * Represents per-currency interest rates that compare by ID and are built from currency records.
 * The rate named USD is exposed as the static Default.
 */
using System;
using TORLAFEN.API.Bases;
using TORLAFEN.Data;

namespace TORLAFEN.API
{
	public class InterestRate : NamedObject, System.IComparable<InterestRate>
	{
        private static InterestRate _default = new InterestRate(0, "USD");
        internal bool Subscribed = false;

		public int CompareTo(InterestRate other)
		{
			return ID.CompareTo(other.ID);
		}

	    internal InterestRate(Data.Currency currency)
            : this(currency.ID, currency.Name)
		{	
		}

		internal InterestRate(Int32 pID, String pName) : base(pID, pName)
		{
			// Each USD instance constructed replaces Default, so the most recent one wins. The
			// ID-0 instance from the static initializer serves until then.
			if (IsDefault)
			{
                _default = this;
			}
		}

	    public bool IsDefault { get { return Name == "USD"; } }
        public static InterestRate Default { get { return _default; } }
		public double CurrentRate { get; internal set; }
	}

    public class InterestRateList : NamedList<InterestRate>
	{
		public InterestRateList() { }
	}
}
