/*
 * Defines two message classes whose fields are bound to wire field numbers through Tag attributes.
 * OrderRequest carries one order-side update, with each related record (order, command, version,
 * fill, state, link, account, commissions) in its own optional field. OrderData carries whole
 * lists of those records together with the highest IDs in use. An OrderRequest can wrap further
 * OrderRequests and an OrderData, so one message can hold a single update, a batch or a full
 * snapshot.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using ProtoSharp.Core;
using TORLAFEN.Data;

namespace TORLAFEN.Protocol {

	[EditorBrowsable(EditorBrowsableState.Never)]
	public class OrderRequest {
		/// <summary>
		/// Fields of the same type are told apart only by their tag numbers, for example Order at 1
		/// and PitOrder at 12. Changing a tag changes how existing messages decode.
		/// </summary>
		[Tag(1)]
		public Order Order;

		[Tag(2)]
		public OrderCommand Command;
		
		[Tag(3)]
		public OrderVersion Version;

		[Tag(4)]
		public AllocationBlock AllocBlock;

		[Tag(5)]
		public OrderExtendedData OrderExtData;

		[Tag(6)]
		public Fill Fill;

		[Tag(7)]
		public FillExtendedData FillExtData;

		[Tag(8)]
		public State State;

		[Tag(9)]
		public ExtOrderState ExtOrderState;

		[Tag(10)]
		public ExtOrderType ExtOrderType;

		[Tag(11)]
		public bool Held;

		[Tag(12)]
		public Order PitOrder;

		[Tag(13)]
		public OrderCommand PitCommand;

		[Tag(14)]
		public int ReplaceLocalID;

		[Tag(15)]
		public ProviderLoadingState LoadingState;

		[Tag(16)]
		public bool Activate;

		[Tag(17)]
		public RootABOrder RootABOrder;

		[Tag(18)]
		public ChildABOrder ChildABOrder;

		[Tag(19)]
		public OrderLink OrderLink;

		[Tag(20)]
		public OCOOrderLink OCOOrderLink;

		[Tag(21)]
		public OsmOrderLink OsmOrderLink;

		[Tag(24)]
		public CommandSessionRec CommandSession;

		[Tag(25)]
		public Account Account;

		[Tag(26)]
		public RoutedChildOrderLink RoutedChildOrderLink;

		[Tag(27)]
		public CommissionRecord Commissions;

		[Tag(29)]
		public ClientKey SenderKey;

		[Tag(30)]
		public RemotingSession RemotingSession;

		[Tag(31)]
		public ServerStrategyLink ServerStrategyLink;

		[Tag(40)]
		public ExchangeNotificationState CurrentTradeState;

		[Tag(41)]
		public PositionBalanceUpdate PositionBalanceUpdate;

		[Tag(50)]
		public PostAllocationRequest PostAllocation;

		[Tag(60)]
		public int ClearingID;

		/// <summary>
		/// Holds nested requests of this same type, which makes the message recursive: a batch is
		/// one OrderRequest whose list holds the individual requests.
		/// </summary>
		[Tag(100)]
		public List<OrderRequest> OrderRequests;

		[Tag(1000)]
		public OrderData OrderData;

		/// <summary>
		/// This is the only field here without a Tag, so it has no wire field number.
		/// </summary>
		public string CompoundSymbol;
	}

	[EditorBrowsable(EditorBrowsableState.Never)]
	public class OrderData {
		[Tag(10)]
		public int MaxOrderID;

		[Tag(11)]
		public int MaxCommonID;

		[Tag(12)]
		public int MaxSessionID;

		[Tag(100)]
		public List<Order> Orders;

		[Tag(101)]
		public List<OrderCommand> Commands;

		[Tag(102)]
		public List<OrderVersion> Versions;

		[Tag(103)]
		public List<State> States;

		[Tag(104)]
		public List<Fill> Fills;

		[Tag(105)]
		public List<RootABOrder> RootABs;

		[Tag(106)]
		public List<ChildABOrder> ChildABs;

		[Tag(107)]
		public List<PostAllocationInstructions> PostAllocations;

		[Tag(110)]
		public List<OrderExtendedData> OrderExtData;

		[Tag(111)]
		public List<FillExtendedData> FillExtData;

		[Tag(120)]
		public List<OrderLink> OrderLinks;

		[Tag(121)]
		public List<OCOOrderLink> OCOOrderLinks;

		[Tag(122)]
		public List<OsmOrderLink> OsmOrderLinks;

		[Tag(123)]
		public List<RoutedChildOrderLink> RoutedChildOrderLinks;
		
		/// <summary>
		/// Orders to remove are kept apart from Orders under their own tag, even though the element
		/// type is the same.
		/// </summary>
		[Tag(130)]
		public List<Order> PurgeOrders;
	}
}
