/*
 * Models allocation blocks, which pair accounts with lot counts, along with lists of blocks and
 * clearing houses and a per-contract list of average net positions. A block built from a data
 * record is read-only, and each public mutator calls CheckReadOnly first. Serialize turns the
 * items back into a data record. Balance and position properties recompute on every read by
 * walking Items and summing each account's figures, reusing Balance and aggregated-position
 * objects held in fields. AvgPositionList keys positions by a contract's PositionContract and
 * creates entries only as data arrives.
 */
namespace TORLAFEN.API {
    using System;
    using System.Collections.Generic;
    using TORLAFEN.API.Bases;
    using TORLAFEN.Data;
    public class AllocationBlock: NamedObject {
        /// <summary>
        /// Each construction takes the next value of the static _autoID counter as its ID, so the
        /// first block created gets 0, the next 1, and so on.
        /// </summary>
        public AllocationBlock(string name, AllocationRule rule): base(_autoID++, name) {
            Items = new AllocationBlockItems(this);
            _rule = rule;
            _totalBalance = new Balance(Currency.Default, this);
        }
        /// <summary>
        /// Builds a read-only block from a data record. Pairs with AccountID 0 or below, or whose
        /// ID the client's Accounts list does not resolve to an account, are dropped. Items are
        /// added straight to the collection, so CheckReadOnly is not reached while loading.
        /// </summary>
        internal AllocationBlock(TORLAFEN.Data.AllocationBlock allocationBlock, TORLAFENClient client): this(allocationBlock.Name, allocationBlock.AllocationRule) {
            ReadOnly = true;
            foreach (TORLAFEN.Data.AllocationPair i in allocationBlock.AllocationMap.NotNull()) {
                if (i.AccountID > 0) {
                    Account account = client.Accounts[i.AccountID];
                    if (account != null) {
                        AllocationBlockItem aBi = new AllocationBlockItem(this, account, i);
                        Items.Add(aBi);
                    }
                }
            }
        }
        public AllocationRule Rule {
            get {
                return _rule;
            }
            set {
                CheckReadOnly();
                _rule = value;
            }
        }
        public AllocationBlockItems Items {
            get;
        }
        /// <summary>
        /// False when there are no items, any item is invalid or any item lacks an account;
        /// otherwise the account mix must pass IsValidABAccounts.
        /// </summary>
        public bool Valid {
            get {
                if (Items.Count == 0 || Items.Any(item => !item.Valid)) return false;
                else if (Items.Any(i => i.Account == null)) return false;
                else 
                    return IsValidABAccounts(Items.Convert(i => i.Account));
            }
        }
        /// <summary>
        /// Builds a fresh list on each read. Only positions flagged Detailed are kept, grouped by
        /// contract, and a contract's list is created the first time one of its positions is seen.
        /// </summary>
        public DetailedPositionList DetailedPositions {
            get {
                DetailedPositionList dPL = new DetailedPositionList();
                foreach (AllocationBlockItem i in Items) {
                    {
                        foreach (PositionList j in (IEnumerable<PositionList>) i.Account.DetailedPositions) {
                            foreach (Position position in j)
                                if (position.Detailed) {
                                    if (dPL[position.Contract] == null) {
                                        PositionList positionList = new PositionList();
                                        dPL.Add(position.Contract, positionList);
                                    }
                                    dPL[position.Contract].Add(position);
                                }
                        }
                    }
                }
                return dPL;
            }
        }
        /// <summary>
        /// Walks only the aggregated entries and casts each one to ABAggregatedPosition for the
        /// contract-keyed result.
        /// </summary>
        public ABAggregatedPositionIDList AvgPositions {
            get {
                ABAggregatedPositionIDList abAPL = new ABAggregatedPositionIDList();
                foreach (IPosition position in GetAvgPositions(true)) {
                    abAPL.Add(position.Contract, (ABAggregatedPosition) position);
                }
                return abAPL;
            }
        }
        /// <summary>The total balance of all accounts in the allocation block</summary>
        public Balance TotalBalance {
            // Recomputed on every read, so the returned object reflects the accounts' balances at
            // that moment.
            get {
                UpdateTotalBalance();
                return _totalBalance;
            }
        }
        /// <summary>The total number of lots of all accounts in the allocation block</summary>
        public int TotalLots {
            get {
                int sum = 0;
                foreach (AllocationBlockItem i in Items) {
                    sum += i.Lots;
                }
                return sum;
            }
        }
        /// <summary>List with all balances of all accounts in the allocation block grouped by their currency</summary>
        public BalanceList Balances {
            get {
                UpdateBalances();
                return _balances;
            }
        }
        public string Warning {
            get;
            internal set;
        }
        public void Set(string name, TORLAFEN.Data.AllocationRule rule) {
            CheckReadOnly();
            Name = name;
            _rule = rule;
        }
        public AllocationBlockItem Add(Account account, int lots) {
            CheckReadOnly();
            var item = new AllocationBlockItem(this, account, lots);
            Items.Add(item);
            return item;
        }
        public AllocationBlockItem Insert(int position, Account account, int lots) {
            CheckReadOnly();
            var item = new AllocationBlockItem(this, account, lots);
            Items.Insert(position, item);
            return item;
        }
        /// <summary>Returns the average position list for a allocation block.</summary>
        public IEnumerable<IPosition> GetAvgPositions(bool onlyAggregated) {
            foreach (var item in Items) {
                foreach (Position position in (IEnumerable<Position>) item.Account.AvgPositions) {
                    if (!onlyAggregated)
                        yield return position;
                    if (!_summaryAvgPositions.ContainsKey(position.Contract))
                        _summaryAvgPositions.Add(position.Contract, new ABAggregatedPosition(this, position.Contract));
                }
            }
            foreach(var p in _summaryAvgPositions.Values) {
                // Reset runs right before each aggregated entry is handed out, so each enumeration
                // starts from a reset entry.
                p.Reset();
                yield return p;
            }
        }
        internal void UpdateTotalBalance() {
            _totalBalance.Clear();
            _totalBalance.ClearNetLiquidatingValue();
            // The margin gets a lambda over _totalBalance, so the four option values are read when
            // the margin is evaluated, after accumulation, not at this point.
            _totalBalance.PortfolioMargin = new PortfolioMargin(() => _totalBalance.LongCallOptionsValue + _totalBalance.LongPutOptionsValue + _totalBalance.ShortCallOptionsValue + _totalBalance.ShortPutOptionsValue);
            foreach (AllocationBlockItem i in Items) {
                Balance balance = i.Account.TotalBalance;
                // Each account total is scaled by 1 / CurrentPrice of its balance currency,
                // falling back to the account's base currency when the balance has none. For
                // example, a price of 1.25 gives a rate of 0.8. A price of 0 gives an infinite
                // double rate.
                AccumulateBalance(_totalBalance, balance, 1d / (balance.Currency ?? i.Account.BaseCurrency).CurrentPrice);
            }
        }
        private void AccumulateBalance(Balance sum, Balance part, double rate) {
            sum.AddBalance(part, rate);
        }
        /// <summary>
        /// Reuses existing per-currency sums. Each one is cleared and recorded as a removal
        /// candidate, every currency still found in some account is struck off, and the leftovers
        /// are removed. For example, if the sums held USD and EUR but the accounts now only have
        /// USD, EUR is dropped.
        /// </summary>
        internal void UpdateBalances() {
            SortedList<Currency, int> currencies = new SortedList<Currency, int>();
            foreach (Balance balance in _balances.Values) {
                balance.Clear();
                balance.ClearNetLiquidatingValue();
                currencies.Add(balance.Currency, 0);
            }
            foreach (AllocationBlockItem i in Items) {
                foreach (Balance balance in i.Account.Balances) {
                    // Removing a currency that is not in the list is harmless, so repeated
                    // currencies across accounts are fine.
                    currencies.Remove(balance.Currency);
                    Balance sum;
                    if (!_balances.ContainsKey(balance.Currency)) {
                        sum = new Balance(balance.Currency, this);
                        _balances.Add(sum);
                    } else
                        sum = _balances[balance.Currency];
                    // The rate is 1 because each sum collects a single currency, so no conversion
                    // applies.
                    AccumulateBalance(sum, balance, 1);
                }
            }
            foreach (Currency currency in currencies.Keys)
                _balances.Remove(currency);
        }
        internal TORLAFEN.Data.AllocationBlock Serialize() {
            List<TORLAFEN.Data.AllocationPair> allocationPairList = new List<TORLAFEN.Data.AllocationPair>();
             foreach (AllocationBlockItem item in Items) allocationPairList.Add(item.Serialize());
            // The name goes through Tools.StrLimit with 256 before it is stored in the record.
            return new TORLAFEN.Data.AllocationBlock() { Name = Tools.StrLimit(Name, 256), AllocationRule = _rule, AllocationMap = allocationPairList };
        }
        internal void CheckReadOnly() {
            if (ReadOnly) throw new InvalidOperationException("Read-only allocation block");
        }
        /// <summary>
        /// Accepts the accounts when they share one clearing house and either have a single type or
        /// have two types where one is U and the other is P or R. Null accounts count as type U and
        /// add no clearing house. For example, {U, P} passes, {P, R} fails, and accounts from two
        /// clearing houses fail.
        /// </summary>
        internal static bool IsValidABAccounts(IEnumerable<Account> accounts) {
            Dictionary<AccountType, bool> types = new Dictionary<AccountType, bool>();
            Dictionary<int, bool> chIds = new Dictionary<int, bool>();
            foreach (Account account in accounts) {
                types[account?.Type ?? AccountType.U] = true;
                if (account != null) chIds[account.CH.ID] = true;
            }
            if (types.Count > 2 || chIds.Count > 1) return false;
            if (types.Count == 2) {
                // With two types present, one of them must be U; removing it leaves the other type
                // to check.
                if (!types.Remove(AccountType.U)) return false;
                var accType = types.Keys.FirstOrNull();
                if (accType != AccountType.P && accType != AccountType.R)
                    return false;
            }
            return true;
        }
        /// <summary>
        /// True only for blocks loaded from a data record; CheckReadOnly throws
        /// InvalidOperationException on it.
        /// </summary>
        internal readonly bool ReadOnly;
        static int _autoID;
        AllocationRule _rule;
        readonly Balance _totalBalance;
        readonly BalanceList _balances = new BalanceList();
        /// <summary>
        /// Persists across GetAvgPositions calls and only grows, one entry per contract ever seen.
        /// </summary>
        readonly ABAggregatedPositionIDList _summaryAvgPositions = new ABAggregatedPositionIDList();
    }
    public class AllocationBlockList: NamedList<AllocationBlock> {
        public AllocationBlockList() {
        }
        public AllocationBlock Add(string name, AllocationRule rule) {
            AllocationBlock block = new AllocationBlock(name, rule);
            Add(block);
            return block;
        }
        /// <summary>
        /// Hides the base Add; it only forwards to it.
        /// </summary>
        public new void Add(AllocationBlock block) {
            base.Add(block);
        }
    }
    public class ClearingHouse: NamedObject {
        /// <summary>
        /// Exact, case-sensitive comparison of the name with the literal.
        /// </summary>
        public bool IsGTX => (Name == "GTX");
        internal ClearingHouse(TORLAFEN.Data.ClearingHouse ch): base(ch.ID, ch.Name) {
        }
    }
    public class ClearingHouseList: NamedList<ClearingHouse> {
        public ClearingHouseList() {
        }
    }
    /// <summary>List with average net positions per contract.</summary>
    public class AvgPositionList: PositionIDList {
        public AvgPositionList() {
        }
        /// <summary>
        /// Binds the list to an account. The internal methods below dereference Account, so they
        /// need this constructor rather than the parameterless one.
        /// </summary>
        internal AvgPositionList(Account account) {
            Account = account;
        }
        /// <summary>
        /// Looks the position up by PositionContract. When none exists and createnew is true, it
        /// adds a new Position for this account with false as its third argument; otherwise it may
        /// return null.
        /// </summary>
        Position _GetPosition(Contract contract, bool createnew) {
            contract = contract.PositionContract;
            Position position = this[contract];
            if (position == null && createnew) {
                position = new Position(Account, contract, false);
                Add(position);
            }
            return position;
        }
        /// <summary>
        /// Creates an entry only when long plus short is non-zero. An existing entry is still
        /// updated even when both are zero. If both are 0 and no entry exists, it returns null and
        /// NeedToRecalcPL is left unchanged.
        /// </summary>
        internal Position SetNetPosition(Contract contract, TORLAFEN.Data.Position position) {
            contract = contract.PositionContract;
            var np = _GetPosition(contract, position.LongPosition + position.ShortPosition != 0);
            if (np != null) {
                np.SetNetPosition(position);
                Account.NeedToRecalcPL = true;
            }
            return np;
        }
        /// <summary>
        /// Uses the same creation rule as SetNetPosition. It copies open trades, the previous
        /// snapshot and its timestamp as the cut-off, then runs PreCalculateAverage(true).
        /// </summary>
        internal Position AddPrevPosition(Contract contract, TORLAFEN.Data.Position prev) {
            contract = contract.PositionContract;
            var np = _GetPosition(contract, prev.LongPosition + prev.ShortPosition != 0);
            if (np != null) {
                np.OpenTrades = prev.OpenTrades;
                np.Prev.Set(prev);
                np.CutOff = prev.Timestamp;
                np.PreCalculateAverage(true);
            }
            return np;
        }
        /// <summary>
        /// Always creates the position. Fills that IsAfterCutOff rejects, judged against any
        /// cut-off set by AddPrevPosition, are skipped, so an empty or fully rejected batch still
        /// leaves an entry.
        /// </summary>
        internal Position AddFills(Contract contract, IEnumerable<Fill> fills, bool recalculateAveragePosition) {
            contract = contract.PositionContract;
            var position = _GetPosition(contract, true);
            foreach (Fill fill in fills) {
                if (position.IsAfterCutOff(fill)) {
                    var pf = new PositionFill(fill);
                    position.AddFill(pf, recalculateAveragePosition);
                }
            }
            return position;
        }
        /// <summary>
        /// Null when the parameterless constructor was used.
        /// </summary>
        internal readonly Account Account;
    }
}
