namespace TORLAFEN.Data.Monitoring
{
	/// <summary>
	/// Which accounts a rule covers.
	/// </summary>
	public enum Scope
	{
		/// <summary>Accounts matching Rule.PreFilterAccount.</summary>
		Accounts = 0,
		/// <summary>Accounts of the traders matching Rule.PreFilterTrader.</summary>
		Traders = 1,
		/// <summary>The balance groups listed in Rule.SelectedAccounts.</summary>
		Selection = 2,
	}

	/// <summary>
	/// How positions are closed when a rule fires.
	/// </summary>
	public enum ExitMethod
	{
		/// <summary>Positions are closed by plain orders.</summary>
		Basic = 0,
		/// <summary>Positions are closed by the server strategy named in the rule.</summary>
		Strategy = 1,
	}

	/// <summary>
	/// Which condition of the rule raised a signal.
	/// </summary>
	public enum Level
	{
		/// <summary>Rule.WarningCondition.</summary>
		Warning = 0,
		/// <summary>Rule.LiquidationOnlyCondition.</summary>
		LiquidationOnly = 1,
		/// <summary>Rule.AutoLiquidationCondition.</summary>
		AutoLiquidation = 2,
	}

	public enum SignalStatus
	{
		JustTriggered = 0,
		InProgress = 1,
		Complete = 2,
		Ignored = 3,
	}
}
