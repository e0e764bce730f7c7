/*
 * Keeps one currency's running totals of profit and loss, margin, option values and liquidating
 * value for an account or allocation block. Totals are reset with Clear and then built up by
 * AddPosition for each position, or by AddBalance for each sub-balance scaled by a rate. Update
 * records each incoming snapshot and takes liquidating value and cash from it when it is accepted.
 * Most getters call the owning Account's RefreshPL before returning a field, so reading them can
 * trigger a recalculation. The option-value getters and CostBasis return their fields directly.
 */
#region

using System;
using System.Linq;
using TORLAFEN.API.Bases;
using TORLAFEN.Data;

#endregion

// ReSharper disable CompareOfFloatsByEqualityOperator

namespace TORLAFEN.API
{
    public class Balance : IDObject<Currency>
    {
        #region Static/Internal members

        /// <summary>
        /// Spec is taken from the account, and AllocationBlock stays null.
        /// </summary>
        internal Balance(Currency cur, Account account)
            : this(cur, account.Spec)
        {
            Account = account;
        }

        internal Balance(Currency cur, string spec)
            : base(cur)
        {
            Spec = spec;
            // The delegate sums the four option-value fields each time it is invoked, so
            // PortfolioMargin sees the current totals rather than the zeros present at
            // construction.
            PortfolioMargin = new PortfolioMargin(() => LongCallOptionsValue + LongPutOptionsValue + ShortCallOptionsValue + ShortPutOptionsValue);
            // History of received snapshots, keyed by snapshot ID.
            _balanceHistory = new SafeSortedList<long, Data.Balance>();
        }

        /// <summary>
        /// Account stays null here, so RefreshPL does nothing and IsFX is false for balances built
        /// this way.
        /// </summary>
        internal Balance(Currency cur, AllocationBlock allocationBlock)
            : this(cur, allocationBlock.Name)
        {
            AllocationBlock = allocationBlock;
        }

        #endregion

        #region Public members

        public readonly string Spec;
        public readonly Account Account;
        public readonly AllocationBlock AllocationBlock;
        public Currency Currency => ID;

        public double RealizedPnL
        {
            get
            {
                RefreshPL();
                return _realizedPnL;
            }
        }

        public double OpenPnL
        {
            get
            {
                RefreshPL();
                return _openPnL;
            }
        }

        public double SettlePnL
        {
            get
            {
                RefreshPL();
                return _settlePnL;
            }
        }

        public double HypoPnL
        {
            get
            {
                RefreshPL();
                return _hypoPnL;
            }
        }

        public virtual double NetLiquidatingValue
        {
            get
            {
                RefreshPL();
                return _netLiquidatingValue;
            }
        }

        /// <summary>
        /// Realized PnL is added only for FX-type accounts. With Cash 1000, OpenPnL 50, CostBasis
        /// 200 and RealizedPnL 30, an FX account gives 1280 and any other gives 1250.
        /// </summary>
        public double NetLiq => Cash + OpenPnL + CostBasis + (IsFX ? RealizedPnL : 0);

        public double? BeginningNetLiq
        {
            // FX accounts report null whatever value was stored.
            get { return IsFX ? null : _openNetLiquidatingValue; }
            internal set { _openNetLiquidatingValue = value; }
        }

        public double Cash
        {
            get
            {
                RefreshPL();
                // When no cash has been reported, cash is derived instead: a net liquidating value
                // of 10000 with SettlePnL 300 gives 9700.
                return _cash ?? NetLiquidatingValue - SettlePnL;
            }
        }

        public double MaintenanceMargin
        {
            get
            {
                RefreshPL();
                return _maintenanceMargin;
            }
        }

        public double InitialMargin
        {
            get
            {
                RefreshPL();
                return _initialMargin;
            }
        }

        public PortfolioMargin PortfolioMargin { get; internal set; }

        public double FutPnL
        {
            get
            {
                RefreshPL();
                return _futPnL;
            }
        }

        public double OptPnL
        {
            get
            {
                RefreshPL();
                return _optPnL;
            }
        }

        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public double EquityPnL
        {
            get
            {
                RefreshPL();
                return _equityPnL;
            }
        }

        public double LongCallOptionsValue => _longCallOptionsValue;

        public double LongPutOptionsValue => _longPutOptionsValue;

        public double ShortCallOptionsValue => _shortCallOptionsValue;

        public double ShortPutOptionsValue => _shortPutOptionsValue;

        public double CostBasis => _costBasis;

        /// <summary>
        /// A null Account makes every comparison false, so the balance is treated as non-FX.
        /// </summary>
        private bool IsFX => Account?.Type == AccountType.FX || Account?.Type == AccountType.OTC_FX || Account?.Type == AccountType.Future_FX;

        /// <summary>
        /// Formats with this balance's currency name and falls back to the account's base currency
        /// when ID is null.
        /// </summary>
        public string MoneyToString(double value) => Strings.MoneyToString((Currency ?? Account.BaseCurrency).Name, value);

        public double? GetCashAt(DateTime date)
        {
            // Walks snapshots from the highest ID downward and takes the first one dated strictly
            // before date. Returns null when none qualifies.
            var bal = _balanceHistory.LockedValues.Reverse().FirstOrDefault(b => b.Date < date);
            return bal?.Cash;
        }

        #endregion

        #region Private/Internal members

        /// <summary>
        /// Resets the accumulated totals and the snapshot ID, so the next Update is always
        /// accepted. Net liquidating value, cash, the beginning value and the history are kept;
        /// ClearNetLiquidatingValue handles the first two.
        /// </summary>
        internal virtual void Clear()
        {
            _futPnL = 0;
            _optPnL = 0;
            _openPnL = 0;
            _equityPnL = 0;
            _realizedPnL = 0;
            _settlePnL = 0;
            _maintenanceMargin = 0;
            _initialMargin = 0;
            _hypoPnL = 0;
            _costBasis = 0;
            _shortPutOptionsValue = 0;
            _longPutOptionsValue = 0;
            _shortCallOptionsValue = 0;
            _longCallOptionsValue = 0;
            _snapshotID = 0;
        }

        internal void ClearNetLiquidatingValue()
        {
            _netLiquidatingValue = 0;
            // A null cash makes Cash fall back to its derived value and lets the next Update
            // through.
            _cash = null;
        }

        internal virtual bool Update(Data.Balance balance)
        {
            // Every snapshot is stored in the history, even when it does not replace the current
            // values.
            _balanceHistory[balance.SnapshotID] = balance;
            // The snapshot is accepted when none is held, when the incoming ID is 0, when it is
            // newer, or when no cash is set. For example, holding ID 5 with cash set and receiving
            // ID 3 only records 3 in the history and returns false.
            if (_snapshotID == 0 || balance.SnapshotID == 0 || _snapshotID < balance.SnapshotID || _cash == null)
            {
                _snapshotID = balance.SnapshotID;
                _netLiquidatingValue = balance.Amount;
                _cash = balance.Cash;
                return true;
            }
            return false;
        }

        internal virtual void SumTotal(Balance balance)
        {
            // Converts the part into the account's base currency by the ratio of current prices. A
            // part price of 1.10 against a base price of 1.00 gives a rate of 1.1, so a value of
            // 100 adds 110. Account must be non-null.
            var rate = balance.Currency.CurrentPrice/Account.BaseCurrency.CurrentPrice;
            _netLiquidatingValue += balance.NetLiquidatingValue*rate;
            // Cash is summed only from parts that reported it, so the total stays null if no part
            // did.
            if (balance._cash.HasValue)
                _cash = (_cash ?? 0) + balance.Cash*rate;
        }

        internal void AddPosition(Position pos, bool currencyValues)
        {
            var isOption = pos.Contract.IsOption;

            var isEquity = pos.Contract.IsEquityAsset;

            var isForex = pos.Contract.IsForex;

            // currencyValues chooses the positions' Currency-prefixed figures instead of the plain
            // ones.
            if (currencyValues)
            {
                _openPnL += pos.CurrencyOTE;
                _costBasis += pos.CurrencyCostBasis;
                // Futures PnL excludes options, equities and forex, but settle PnL still includes
                // options.
                _futPnL += isOption || isEquity || isForex ? 0 : pos.CurrencyOTE;
                _realizedPnL += pos.CurrencyNetGain;
                _settlePnL += isEquity || isForex ? 0 : pos.CurrencySettlePnL;
                _hypoPnL += pos.CurrencyHypoPnL;
                _maintenanceMargin += pos.CurrencyMaintenanceMargin;
                _initialMargin += pos.CurrencyInitialMargin;
            }
            else
            {
                _openPnL += pos.OTE;
                _costBasis += pos.CostBasis;
                _futPnL += isOption || isEquity || isForex ? 0 : pos.OTE;
                _realizedPnL += pos.NetGain;
                _settlePnL += isEquity || isForex ? 0 : pos.SettlePnL;
                _hypoPnL += pos.HypoPnL;
                _maintenanceMargin += pos.MaintenanceMargin;
                _initialMargin += pos.InitialMargin;
            }

            if (isEquity)
            {
                _equityPnL += currencyValues ? pos.CurrencyOTE : pos.OTE;
            }

            // Option OTE also goes into OptPnL, and market value is bucketed by put or call and by
            // direction.
            if (pos.Contract.IsOption)
            {
                _optPnL += currencyValues ? pos.CurrencyOTE : pos.OTE;
                if (pos.Contract.Put)
                {
                    // A net volume of zero or less is counted as short.
                    if (pos.Net.Volume > 0)
                        _longPutOptionsValue += currencyValues ? pos.CurrencyMarketValue : pos.MarketValue;
                    else
                        _shortPutOptionsValue += currencyValues ? pos.CurrencyMarketValue : pos.MarketValue;
                }
                else
                {
                    if (pos.Net.Volume > 0)
                        _longCallOptionsValue += currencyValues ? pos.CurrencyMarketValue : pos.MarketValue;
                    else
                        _shortCallOptionsValue += currencyValues ? pos.CurrencyMarketValue : pos.MarketValue;
                }
            }
        }

        /// <summary>
        /// Every component of the part is scaled by rate and added to this balance. part.Cash and
        /// part.CostBasis are read through their properties, so part.Cash can trigger the part's
        /// RefreshPL and its fallback. Because of this, the total cash becomes non-null even when
        /// the part reported none.
        /// </summary>
        internal void AddBalance(Balance part, double rate)
        {
            _realizedPnL += part._realizedPnL * rate;
            _openPnL += part._openPnL * rate;
            _settlePnL += part._settlePnL * rate;
            _hypoPnL += part._hypoPnL * rate;
            _netLiquidatingValue += part._netLiquidatingValue * rate;
            _cash = (_cash ?? 0) + part.Cash * rate;
            _initialMargin += part._initialMargin * rate;
            _maintenanceMargin += part._maintenanceMargin * rate;
            _equityPnL += part._equityPnL * rate;
            _futPnL += part._futPnL * rate;
            _optPnL += part._optPnL * rate;
            _costBasis += part.CostBasis * rate;
            _longPutOptionsValue += part._longPutOptionsValue * rate;
            _shortPutOptionsValue += part._shortPutOptionsValue * rate;
            _longCallOptionsValue += part._longCallOptionsValue * rate;
            _shortCallOptionsValue += part._shortCallOptionsValue * rate;
            // Portfolio margin is merged without applying the rate.
            PortfolioMargin.Add(part.PortfolioMargin);
        }

        private double _realizedPnL;

        private readonly SafeSortedList<long, Data.Balance> _balanceHistory;

        private double _openPnL;

        private double _futPnL;

        private double _optPnL;

        private double _equityPnL;

        private double _settlePnL;

        private double _netLiquidatingValue;
        private double? _cash;

        private double _maintenanceMargin;

        private double _initialMargin;

        private double _hypoPnL;

        private double _costBasis;

        private double _shortPutOptionsValue;

        private double _longPutOptionsValue;

        private double _shortCallOptionsValue;

        private double _longCallOptionsValue;

        /// <summary>
        /// Set only through the BeginningNetLiq setter; Clear does not reset it.
        /// </summary>
        private double? _openNetLiquidatingValue;
        /// <summary>
        /// ID of the snapshot currently in effect; 0 means none has been accepted.
        /// </summary>
        private long _snapshotID;

        /// <summary>
        /// Does nothing when the balance belongs to an allocation block and has no Account.
        /// </summary>
        void RefreshPL() => Account?.RefreshPL();

        #endregion
    }
}
