namespace TORLAFEN.Data
{
	using System.Collections.Generic;
	using System.ComponentModel;
	using ProtoSharp.Core;

	/// <summary>
	/// Margin calculation for hypothetical positions and orders of one account. The request goes
	/// out without Result; the reply carries the same RequestID and the Result.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	public class MarginCalculator
	{
		[Tag(1)]
		public int					RequestID;
		[Tag(2)]
		public int					AccountID;
		[Tag(3)]
		public List<HypoPosition>	Positions;
		[Tag(4)]
		public List<HypoOrder>		Orders;
		[Tag(5)]
		public MarginCalculatorResult	Result;
	}

	/// <summary>
	/// Requirements the server calculated for a MarginCalculator request.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	public class MarginCalculatorResult
	{
		[Tag(1)]
		public double	Initial;
		[Tag(2)]
		public double	Maintenance;
		[Tag(3)]
		public double	NetOptionValue;
		[Tag(4)]
		public double	PreTradeCashReq;
		[Tag(5)]
		public double	RiskValue;
	}

	/// <summary>
	/// Range the net position of a contract is assumed to take.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	public class HypoPosition
	{
		[Tag(1)]
		public int	ContractID;
		[Tag(2)]
		public int	MinValue;
		[Tag(3)]
		public int	MaxValue;
	}
}
