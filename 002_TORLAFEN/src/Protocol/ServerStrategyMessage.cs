/*
 * ServerStrategyMessage is a base with two SubtypeTag-numbered subtypes. StrategyRequest carries
 * an action with a strategy, its parameters, state variables, links and a root order.
 * StrategyResponse reports an action with a stop reason and comments, and can carry a
 * ServerStrategyData. ServerStrategyData holds the strategy, parameter, link and state-variable
 * lists plus the highest strategy and child IDs.
 */
using System.Collections.Generic;
using System.ComponentModel;
using TORLAFEN.Data;
using ProtoSharp.Core;

namespace TORLAFEN.Protocol {
	[EditorBrowsable( EditorBrowsableState.Never )]
	public class ServerStrategyMessage {
		[EditorBrowsable( EditorBrowsableState.Never )]
		[SubtypeTag(1)]
		public class StrategyRequest : ServerStrategyMessage {
			[Tag(1)]
			public ServerStrategyRequestAction Action;
			[Tag(2)]
			public ServerStrategy Strategy;
			/// <summary>
			/// Reuses the order message, so a strategy request can carry a whole order update,
			/// including any OrderRequests nested within it.
			/// </summary>
			[Tag(3)]
			public OrderRequest RootOrder;
			[Tag(4)]
			public ServerStrategyParams Params;
			[Tag(5)]
			public ClientKey SenderKey;
			[Tag(6)]
			public List<ServerStrategyStateVar> StateVars;
			[Tag(7)]
			public List<ServerStrategyLink> Links;
		}

		[EditorBrowsable( EditorBrowsableState.Never )]
		[SubtypeTag(2)]
		public class StrategyResponse : ServerStrategyMessage {
			[Tag(1)]
			public ServerStrategyResponseAction Action;
			[Tag(2)]
			public ServerStrategy Strategy;
			[Tag(4)]
			public ServerStrategyStopReason StopReason;
			[Tag(5)]
			public int LocalID;
			[Tag(6)]
			public ClientKey SenderKey;
			[Tag(7)]
			public ServerStrategyData Data;
			[Tag(8)]
			public ServerStrategyParams Params;
			[Tag(9)]
			public string StopComments;
		}
	}

	[EditorBrowsable( EditorBrowsableState.Never )]
	public class ServerStrategyData {
		[Tag( 1 )]
		public List<ServerStrategy> Strategies;
		[Tag( 2 )]
		public List<ServerStrategyParams> StrategyParamsList;
		[Tag( 3 )]
		public List<ServerStrategyLink> StrategyLinks;
		[Tag( 4 )]
		public int MaxStrategyID;
		[Tag( 5 )]
		public List<ServerStrategyStateVar> StrategyStateVars;
		[Tag( 6 )]
		public int MaxStrategyChildID;
	}
}
