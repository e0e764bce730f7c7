using System;

namespace TORLAFEN.API
{
	/// <summary>
	/// Parts of an order, one bit each, so they can be combined. None means no part.
	/// </summary>
	[Flags]
	public enum OrderParts
	{
		None = 0,
		Account = 1 << 0,
		Side = 1 << 1,
		Quantity = 1 << 2,
		/// <summary>
		/// Ignored when Account is AllocationBlock
		/// </summary>
		Contract = 1 << 3,
		Type = 1 << 4,
		Price = 1 << 5,
		/// <summary>
		/// Second price, for order types that take two prices.
		/// </summary>
		Price2 = 1 << 6,
		ExtendedParams = 1 << 7,
		ExecutionTime = 1 << 8,
		AllocationBlock = 1 << 9,
		/// <summary>
		/// Ignored when Account is AllocationBlock
		/// </summary>
		Route = 1 << 10,
		/// <summary>
		/// Ignored when Account is AllocationBlock
		/// </summary>
		CustomCompound = 1 << 11,
		Flag = 1 << 12,
	}
}
