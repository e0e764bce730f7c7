namespace TORLAFEN.Data
{
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Globalization;
	using System.Text;
	using ProtoSharp.Core;

	/// <summary>
	/// Legs of a compound (multi-leg) contract and the strategy type they form.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	public class Compound: IDEntity
	{
		[Tag(2)]
		public CompoundType		CompoundType;
		[Tag(3)]
		public List<CompoundLeg>	Legs;

		/// <summary>
		/// What the name of a compound needs to know of one leg.
		/// </summary>
		public class CommonLegDeclaration
		{
			/// <summary>
			/// Signed: negative for a sold leg.
			/// </summary>
			public int		Quantity;
			public DateTime	ExpirationDate;
			public bool		IsEquity;
			public bool		IsFuture;
			public bool		IsOption;
			public bool		IsForex;
			public string	MonthYear;
			public string	Suffix;
		}

		/// <summary>
		/// Name of the compound: the base symbol, then "+qty" or "-qty" and the leg's expiration for
		/// each leg (an option adds its suffix), then the compound type abbreviated by
		/// Tools.MakeAbbrev, e.g. "ES +1 Z17 -2 H18 +1 M18 B" for a BUTTERFLY. A leg without a
		/// month-year shows its expiration date; an equity leg has no expiration. With no legs the
		/// compound's own expiration date is used.
		/// </summary>
		public string ComposeContractName(string baseSymbol, DateTime expirationDate, List<CommonLegDeclaration> legs)
		{
			var name = new StringBuilder(baseSymbol);
			if (legs == null || legs.Count == 0)
				name.Append(' ').Append(expirationDate.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture));
			else
				foreach (var leg in legs)
				{
					name.Append(' ').Append(leg.Quantity < 0 ? '-' : '+').Append(Math.Abs(leg.Quantity));
					if (!leg.IsEquity)
						name.Append(' ').Append(string.IsNullOrEmpty(leg.MonthYear)
							? leg.ExpirationDate.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture)
							: leg.MonthYear);
					if (leg.IsOption && !string.IsNullOrEmpty(leg.Suffix))
						name.Append(' ').Append(leg.Suffix);
				}
			return name.Append(' ').Append(Tools.MakeAbbrev(CompoundType.ToString())).ToString();
		}
	}

	/// <summary>
	/// One leg of a compound. Quantity is signed: positive legs are bought, negative ones sold.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	public class CompoundLeg
	{
		/// <summary>
		/// 0-based position of the leg in its compound.
		/// </summary>
		[Tag(1)]
		public int		LegNo;
		[Tag(2)]
		public int		ContractID;
		[Tag(3)]
		public int		Quantity;
		/// <summary>
		/// Share of the leg in the compound's price; 1 unless the server says otherwise.
		/// </summary>
		[Tag(4)]
		public double	Weight = 1;

		public OrderSide Side { get { return Quantity < 0 ? OrderSide.Sell : OrderSide.Buy; } }
	}

	/// <summary>
	/// Position of one leg in a compound position group. LongPosition and ShortPosition are both
	/// positive and include the previous day's position (PrevPosition, negative when short).
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	public class CompoundLegPosition
	{
		[Tag(1)]
		public int		ContractID;
		[Tag(2)]
		public int		LegNo;
		[Tag(3)]
		public int		Ratio;
		[Tag(4)]
		public DateTime	Timestamp;
		[Tag(5)]
		public int		PrevPosition;
		[Tag(6)]
		public double	AvgPricePrev;
		[Tag(7)]
		public int		LongPosition;
		[Tag(8)]
		public double	AvgPriceLong;
		[Tag(9)]
		public int		ShortPosition;
		[Tag(10)]
		public double	AvgPriceShort;

		public int NetPosition { get { return LongPosition - ShortPosition; } }
	}

	/// <summary>
	/// Positions of an account that together form one compound strategy. A closed group has a
	/// CloseTimestamp.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	public class CompoundPositionGroup: NamedEntity
	{
		[Tag(3)]
		public int			AccountID;
		[Tag(4)]
		public CompoundType	Type;
		[Tag(5)]
		public DateTime		Timestamp;
		[Tag(6)]
		public DateTime		CloseTimestamp;
		[Tag(7)]
		public List<CompoundLegPosition>	Legs = new List<CompoundLegPosition>();
	}
}
