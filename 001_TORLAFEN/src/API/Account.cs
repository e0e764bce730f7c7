/*
 * Holds an account's positions and per-currency balances and derives a default-currency total from
 * them. UpdateBalance adjusts one currency entry and then resums the total. Reading Balances or
 * TotalBalance first rebuilds every balance from the average positions whenever NeedToRecalcPL is
 * set, and an auto-reset event lets only one thread rebuild at a time. AddSubaccount links
 * accounts into a tree, and margined subaccounts read their risk-limit settings from their root.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using TORLAFEN.API.Bases;

namespace TORLAFEN.API
{
    public class Account : NamedObject, IComparable<Account>
    {
        /// <summary>
        /// Set outside this class to request a rebuild. RefreshPL clears it before replaying
        /// positions, so the next read of Balances or TotalBalance does the work once.
        /// </summary>
        internal bool NeedToRecalcPL;
        public string Spec { get { return Name; } }
        public ClearingHouse CH { get; private set; }
        public TORLAFEN.Data.AccountType Type { get; }
        public bool ReadOnly { get; private set; }
        public AvgPositionList AvgPositions { get; }
        public DetailedPositionList DetailedPositions { get; }
        public Trader Trader { get; private set; }
        private readonly BalanceList _balanceList = new BalanceList();
        public BalanceList Balances
        {
            get
            {
                RefreshPL();
                return _balanceList;
            }
        }
        private readonly Balance _totalBalance;
        public Balance TotalBalance
        {
            get
            {
                RefreshPL();
                return _totalBalance;
            }
        }
        private readonly bool _isMargined;
        /// <summary>
        /// Created signaled, so the first WaitOne passes. After that it acts as a non-reentrant
        /// gate, and RefreshPL releases it in its finally block.
        /// </summary>
        private readonly AutoResetEvent _recalculating = new AutoResetEvent(true);
        private TORLAFEN.Data.RiskLimitsType _riskLimitsType;
        public TORLAFEN.Data.RiskLimitsType RiskLimitsType
        {
            get
            {
                // A margined subaccount with a root reports the root's setting and ignores its own
                // stored value. The setter still writes the local field.
                if (Root != null
                    && _isMargined)
                    return Root._riskLimitsType;
                return _riskLimitsType;
            }
            internal set
            {
                _riskLimitsType = value;
            }
        }

        private bool _isComplianceRiskLimit;

        public bool IsComplianceRiskLimit
        {
            get
            {
                // Uses the same root delegation as RiskLimitsType.
                if (Root != null
                    && _isMargined)
                    return Root._isComplianceRiskLimit;
                return _isComplianceRiskLimit;
            }
            internal set
            {
                _isComplianceRiskLimit = value;
            }
        }


        [EditorBrowsable(EditorBrowsableState.Never)]
        public bool FrozenRisks { get; internal set; }
        [EditorBrowsable(EditorBrowsableState.Never)]
        public CompoundPositionGroupList CompoundPositionGroups { get; private set; }
        [EditorBrowsable(EditorBrowsableState.Never)]
        public TORLAFEN.Data.PostAllocationPermission PostAllocationPermission { get; private set; }

        internal Account(TORLAFEN.Data.Account acc, Trader trader, ClearingHouse ch, Currency baseCurrency)
            : base(acc.ID, acc.Spec)
        {
            AvgPositions = new AvgPositionList(this);
            DetailedPositions = new DetailedPositionList(this);
            Trader = trader;
            CH = ch;
            Type = acc.Type;
            ReadOnly = acc.ReadOnly;
            // The total is created in the default currency. GetCurrencyBalance creates the
            // per-currency entries on demand.
            _totalBalance = CreateBalance(Currency.Default);
            CompoundPositionGroups = new CompoundPositionGroupList();
            Subaccounts = new AccountList();
            _isMargined = acc.IsMargined;
            RiskProviderId = acc.RiskProviderID;
            PostAllocationPermission = acc.PostAllocationPermission;
            BaseCurrency = baseCurrency;
            MarginCallExempt = acc.MarginCallExempt;
            MarginAccountType = acc.MarginAccountType;
        }

        /// <summary>
        /// Refreshes only the mutable fields. Type, margin status, base currency and
        /// post-allocation permission keep the values set by the constructor.
        /// </summary>
        internal void Update(TORLAFEN.Data.Account acc, Trader trader, ClearingHouse ch)
        {
            Trader = trader;
            CH = ch;
            Name = acc.Spec;
            ReadOnly = acc.ReadOnly;
            RiskProviderId = acc.RiskProviderID;
            MarginAccountType = acc.MarginAccountType;
            MarginCallExempt = acc.MarginCallExempt;
        }

        internal void Update(TORLAFEN.Data.RiskLimitsType riskType, bool compliance)
        {
            RiskLimitsType = riskType;
            IsComplianceRiskLimit = compliance;
        }

        internal bool UpdateBalance(Currency cur, TORLAFEN.Data.Balance balance, DateTime date)
        {
            // A zero amount for a non-default currency that has no entry yet is dropped, so empty
            // currencies are not added to the list. Existing entries and the default currency go
            // on to be updated.
            if (!_balanceList.ContainsKey(cur)
                && !cur.IsDefault
                && Math.Abs(balance.Amount) < float.Epsilon)
                return false;
            // If Balance.Update returns false, this method returns false without resumming the
            // total.
            if (!GetCurrencyBalance(cur).Update(balance))
                return false;
            RefreshTotalBalance();
            return true;
        }

        internal bool UpdatePortfolioMargin(TORLAFEN.Data.PortfolioMargin margin)
        {
            _totalBalance.PortfolioMargin.Update(margin);
            return true;
        }

        internal void RefreshPL()
        {
            // Blocks while another RefreshPL is running. The flag is checked inside the gate so
            // that concurrent readers do not rebuild twice.
            _recalculating.WaitOne();
            try
            {
                if (!NeedToRecalcPL)
                    return;
                NeedToRecalcPL = false;
                // Every balance is cleared and rebuilt from the average positions. Each position
                // adds to the balance for its contract currency and, with the other flag, to the
                // total.
                foreach (var b in _balanceList)
                    b.Clear();
                _totalBalance.Clear();
                foreach (var pos in AvgPositions)
                {
                    var b = GetCurrencyBalance(pos.Contract.Currency);
                    b.AddPosition(pos, true);
                    _totalBalance.AddPosition(pos, false);
                }
                RecalculateOpenNetLiq();
            }
            finally
            {
                _recalculating.Set();
            }
        }

        internal void RecalculateOpenNetLiq()
        {
            // Recalculates account beginning net liquidity
            _totalBalance.BeginningNetLiq = 0;
            // Cash is sampled at the earliest business-day close among all positions. With no
            // positions the close stays DateTime.MaxValue.
            var close = DateTime.MaxValue;
            foreach (var pos in AvgPositions)
            {
                var d = TORLAFEN.Data.BaseContract.GetBusinessDay(DateTime.Now, pos.Contract.BaseContract.DayClose, TimeSpan.Zero);
                if (d < close)
                    close = d;
            }
            foreach (var balance in _balanceList)
            {
                var x = balance.GetCashAt(close);
                balance.BeginningNetLiq = x;
                if (!x.HasValue)
                    continue;
                // Converts using the ratio of current prices. A balance currency priced 1.25
                // against a base priced 1.0 turns 100 of cash into 125 in the total.
                var rate = balance.Currency.CurrentPrice / BaseCurrency.CurrentPrice;
                _totalBalance.BeginningNetLiq =
                    _totalBalance.BeginningNetLiq.GetValueOrDefault() +
                    x * rate;
            }
            // Previous-day gains are added for each position: the gain in contract currency goes
            // to that currency's balance, and the total gain goes to the total. A null
            // BeginningNetLiq stays null, because nullable addition yields null.
            foreach (var pos in AvgPositions)
            {
                var b = GetCurrencyBalance(pos.Contract.Currency);
                b.BeginningNetLiq = b.BeginningNetLiq + pos.CurrencyPrevGain;
                _totalBalance.BeginningNetLiq = _totalBalance.BeginningNetLiq + pos.PrevGain;
            }
        }

        internal void RefreshTotalBalance()
        {
            _totalBalance.ClearNetLiquidatingValue();
            // Reads Balances rather than _balanceList, so any pending PL rebuild runs before the
            // sums are taken.
            foreach (var b in Balances.Keys)
            {
                _totalBalance.SumTotal(Balances[b]);
            }
            RecalculateOpenNetLiq();
        }

        internal Balance GetCurrencyBalance(Currency cur)
        {
            return GetCurrencyBalance(cur, _balanceList);
        }

        private Balance GetCurrencyBalance(Currency cur, BalanceList balances)
        {
            if (!balances.ContainsKey(cur))
                balances.Add(CreateBalance(cur));
            return balances[cur];
        }

        private Balance CreateBalance(Currency cur) => new Balance(cur, this);

        public Account Root
        {
            get { return _root; }
            internal set
            {
                // Assigning the same root does nothing. A new root clears this account's
                // subaccounts, so an account cannot be both a child and a parent.
                if (ReferenceEquals(_root, value))
                    return;
                _root = value;
                Subaccounts.Clear();
            }
        }

        public AccountList Subaccounts { get; private set; }

        /// <summary>
        /// Detaches this account from any root, then becomes the child's root, which empties the
        /// child's subaccounts. A child whose ID is already present is not added again.
        /// </summary>
        internal void AddSubaccount(Account child)
        {
            Root = null;
            child.Root = this;
            if (!Subaccounts.ContainsKey(child.ID))
                Subaccounts.Add(child);
        }

        internal bool ContainsBalance(Currency cy)
        {
            return _balanceList.ContainsKey(cy);
        }

        private Account _root;
        private int _riskProviderId;

        internal const int PortfolioRiskProvider = 8;

        public int RiskProviderId
        {
            get { return _riskProviderId; }
            // The API provider value is stored as 0.
            private set { _riskProviderId = value == (int)DataProvider.API ? 0 : value; }
        }

        public TORLAFEN.Data.MarginAccountType MarginAccountType { get; private set; }
        public bool MarginCallExempt { get; private set; }

        internal bool IsPortfolioRisk { get { return RiskProviderId == PortfolioRiskProvider; } }

        /// <summary>
        /// Orders by ID; other must not be null.
        /// </summary>
        public int CompareTo(Account other)
        {
            return ID.CompareTo(other.ID);
        }

        public Currency BaseCurrency { get; private set; }
    }
}
