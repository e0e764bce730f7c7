/*
 * Holds margin figures for an account or position, adds one result into another, and prints a
 * currency summary. The account number is stored in the inherited ID, and AccountID reads and
 * writes that same value. ToString prints "Unknown" in place of option and pre-trade figures whose
 * size passes a cutoff.
 */
using System;
using System.ComponentModel;
using ProtoSharp.Core;

namespace TORLAFEN.Data
{
	/// <summary>
	/// Represent user account / position portfolio margin requirement result.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	public class PortfolioMargin : IDEntity
	{
		/// <summary>
		/// Reads and writes ID, so both names always hold the same number.
		/// </summary>
		public int AccountID
		{
			get { return ID; }
			set { ID = value; }
		}

		[Tag(2)] public double Initial;
		[Tag(3)] public double Maintenance;
		[Tag(4)] public double NetOptionValue;
		[Tag(5)] public bool Hypothetical;
		[Tag(6)] public double PreTradeCashReq;
		[Tag(7)] public double RiskValue;
		public const double InfiniteOptionsCost = 1000000000;

public override string ToString()
{
    // Cutoff is 500,000,000 either sign, so InfiniteOptionsCost (1,000,000,000) prints "Unknown";
    // 250.5 prints in current-culture currency.
    var option = Math.Abs(NetOptionValue) > 500000000 ? "Unknown" : NetOptionValue.ToString("c");
    var pretrad = Math.Abs(PreTradeCashReq) > 500000000 ? "Unknown" : PreTradeCashReq.ToString("c");
    return $"Initial: {Initial:c} Maintenance: {Maintenance:c} NetOptionValue {option} PreTradeCashReq {pretrad}";
}

/// <summary>
/// Sums five amounts in place; Hypothetical and ID keep this object's values.
/// </summary>
public void Add(PortfolioMargin another)
		{
			Initial += another.Initial;
			Maintenance += another.Maintenance;
			NetOptionValue += another.NetOptionValue;
			PreTradeCashReq += another.PreTradeCashReq;
			RiskValue += another.RiskValue;
		}
	}
}
