/*
 * Wire and state codes for accounts, orders, contracts, commands, commissions, logon results and
 * allocation rules. Several enums give one number more than one name. Some put None or an unset
 * value at -1, so the zero default of a field is a real member such as Buy, Market or Electronic.
 */
namespace TORLAFEN.Data
{
	public enum AccountType
	{
		Customer = 0,
		House = 1,
		CME106R = 2,
		Wash = 3,
		Giveup = 4,
		StandardFX = 5,
		MiniFX = 6,
		AB = 7,
		ACM = 8,
		Cash = 9,
		FCM = 10,
		FX = 11,
		Fb = 12,
		Future_FX = 13,
		Hypothetic = 14,
		IB = 15,
		OTC_FX = 16,
		P = 17,
		Performance = 18,
		R = 19,
		Regional = 20,
		Swapnote = 21,
		Taylor = 22,
		U = 23,
		Direct = 24,
		Omnibus = 25
	}

	public enum CommandState
	{
		Sent = 0,
		Executed = 1,
		Failed = 2,
		Accepted = 3
	}

	public enum CommandType
	{
		Create = 0,
		Modify = 1,
		Cancel = 2,
		/// <summary>
		/// An alias of Create, so both names compare equal and only one of them may appear as a
		/// switch case.
		/// </summary>
		New = Create
	}

	public enum CommissionType
	{
		Electronic = 0,
		Pit = 1
	}

	public enum ContractKind
	{
		Future = 1,
		Option = 3,
		Equity = 4,
		Forex = 5,
		GenericCompound = 256,
		FutureCompound = 257,
		OptionsCompound = 258,
		/// <summary>
		/// Not set: a contract of this kind takes the kind of its base contract.
		/// </summary>
		Unknown = 0,
		/// <summary>
		/// Aliases share one number, so ToString returns a single name for all of them and a switch
		/// can list only one.
		/// </summary>
		UNSPECIFIED = Unknown,
		NOT_SET = Unknown,
		FUTURE = Future,
		Regular = Future,
		OPT_ON_FUT = Option,
		EQUITY = Equity,
		SPOTFOREX = Forex,
		Cash = 6,
		Spot = 7,
		SP = 8,
		Forwards = 9,
		FORWARD = Forwards,
		ForexForward = 10,
		Crypto = 11,
		Stock = 12,
		Index = 13,
		Note = 14,
		Cfd = 15,
		Cross = 16,
		Local = 17,
		Leg = 18,
		Synthetic = 19,
		ResPopulated = 20,
		BuildContinuous = 21,
		CONTINUOUS = BuildContinuous,
		YieldDerivative = 22,
		EquityOption = 23,
		OPT_ON_EXCH = EquityOption,
		COMMODITY = 24,
		OPT_ON_FUT_SPREAD = 25,
		OnExSpread = 26,
		/// <summary>
		/// Every kind from Compound on is a compound (BaseContract.IsCompound and
		/// CreateContract compare with >=), so new compound kinds go after it and other kinds
		/// below it.
		/// </summary>
		Compound = GenericCompound,
		COMPOUND_DECLARATION = Compound,
		CompoundFutures = FutureCompound,
		CompoundOption = OptionsCompound,
		CompoundFuturesOptions = 259,
		SpreadFuture = 260,
		SpreadOption = 261,
		MultilegContract = 262
	}

	public enum ContractType
	{
		Electronic = 0,
		Pit = 1,
		Routed = 2,
		SideBySide = 3,
		Generic = 4,
		/// <summary>
		/// UNSET is -1, so the default of a ContractType field is Electronic.
		/// </summary>
		UNSET = -1
	}

	public enum FailReason
	{
		InvalidUserOrPassword = 0,
		UserAlreadyConnected = 1,
		InvalidClientVersion = 2,
		DataError = 3,
		Expired = 4,
		Disabled = 5,
		Locked = 6,
		SoftwareNotPermitted = 7,
		NoError = 8,
		/// <summary>
		/// Success is 8, not 0: an unset FailReason reads as InvalidUserOrPassword.
		/// </summary>
		Success = NoError,
		InputError = 9,
		LogoutLoggedUser = 10
	}

	public enum OrderFlags
	{
		/// <summary>
		/// Values are consecutive, not bits, so each value names one flag; GTC | FOK gives 1|2 = 3,
		/// which is IOC.
		/// </summary>
		None = 0,
		GTC = 1,
		FOK = 2,
		IOC = 3,
		AON = 4,
		PegToBenchmark = 5,
		SoftPeg = 6
	}

	public enum OrderSide
	{
		/// <summary>
		/// None is -1, so a fresh OrderSide field defaults to Buy.
		/// </summary>
		None = -1,
		Buy = 0,
		Sell = 1,
		SellShort = 2,
		BuyToCover = 3,
		BID = 4,
		OFFER = 5,
		NOT_SET = None,
		Undefined = None
	}

	public enum OrderState
	{
		None = 0,
		Sent = 1,
		Accepted = 2,
		Held = 3,
		Working = 4,
		Completed = 5,
		Cancelled = 6,
		Rejected = 7,
		Unknown = 8,
		SENT = Sent,
		CANCELED = Cancelled,
		Filled = Completed,
		FILLED = Completed,
		REJECTED = Rejected
	}

	public enum OrderType
	{
		Market = 0,
		Limit = 1,
		Stop = 2,
		StopLimit = 3,
		MarketIfTouched = 4,
		MarketToLimit = 5,
		MarketOnOpen = 6,
		MarketOnClose = 7,
		MarketOnPitOpen = 8,
		MarketOnPitClose = 9,
		TrailingStopLoss = 10,
		TrailingStopLimit = 11,
		Iceberg = 12,
		/// <summary>
		/// None is -1 and sits among the other members; the zero default is Market.
		/// </summary>
		None = -1,
		TrailingStop = TrailingStopLoss,
		VolumeBasedStop = 13
	}

	public enum AllocationRule
	{
		LowestLowest = 0,
		LowestHighest = 1,
		LowAcctLowPrice=2,
		LowAcctHighPrice=3,
		HighAcctLowPrice=4,
		HighAcctHighPrice=5,
		AveragePriceSharing = 6,
		Sequential = 7
	}
}
