namespace TORLAFEN.Data
{
	using System.ComponentModel;
	using ProtoSharp.Core;

	/// <summary>
	/// Ties a leg order (ChildID) to the order that placed it (ParentID).
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	public class OrderLink
	{
		[Tag(1)]
		public int ParentID;
		[Tag(2)]
		public int ChildID;
	}

	/// <summary>
	/// Two orders that cancel each other: when one fills, the other is cancelled.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	public class OCOOrderLink
	{
		[Tag(1)]
		public int FirstOrderID;
		[Tag(2)]
		public int SecondOrderID;
	}

	/// <summary>
	/// Ties an order the order strategy manager placed to its root algorithm order.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	public class OsmOrderLink
	{
		[Tag(2)]
		public int ChildOrderID;
	}

	/// <summary>
	/// Ties the order sent on to another route (ChildID) to the order it was routed from.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	public class RoutedChildOrderLink
	{
		[Tag(1)]
		public int ParentID;
		[Tag(2)]
		public int ChildID;
	}

	/// <summary>
	/// Marks an order as the root of an allocation block; its fills are shared out to the child
	/// orders of the block's accounts.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	public class RootABOrder
	{
		[Tag(1)]
		public int OrderID;
	}

	/// <summary>
	/// Ties the order of one account of an allocation block to the block's root order.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	public class ChildABOrder
	{
		[Tag(1)]
		public int OrderID;
		[Tag(2)]
		public int RootABOrderID;
	}

	/// <summary>
	/// Hypothetical buy and sell quantities of one contract for a margin calculation.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	public class HypoOrder
	{
		[Tag(1)]
		public int ContractID;
		[Tag(2)]
		public int BuyQty;
		[Tag(3)]
		public int SellQty;
	}
}
