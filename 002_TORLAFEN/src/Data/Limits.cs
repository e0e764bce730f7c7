namespace TORLAFEN.Data
{
	using System.ComponentModel;
	using ProtoSharp.Core;
	using TORLAFEN.Protocol;

	/// <summary>
	/// Kind of a risk limit. The quantity limits count lots, the margin limits money.
	/// </summary>
	public enum LimitType
	{
		Active = 0,
		QtyTotal = 1,
		QtyNet = 2,
		QtyLong = 3,
		QtyShort = 4,
		OpenOrderQty = 5,
		MaxOrderQty = 6,
		DailyTradeQty = 7,
		MaxLongPos = 8,
		MaxShortPos = 9,
		CoveredCalls = 10,
		MaturityDays = 11,
		VegaTotal = 12,
		Margin = 13,
		InitMargin = 14,
		MaintMargin = 15,
		SPAN = 16,
		PortfolioMargin = 17
	}

	/// <summary>
	/// How a margin level is given: as an amount or as a percentage of the position value.
	/// </summary>
	public enum MarginType
	{
		Absolute = 0,
		Percentage = 1
	}

	/// <summary>
	/// Risk limits set for one account.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	public class AccountRiskLimit
	{
		[Tag(1)]
		public int			AccountID;
		[Tag(2)]
		public RiskLimit	Limits;
	}

	/// <summary>
	/// Risk limits set for one contract.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	public class ContractRiskLimit
	{
		[Tag(1)]
		public int			ContractID;
		[Tag(2)]
		public RiskLimit	Limits;
	}
}
