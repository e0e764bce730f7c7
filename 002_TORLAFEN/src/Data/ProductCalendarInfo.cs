using System.Collections.Generic;
using System.ComponentModel;
using ProtoSharp.Core;

namespace TORLAFEN.Data
{
	/// <summary>
	/// Contract months (the product calendar) of a base contract.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	public class ProductCalendarInfo
	{
		[Tag(1)]
		public int BaseContractID;

		[Tag(2)]
		public List<ContractMonth> ProductCalendar;
	}

	/// <summary>
	/// How prices of a continuous contract are adjusted at a roll.
	/// </summary>
	public enum SplicingRulePriceAdjustment
	{
		/// <summary>Prices are shown as traded.</summary>
		NoAdjustment = 0,
		/// <summary>Earlier months are shifted by the price difference at each roll.</summary>
		BackAdjustment = 1,
		/// <summary>Earlier months are scaled by the price ratio at each roll.</summary>
		RatioAdjustment = 2,
	}

	/// <summary>
	/// Standard tenor of a forward; the name without underscores is its usual code (1W, 3M, 1Y).
	/// </summary>
	public enum Tenor
	{
		NOT_SET = 0,
		ON,
		TN,
		SP,
		SN,
		_1W,
		_2W,
		_3W,
		_1M,
		_2M,
		_3M,
		_4M,
		_5M,
		_6M,
		_9M,
		_1Y,
	}

	/// <summary>
	/// The contracts a data or execution provider has symbols for.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	public class ProviderContractMapping
	{
		[Tag(1)]
		public int ProviderID;

		[Tag(2)]
		public List<int> ContractIDs;
	}

	/// <summary>
	/// Whether the server has loaded a provider's accounts or orders yet.
	/// </summary>
	public enum ProviderLoadingState
	{
		NotLoaded = 0,
		Loading = 1,
		Loaded = 2,
		Failed = 3,
	}
}
