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
		MiniFX = 6
	}

	public enum CommandState
	{
		Sent = 0,
		Executed = 1,
		Failed = 2
	}

	public enum CommandType
	{
		Create = 0,
		Modify = 1,
		Cancel = 2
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
		OptionsCompound = 258
	}

	public enum ContractType
	{
		Electronic = 0,
		Pit = 1,
		Routed = 2,
		SideBySide = 3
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
		SoftwareNotPermitted = 7
	}

	public enum OrderFlags
	{
		None = 0,
		GTC = 1,
		FOK = 2,
		IOC = 3,
		AON = 4
	}

	public enum OrderSide
	{
		None = -1,
		Buy = 0,
		Sell = 1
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
		Unknown = 8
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
		Iceberg = 12
	}
}
