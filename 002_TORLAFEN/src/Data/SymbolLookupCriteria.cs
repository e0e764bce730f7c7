/*
 * Defines the criteria of a symbol search, including text, contract kinds, exchange, group, option
 * and compound filters, and a strike range. An optional nested expression links another criteria
 * set through an operator, so criteria can chain.
 */
namespace TORLAFEN.Data
{
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using ProtoSharp.Core;

	[EditorBrowsable(EditorBrowsableState.Never)]
	public class SymbolLookupCriteria: IDEntity
	{
		[Tag(10)]
		public string					SearchText;
		[Tag(11)]
		public List<ContractKind>		ContractKinds;
		[Tag(12)]
		public int						MaxRecords;
		[Tag(13)]
		public SymbolLookupMode			Mode;
		[Tag(14)]
		public int						ExchangeID;
		[Tag(15)]
		public int						ContractGroupID;
		[Tag(16)]
		public ContractType				ContractType;
		[Tag(17)]
		public bool						ByBaseContractsOnly;
		[Tag(18)]
		public bool						OptionsRequired;
		[Tag(19)]
		public SymbolLookupCriteriaOptionType	OptionType;
		[Tag(20)]
		public int						ParentContractID;
		[Tag(21)]
		public int						BaseContractID;
		[Tag(22)]
		public CompoundType				CompoundType;
		[Tag(23)]
		public SymbolLookupExpression	AdditionalExpression;
		[Tag(24)]
		public SymbolLookupCriteriaLockingType	LockingType;
		[Tag(25)]
		public StrikeRange				StrikeRange;
		/// <summary>
		/// Month-year codes in the search text use two-digit years.
		/// </summary>
		[Tag(26)]
		public bool						Is2dYear;
		[Tag(1000)]
		public int						Priority;
	}


	public class StrikeRange
	{
		[Tag(1)]
		public double Min;
		[Tag(2)]
		public double Max;

		public static StrikeRange Default
		{
			// Each call builds a new instance spanning all doubles, so a caller can change it
			// without affecting others.
			get { return new StrikeRange { Min = Double.MinValue, Max = Double.MaxValue }; }
		}

		public bool In(double strikePrice)
		{
			// Both bounds are inclusive. Tools.EqualDouble also admits a strike that matches a
			// bound under that helper's comparison, not only by strict ordering.
			return (Min < strikePrice || Tools.EqualDouble(strikePrice, Min))
				&& (strikePrice < Max || Tools.EqualDouble(strikePrice, Max));
		}

		/// <summary>Like In(double), but a strike within half a tick of a bound counts (float strikes round coarsely).</summary>
		public bool In(double strikePrice, double tickSize)
		{
			// The second test widens each bound by half a tick. With Min 100, Max 110 and tick
			// 0.5, a strike of 99.75 passes it, since 100 - 0.25 = 99.75.
			return In(strikePrice) || Min - tickSize / 2 <= strikePrice && strikePrice <= Max + tickSize / 2;
		}
	}

	public class SymbolLookupExpression
	{
		[Tag(1)]
		public SymbolLookupOperator		Operator;
		[Tag(2)]
		public SymbolLookupCriteria		Operand;
	}
}
