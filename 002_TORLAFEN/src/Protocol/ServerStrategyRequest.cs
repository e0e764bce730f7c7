using System.Collections.Generic;
using TORLAFEN.Data;
using ProtoSharp.Core;

namespace TORLAFEN.Protocol {
    /// <summary>
    /// Represents a request to a server strategy provider to take some action
    /// on this strategy.
    /// </summary>
    public class ServerStrategyRequest {
        /// <summary>
        /// The action to take on the strategy.
        /// </summary>
        [Tag(1)]
        public ServerStrategyRequestAction Action;

        /// <summary>
        /// The strategy referenced by this request.
        /// </summary>
        [Tag(2)]
        public ServerStrategy Strategy;

        /// <summary>
        /// The root order that is created/modified (where applicable).
        /// </summary>
        [Tag(3)]
        public OrderRequest RootOrder;

        /// <summary>
        /// The strategy-specific parameters associated with this request.
        /// </summary>
        [Tag(4)]
        public ServerStrategyParams Params;

        /// <summary>
        /// The client key/origin of this request.
        /// </summary>
        [Tag(5)]
        public ClientKey SenderKey;

        /// <summary>
        /// The generic strategy variables associated with this strategy.
        /// </summary>
        [Tag(6)]
        public List<ServerStrategyStateVar> StateVars;

        /// <summary>
        /// The strategy links associated with this request.
        /// </summary>
        [Tag(7)]
        public List<ServerStrategyLink> Links;
    }
}
