using System;
using TORLAFEN.Data;

namespace TORLAFEN.API {
    /// <summary>
    /// One version of an order's parameters: quantity, type, prices, flags and execution window.
    /// A version shares its ID with the command that created it.
    /// </summary>
    public class Version : OrderChild {
        /// <summary>
        /// Sentinel for "no start time". Strings shows it as "default" and never converts it to
        /// local time.
        /// </summary>
        public static readonly DateTime MinimumStart = DateTime.MinValue;

        /// <summary>
        /// Sentinel for "no end time".
        /// </summary>
        public static readonly DateTime MaximumEnd = DateTime.MaxValue;

        private ExtendedData _extData;

        /// <summary>
        /// A blank local version, as used by an order draft: a market order for 0 with no flags
        /// and an unlimited execution window.
        /// </summary>
        internal Version(int id, Order order)
            : base(id, order) {
            Type = OrderType.Market;
            Flags = OrderFlags.None;
            Start = MinimumStart;
            End = MaximumEnd;
        }

        /// <summary>
        /// A version received from the server. The command, when known, is linked both ways.
        /// </summary>
        internal Version(Order order, OrderVersion version, Command command)
            : this(version.ID, order) {
            Update(version);
            Command = command;
            if (command != null)
                command.Version = this;
        }

        /// <summary>
        /// Gets the command that created this version, or null when it is not known.
        /// </summary>
        public Command Command { get; internal set; }

        /// <summary>
        /// Gets the extended data (iceberg, trailing stop, OSM ...). Setting it links the data
        /// back to this version, so its ToString can format prices with the order's contract.
        /// </summary>
        public ExtendedData ExtData {
            get { return _extData; }
            internal set {
                _extData = value;
                if (value != null)
                    value.Version = this;
            }
        }

        public int Quantity { get; internal set; }

        public OrderType Type { get; internal set; }

        public double Price { get; internal set; }

        public double Price2 { get; internal set; }

        /// <summary>
        /// Gets the first price as a distance in ticks, when the order was given that way.
        /// </summary>
        public int? DeltaTicks { get; internal set; }

        /// <summary>
        /// Gets the second price as a distance in ticks, when the order was given that way.
        /// </summary>
        public int? DeltaTicks2 { get; internal set; }

        public OrderFlags Flags { get; internal set; }

        public ExecInst ExecInst { get; internal set; }

        public TradingSession TradingSession { get; internal set; }

        /// <summary>
        /// Gets the time (UTC) from which the order may execute; <see cref="MinimumStart"/> for none.
        /// </summary>
        public DateTime Start { get; internal set; }

        /// <summary>
        /// Gets the time (UTC) until which the order may execute; <see cref="MaximumEnd"/> for none.
        /// </summary>
        public DateTime End { get; internal set; }

        /// <summary>
        /// Gets the OSM root order when this version belongs to an OSM child order, else null.
        /// </summary>
        public Order OsmRoot {
            get {
                var child = ExtData as OSM.ChildOrder;
                return child != null ? child.OsmRoot : null;
            }
        }

        /// <summary>
        /// Copies the server's values over this version's. ID, order and extended data are kept.
        /// </summary>
        internal void Update(OrderVersion version) {
            Quantity = version.Quantity;
            Type = version.Type;
            Price = version.Price;
            Price2 = version.Price2;
            Flags = version.Flags;
            Start = version.Start;
            End = version.End;
        }

        /// <summary>
        /// The wire form of this version, keyed by its own ID and its order's ID.
        /// </summary>
        internal OrderVersion Serialize() {
            var version = new OrderVersion {
                Quantity = Quantity,
                Type = Type,
                Price = Price,
                Price2 = Price2,
                Flags = Flags,
                Start = Start,
                End = End
            };
            version.ID = ID;
            version.OrderID = Order != null ? Order.ID : 0;
            return version;
        }

        /// <summary>
        /// A copy under another ID and order, e.g. the starting point of a modification. The
        /// extended data is cloned, the command is not copied.
        /// </summary>
        internal Version Clone(int id, Order order) {
            return new Version(id, order) {
                Quantity = Quantity,
                Type = Type,
                Price = Price,
                Price2 = Price2,
                DeltaTicks = DeltaTicks,
                DeltaTicks2 = DeltaTicks2,
                Flags = Flags,
                ExecInst = ExecInst,
                TradingSession = TradingSession,
                Start = Start,
                End = End,
                ExtData = ExtData != null ? ExtData.Clone() : null
            };
        }

        /// <summary>
        /// Pricing kind of a custom compound order: Market for types without a price, otherwise
        /// the sign of the price (positive Debit, negative Credit, zero Even).
        /// </summary>
        internal CustomCompoundOrderType GetCompoundOrderType() {
            if (OrderDraft.GetPriceCount(Type) == 0)
                return CustomCompoundOrderType.Market;
            if (Tools.EqualDouble(Price, 0))
                return CustomCompoundOrderType.Even;
            return Price > 0 ? CustomCompoundOrderType.Debit : CustomCompoundOrderType.Credit;
        }

        /// <summary>
        /// The display name of the order type, e.g. "Stop Limit". Types without a standard name
        /// are spelled out from the enum name.
        /// </summary>
        internal string GetOrderType() {
            var index = (int)Type;
            return index >= 0 && index < Strings.OrderTypeNames.Length
                ? Strings.OrderTypeNames[index]
                : Tools.ExpandCamelCasing(Type.ToString());
        }

        /// <summary>
        /// The flag as text, or empty for no flag, e.g. "GTC" or "Peg To Benchmark".
        /// </summary>
        internal string GetFlag() {
            return Flags == OrderFlags.None ? string.Empty : Tools.ExpandCamelCasing(Flags.ToString());
        }

        /// <summary>
        /// The first price in the contract's format, or empty when the type takes no price.
        /// </summary>
        internal string GetFirstPrice() {
            return OrderDraft.GetPriceCount(Type) >= 1 ? FormatPrice(Price) : string.Empty;
        }

        /// <summary>
        /// The second price in the contract's format, or empty when the type takes fewer than two.
        /// </summary>
        internal string GetSecondPrice() {
            return OrderDraft.GetPriceCount(Type) >= 2 ? FormatPrice(Price2) : string.Empty;
        }

        /// <summary>
        /// Short text of type, prices, flag, session and execution window, e.g.
        /// "STP 101'16 LMT 101'20 GTC".
        /// </summary>
        internal string GetTypePriceString() {
            var index = (int)Type;
            var count = OrderDraft.GetPriceCount(Type);
            var format = index >= 0 && index < Strings.OrderTypeFmts.Length
                ? Strings.OrderTypeFmts[index]
                : GetOrderType() + (count >= 1 ? " {0}" : string.Empty) + (count >= 2 ? " LMT {1}" : string.Empty);

            var result = string.Format(format, GetFirstPrice(), GetSecondPrice());

            var flag = GetFlag();
            if (flag.Length > 0)
                result += " " + flag;

            var session = Strings.FormatTradingSession(TradingSession);
            if (session.Length > 0)
                result = session + " " + result;

            return result + Strings.FormatExectime(" Start ", Start) + Strings.FormatExectime(" End ", End);
        }

        private string FormatPrice(double price) {
            var contract = Order != null ? Order.Contract : null;
            return contract != null ? contract.PriceToString(price) : price.ToString();
        }

        public override string ToString() {
            return GetTypePriceString();
        }
    }
}
