namespace TORLAFEN.Data
{
	using System;

	/// <summary>
	/// Execution instructions of an order version; the bits combine.
	/// </summary>
	[Flags]
	public enum ExecInst
	{
		None = 0,
		Peg = 1,
	}

	public enum PegScope
	{
		None = 0,
	}

	public enum TriggerType
	{
		None = 0,
	}

	/// <summary>
	/// Price that triggers a stop; Last is the default and is not shown in the time-in-force text.
	/// </summary>
	public enum TriggerPriceType
	{
		Last = 0,
	}

	public enum AvgPxLimitType
	{
		None = 0,
	}

	public enum ExtOrderState
	{
		None = 0,
	}

	public enum ExtOrderType
	{
		None = 0,
	}

	/// <summary>
	/// Strategy of a compound contract, kept in the high 16 bits of BaseContract.Kind. 0 (Undefined,
	/// None, Invalid) means a plain contract; (CompoundType)(-1) is used by lookups as "any".
	/// </summary>
	public enum CompoundType
	{
		Undefined = 0,
		None = Undefined,
		Invalid = Undefined,
		BUY_WRITE = 1,
		STRADDLE = 2,
		BUTTERFLY = 3,
		CONDOR = 4,
		COVERED_PUT = 5,
		STRANGLE = 6,
		STRANGLE_BUY_WRITE = 7,
		STRANGLE_COVERED_PUT = 8,
		FX_SWAP = 9,
	}

	/// <summary>
	/// Masks over PriceFields. A class of constants rather than an enum of its own, so that
	/// <c>fields &amp; PriceFieldFlags.LastAll</c> stays a PriceFields value.
	/// </summary>
	public static class PriceFieldFlags
	{
		/// <summary>
		/// Every field of the last trade: price, volume, time and cumulative volume.
		/// </summary>
		public const PriceFields LastAll = PriceFields.Last | PriceFields.LastVol | PriceFields.Time | PriceFields.CumLastTradeVolume;
	}
}
