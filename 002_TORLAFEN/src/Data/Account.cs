namespace TORLAFEN.Data
{
	using System.Collections.Generic;
	using System.ComponentModel;
	using ProtoSharp.Core;

	/// <summary>
	/// A trading account. Subaccounts name their parent by its Spec in ParentAccount; a root
	/// account leaves it null.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	public class Account: IDEntity
	{
		[Tag(2)]
		public string		Spec;
		[Tag(3)]
		public AccountType	Type;
		[Tag(4)]
		public bool			ReadOnly;
		[Tag(5)]
		public bool			IsMargined;
		[Tag(6)]
		public int			RiskProviderID;
		[Tag(7)]
		public PostAllocationPermission	PostAllocationPermission;
		[Tag(8)]
		public bool			MarginCallExempt;
		[Tag(9)]
		public MarginAccountType	MarginAccountType;
		[Tag(10)]
		public int			ClearingID;
		[Tag(11)]
		public int			BaseCurrencyID;
		[Tag(12)]
		public string		ParentAccount;

		public override string ToString()
		{
			return string.Format("Account {0} {1}", ID, Spec);
		}
	}

	/// <summary>
	/// What an AccountRequest reports, i.e. which of its payload fields is filled in.
	/// </summary>
	public enum AccountOperation
	{
		None = 0,
		Account = 1,
		Balance = 2,
		Position = 3,
		CurrencyRate = 4,
		CompoundPositionGroup = 5,
		Margins = 6,
		ExternalAccountCredentials = 7,
		MarginCalculation = 8,
		Snapshot = 9,
		CashAdjustment = 10
	}

	public enum MarginAccountType
	{
		None = 0,
		Cash = 1,
		RegT = 2,
		PortfolioMargin = 3
	}

	/// <summary>
	/// Bulk account snapshot: the accounts with their balances, positions and compound groups.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	public class AccountData
	{
		[Tag(1)]
		public List<Account>	Accounts;
		[Tag(2)]
		public List<Balance>	Balances;
		[Tag(3)]
		public List<Position>	Positions;
		[Tag(4)]
		public List<CurrencyRate>	CurrencyRates;
		[Tag(5)]
		public List<CompoundPositionGroup>	CompoundPositionGroups;
	}

	/// <summary>
	/// Login of an account at an outside system.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	public class ExternalAccountCredentials
	{
		[Tag(1)]
		public int		AccountID;
		[Tag(2)]
		public string	Login;
		[Tag(3)]
		public string	Password;

		/// <summary>
		/// The password is never shown.
		/// </summary>
		public override string ToString()
		{
			return string.Format("Account {0}, login {1}", AccountID, Login);
		}
	}
}
