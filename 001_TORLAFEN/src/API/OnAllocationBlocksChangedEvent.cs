/*
 * Callback signature delivering the updated list of allocation blocks.
 */
namespace TORLAFEN.API
{
	public delegate void OnAllocationBlocksChangedEvent(AllocationBlockList allocationBlocks);
}
