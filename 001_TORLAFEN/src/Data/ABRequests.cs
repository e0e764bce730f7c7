namespace TORLAFEN.Data
{
	/// <summary>
	/// Creats order with allocation block.
	/// </summary>
	class ABOrderCreateRequest : ExtendedOrderCreateRequest
	{
		/// <summary>
		/// Set once in the constructor; Size reads it, so a null block throws there.
		/// </summary>
		public readonly AllocationBlock AllocationBlock;

		/// <summary>
		/// Constructs a new create order  with allocation block request.
		/// </summary>
		/// <param name="order">The order.</param>
		/// <param name="version">The order version.</param>
		/// <param name="AllocationBlock">The allocation block.</param>
		public ABOrderCreateRequest(Order order, OrderVersion version, 
			AllocationBlock AllocationBlock,ExtendedData data)
			: base(order, version,data)
		{
			this.AllocationBlock=AllocationBlock;	
		}

		/// <summary>
		/// Sum of the weights in the allocation map, e.g. weights 2 and 3 give 5. An empty map
		/// gives 0.
		/// </summary>
		public int Size
		{
			get
			{
				int total=0;
				foreach(AllocationPair ap in this.AllocationBlock.AllocationMap)
					total+=ap.Weight;

				return total;
			}
		}
	}

	/// <summary>
	/// Unlike ABOrderCreateRequest, the block here is a writable field with no constructor to set
	/// it.
	/// </summary>
	class ABOCOOrderCreateRequest : OCOOrderCreateRequest
	{
		public AllocationBlock AllocationBlock;
	}

	class ABChainOrderCreateRequest : ChainOrderCreateRequest
	{
		public AllocationBlock AllocationBlock;
	}
}
