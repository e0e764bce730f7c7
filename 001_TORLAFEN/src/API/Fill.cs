using System;
using TORLAFEN.Data;

namespace TORLAFEN.API {
    /// <summary>
    /// One fill of an order: a quantity traded at a price, with its commission. Fills compare by
    /// ID, so a list of fills sorts in the order the server numbered them.
    /// </summary>
    public class Fill : OrderChild {
        /// <summary>
        /// The contract may differ from the order's, e.g. a leg of a compound order. A null
        /// commission currency means the account's base currency.
        /// </summary>
        internal Fill(Order order, Data.Fill datafill, Contract contract, Currency commissionCurrency)
            : base(datafill.ID, order) {
            Contract = contract ?? order.Contract;
            Quantity = datafill.Quantity;
            Price = datafill.Price;
            Active = datafill.Active;
            Timestamp = datafill.Timestamp;
            Commission = datafill.Commission;
            Comments = datafill.Comments ?? string.Empty;
            ExternalID = datafill.ExternalID;
            Type = datafill.FillType;
            CommissionCurrency = commissionCurrency;
        }

        /// <summary>
        /// Gets the contract that was traded.
        /// </summary>
        public Contract Contract { get; private set; }

        public int Quantity { get; private set; }

        public double Price { get; private set; }

        /// <summary>
        /// Gets whether the fill counts; a busted fill is inactive.
        /// </summary>
        public bool Active { get; private set; }

        /// <summary>
        /// Gets the time (UTC) of the fill.
        /// </summary>
        public DateTime Timestamp { get; private set; }

        /// <summary>
        /// Gets the commission in <see cref="CommissionCurrency"/>.
        /// </summary>
        public double Commission { get; private set; }

        public Currency CommissionCurrency { get; private set; }

        public string Comments { get; private set; }

        public int ExternalID { get; private set; }

        public FillType Type { get; private set; }

        /// <summary>
        /// Gets the OSM details of the fill, when the server sent any.
        /// </summary>
        public FillExtendedData ExtData { get; internal set; }

        /// <summary>
        /// Gets the business day of the fill: its local time, moved to the next day after the
        /// contract's daily close.
        /// </summary>
        public DateTime TradeDate {
            get {
                var contract = Contract ?? Order.Contract;
                var local = Timestamp.ToLocalTime();
                return contract != null ? local.GetBusinessDay(contract.BaseContract.DayClose) : local.Date;
            }
        }

        /// <summary>
        /// Gets the commission converted at the current rates into the account's base currency.
        /// Without a rate on either side the commission is returned unconverted.
        /// </summary>
        public double CommissionInBaseCurrency {
            get {
                var baseCurrency = Order != null && Order.Account != null ? Order.Account.BaseCurrency : null;
                if (CommissionCurrency == null || baseCurrency == null || CommissionCurrency == baseCurrency)
                    return Commission;
                if (Tools.EqualDouble(CommissionCurrency.CurrentPrice, 0) || Tools.EqualDouble(baseCurrency.CurrentPrice, 0))
                    return Commission;
                return Commission * CommissionCurrency.CurrentPrice / baseCurrency.CurrentPrice;
            }
        }

        public override string ToString() {
            return string.Format("#{0} {1} @ {2}", ID, Quantity,
                Contract != null ? Contract.PriceToString(Price) : Price.ToString());
        }
    }
}
