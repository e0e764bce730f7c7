/*
 * Defines account messages. AccountRequest pairs an AccountOperation with optional payloads such
 * as the account and its previous state, a balance, position, currency rate, margins, credentials,
 * interest rates and a full balance sheet. BalanceSheet carries lists of balances and positions,
 * and PositionBalanceUpdate pairs one balance with one position.
 */
namespace TORLAFEN.Protocol
{
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using ProtoSharp.Core;
	using TORLAFEN.Data;

	[EditorBrowsable(EditorBrowsableState.Never)]
	public class AccountRequest
	{
		[Tag(1)]
		public AccountOperation	Operation;
		[Tag(2)]
		public Account			Account;
		[Tag(3)]
		public Balance			Balance;
		[Tag(4)]
		public Position			Position;
		[Tag(5)]
		public Account			OldAccount;
		[Tag(6)]
		public CurrencyRate		CurrencyRate;
		[Tag(7)]
		public CompoundPositionGroup	CompoundPositionGroup;
		[Tag(10)]
		public ProviderLoadingState LoadingState;
		[Tag(104)]
		public List<Margin>		Margins;
		[Tag(105)]
		public ExternalAccountCredentials	ExternalAccountCredentials;
		[Tag(108)]
		public int				ContractID;
		[Tag(109)]
		public List<ContractMargin>	ContractMargins;
		/// <summary>
		/// Nullable, so a missing revert time stays distinct from DateTime.MinValue.
		/// </summary>
		[Tag(110)]
		public DateTime?		CashAdjustmentRevertTime;
		[Tag(111)]
		public List<InterestRate>	InterestRates;
		[Tag(1000)]
		public AccountData		AccountData;
		[Tag(1001)]
		public PortfolioMargin	SpanMargin;
		[Tag(1002)]
		public MarginCalculator	MarginCalculator;
		[Tag(1003)]
		public BalanceSheet		BalanceSheet;
		[Tag(1005)]
		public bool				DisableAutoreconnect;
	}

	[EditorBrowsable(EditorBrowsableState.Never)]
	public class BalanceSheet
	{
		[Tag(1)]
		public List<Balance>	Balances;
		[Tag(2)]
		public List<Position>	Positions;
	}

	[EditorBrowsable(EditorBrowsableState.Never)]
	public class PositionBalanceUpdate
	{
		[Tag(1)]
		public Balance			Balance;
		[Tag(2)]
		public Position			Position;
	}
}
