using System.Collections.Generic;
using TORLAFEN.Data;
using ProtoSharp.Core;

namespace TORLAFEN.Protocol {
    /// <summary>
    /// Represents a response or event from a server strategy provider.
    /// </summary>
    public class ServerStrategyResponse {
        /// <summary>
        /// The event associated with this response.
        /// </summary>
        [Tag(1)]
        public ServerStrategyResponseAction Action;
        /// <summary>
        /// The strategy for which this event is being generated.
        /// </summary>
        [Tag(2)]
        public ServerStrategy Strategy;
        /// <summary>
        /// The phantom (non-actual) orders created by the strategy.
        /// </summary>
        [Tag(3)]
        public List<ServerStrategyPhantomOrder> PhantomOrders;
        /// <summary>
        /// The reason for stopping the strategy (if any).
        /// </summary>
        [Tag(4)]
        public ServerStrategyStopReason StopReason;
        /// <summary>
        /// A locally generated id that helps match requests with responses.
        /// </summary>
        [Tag(5)]
        public int LocalID;
        /// <summary>
        /// The origin of this strategy.
        /// </summary>
        [Tag(6)]
        public ClientKey SenderKey;
        /// <summary>
        /// The real-time strategy data.
        /// </summary>
        [Tag(7)]
        public ServerStrategyData Data;
        /// <summary>
        /// The strategy-specific parameters associated with this request.
        /// </summary>
        [Tag(8)]
        public ServerStrategyParams Params;
        /// <summary>
        /// Human-readable comments on the stop of the strategy.
        /// </summary>
        [Tag(9)]
        public string StopComments;
    }
}
