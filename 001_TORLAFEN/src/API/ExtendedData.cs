/*
 * Wraps order-type-specific extra parameters (iceberg, trailing stop, volume stop, GTX attributes,
 * OSM root and child orders) in public objects that convert to and from the wire types under
 * TORLAFEN.Data. CreateInstance turns incoming data into the matching subclass. Before sending,
 * each subclass's Validate checks it against an OrderDraft, and Serialize produces the outgoing
 * form. Clone copies the values into a fresh object whose Version stays null. ToString becomes
 * contract-aware only once Version is set, since it reads the contract through Version.Order.
 * FillExtendedData stands apart: it links a fill to an OSM child order and rebuilds both links by
 * ID from the core's orders.
 */
using System;
using System.ComponentModel;
using TORLAFEN.API.OSM;
using TORLAFEN.Data;
using static TORLAFEN.API.Strings;
using OrderExtendedData = TORLAFEN.Data.OrderExtendedData;
using ChildOrder = TORLAFEN.API.OSM.ChildOrder;
using RootOrder = TORLAFEN.API.OSM.RootOrder;

namespace TORLAFEN.API
{
    public abstract class ExtendedData : MarshalByRefObject
    {
        protected ExtendedData()
        {
        }

        /// <summary>
        /// This field is not set in this file. While it is null, ToString falls back to raw number
        /// formatting because the contract is reached only through Version.Order.
        /// </summary>
        internal Version Version = null;

        internal abstract OrderExtendedData Serialize();
        internal abstract void Validate(OrderDraft draft);
        public abstract ExtendedData Clone();

        /// <summary>
        /// Returns null for null input. Fields are tested in a fixed order and the first non-null
        /// one decides the type, so data carrying both TrailingStopData and IcebergData becomes a
        /// TrailingStopData. Data with none of the five known fields throws
        /// UnknownServerResponseException. ChildOrder is the only variant that also receives the
        /// core.
        /// </summary>
        internal static ExtendedData CreateInstance(OrderExtendedData data, Core core)
        {
            if (data == null)
                return null;

            ExtendedData extendedData;
            if (data.TrailingStopData != null)
            {
                extendedData = new TrailingStopData(data.TrailingStopData);
            }
            else if (data.VolumeBasedStopData != null)
            {
                extendedData = new VolumeBasedStopData(data.VolumeBasedStopData);
            }
            else if (data.IcebergData != null)
            {
                extendedData = new IcebergData(data.IcebergData);
            }
            else if (data.OsmRoot != null)
            {
                extendedData = new RootOrder(data.OsmRoot);
            }
            else if (data.OsmChild != null)
            {
                extendedData = new ChildOrder(data.OsmChild, core);
            }
            else
            {
                throw new UnknownServerResponseException();
            }
            return extendedData;
        }
    }

    /// <summary>
    /// ShowVolume is the visible portion of an iceberg order; on the wire it is carried as DripQty.
    /// </summary>
    public class IcebergData : ExtendedData
    {
        private readonly int _showVolume;

        internal IcebergData()
        {
        }

        internal IcebergData(int showVolume)
        {
            _showVolume = showVolume;
        }

        internal IcebergData(Data.IcebergData data) : this(data.DripQty)
        {
        }

        public int ShowVolume
        {
            get { return _showVolume; }
        }

        internal override OrderExtendedData Serialize()
        {
            return new OrderExtendedData
                   {
                       IcebergData = new Data.IcebergData
                                     {
                                         DripQty = ShowVolume,
                                     }
                   };
        }

        internal override void Validate(OrderDraft draft)
        {
            if (draft.Type != TORLAFEN.Data.OrderType.Iceberg)
                throw new Exception(string.Format("Order type {0} is incorrect for Iceberg order.", draft.Type));
            // ShowVolume must lie in 1..draft.Quantity. With Quantity 10, a ShowVolume of 10
            // passes, while 0 or 11 throws.
            if (ShowVolume < 1 || draft.Quantity < ShowVolume)
                throw new Exception(string.Format("Show volume {0} is incorrect.", ShowVolume));
        }

        public override ExtendedData Clone()
        {
            return new IcebergData(ShowVolume);
        }

        public override string ToString()
        {
            return string.Format("Iceberg, Show vol: {0}", ShowVolume);
        }
    }

    /// <summary>
    /// Covers non-equity contracts, while EquityTrailingStopData covers equity contracts; the two
    /// Validate methods reject each other's contract kind.
    /// </summary>
    public class TrailingStopData : ExtendedData
    {
        private readonly double _delta;
        private readonly double _referencePrice;

        internal TrailingStopData()
        {
        }

        internal TrailingStopData(double referencePrice, double delta)
        {
            _referencePrice = referencePrice;
            _delta = delta;
        }

        internal TrailingStopData(Data.TrailingStopData data) : this(data.ReferencePrice, data.Delta)
        {
        }

        public double ReferencePrice
        {
            get { return _referencePrice; }
        }

        public double Delta
        {
            get { return _delta; }
        }

        internal override OrderExtendedData Serialize()
        {
            return new OrderExtendedData
                   {
                       TrailingStopData = new Data.TrailingStopData
                                          {
                                              ReferencePrice = ReferencePrice,
                                              Delta = Delta,
                                          }
                   };
        }

        internal override void Validate(OrderDraft draft)
        {
            if (draft.Type != TORLAFEN.Data.OrderType.TrailingStop && draft.Type != TORLAFEN.Data.OrderType.TrailingStopLimit)
                throw new Exception(string.Format("Order type {0} is incorrect for Trailing Stop order", draft.Type));
            if (draft.Contract == null)
                throw new Exception("Contract cannot be null");
            if (draft.Contract.IsEquityAsset)
                throw new Exception("Equity contracts not allowed");
            // This is an exact comparison with 0.0, so any nonzero reference price passes, however
            // small.
            if (ReferencePrice.Equals(0d))
                throw new Exception("Reference price is zero");
        }

        public override ExtendedData Clone()
        {
            return new TrailingStopData(ReferencePrice, Delta);
        }

        public override string ToString()
        {
            string referencePrice;
            string delta;
            if (Version != null)
            {
                Contract contract = Version.Order.Contract;
                referencePrice = contract.PriceToString(ReferencePrice);
                double deltaValue = Delta;
                // For non-equity contracts whose base is not an OnExSpread, the displayed delta is
                // the stored one plus one tick. For example, Delta 0.5 with TickSize 0.25 prints
                // as the price string of 0.75. The stored Delta and the Serialize output are
                // unchanged.
                if (!contract.IsEquityAsset && contract.BaseContract.ContractKind != ContractKind.OnExSpread)
                    deltaValue += contract.TickSize;
                delta = contract.PriceToString(deltaValue);
            }
            else
            {
                // Without a Version there is no contract to format with, so both numbers use
                // default double formatting.
                referencePrice = ReferencePrice.ToString();
                delta = Delta.ToString();
            }

            return string.Format("TrailingStop, Ref price: {0}, Delta: {1}", referencePrice, delta);
        }
    }

    /// <summary>
    /// Amount is either a percentage or a price distance, depending on IsPercentAmount. TriggerType
    /// stays None when the object is built with the parameterless constructor.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public class EquityTrailingStopData : ExtendedData
    {
        private readonly double _amount;
        private readonly bool _isPercentAmount;
        private readonly TriggerType _triggerType = TriggerType.None;

        internal EquityTrailingStopData()
        {
        }

        internal EquityTrailingStopData(double amount, bool isPercentAmount, TriggerType triggerType)
        {
            _amount = amount;
            _isPercentAmount = isPercentAmount;
            _triggerType = triggerType;
        }

        public double Amount
        {
            get { return _amount; }
        }

        public bool IsPercentAmount
        {
            get { return _isPercentAmount; }
        }

        public TriggerType TriggerType
        {
            get { return _triggerType; }
        }

        internal override OrderExtendedData Serialize()
        {
            throw new NotSupportedException();
        }

        internal override void Validate(OrderDraft draft)
        {
            if (draft.Type != TORLAFEN.Data.OrderType.TrailingStop && draft.Type != TORLAFEN.Data.OrderType.TrailingStopLimit)
                throw new Exception(string.Format("Order type {0} is incorrect for Trailing Stop order", draft.Type));
            if (draft.Contract == null)
                throw new Exception("Contract cannot be null");
            if (!draft.Contract.IsEquityAsset)
                throw new Exception("Only equity contracts allowed");
            // The range is checked only for percentage amounts, and both 0 and 100 are accepted; a
            // price amount gets no range check here.
            if (IsPercentAmount && (_amount > 100 || _amount < 0))
                throw new Exception("Amount should be between 0 and 100%");
        }

        public override ExtendedData Clone()
        {
            return new EquityTrailingStopData(Amount, IsPercentAmount, TriggerType);
        }

        public override string ToString()
        {
            // Percent amounts print with at most two decimals and a literal percent sign, so 12.5
            // gives "12.5%" and 7 gives "7%".
            string amount = IsPercentAmount ? Amount.ToString("0.##'%'") : GetAmountString();
            return string.Format("TrailingStop, Trigger: {0}, Amount: {1}", TriggerType, amount);
        }

        private string GetAmountString()
        {
            // Falls back to default double formatting when there is no Version or the order has no
            // contract.
            return Version == null || Version.Order.Contract == null
                       ? Amount.ToString()
                       : Version.Order.Contract.PriceToString(Amount);
        }
    }

    /// <summary>
    /// Carries a single TriggerVolume, which is sent unchanged through Serialize.
    /// </summary>
    public class VolumeBasedStopData : ExtendedData
    {
        private readonly int _triggerVolume;

        internal VolumeBasedStopData()
        {
        }

        internal VolumeBasedStopData(int triggerVolume)
        {
            _triggerVolume = triggerVolume;
        }

        internal VolumeBasedStopData(Data.VolumeBasedStopData data) : this(data.TriggerVolume)
        {
        }

        public int TriggerVolume
        {
            get { return _triggerVolume; }
        }

        internal override OrderExtendedData Serialize()
        {
            return new OrderExtendedData
                   {
                       VolumeBasedStopData = new Data.VolumeBasedStopData
                                             {
                                                 TriggerVolume = TriggerVolume,
                                             }
                   };
        }

        internal override void Validate(OrderDraft draft)
        {
        }

        public override ExtendedData Clone()
        {
            return new VolumeBasedStopData(TriggerVolume);
        }

        public override string ToString()
        {
            return string.Format("VolumeStop, Trigger vol: {0}", TriggerVolume);
        }
    }

    /// <summary>
    /// The GTX attributes are held as settable properties rather than constructor arguments, and
    /// Clone copies all seven.
    /// </summary>
    public class GtxExtendedData : ExtendedData
    {
        internal GtxExtendedData()
        {
        }

        public int MinQty { get; internal set; }
        public int MaxFloor { get; internal set; }
        public int MatchIncrement { get; internal set; }
        public Data.PegScope PegScope { get; internal set; }
        public Data.TriggerPriceType TriggerPriceType { get; internal set; }
        public bool RightHand { get; internal set; }
        public Data.AvgPxLimitType AvgPxLimit { get; internal set; }

        internal override void Validate(OrderDraft draft)
        {
            // A draft without a contract skips this check; otherwise its base contract must be a
            // multileg contract.
            if (draft.Contract != null && draft.Contract.BaseContract.ContractKind != ContractKind.MultilegContract)
                throw new Exception("Contract " + draft.Contract.Symbol + " is incorrect.");
            // MinQty, MaxFloor and MatchIncrement must each lie in 0..draft.Quantity. With
            // Quantity 100, a MaxFloor of 100 passes and 101 throws.
            if (MinQty < 0 || draft.Quantity < MinQty)
                throw new Exception(string.Format("MinQty {0} is incorrect.", MinQty));
            if (MaxFloor < 0 || draft.Quantity < MaxFloor)
                throw new Exception(string.Format("MaxFloor {0} is incorrect.", MaxFloor));
            if (MatchIncrement < 0 || draft.Quantity < MatchIncrement)
                throw new Exception(string.Format("MatchIncrement {0} is incorrect.", MatchIncrement));
        }

        public override string ToString()
        {
            // Builds a space-separated summary of non-default values only. Zero quantities,
            // PegScope.None and TriggerPriceType.Last are left out, and RightHand and AvgPxLimit
            // never appear.
            string tif = "GTX ";
            if (MinQty > 0)
                tif += String.Concat("MinQty=", KiloNumberFormatter.Format(MinQty), " ");
            if (MaxFloor > 0)
                tif += String.Concat("MaxFloor=", KiloNumberFormatter.Format(MaxFloor), " ");
            if (MatchIncrement > 0)
                tif += String.Concat("MatchIncrement=", MatchIncrement, " ");
            if (PegScope != PegScope.None)
                tif += Tools.ExpandCamelCasing(PegScope.ToString()) + " ";
            if (TriggerPriceType != TriggerPriceType.Last)
                tif += Tools.ExpandCamelCasing(TriggerPriceType.ToString());
            tif = tif.Trim();

            // If nothing was appended, the trimmed text is just "GTX". An empty string is returned
            // instead, so a default instance prints as nothing.
            return tif == "GTX" ? string.Empty : tif;
        }

        public override ExtendedData Clone()
        {
            return new GtxExtendedData
                   {
                       MinQty = MinQty,
                       MaxFloor = MaxFloor,
                       MatchIncrement = MatchIncrement,
                       PegScope = PegScope,
                       TriggerPriceType = TriggerPriceType,
                       RightHand = RightHand,
                       AvgPxLimit = AvgPxLimit
                   };
        }

        internal override OrderExtendedData Serialize()
        {
            return new OrderExtendedData();
        }
    }

    /// <summary>
    /// Pairs a fill with the OSM child order it came from; in wire form both are referenced only by
    /// ID.
    /// </summary>
    public class FillExtendedData
    {
        private Fill _fill;
        private Order _osmChild;

        internal FillExtendedData()
        {
        }

        internal FillExtendedData(Fill fill, Order osmChild)
        {
            _fill = fill;
            _osmChild = osmChild;
        }

        public Fill Fill
        {
            get { return _fill; }
        }

        public Order OsmChild
        {
            get { return _osmChild; }
        }

        internal Data.FillExtendedData Serialize()
        {
            return new Data.FillExtendedData
                   {
                       OrderID = Fill.Order.ID,
                       ID = Fill.ID,
                       OsmChildID = OsmChild == null ? 0 : OsmChild.ID
                   };
        }

        /// <summary>
        /// Null data leaves the object unchanged.
        /// </summary>
        internal void Deserialize(Data.FillExtendedData data, Core core)
        {
            if (data == null)
                return;

            // Both orders are looked up by ID in core.Orders. The fill is resolved only when its
            // order is found; otherwise _fill keeps its previous value.
            _osmChild = core.Orders[data.OsmChildID];
            Order order = core.Orders[data.OrderID];
            if (order != null)
                _fill = order.Fills[data.FillID];
        }

        /// <summary>
        /// Copies the references, so the clone points at the same Fill and Order objects as the
        /// source.
        /// </summary>
        public FillExtendedData Clone()
        {
            return new FillExtendedData(Fill, OsmChild);
        }
    }
}
