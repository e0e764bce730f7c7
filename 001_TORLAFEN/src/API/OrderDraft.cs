/*
 * Holds the editable settings of an order before it is sent. Most properties read and write
 * straight through two backing objects: Order for account, side, contract, compound, route,
 * comments and allocation block, and Version for quantity, type, prices, tick offsets, flags,
 * execution instructions, session, times and extended data; PIN, IsManual and SenderLocation live
 * on the draft itself. The constructor only keeps the client, so Order and Version must be
 * assigned before the forwarding properties are used. GetInvalidParts checks the whole combination
 * and returns a flag for every part that fails, with ValidateExtData checking the extended data.
 * The ToString overloads render the draft either with a fixed layout or through a format provider.
 */
#region # Using Directives #

using System;
using System.ComponentModel;
using TORLAFEN.Data;

#endregion

namespace TORLAFEN.API
{
    //  <summary>
    // /  The OrderDraft class contains information about the properties of an Order that
    // /  is to be submitted to the market using the PlaceOrder or PlaceOrderFromDraft
    // /  methods of the TORLAFENClient class.
    // / </summary>
    public abstract class OrderDraft : MarshalByRefObject, IFormattable
    {
        #region # Variables #

        /// <summary>
        /// Backing objects for the forwarding properties below; nothing in this class assigns them.
        /// </summary>
        internal Order Order;
        internal Version Version;
        private OrderFormatProvider _orderFormatProvider;
        private readonly TORLAFENClient _client;

        #endregion

        #region # Properties #

        private OrderFormatProvider FormatProvider
        {
            // Created on the first ToString(format) call and reused afterwards.
            get { return _orderFormatProvider ?? (_orderFormatProvider = new OrderFormatProvider()); }
        }

        /// <summary>
        /// Without a client passed to the constructor, wash accounts, accounts and admin checks go
        /// through the global client.
        /// </summary>
        internal TORLAFENClient Client => _client ?? TORLAFENClient.Global;

        #endregion

        #region # Constructors #

        protected OrderDraft(TORLAFENClient client)
        {
            _client = client;
        }

        #endregion

        #region # Standard Members #

        public virtual Account Account
        {
            get { return Order.Account; }
            set { Order.Account = value; }
        }

        public virtual OrderSide Side
        {
            get { return Order.Side; }
            set { Order.Side = value; }
        }

        public virtual Contract Contract
        {
            get { return Order.Contract; }
            set { Order.Contract = value; }
        }

        public virtual int Quantity
        {
            get { return Version.Quantity; }
            set { Version.Quantity = value; }
        }

        public virtual OrderType Type
        {
            get { return Version.Type; }
            set { Version.Type = value; }
        }

        public virtual double Price
        {
            get { return Version.Price; }
            set { Version.Price = value; }
        }

        public virtual double Price2
        {
            get { return Version.Price2; }
            set { Version.Price2 = value; }
        }

        public virtual int? DeltaTicks
        {
            get { return Version.DeltaTicks; }
            set { Version.DeltaTicks = value; }
        }

        public virtual int? DeltaTicks2
        {
            get { return Version.DeltaTicks2; }
            set { Version.DeltaTicks2 = value; }
        }

        public virtual OrderFlags Flags
        {
            get { return Version.Flags; }
            set
            {
                // Keeps the Peg execution instruction in step with PegToBenchmark: changing from
                // PegToBenchmark to SoftPeg clears the Peg bit, and changing from any flag to
                // PegToBenchmark sets it. Assigning the current value changes nothing.
                if (Version.Flags != value)
                {
                    if (Version.Flags == OrderFlags.PegToBenchmark)
                    {
                        if ((ExecInst & ExecInst.Peg) != 0)
                            ExecInst ^= ExecInst.Peg;
                    }
                    Version.Flags = value;
                    if (Version.Flags == OrderFlags.PegToBenchmark)
                    {
                        ExecInst |= ExecInst.Peg;
                    }
                }
            }
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public virtual CustomCompound CustomCompound
        {
            get { return Order.CustomCompound; }
            set { Order.CustomCompound = value; }
        }

        public virtual ExecInst ExecInst
        {
            get { return Version.ExecInst; }
            set { Version.ExecInst = value; }
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public virtual TradingSession TradingSession
        {
            get { return Version.TradingSession; }
            set { Version.TradingSession = value; }
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public virtual Route Route
        {
            get { return Order.Route; }
            set { Order.Route = value; }
        }

        public virtual string Comments
        {
            get { return Order.Comments; }
            set { Order.Comments = value; }
        }

        public DateTime Start
        {
            get { return Version.Start; }
            set { Version.Start = value; }
        }

        public DateTime End
        {
            get { return Version.End; }
            set { Version.End = value; }
        }

        public string PIN { get; set; }

        public bool? IsManual { get; set; }

        public Location SenderLocation { get; set; }

        #endregion

        #region # Extended Data #

        public ExtendedData ExtData
        {
            get { return Version.ExtData; }
            set { Version.ExtData = value; }
        }

        public AllocationBlock AllocationBlock
        {
            get { return Order.AllocationBlock; }
            set
            {
                Order.AllocationBlock = value;
                if (value != null)
                {
                    // With no account set, the account is taken from the wash accounts whose CH
                    // matches the first allocation item's account; the loop does not stop at a
                    // match, so the last match wins.
                    if (Order.Account == null && Order.AllocationBlock.Items.Count > 0)
                    {
                        foreach (Account a in Client.WashAccounts)
                        {
                            if (a.CH == Order.AllocationBlock.Items.First.Account.CH)
                                Order.Account = a;
                        }
                    }
                    // AccountID is copied from the account just found or from one set earlier.
                    if (Order.Account != null) // From previous line.
                        Order.AccountID = Order.Account.ID;
                }
            }
        }

        public virtual Order OsmRoot => Version.OsmRoot;

        public void ClearExtData()
        {
            ExtData = null;
        }

        public void SetTSData(double reference, double delta)
        {
            ExtData = new TrailingStopData(reference, delta);
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public void SetEquityTSData(double amount, bool isPercentAmount, TriggerType triggerType)
        {
            ExtData = new EquityTrailingStopData(amount, isPercentAmount, triggerType);
        }

        public void SetVBSData(int volume)
        {
            ExtData = new VolumeBasedStopData(volume);
        }

        public void SetIcebergData(int volume)
        {
            ExtData = new IcebergData(volume);
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public void SetGtxData(int minQty, int maxFloor, int matchIncrement, PegScope pegScope, TriggerPriceType triggerPriceType, bool rightHand, AvgPxLimitType avgPxLimit)
        {
            ExtData = null;
        }

        internal bool ValidateExtData()
        {
            // Any exception thrown by Validate counts as invalid extended data instead of reaching
            // the caller.
            if (ExtData != null)
            {
                try
                {
                    ExtData.Validate(this);
                }
                catch (Exception)
                {
                    return false;
                }
            }
            // These three order types cannot be placed without their extended data.
            if (ExtData == null && (Type == OrderType.TrailingStop || Type == OrderType.VolumeBasedStop || Type == OrderType.Iceberg))
            {
                return false;
            }
            return true;
        }

        #endregion

        #region # Methods #

        public virtual OrderParts GetInvalidParts()
        {
            // Every check below runs and adds its flag, so the result lists all invalid parts at
            // once; OrderParts.None means the draft passed.
            OrderParts invalidparts = OrderParts.None;

            if (Account == null && AllocationBlock == null)
                invalidparts |= OrderParts.Account;

            if (AllocationBlock != null)
            {
                // With an allocation block, an account outside the wash accounts is rejected
                // unless the user is an administrator; an empty block or an item whose account the
                // client does not know is also rejected.
                if (Account != null && Client.WashAccounts[Account.ID] == null && !Client.Administrator.IsAdmin)
                {
                    invalidparts |= OrderParts.AllocationBlock;
                }
                else if (AllocationBlock.Items.Count <= 0)
                {
                    invalidparts |= OrderParts.AllocationBlock;
                }
                else
                {
                    foreach (AllocationBlockItem item in AllocationBlock.Items)
                    {
                        if (!Client.Accounts.ContainsKey(item.Account.ID))
                        {
                            invalidparts |= OrderParts.AllocationBlock;
                            break;
                        }
                    }

                    // A quantity above the block's total lots must be a whole multiple of it: with
                    // 3 total lots, 7 fails (7 % 3 = 1), 6 passes, and 2 is not checked here.
                    if (Quantity > AllocationBlock.TotalLots && Quantity % AllocationBlock.TotalLots != 0)
                        invalidparts |= OrderParts.Quantity | OrderParts.AllocationBlock;
                }
            }
            if (Side == OrderSide.Undefined)
                invalidparts |= OrderParts.Side;

            if (Quantity <= 0)
                invalidparts |= OrderParts.Quantity;

            if (Contract == null)
            {
                if (CustomCompound != null)
                {
                    // Without a contract, a custom compound must verify against the order type
                    // taken from the version; with neither, the contract itself is flagged.
                    CustomCompoundOrderType cot = Version.GetCompoundOrderType();
                    if (CustomCompound.Verify(cot) != 0)
                    {
                        invalidparts |= OrderParts.CustomCompound;
                    }
                }
                else
                {
                    invalidparts |= OrderParts.Contract;
                }
            }
            else if (CustomCompound != null && CustomCompound.ID != Contract.ID)
            {
                invalidparts |= OrderParts.CustomCompound;
            }

            if (!Enum.IsDefined(typeof (OrderType), Type))
                invalidparts |= OrderParts.Type;

            // Trailing stops are rejected for contracts whose exchange is named CFE.
            if (Contract != null && Contract.Exchange != null && Contract.Exchange.Name == "CFE" && Type == OrderType.TrailingStop)
                invalidparts |= OrderParts.Type;

            // Compound and TAS contracts skip the price checks; other contracts need a positive
            // Price when the order type uses one price and also a positive Price2 when it uses
            // two.
            if (Contract != null && !Contract.IsCompound && !Contract.IsTAS && GetPriceCount() >= 1 && Price <= 0)
                invalidparts |= OrderParts.Price;

            if (Contract != null && !Contract.IsCompound && !Contract.IsTAS && GetPriceCount() >= 2 && Price2 <= 0)
                invalidparts |= OrderParts.Price2;

            if (!ValidateExtData())
                invalidparts |= OrderParts.ExtendedParams;

            // A route other than the default must list the kind of the contract's base contract
            // among its supported kinds.
            if (Contract != null && Route != null && Route.ID != API.Route.Default.ID && !Route.ContractKinds.Has(Contract.BaseContract.ContractKind))
            {
                invalidparts |= OrderParts.Route;
            }

            // SoftPeg and PegToBenchmark are accepted only on Limit and Iceberg orders.
            if ((Flags == OrderFlags.SoftPeg || Flags == OrderFlags.PegToBenchmark) && (Type != OrderType.Limit && Type != OrderType.Iceberg))
            {
                invalidparts |= OrderParts.Flag;
            }

            return invalidparts;
        }

        public static int GetPriceCount(OrderType ordertype)
        {
            return OrderVersion.GetPriceCount(ordertype);
        }

        public int GetPriceCount()
        {
            return GetPriceCount(Type);
        }

        #endregion

        #region # Standard Overrides #

        public override string ToString()
        {
            // A compound-only draft has no contract to show side and quantity for, so only the
            // compound and the type and price text are printed.
            if (Contract == null && CustomCompound != null)
            {
                return string.Format("{0} {1}",
                    CustomCompound.ToContract(),
                    Version.GetTypePriceString());
            }
            return string.Format("{0} {1} {2} {3}",
                (Contract != null ? Strings.FormatSide(Contract, Side) : Side.ToString()),
                Strings.FormatQuantity(Contract, Quantity),
                Contract, Version.GetTypePriceString());
        }

        public string ToString(string format)
        {
            return FormatProvider.Format(format, this, null);
        }

        public string ToString(string format, IFormatProvider provider)
        {
            // With a provider, the format string is passed to string.Format with this draft
            // supplied as its argument.
            return (provider == null ? ToString(format) : string.Format(provider, format, this));
        }

        #endregion
    }
}
