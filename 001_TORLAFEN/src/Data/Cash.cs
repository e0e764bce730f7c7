/*
 * A cash amount held by an account in one currency on a given date, with an external id. Date,
 * account and currency are exposed as keys through explicit interface properties, so code that
 * indexes by date, account or contract key can index cash entries too. Read and Write share one
 * binary field order.
 */
using System;
using System.IO;

namespace TORLAFEN.Data
{
	public class Cash : ObjectBase, IDateKey, IAccountIDKey, IContractIDKey, IObjectSerializable
	{
		#region Data Members

		public int AccountID;                               // R
		public int CurrencyID;			                    // R
		public DateTime Date;				                // R
		public int ExternalID;
		public double Amount;

		#endregion Data Members

        #region IDateKey Members

        DateTime TORLAFEN.Data.IDateKey.Key
        {
            get { return Date; }
        }

        #endregion

        #region IAccountIDKey Members

        int TORLAFEN.Data.IAccountIDKey.Key
        {
            get { return AccountID; }
        }

        #endregion

        #region IContractIDKey Members

        /// <summary>
        /// For a cash entry the contract key is its currency id, so a lookup by contract id finds
        /// cash by currency.
        /// </summary>
        int TORLAFEN.Data.IContractIDKey.Key
        {
            get { return CurrencyID; }
        }

        #endregion

        #region IObjectSerializable Members

        public void Read(System.IO.BinaryReader r)
        {
            AccountID = r.ReadInt32();
            CurrencyID = r.ReadInt32();
            Date = new DateTime(r.ReadInt64());
            ExternalID = r.ReadInt32();
            Amount = r.ReadDouble();
        }

        public void Write(System.IO.BinaryWriter w)
        {
            w.Write(AccountID);
            w.Write(CurrencyID);
            w.Write(Date.Ticks);
            w.Write(ExternalID);
            w.Write(Amount);
        }

        #endregion IObjectSerializable Members
    }
}
