namespace TORLAFEN.Data
{
	using System;
	using System.ComponentModel;
	using ProtoSharp.Core;

	/// <summary>
	/// Cash balance of one account in one currency. SnapshotID orders the snapshots of a balance;
	/// 0 means an update outside the snapshot sequence.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	public class Balance
	{
		[Tag(1)]
		public int		AccountID;
		[Tag(2)]
		public int		CurrencyID;
		[Tag(3)]
		public DateTime	Date;
		[Tag(4)]
		public double	Amount;
		/// <summary>
		/// Null when the server sent no cash figure.
		/// </summary>
		[Tag(5)]
		public double?	Cash;
		[Tag(6)]
		public long		SnapshotID;
		/// <summary>
		/// Set for equity accounts only.
		/// </summary>
		[Tag(7)]
		public EquityBalance	EquityBalance;
		/// <summary>
		/// Why an administrator changed the cash, with the comment, for a cash adjustment.
		/// </summary>
		[Tag(8)]
		public CashChangeReason	Reason;
		[Tag(9)]
		public string			Comment;

		public override string ToString()
		{
			return string.Format("Balance {0}/{1} #{2}: {3} cash {4} at {5:u}", AccountID, CurrencyID, SnapshotID, Amount, Cash, Date);
		}
	}

	public enum CashChangeReason
	{
		Other = 0,
		Deposit = 1,
		Withdrawal = 2,
		Correction = 3
	}

	/// <summary>
	/// Figures of an equity (securities) account.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	public class EquityBalance
	{
		[Tag(1)]
		public double	MarginBalance;
		[Tag(2)]
		public double	MoneyMarketBalance;
		[Tag(3)]
		public double	CashBalance;
		[Tag(4)]
		public double	MarginEquityPercentage;
		[Tag(5)]
		public double	PendingPurchases;
		[Tag(6)]
		public double	OptionsRequirements;
		[Tag(7)]
		public double	CashAvalaible;
		[Tag(8)]
		public double	BuyingPower;
		[Tag(9)]
		public double	MarginAvailable;
	}

	/// <summary>
	/// Price of a currency in the default currency at Date.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	public class CurrencyRate
	{
		[Tag(1)]
		public int		CurrencyID;
		[Tag(2)]
		public double	Rate;
		[Tag(3)]
		public DateTime	Date;
	}

	/// <summary>
	/// Interest rate of a currency.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	public class InterestRate
	{
		[Tag(1)]
		public int		CurrencyID;
		[Tag(2)]
		public double	Rate;
		[Tag(3)]
		public DateTime	Date;
	}

	/// <summary>
	/// Initial and maintenance margin of one contract.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	public class ContractMargin
	{
		[Tag(1)]
		public int		ContractID;
		[Tag(2)]
		public double	Initial;
		[Tag(3)]
		public double	Maintenance;
	}
}
