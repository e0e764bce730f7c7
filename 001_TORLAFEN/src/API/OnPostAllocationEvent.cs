/*
 * Callback signature carrying an order, contract, allocation block and post-allocation check
 * result.
 */
using TORLAFEN.Data;

namespace TORLAFEN.API
{
	public delegate void OnPostAllocationEvent(Order order, Contract contract, PostAllocationBlock allocationBlock, PostAllocationCheckResult result);
}
