namespace TORLAFEN.Data
{
	using System.Collections.Generic;
	using System.ComponentModel;
	using ProtoSharp.Core;

	/// <summary>
	/// A user's allocation block: the accounts an order is split among, and the rule that splits
	/// it.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	public class AllocationBlockDesc
	{
		[Tag(1)]
		public string			Name;
		[Tag(2)]
		public AllocationRule	AllocationRule;
		/// <summary>
		/// Starts empty, so items can be added right after construction.
		/// </summary>
		[Tag(3)]
		public List<AllocationBlockItemDesc>	AllocationMap = new List<AllocationBlockItemDesc>();
	}

	/// <summary>
	/// One account of an allocation block with its weight (lots) and its place in the block.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	public class AllocationBlockItemDesc
	{
		[Tag(1)]
		public int	AccountId;
		[Tag(2)]
		public int	Weight;
		[Tag(3)]
		public int	Index;
	}
}
