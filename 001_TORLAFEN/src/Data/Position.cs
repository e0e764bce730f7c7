using System;
using System.IO;

namespace TORLAFEN.Data
{
	/// <summary>
	/// Daily position of one contract in one account, keyed by date, account or contract through
	/// the explicit interfaces.
	/// </summary>
	public class Position : ObjectBase, IDateKey, IAccountIDKey, IContractIDKey, IObjectSerializable
	{
		#region Data Members

		public int AccountID;                               // R
		public int ContractID;			                    // R
		public int LongPosition;			                // R
		public int ShortPosition;			                // R
		public double AvgPriceLong;		                    // R
		public double AvgPriceShort;		                // R
		public DateTime Date;				                // R
		public DateTime Timestamp;			                // R

		#endregion Data Members

        #region Public Methods

        /// <summary>
        /// Long minus short, e.g. 5 long and 3 short gives 2; negative means net short.
        /// </summary>
        public int NetPosition
        {
            get
            {
                return LongPosition - ShortPosition;
            }
        }
        #endregion Public Methods

		#region IDateKey Members

		/// <summary>
		/// Explicit implementations so that one object can sit in indexes keyed by date, account
		/// and contract.
		/// </summary>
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

		int TORLAFEN.Data.IContractIDKey.Key
		{
			get { return ContractID; }
		}

		#endregion

		#region IObjectSerializable Members

		/// <summary>
		/// Read and Write list the same eight fields in the same order.
		/// </summary>
		public void Read(System.IO.BinaryReader r)
		{
			AccountID = r.ReadInt32();
			ContractID = r.ReadInt32();
			LongPosition = r.ReadInt32();
			ShortPosition = r.ReadInt32();
			AvgPriceLong = r.ReadDouble();
			AvgPriceShort = r.ReadDouble();
			Date = new DateTime(r.ReadInt64());
			Timestamp = new DateTime(r.ReadInt64());
		}

		public void Write(System.IO.BinaryWriter w)
		{
			w.Write(AccountID);
			w.Write(ContractID);
			w.Write(LongPosition);
			w.Write(ShortPosition);
			w.Write(AvgPriceLong);
			w.Write(AvgPriceShort);
			w.Write(Date.Ticks);
			w.Write(Timestamp.Ticks);
		}

		#endregion IObjectSerializable Members
	}
}
