/*
 * A daily position of one account in one contract. Long and short quantities are kept apart, each
 * with its average price, along with the open trades not yet paired. Date, account and contract
 * are exposed as keys through explicit interface properties. The binary Read/Write form carries
 * every field except OpenTrades, in one shared order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ProtoSharp.Core;

namespace TORLAFEN.Data
{
	public class Position : ObjectBase, IDateKey, IAccountIDKey, IContractIDKey, IObjectSerializable
	{
		#region Data Members

		[Tag(1)]
		public int AccountID;                               // R
		[Tag(2)]
		public int ContractID;			                    // R
		[Tag(3)]
		public int LongPosition;			                // R
		[Tag(4)]
		public int ShortPosition;			                // R
		[Tag(5)]
		public double AvgPriceLong;		                    // R
		[Tag(6)]
		public double AvgPriceShort;		                // R
		[Tag(7)]
		public DateTime Date;				                // R
		[Tag(8)]
		public DateTime Timestamp;			                // R
		/// <summary>
		/// The fills still open (not paired) in this position.
		/// </summary>
		[Tag(9)]
		public List<Pairer.Transaction> OpenTrades;

		#endregion Data Members

        #region Public Methods

        public int NetPosition
        {
            get
            {
                // Net is long minus short: 7 long and 3 short gives 4, and 2 long and 6 short
                // gives -4.
                return LongPosition - ShortPosition;
            }
        }

        /// <summary>
        /// True when there is neither a long nor a short position (5 long and 5 short is flat but
        /// not zero).
        /// </summary>
        public bool IsZero
        {
            get { return LongPosition == 0 && ShortPosition == 0; }
        }
        #endregion Public Methods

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

		int TORLAFEN.Data.IContractIDKey.Key
		{
			get { return ContractID; }
		}

		#endregion

		#region IObjectSerializable Members

		/// <summary>
		/// OpenTrades is neither read nor written here, so after Read the position keeps whatever
		/// OpenTrades value it already had.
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
