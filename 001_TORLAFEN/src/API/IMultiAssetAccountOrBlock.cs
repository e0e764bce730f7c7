/*
 * Declares a set of account-or-block entries keyed by asset class. It offers lookup by contract,
 * minimum quantity queries by asset class, contract or order draft, and combined position lists.
 * It also covers spec serialization, cloning, and rebuilding against an AllocationBlockList.
 */
using System.Collections.Generic;


namespace TORLAFEN.API
{
	public interface IMultiAssetAccountOrBlock
	{
		IEnumerable<IAccountOrBlock> AccountOrBlocks { get; }

		/// <summary>
		/// return any IAccountOrBlock stored in here(for Display purpose)
		/// </summary>
		IAccountOrBlock Any { get; }

		IPositionWrapperList DetailedPositions { get; }
		IPositionWrapperList AvgPositions { get; }
		IPositionWrapperList SummaryPositions { get; }

		IAccountOrBlock this[AssetClass assetClass] { get; set; }

		IAccountOrBlock this[Contract contract] { get; }

		string ToSpecs();

		bool Test(IAccountOrBlock item);
		int GetMinQty(AssetClass assetClass);
		int GetMinQty(Contract contract);
		int GetMinQty(OrderDraft orderDraft);

		IMultiAssetAccountOrBlock RefreshAB(AllocationBlockList value);
		IMultiAssetAccountOrBlock Clone();
	}
}
