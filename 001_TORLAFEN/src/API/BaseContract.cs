using System;
using System.Collections.Generic;
using System.ComponentModel;
using TORLAFEN.API.Bases;
using System.Xml.Serialization;
using TORLAFEN.ContinuousContracts;
using TORLAFEN.Data;
using TORLAFEN.Data.Continuous;

namespace TORLAFEN.API {
    /// <summary>
    /// A product with its contracts, sessions, margins, commissions and continuous-contract rule.
    /// </summary>
    public class BaseContract : NamedObject {
        internal BaseContract(Data.BaseContract baseContract, ContractGroup group, Currency currency,
            Exchange exchange) :
                base(baseContract.ID, baseContract.Symbol) {
            Name = baseContract.Description;            
            Currency = currency;
            Exchange = exchange;
            PriceFormat = baseContract.PriceFormat;
            PriceMultiplier = baseContract.PriceMultiplier;
            // A zero factor, within Tools.EqualDouble tolerance, is stored as 1, so
            // StrikeDisplayFactor is never zero.
            StrikeDisplayFactor = Tools.EqualDouble(baseContract.StrikeDisplayFactor, 0) ? 1 : baseContract.StrikeDisplayFactor;
	        this.ContractGroup = group;
            this.Type = baseContract.Type;
            // Session times arrive unshifted and are moved by the local UTC offset taken once at
            // construction. E.g. with a local offset of +02:00, a StartTime of 08:30 becomes
            // 10:30. A later daylight-saving change is not reflected.
            TimeSpan localTimeOffset = TimeZone.CurrentTimeZone.GetUtcOffset(DateTime.Now);
            this.StartTime = baseContract.StartTime + localTimeOffset;
            this.StopTime = baseContract.StopTime + localTimeOffset;
            this.DayClose = baseContract.DayClose + localTimeOffset;
            this.ContractSize = baseContract.ContractSize;
            this.ContractKind = baseContract.ContractKind;
            this.CompoundType = baseContract.CompoundType;
            this.FrontExpirationMonth = baseContract.FrontExpirationMonth;
            this.Properties = new PropertyList();
            if (baseContract.ExtParams != null) {
                // Parameters are applied in Seqnum order, so if a name repeats, the entry with the
                // higher Seqnum sets the value. The Sort reorders the caller's list in place.
                baseContract.ExtParams.Sort((c1, c2) => c1.Seqnum.CompareTo(c2.Seqnum));
                baseContract.ExtParams.ForEach(param => Properties.Update(param.Name, param.Value));
            }
        }

        /// <summary>
        /// Gets the symbol.
        /// </summary>
        /// <value>The symbol.</value>
        public string Symbol {
            get { return base.Name; }
        }

        /// <summary>
        /// Gets name of the base contract.
        /// </summary>        
        public string Name { get; private set; }

        /// <summary>
        /// Gets the currency.
        /// </summary>
        /// <value>The currency.</value>
        public Currency Currency { get; private set; }

        /// <summary>
        /// Gets the exchange.
        /// </summary>
        /// <value>The exchange.</value>
        public Exchange Exchange { get; private set; }

        /// <summary>
        /// Gets the minimum increment.
        /// </summary>
        /// <value>The minimum increment.</value>
        [Obsolete("Please use Contract.TickSize")]
        public double TickSize {
            // Returns 1 when there are no contracts, so callers never divide by a zero tick.
            get { return First != null ? First.TickSize : 1;}

        }
        /// <summary>
        /// Gets the ContractSize.
        /// </summary>
        /// <value>The ContractSize.</value>
        [Obsolete("Please use Contract.ContractSize")]
        public double ContractSize { get; private set; }

        /// <summary>
        /// Gets the Price Format.
        /// </summary>
        /// <value>The Price Format.</value>
        public int PriceFormat { get; private set; }

        /// <summary>
        /// Gets the Price Multiplier.
        /// </summary>
        /// <value>The Price Multiplier.</value>
        public int PriceMultiplier { get; private set; }

        /// <summary>
        /// Gets the StrikeDisplayFactor.
        /// </summary>
        /// <value>The StrikeDisplayFactor.</value>
        public double StrikeDisplayFactor { get; private set; }

        /// <summary>
        /// Gets the <see cref="ContractGroup"/> object.
        /// </summary>
        /// <value>The ContractGroup.</value>
        public ContractGroup ContractGroup { get; private set; }

        /// <summary>
        /// Gets the contract type.
        /// </summary>
        /// <value>The type.</value>
        public ContractType Type { get; private set; }

        /// <summary>
        /// Gets the daily start time.
        /// </summary>
        /// <value>The StartTime.</value>
        public TimeSpan StartTime { get; private set; }

        /// <summary>
        /// Gets the daily stop time.
        /// </summary>
        /// <value>The StopTime.</value>
        public TimeSpan StopTime { get; private set; }

        /// <summary>
        /// Gets the daily close time.
        /// </summary>
        /// <value>The DayClose.</value>
        public TimeSpan DayClose { get; private set; }

        /// <summary>
        /// Gets the list of <see cref="Contract"/>.
        /// </summary>
        /// <value>A list of contracts.</value>
        public ContractList Contracts {
            get {
                return _contracts;
            }
        }
        /// <summary>
		/// Contains the product calendar
		/// </summary>
        public ProductCalendar ProductCalendar { get; private set; }

        /// <summary>
        /// Gets the first contract in the collection.
        /// </summary>
        public Contract First {
            get { return _contracts.First; }
        }

		/// <summary>
		/// Gets Initial Margin of the base contract.
		/// </summary>
		public double InitialMargin {
			// Margins read as 0 until Margin is assigned.
			get { return Margin != null ? Margin.Initial : 0; }
		}

		/// <summary>
		/// Gets Maintenance Margin of the base contract.
		/// </summary>
		public double MaintenanceMargin {
			get { return Margin != null ? Margin.Maintenance : 0; }
		}

        /// <summary>
        /// Gets a value indicating whether this instance is a compound.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance is compound; otherwise, <c>false</c>.
        /// </value>
        public bool IsCompound {
            // Relies on every compound kind being ordered at or after Compound in the ContractKind
            // enum.
            get { return ContractKind >= ContractKind.Compound; }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is an option.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance is option; otherwise, <c>false</c>.
        /// </value>
        public bool IsOption {
            get { return ContractKind == ContractKind.Option || ContractKind == ContractKind.CompoundOption; }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is a future contract.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance is future; otherwise, <c>false</c>.
        /// </value>
        public bool IsFuture {
            get { return ContractKind == ContractKind.Future; }
        }

        /// <summary>
        /// Gets what type the compound is.
        /// </summary>
        public CompoundType CompoundType { get; private set; }

        /// <summary>
        /// Gets a value indicating whether this contract has any option legs. Only valid for compounds.
        /// </summary>
        public bool HasOptionLegs {
            get {
                return ContractKind == ContractKind.CompoundFuturesOptions || ContractKind == ContractKind.Compound;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this contract has only future legs.  Only valid for compounds.
        /// </summary>
        public bool HasOnlyFutureLegs {
            get {
                return ContractKind == ContractKind.CompoundFutures;
            }
        }

        /// <summary>
        /// Gets additional parameters of a base contract.
        /// </summary>
        /// <value>The base contract additional parameters.</value>
        public PropertyList Properties { get; private set; }

        private static Data.ContinuousContractRule _defaultDataRule;
        /// <summary>
        /// Built lazily and shared by all products. It is not locked, so concurrent first reads may
        /// each build one, and the last one built is kept.
        /// </summary>
        private static Data.ContinuousContractRule DefaultDataRule {
            get {
                if (_defaultDataRule == null) {
                    var serRule = SplicingRule.CreateDefault();
                    _defaultDataRule = new Data.ContinuousContractRule {
                        Adjustment = SplicingRulePriceAdjustment.RatioAdjustment,
                        Splicing = serRule.Splicing,
                        Rule = serRule.Serialize()
                    };
                }
                return _defaultDataRule;
            }
        }

        private ContinuousContractRule _defaultRule;
        private ContinuousContractRule DefaultRule {
            get { return _defaultRule ?? (_defaultRule = new ContinuousContractRule(DefaultDataRule, this, false)); }
        }

        public ContinuousContractRule ContinuousContractRule {
            // Precedence is the user rule, then the rule received from the server, then the shared
            // default.
            get { return _userContinuousContractRule ?? _continuousContractRule ?? DefaultRule; }
        }

        private ContinuousContractRule _continuousContractRule;
        private ContinuousContractRule _userContinuousContractRule;

        private List<Offset> _continuousOffsets;
        internal List<Offset> ContinuousOffsets {
            get { return _continuousOffsets; }
            // Setting the offsets recomputes FinalOffset as the sum of their deltas, or 0 for
            // null. E.g. deltas 0.5, -0.25 and 1 give 1.25.
            set {
                FinalOffset = 0;
                if (value != null)
                    foreach (Offset offset in value) FinalOffset += offset.Delta;
                _continuousOffsets = value;
            }
        }

        internal float FinalOffset {
            get; private set;
        }        

        public override string ToString() {
            return Symbol;
        }

        private readonly ContractList _contracts = new ContractList();
        internal readonly int FrontExpirationMonth;
        internal Data.Margin Margin;
        private readonly ICreateContract _createContract = new CreateContract();
        public CommissionList Commissions { get; } = new CommissionList();
        public ContractKind ContractKind { get; private set; } = ContractKind.Future;

        /// <summary>
        /// Gets the nearest not-expired <see cref="Contract"/>s.
        /// </summary>
        /// <param name="nearestNumber">the number of the nearest-contracts. 0 or a negative value implies no limit.</param>
        /// <param name="months">the n month codes.</param>
        /// <param name="years">the n year codes.</param>
        /// <returns>a list of not-expired contracts.</returns>
        public List<Contract> GetContracts(int nearestNumber, List<int> months, List<int> years) {
            List<Contract> contracts = new List<Contract>();            
            int i = 0;
            int expMonth = 0;
            foreach (var c in Contracts) {
                if (c.ExpirationDate < DateTime.Now)
                    continue;                
                if (months != null && years != null && (months.IndexOf(c.Month) <= -1 || years.IndexOf(c.Year) <= -1))
                    continue;                
                if (c.ExpirationMonth != expMonth) {
                    i++;
                    expMonth = c.ExpirationMonth;
                }
                // Contracts sharing an expiration month are all kept. E.g. with nearestNumber 1,
                // every contract in the first month passes before the loop stops.
                if ((months == null || years == null) && (nearestNumber > 0 && i > nearestNumber))
                    break;
                contracts.Add(c);                
            }
            return contracts;
        }

        /// <summary>
        /// Gets the nearest not-expired <see cref="Contract"/>s.
        /// </summary>
        /// <param name="nearestNumber">the number of the nearest-contracts. 0 or a negative value implies no limit.</param>
        /// <returns>a list of not-expired contracts.</returns>
        public List<Contract> GetNearestContracts(int nearestNumber) {
            return GetContracts(nearestNumber, null, null);
        }

        /// <summary>
        /// Gets the nearest <see cref="Contract"/> not-expired.
        /// </summary>
        /// <returns>the nearest not-expired contract. null if not-exist.</returns>
        public Contract GetNearestContract() {
            // With 1, all contracts in the front month are gathered, and the first of them is
            // returned.
            List<Contract> results = GetNearestContracts(1);
            return results.Count > 0 ? results[0] : null;
        }

        /// <summary>
        /// Gets the name of the base contract by symbol.
        /// </summary>
        /// <param name="symbol">The symbol.</param>
        public static string GetBaseNameBySymbol(string symbol) {
            int s = symbol.IndexOf("(");
            if (s > -1) {
                int e = symbol.IndexOf(")", s);
                // An unclosed "(" removes everything from it to the end.
                if (e == -1)
                    e = symbol.Length - 1;
                symbol = symbol.Remove(s, e - s + 1);
                return GetBaseNameBySymbol(symbol);
            }

            if (symbol.Length > 2) {
                int ind = symbol.IndexOf(" C");
                if (ind == -1)
                    ind = symbol.IndexOf(" P");
                // The strike is cut only when it parses as a number and the marker sits beyond
                // position 3.
                if (ind > 3) {
                    string prefix = symbol.Substring(ind + 2);
                    double d;
                    if (double.TryParse(prefix, out d))
                        symbol = symbol.Substring(0, ind);
                }
                return symbol.Substring(0, symbol.Length - 3);
            }
            return symbol;
        }

        internal void Add(Contract c) {
            _contracts.Add(c);
            ContractGroup.Contracts.Add(c);
            // The product starts as Future and takes the kind of the first non-future, non-local
            // contract added; after that, the kind no longer changes.
            if (ContractKind == ContractKind.Future && ContractKind != c.ContractKind && c.ContractKind != ContractKind.Local) {
                ContractKind = c.ContractKind;
            }
            // The compound type is taken from the first contract that has a valid one.
            if (CompoundType == CompoundType.Invalid)
                CompoundType = c.CompoundType;	       
        }

        internal void Add(List<Data.ContractMonth> productCalendar)
        {
            ProductCalendar = new ProductCalendar(this, productCalendar);
        }

        internal Contract CreateForward(DateTime settlementDate) {
            // Only Forwards products can create forwards. Tick size is copied from the first
            // contract, so at least one contract must exist.
            if (ContractKind != ContractKind.Forwards) throw new Exception("Cannot create forward for " + Symbol);
            return _createContract.CreateForward(new Data.Contract {
                ContractSize = 1,
                TickSize = Contracts.First.TickSize,
                Symbol = Symbol,
                ExpirationDate = settlementDate,
                EleSymbol = Symbol,
                CurrencyID = Currency.ID,
                BaseContractID = ID,
                ContractKind = ContractKind.Forwards
            }, this);
        }

        /// <summary>
        /// Replacing the server rule clears the cached offsets only when no user rule overrides it,
        /// since offsets follow the rule in effect.
        /// </summary>
        internal void SetContinuousContractRule(Data.ContinuousContractRule rule) {
            _continuousContractRule = rule != null ? new ContinuousContractRule(rule, this, false) : null;
            if (_userContinuousContractRule == null)
                ContinuousOffsets = null;
        }

        /// <summary>
        /// A user rule always takes precedence, so any change to it clears the offsets.
        /// </summary>
        internal void SetUserContinuousContractRule(Data.ContinuousContractRule rule) {
            _userContinuousContractRule = rule != null ? new ContinuousContractRule(rule, this, true) : null;
            ContinuousOffsets = null;
        }
    }

    public class BaseContractList : NamedList<BaseContract> {
        /// <summary>
        /// Tries an exact symbol first, then the base name derived from a contract symbol.
        /// </summary>
        public BaseContract FindBySymbol(string symbol) {
            BaseContract c = this[symbol];
            if (c != null)
                return c;
            return this[BaseContract.GetBaseNameBySymbol(symbol)];
        }
    }
}
