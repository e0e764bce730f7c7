/*
 * Holds one fill as tagged fields and exposes Comparer, which treats transactions as equal when
 * their FillID matches, for use in hash sets or dictionaries.
 */
namespace TORLAFEN.Data.Pairer
{
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;

	using ProtoSharp.Core;
	
	[EditorBrowsable(EditorBrowsableState.Never)]
	public class Transaction
	{
		[Tag(1)]
		public int FillID;

		[Tag(2)]
		public int AccountID;

		[Tag(3)]
		public int ContractID;

		[Tag(4)]
		public int Quantity;

		[Tag(5)]
		public DateTime Timestamp;

		[Tag(6)]
		public DateTime TradeDate;

		[Tag(7)]
		public double Price;

		[Tag(8)]
		public double ContractSize;

		[Tag(9)]
		public bool Active;

		[Tag(10)]
		public int CurrencyID;

		[Tag( 11 )]
		public int HiddenPairedQuantity;

		[Tag(12)]
		public OrderSide OrderSide;

		[Tag(13)]
		public FillType FillType;

		class ComparerByFillID : IEqualityComparer<Transaction>
		{
			public bool Equals(Transaction x, Transaction y)
			{
				return x.FillID == y.FillID;
			}

			/// <summary>
			/// Returns FillID itself, so equal transactions always hash alike; a null argument
			/// throws here and in Equals.
			/// </summary>
			public int GetHashCode(Transaction obj)
			{
				return obj.FillID;
			}
		}

		public static IEqualityComparer<Transaction> Comparer = new ComparerByFillID();

		/// <summary>
		/// Shows only the fill ID, e.g. "FillID: 42".
		/// </summary>
		public override string ToString()
		{
			return string.Format("FillID: {0}", FillID);
		}
	}
}
