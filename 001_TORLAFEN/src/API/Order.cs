/*
 * Models a trading order on the client. Fixed details such as account, side and contract sit on
 * the order, while quantity, type, prices, flags, ticket number and extended data come from the
 * current version, and state from the state list, so these read as defaults until a version or
 * state exists. Fills, states, versions and commands are created with the order and never
 * replaced. Serialize packs the fixed details into a Data.Order, and Clone copies them without
 * history.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using TORLAFEN.API.Bases;
using TORLAFEN.API.OSM;
using TORLAFEN.API.Strategies;
using TORLAFEN.Data;

namespace TORLAFEN.API {
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class Order : IDObject {
        private readonly FillList _fills;
        private readonly StateList _states;
        private readonly VersionList _versions;
        private readonly CommandList _commands;
        private Route _route;
        private OrderList _abChildren;
        private PostAllocationInstructions _postAllocationInstructions;
        /// <summary>
        /// Raw IDs kept beside the object references; RouteID is also kept in step by the Route
        /// setter.
        /// </summary>
        internal int UserID;
        internal int AccountID;
        internal int PitGroupID;
        internal int RouteID;
        private OrderList _subOrders;

        public Account Account { get; internal set; }

        public OrderSide Side { get; internal set; }

        public bool IsBuySide => Tools.IsBuySide(Side);

        public Contract Contract { get; internal set; }

        public DateTime Timestamp { get; internal set; }

        public string Comments { get; internal set; }

        public Trader Trader { get; internal set; }

        public PitGroup Group { get; internal set; }

        /// <summary>
        /// Built once on first read, and only for AB accounts or accounts with any post-allocation
        /// permission; otherwise null is returned and the test is repeated on each read, so the
        /// list can appear once Account is set.
        /// </summary>
        public OrderList ABChildren => _abChildren ?? (_abChildren = (Account != null && (Account.Type == AccountType.AB || Account.PostAllocationPermission != PostAllocationPermission.None) ? new OrderList() : null));

        public Order ABParent { get; internal set; }

        [EditorBrowsableAttribute(EditorBrowsableState.Never)]
        public Route Route {
            get => _route;
            internal set {
                _route = value;
                // A null route records the default route's ID, so this setter never leaves RouteID
                // unset.
                RouteID = value != null ? value.ID : TORLAFEN.API.Route.Default.ID;
            }
        }

        [EditorBrowsableAttribute(EditorBrowsableState.Never)]
        public CustomCompound CustomCompound { get; internal set; }

        [EditorBrowsableAttribute(EditorBrowsableState.Never)]
        public DealQuote DealQuote { get; internal set; }

        /// <summary>
        /// With no current version the session reads as GLOBEX, and CurrentState below reads as
        /// SENT before any state arrives.
        /// </summary>
        [EditorBrowsableAttribute(EditorBrowsableState.Never)]
        public TradingSession TradingSession => _versions.Current?.TradingSession ?? TradingSession.GLOBEX;

        public AllocationBlock AllocationBlock { get; internal set; }

        public bool ReadOnly { get; internal set; }

        public OrderState CurrentState => _states.Current?.OrderState ?? OrderState.SENT;

        [EditorBrowsableAttribute(EditorBrowsableState.Never)]
        public Strategies.ServerStrategy ServerStrategy { get; internal set; }

        public Order OsmRoot => _versions.Current?.OsmRoot;

        public ExtendedData ExtData => _versions.Current?.ExtData;

        /// <summary>
        /// These checks read the current version's extended data, so all are false when there is no
        /// version.
        /// </summary>
        public bool IsOsmRoot => ExtData is RootOrder;

        public bool IsOsmChild => ExtData is ChildOrder;

        public bool IsIceberg => ExtData is IcebergData ;

        public bool IsTrailingStop => ExtData is TrailingStopData;

        public bool IsVolumeBasedStop => ExtData is VolumeBasedStopData;

        /// <summary>
        /// With no version these return 0, Market, 0, None and an empty string.
        /// </summary>
        public int TicketNumber => _versions.Current?.ID ?? 0;

        public int Quantity => _versions.Current?.Quantity ?? 0;

        public OrderType Type => _versions.Current?.Type ?? OrderType.Market;

        public double Price => _versions.Current?.Price ?? 0D;

        public double Price2 => _versions.Current?.Price2 ?? 0D;

        public OrderFlags Flags => _versions.Current?.Flags ?? OrderFlags.None;

        public string TypePriceString => _versions.Current?.GetTypePriceString() ?? string.Empty;

        public PostAllocationInstructions PostAllocationInstructions
        {
            // Created on first read only when the account allows post-allocation and the order is
            // in no allocation block; a null result is recomputed on later reads, and the internal
            // setter can replace it.
            get { return _postAllocationInstructions ??
                        (_postAllocationInstructions =
                            (Account != null
                              && Account.PostAllocationPermission != PostAllocationPermission.None
                              && AllocationBlock == null)
                            ? new PostAllocationInstructions(this) : null); }
            internal set { _postAllocationInstructions = value; }
        }

        public FillList Fills => _fills;

        public StateList States => _states;

        public VersionList Versions => _versions;

        public CommandList Commands=> _commands;

        internal Order(int id) : base(id) {
            _fills = new FillList();
            _states = new StateList();
            _versions = new VersionList();
            _commands = new CommandList();
        }

        /// <summary>
        /// Copies fixed details under the same ID but starts with empty fills, states, versions and
        /// commands, and leaves trader, group, parent and link references unset.
        /// </summary>
        internal Order Clone() {
            var o = new Order(ID) {
                Account = Account,
                AllocationBlock = AllocationBlock,
                Side = Side,
                Contract = Contract,
                Timestamp = Timestamp,
                Comments = Comments,
                Route = Route,
                RouteID = RouteID
            };

            // The compound is cloned and the copy's contract is replaced with one built from that
            // clone.
            if (CustomCompound != null) {
                o.CustomCompound = CustomCompound.Clone();
                o.Contract = o.CustomCompound.ToContract();
            }

            o.DealQuote = DealQuote;
            return o;
        }

        internal Data.Order Serialize() {
            // Both are required because their IDs and pit are written into the result.
            if (Contract == null)
                throw new InvalidOperationException("Contract cannot be null");

            if (Account == null)
                throw new InvalidOperationException("Account cannot be null");

            var dataOrder = new Data.Order {
                ID = ID,
                AccountID = Account.ID,
                Short = Tools.IsShortSide(Side),
            };

            // Short orders go out as a Short flag plus a flipped side: a short Sell is sent as
            // Buy, any other short side as Sell.
            if (dataOrder.Short)
                dataOrder.Side =
                    (Side == OrderSide.Sell) ? OrderSide.Buy : OrderSide.Sell;
            else
                dataOrder.Side = Side;
            
            dataOrder.ContractID = Contract.ID;
            dataOrder.Timestamp = Timestamp;
            // Comments pass through Tools.StrLimit with Data.Order.COMMENTS_MAX_LENGTH.
            dataOrder.Comments = Tools.StrLimit(Comments, Data.Order.COMMENTS_MAX_LENGTH);
            dataOrder.Pit = Contract.Pit;

            if (Route != null)
                dataOrder.RouteID = Route.ID;

            if (CustomCompound != null)
                dataOrder.CustomCompound = CustomCompound.Serialize();

            if (DealQuote != null)
                dataOrder.DealQuote = DealQuote.Serialize();

            return dataOrder;
        }

        public override string ToString() {
            var version = _versions.Current;
            // Gives side, quantity, contract, then the type-price text; with no version the
            // quantity and price parts show Invalid.
            return string.Format(
                "{0} {1} {2} {3}",
                (Contract != null)
                    ? Strings.FormatSide(Contract, Side)
                    : Side.ToString(),
                version != null ? Strings.FormatQuantity(Contract, version.Quantity) : "Invalid",
                Contract,
                version != null ? version.GetTypePriceString() : "Invalid");
        }

        /// <summary>
        /// Market means the type takes no prices, as counted by OrderDraft.GetPriceCount.
        /// </summary>
        public bool IsMarketOrder => OrderDraft.GetPriceCount(Type) == 0;

        public bool IsFinalState => (CurrentState == OrderState.CANCELED ||
                                     CurrentState == OrderState.FILLED) ||
                                    CurrentState == OrderState.REJECTED;

        /// <summary>
        /// Needs a nonzero quantity equal to the fills' total; e.g. quantity 10 with fills totaling
        /// 10 is filled, while quantity 0 never is.
        /// </summary>
        public bool IsFilled => (Quantity != 0) && Quantity == Fills.TotalQuantity;

        public Order Parent { get; internal set; }

        public Order Linked { get; internal set; }

        public Order OCO { get; internal set; }

        public Order ParentOrder { get; internal set; }

        /// <summary>
        /// Created empty on first read, so this never returns null.
        /// </summary>
        public OrderList SubOrders => _subOrders ?? (_subOrders = new OrderList());
    }
}
