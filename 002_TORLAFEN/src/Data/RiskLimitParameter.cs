using System.ComponentModel;
using ProtoSharp.Core;

namespace TORLAFEN.Data
{
	/// <summary>
	/// One risk limit value of a kind.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	public class RiskLimitParameter
	{
		[Tag(1)]
		public LimitType Type;

		[Tag(2)]
		public int Value;
	}

	/// <summary>
	/// Stage of a risk limit change: New (being edited), Submitted (sent for approval), Waiting
	/// (awaiting approval), OverrideApproved (applied without approval), Live (in force).
	/// </summary>
	public enum RiskLimitStatus
	{
		Live = 0,
		New = 1,
		Submitted = 2,
		Waiting = 3,
		OverrideApproved = 4,
	}

	/// <summary>
	/// Effect of the risk limits that apply to an account or contract.
	/// </summary>
	public enum RiskLimitsType
	{
		/// <summary>No limits.</summary>
		None = 0,
		/// <summary>Limits with values that restrict trading.</summary>
		Special = 1,
		/// <summary>Only orders that reduce a position are allowed.</summary>
		LiqOnly = 2,
		/// <summary>Trading is not allowed.</summary>
		Locked = 3,
	}
}
