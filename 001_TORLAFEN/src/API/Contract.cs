/*
 * Represents one tradable contract, built from a data record plus its base contract, and derives
 * pricing, margin, session and expiry figures from them. The constructor copies the record's
 * fields. For option contracts it picks a pricing model from a base-contract property, and for
 * compound kinds it takes the legs and refines its kind and expiry. It then points its own pit or
 * electronic link at itself, and ContractList.Add fills the opposite link later. Live state such
 * as the current price, histogram and risk-limit types is replaced or updated in place by internal
 * setters, while identity and equality rest on the contract ID.
 */
namespace TORLAFEN.API
{
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Globalization;
	using System.Linq;
	using TORLAFEN.API.Bases;
	using TORLAFEN.Data;
	using DateTime = System.DateTime;
	using Double = System.Double;
	using Math = System.Math;
	using TimeSpan = System.TimeSpan;

	public class Contract : IDObject<Contract.ContractKey>, IKeyed<ContractSortKey>, IComparable<Contract>
	{
		#region Internal

		/// <summary>
		/// Ordering used by ContractList when sorting: base symbol, then month-year, then an extra
		/// integer; it is also exposed through Key.
		/// </summary>
		internal readonly ContractSortKey SortKey;
		internal Contract ParentDOMContinuousContract;
		internal Contract ParentPriceContinuousContract;
		internal Subscription PriceSubscription;
		internal Subscription DOMSubscription;
		internal Subscription HistogramSubscription;
		internal int PriceSubscriptionCounter = 0;
		internal int DOMSubscriptionCounter = 0;
		internal int HistogramSubscriptionCounter = 0;

		private readonly Core _core;
		private readonly bool _put;
		private readonly float _strike;
		/// <summary>
		/// Zero means unset, and ContractSize then falls back to the base contract's size; Update
		/// can overwrite it.
		/// </summary>
		private Double _contractSize;

		/// <summary>
		/// Per-contract margins from the record; the margin methods use them only as the larger
		/// value when there is no account, or when above 0.01 for a portfolio-risk account.
		/// </summary>
		internal Double InitialMargin = 0;
		internal Double MaintenanceMargin = 0;
		internal bool LockSubscription = false;
		public LegList Legs { get; } = new LegList();

		internal OptionModel OptionModel;

		/// <summary>
		/// True when the record names a first child options ID; HasOptions is also true once
		/// Options has entries.
		/// </summary>
		private readonly bool _hasOptions;
		public ContractList Options { get; } = new ContractList();

		private DOM _dom;
		private Contract _usdRateContract;
		private readonly RiskLimitsTypeList _riskLimitsTypes = new RiskLimitsTypeList();

		/// <summary>
		/// Throws on a null symbol, monthYear or suffix, but contract and baseContract are already
		/// dereferenced in the base call, so they must not be null either.
		/// </summary>
		internal Contract(Core core, TORLAFEN.Data.Contract contract, Contract parent, List<Leg> legs,
			BaseContract baseContract, TORLAFEN.Data.ContractKind contractKind, ContractSortKey sortKey,
			DateTime expirationDate, string symbol, string monthYear, string suffix)
			: base(new ContractKey(contract.ID, baseContract.Type == TORLAFEN.Data.ContractType.Pit))
		{
			if (symbol == null) throw new ArgumentNullException("symbol");
			if (monthYear == null) throw new ArgumentNullException("monthYear");
			if (suffix == null) throw new ArgumentNullException("suffix");
			this._core = core;
			this.ParentContract = parent;
			this.BaseContract = baseContract;
			this.ContractKind = contractKind;
			this.SortKey = sortKey;
			this.Symbol = symbol;
			this.MonthYear = monthYear;
			this.Suffix = suffix;
			this.ExpirationDate = expirationDate;
			this.TickSize = contract.TickSize;
			this._contractSize = contract.ContractSize;
			this._strike = (float)contract.Strike;
			this._put = contract.Put;
			// A default expiration time is left unset instead of being converted to local time.
			if (contract.ExpirationTime != default(DateTime))
				this.ExpirationTime = contract.ExpirationTime.ToLocalTime();
			this.ExpirationType = contract.ExpirationType;
			this._hasOptions = contract.FirstChildOptionsID != 0;
			this.InitialMargin = contract.Initial;
			this.MaintenanceMargin = contract.Maintenance;

			// A model is chosen only for non-forex records whose base contract is an option; a
			// property value outside the five cases leaves OptionModel null. Kinds at or above
			// Compound in enum order take their legs instead.
			if (contract.ContractKind != TORLAFEN.Data.ContractKind.Forex && baseContract.ContractKind == TORLAFEN.Data.ContractKind.Option)
			{
				switch (this.BaseContract.Properties["OptionModel"])
				{
					case "0": this.OptionModel = new TORLAFEN.API.BjerksundStensland2002(this); break;
					case "1": this.OptionModel = new TORLAFEN.API.BaroneAdesiWhaley(this); break;
					case "2": this.OptionModel = new TORLAFEN.API.BlackScholes(this); break;
					case "3": this.OptionModel = new TORLAFEN.API.Bachelier(this); break;
					case "4": this.OptionModel = new TORLAFEN.API.Black76(this); break;
				}
			}
			else if (!(ContractKind < TORLAFEN.Data.ContractKind.Compound))
			{
				this.ProcessCompound(contract.Compound, legs);
			}
			// The contract fills its own side of the pit/electronic pair, so PositionContract is
			// never null; ContractList.Add sets the other side.
			if (this.Pit) this.PitContract = this;
			else this.ElectronicContract = this;
		}

		/// <summary>
		/// For a forex currency named "eur*" this trims and uppercases to EUR, then tries "EUR/USD"
		/// and then "USD/EUR", each with " SP" appended for the SP kind. It returns null for USD or
		/// for non-forex contracts.
		/// </summary>
		private Contract FindUsdRateContract()
		{
			if (!IsForex) return null;
			string c = Currency.Name.ToUpper().Trim('*');
			if (c == "USD") return null;
			string n1 = c + "/USD";
			string n2 = "USD/" + c;
			if (ContractKind == TORLAFEN.Data.ContractKind.SP)
			{
				n1 += " SP";
				n2 += " SP";
			}
			return _core.Contracts[n1] ?? _core.Contracts[n2];
		}

		internal void SetPrice(TORLAFEN.Data.Quote price, float delta = 0)
		{
			// A full quote, or no price yet, builds a new Price; otherwise the existing price is
			// updated in place.
			if (InternalCurrentPrice == null || price.FullQuote)
				InternalCurrentPrice = new Price(price, delta);
			else
				InternalCurrentPrice.Update(price, delta);

			// On a paid-data exchange with no data-feed entitlement for that exchange ID, the
			// price is marked as PnL-only.
			if (Exchange != null && Exchange.PaidData && !InternalCurrentPrice.PnLOnly &&
				!Tools.Any(TORLAFENClient.Global.DataFeedEntitlements, e => e.Exchange != null && e.Exchange.ID == Exchange.ID))
			{
				InternalCurrentPrice.SetAsPnLOnly();
			}
		}


		/// <summary>
		/// Unlike the quote overload, this path skips the paid-data entitlement check.
		/// </summary>
		internal void SetPrice(Price price, float delta = 0f)
		{
			InternalCurrentPrice = price.Clone(delta);
		}

		/// <summary>
		/// Uses the live mid price, falls back to defaultPrice when that is missing or zero, and
		/// returns NaN if both are zero. The result is rounded to 4 places, so 1.234567 gives
		/// 1.2346.
		/// </summary>
		private double GetMidPrice(double defaultPrice)
		{
			double midPrice;
			if (this.CurrentPrice == null || Tools.EqualDouble(midPrice = this.CurrentPrice.MidPrice, 0))
			{
				if (Tools.EqualDouble(midPrice = defaultPrice, 0)) return double.NaN;
			}
			return Math.Round(midPrice, 4);
		}

		/// <summary>
		/// The multiplier comes from the first margin level, in list order, whose PositionLimit is
		/// at least |netPos|, and defaults to 1. With levels (10, 0.02) and (50, 0.05), a netPos of
		/// -20 gives k = 0.05; with a mid price of 1.1 the result is 0.055.
		/// </summary>
		private double GetForexFwdMargin(Account account, int netPos, double netPrice)
		{
			double k = 1;
			var rl = this._core.MarginRelatedRiskLimits.Value.Find(account, this, 8, LimitType.Margin)?.Limit as RiskLimitMarginLevels;
			if (rl?.Any() == true)
			{
				var rll = rl.FirstOrDefault(d => Math.Abs(netPos) <= d.PositionLimit);
				k = rll?.Value ?? 1;
			}
			double midprice = this.GetMidPrice(netPrice);
			return k * midprice;
		}

		/// <summary>
		/// Routes on the base contract kind: SP uses margin levels and Forex uses account type.
		/// Other kinds use the larger stored margin when there is no account, the contract's own
		/// margin for portfolio-risk accounts that have one, and the base contract's margin
		/// otherwise.
		/// </summary>
		internal double GetInitialMargin(Account account, int netPos, double netPrice)
		{
			if (this.BaseContract.ContractKind == TORLAFEN.Data.ContractKind.SP)
				return this.GetForexFwdMargin(account, netPos, netPrice);
			if (this.BaseContract.ContractKind == TORLAFEN.Data.ContractKind.Forex)
				return this.GetForexMargin(account, netPrice);

			if (account == null)
				return Math.Max(this.InitialMargin, this.MarginingBaseContract.InitialMargin);
			if (account.IsPortfolioRisk && (InitialMargin > 0.01))
				return this.InitialMargin;
			return MarginingBaseContract.InitialMargin;
		}

		/// <summary>
		/// The divisor is 10 for FCM, 100 for IB and 1 otherwise. A base initial margin of 1000
		/// with a mid price of 1.2 gives 12 for an IB account.
		/// </summary>
		private Double GetForexMargin(Account account, Double netPrice)
		{
			var ln = 1.0;
			if (account?.Type == AccountType.FCM)
				ln = 10;
			else if (account?.Type == AccountType.IB)
				ln = 100;
			return MarginingBaseContract.InitialMargin * GetMidPrice(netPrice) / ln;
		}

		/// <summary>
		/// Passes zero for position and price, so forex kinds return NaN when there is no live mid
		/// price.
		/// </summary>
		public double GetInitialMargin(Account account) => this.GetInitialMargin(account, 0, 0);

		/// <summary>
		/// Has no forex branches, unlike the internal overload; for other kinds it applies the same
		/// account rules.
		/// </summary>
		public double GetMaintenanceMargin(Account account)
		{
			if (account == null) return Math.Max(this.MaintenanceMargin, this.MarginingBaseContract.MaintenanceMargin);
			if (account.IsPortfolioRisk && (MaintenanceMargin > 0.01)) return this.MaintenanceMargin;
			return this.MarginingBaseContract.MaintenanceMargin;
		}

		internal Double GetMaintenanceMargin(Account account, int netPos, double netPrice)
		{
			if (this.BaseContract.ContractKind == TORLAFEN.Data.ContractKind.SP)
				return this.GetForexFwdMargin(account, netPos, netPrice);
			if (this.BaseContract.ContractKind == TORLAFEN.Data.ContractKind.Forex)
				return this.GetForexMargin(account, netPrice);
			if (account == null)
				return Math.Max(this.MaintenanceMargin, this.MarginingBaseContract.MaintenanceMargin);
			if (account.IsPortfolioRisk && (MaintenanceMargin > 0.01))
				return this.MaintenanceMargin;
			return this.MarginingBaseContract.MaintenanceMargin;
		}

		/// <summary>
		/// Missing legs or a missing compound are only logged, which leaves the contract with no
		/// legs and its kind unchanged.
		/// </summary>
		private void ProcessCompound(TORLAFEN.Data.Compound compound, List<Leg> legs)
		{
			if (legs == null)
			{
				_core.Client.LogCore("No legs for {0}:{1}", this.ID, this.BaseContract.Symbol);
			}
			else if (compound == null)
			{
				_core.Client.LogCore("No compound for {0}:{1}", this.ID, this.BaseContract.Symbol);
			}
			else
			{
				this.Legs.AddRange(legs);
				this.CompoundType = compound.CompoundType;
				this.ElectronicContract = this;

				DateTime expiryDate = ExpirationDate;
				foreach (Leg leg in Legs)
				{
					// Keeps the earliest leg expiry, with MinValue treated as unset. Starting from
					// MinValue, legs expiring in March and June give March.
					if (leg.Contract.ExpirationDate < expiryDate || expiryDate == DateTime.MinValue)
						expiryDate = leg.Contract.ExpirationDate;
				}
				ExpirationDate = expiryDate;
				if (ContractKind == TORLAFEN.Data.ContractKind.Compound)
				{
					// A plain Compound becomes SpreadOption when all legs are options and
					// SpreadFuture when none are; with mixed legs it stays Compound.
					if (Legs.All(leg => leg.Contract.IsOption))
						ContractKind = TORLAFEN.Data.ContractKind.SpreadOption;
					else if (!Legs.Any(leg => leg.Contract.IsOption))
						ContractKind = TORLAFEN.Data.ContractKind.SpreadFuture;
				}
			}
		}

		/// <summary>
		/// Fills whichever of the pit or electronic links is not this contract's own side.
		/// </summary>
		internal void SetOtherContract(Contract c)
		{
			if (this.Pit)
				this.ElectronicContract = c;
			else
				this.PitContract = c;
		}

		#endregion

		public float Strike => _strike;
		public bool Put => _put;
		internal TORLAFEN.Data.ContractKind ContractKind { get; private set; }
		public string Suffix { get; }
		internal Double LastPrice => InternalCurrentPrice != null ? InternalCurrentPrice.LastPrice : 0;

		public override string ToString() => Symbol;

		/// <summary>
		/// Equity-like prices are rounded to 4 decimals and padded to at least 2 decimal digits: 12
		/// becomes "12.00", 12.5 becomes "12.50", and 1.23456 stays "1.2346".
		/// </summary>
		public String PriceToString(double price, CultureInfo culture)
		{
			if (IsEquityAsset)
			{
				if (culture == null) culture = CultureInfo.CurrentCulture;
				price = Math.Round(price * 10000) / 10000;
				string s = price.ToString(culture);
				int j = s.LastIndexOf(culture.NumberFormat.NumberDecimalSeparator, StringComparison.Ordinal);
				if (j == -1)
				{
					s += culture.NumberFormat.NumberDecimalSeparator;
					j = 2;
				}
				else
				{
					// This is the count of missing decimal digits; for "12.5", j = 2 - (4 - 2 - 1)
					// = 1, so one zero is added. A negative count adds nothing.
					j = 2 - (s.Length - j - 1);
				}
				if (j > 0)
					s += new string('0', j);
				return s;
			}
			return Strings.PriceToString(PriceFormat, PriceMultiplier, TickSize, price, culture);
		}

		public String PriceToString(double price)
		{
			return PriceToString(price, null);
		}

		public double StringToPrice(string price)
		{
			return PriceIntern.ParsePrice(this, price);
		}

		/// <summary>
		/// Equality goes through CompareTo, which checks only the ID, so pit and electronic
		/// contracts that share an ID compare equal.
		/// </summary>
		public override bool Equals(object obj)
		{
			var other = obj as Contract;
			return other?.CompareTo(this) == 0;
		}

		public override int GetHashCode() => ID;

		public int ID => base.ID.ContractID;
		public string Symbol { get; }
		public string BaseSymbol => SortKey.BaseSymbol;
		public BaseContract BaseContract { get; internal set; }
		/// <summary>
		/// Synthetic contracts with a parent show the parent's name.
		/// </summary>
		public string Name => ParentContract != null && this.BaseContract.ContractKind == TORLAFEN.Data.ContractKind.Synthetic ? ParentContract.Name : this.BaseContract.Name;
		public Currency Currency => this.BaseContract.Currency;

		public Exchange Exchange => this.BaseContract.Exchange;

		public Double TickSize { get; private set; }
		public Double ContractSize => _contractSize == 0 ? this.BaseContract.ContractSize : _contractSize;

		public int PriceFormat => this.BaseContract.PriceFormat;
		public int PriceMultiplier => this.BaseContract.PriceMultiplier;

		public DateTime ExpirationDate { get; private set; }

		[EditorBrowsable(EditorBrowsableState.Never)]
		[Obsolete("Not supported at this time")]
		public DateTime ExpirationTime { get; }

		/// <summary>
		/// Expiration monthyear as yyyymm
		/// </summary>
		public int ExpirationMonth => this.SortKey.MonthYear;

		[EditorBrowsable(EditorBrowsableState.Never)]
		public ExpirationType ExpirationType { get; }

		/// <summary>
		/// ExpirationMonth is yyyymm, so 202403 gives Month 3 and Year 2024; MonthChar uses index
		/// Month - 1, and month 0 gives a space.
		/// </summary>
		public int Month => ExpirationMonth % 100;

		public char MonthChar => Month > 0 ? Strings.ContractMonths[Month - 1] : ' ';

		public int Year => ExpirationMonth / 100;

		public string MonthYear { get; }

		internal static string GetMonthYear(int expirationMonth) => TORLAFEN.Data.Contract.GetMonthYear(expirationMonth);

		internal int ConId => ID;

		[EditorBrowsable(EditorBrowsableState.Never)]
		public TORLAFEN.Data.Tenor Tenor => TORLAFEN.Data.Contract.GetTenorFromDate(ExpirationDate);

		/// <summary>
		/// The search result is cached, but a null result is searched again on the next access.
		/// </summary>
		internal Contract UsdRateContract => _usdRateContract ?? (_usdRateContract = FindUsdRateContract());

		public ContractGroup ContractGroup => this.BaseContract.ContractGroup;
		public CommissionList Commissions => this.BaseContract.Commissions;

		public TORLAFEN.Data.ContractType Type => this.BaseContract.Type;

		[Obsolete]
		public bool IsSpread => IsCompound && Legs.Count == 2;

		public TimeSpan StartTime => this.BaseContract.StartTime;
		public TimeSpan StopTime => this.BaseContract.StopTime;
		public Price CurrentPrice { get { return InternalCurrentPrice; } }

		internal Price InternalCurrentPrice { get; private set; }
		/// <summary>
		/// Gets the DOM of this contract
		/// </summary>
		public DOM DOM
		{
			get { return _dom ?? (_dom = new DOM()); }
			internal set { _dom = value; }
		}

		public Contract ElectronicContract { get; private set; }
		public Contract PitContract { get; private set; }
		public Contract PositionContract => ElectronicContract ?? PitContract;
		public Contract ParentContract { get; }

		/// <summary>
		/// Relies on enum order: every kind at or above Compound counts as compound.
		/// </summary>
		public bool IsCompound => (ContractKind >= TORLAFEN.Data.ContractKind.Compound);

		public bool IsContinuous => ContractKind == TORLAFEN.Data.ContractKind.BuildContinuous;
		public bool IsOption => ContractKind.IsOption();
		public bool IsFuture => ContractKind == TORLAFEN.Data.ContractKind.Regular;
		/// <summary>
		/// Requires an expiry strictly between ten years ago and twenty years ahead, and a base
		/// kind that is not one of the six listed kinds.
		/// </summary>
		public bool HasExpiration => DateTime.Today.AddYears(-10) < ExpirationDate && ExpirationDate < DateTime.Today.AddYears(20) &&
			this.BaseContract.ContractKind != TORLAFEN.Data.ContractKind.Equity && this.BaseContract.ContractKind != TORLAFEN.Data.ContractKind.Forex &&
			this.BaseContract.ContractKind != TORLAFEN.Data.ContractKind.Leg && this.BaseContract.ContractKind != TORLAFEN.Data.ContractKind.ResPopulated &&
			this.BaseContract.ContractKind != TORLAFEN.Data.ContractKind.Crypto && this.BaseContract.ContractKind != TORLAFEN.Data.ContractKind.BuildContinuous;
		public bool IsMarginal => ContractKind == TORLAFEN.Data.ContractKind.Regular || IsForex;

		public bool HasOptions => this._hasOptions || Options.Count > 0;

		public bool IsEquityAsset => ContractKind == TORLAFEN.Data.ContractKind.Equity || ContractKind == TORLAFEN.Data.ContractKind.Leg || ContractKind == TORLAFEN.Data.ContractKind.Synthetic ||
			ContractKind == TORLAFEN.Data.ContractKind.ResPopulated || ContractKind == TORLAFEN.Data.ContractKind.Crypto;

		public bool IsForex => ContractKind == TORLAFEN.Data.ContractKind.Forex || ContractKind == TORLAFEN.Data.ContractKind.SP;

		public bool HasOptionLegs => ContractKind == TORLAFEN.Data.ContractKind.SpreadOption || ContractKind == TORLAFEN.Data.ContractKind.Compound;
		public bool HasOnlyFutureLegs => ContractKind == TORLAFEN.Data.ContractKind.SpreadFuture;
		public bool IsFrontMonth => BaseContract.FrontExpirationMonth == this.ExpirationMonth;
		public bool IsTAS => _core.TASBaseContractSymbols.Contains(this.BaseContract.Symbol);

		public bool CanAutoLiquidate => this.BaseContract.Properties["CanAutoLiquidate"] == "1";

		public TORLAFEN.Data.CompoundType CompoundType { get; private set; }

		/// <summary>
		/// When both links are set, the result looks like "ABC (DEF)", with the electronic symbol
		/// first and the pit symbol second.
		/// </summary>
		public String PositionSymbol
		{
			get
			{
				if (ElectronicContract != null && PitContract != null)
					return ElectronicContract.Symbol + " (" + PitContract.Symbol + ")";
				return PositionContract.Symbol;
			}
		}

		public bool Pit => base.ID.Pit;

		/// <summary>
		/// Options with a parent take their margins from the parent's base contract.
		/// </summary>
		private BaseContract MarginingBaseContract
		{
			get
			{
				if (IsOption && ParentContract != null)
					return ParentContract.BaseContract;
				return this.BaseContract;
			}
		}

		public Histogram Histogram { get; internal set; }

		[EditorBrowsable(EditorBrowsableState.Never)]
		public QuoteDetails QuoteDetails { get; internal set; }

		[EditorBrowsable(EditorBrowsableState.Never)]
		public ContractList IndexComponents { get; internal set; }

		public RiskLimitsTypeList RiskLimitsTypes => _riskLimitsTypes;

		internal bool IsSpotMetal => this.IsForex && (this.Symbol.IndexOf("XAG") > -1 || this.Symbol.IndexOf("XAU") > -1);

		/// <summary>
		/// Returns a tenth of the tick size, and equity-like prices under 5 divide it by a further
		/// 100. A tick of 0.01 gives 0.001, or 0.00001 for an equity priced at 3.
		/// </summary>
		internal double GetPreciseTickSize(double price)
		{
			double bdTickSize = this.TickSize / 10;
			if (IsEquityAsset)
			{
				if (price < 5) bdTickSize /= 100;
			}
			return bdTickSize;
		}

		/// <summary>
		/// Identity of a contract inside lists: the ID plus the pit flag.
		/// </summary>
		public struct ContractKey : IComparable<ContractKey>
		{
			internal ContractKey(int contractID, bool pit)
			{
				this.ContractID = contractID;
				this.Pit = pit;
			}

			public int ContractID;
			public bool Pit;

			/// <summary>
			/// Orders by ID, then puts the electronic key before the pit key.
			/// </summary>
			public int CompareTo(ContractKey other)
			{
				if (ContractID < other.ContractID) return -1;
				if (ContractID > other.ContractID) return 1;
				if (Pit && !other.Pit) return 1;
				if (!Pit && other.Pit) return -1;
				return 0;
			}

			/// <summary>
			/// The pit key hashes to the ID and the electronic key to its negation, so the pair
			/// gets distinct hashes.
			/// </summary>
			public override int GetHashCode() => Pit ? ContractID : -ContractID;

			public override string ToString() => string.Format("{0}{1}", ContractID, Pit ? ":Pit" : string.Empty);
		}

		public ContractSortKey Key => SortKey;

		/// <summary>
		/// Compares by ID only and ignores the pit flag.
		/// </summary>
		public int CompareTo(Contract other) => this.ID.CompareTo(other.ID);

		/// <summary>
		/// Equal start and stop times mean always open, and a midnight stop counts as 24:00; both
		/// bounds are inclusive. When start is after stop the session wraps midnight: with 17:00 to
		/// 16:00, 20:00 is inside and 16:30 is outside.
		/// </summary>
		internal bool IsInsideSession(DateTime dtCheck)
		{
			if (StartTime == StopTime) return true;
			TimeSpan dtTime = dtCheck.TimeOfDay;
			TimeSpan stop = StopTime;
			if (stop.TotalMinutes == 0) stop = TimeSpan.FromHours(24);
			if (StartTime < stop)
			{
				return StartTime <= dtTime && dtTime <= stop;
			}
			return StartTime <= dtTime || dtTime <= stop;
		}

		/// <summary>
		/// Inside the session it prefers the parent's last price, and outside it prefers
		/// settlement, with the other as fallback and zero treated as missing. A put with strike
		/// 100 and last 95 gives 5, while a call gives 0.
		/// </summary>
		internal Double? IntrinsicCalculatedPrice
		{
			get
			{
				if (IsOption && ParentContract != null && ParentContract.InternalCurrentPrice != null)
				{
					Price p = ParentContract.InternalCurrentPrice;
					double? last = IsInsideSession(DateTime.Now) ? Tools.NullifyZero(p.LastPrice) : Tools.NullifyZero(p.Settlement);
					last = last ?? Tools.NullifyZero(p.LastPrice) ?? Tools.NullifyZero(p.Settlement);
					if (last != null)
						return Put ? Math.Max(0, Strike - last.Value) : Math.Max(0, last.Value - Strike);
				}
				return null;
			}
		}

		/// <summary>
		/// Returns false and changes nothing when tick size and contract size both match within
		/// 1e-8; otherwise it overwrites both.
		/// </summary>
		internal bool Update(TORLAFEN.Data.Contract contract)
		{
			if (Tools.EqualDouble(TickSize, contract.TickSize, 0.00000001) && Tools.EqualDouble(this._contractSize, contract.ContractSize, 0.00000001))
			{
				return false;
			}
			TickSize = contract.TickSize;
			this._contractSize = contract.ContractSize;
			return true;
		}

		/// <summary>
		/// Compound legs are numbered from 0 in Legs order.
		/// </summary>
		internal TORLAFEN.Data.Contract Serialize()
		{
			return new TORLAFEN.Data.Contract
			{
				BaseContractID = this.BaseContract.ID,
				ContractKind = this.ContractKind,
				Put = Put,
				Strike = Strike,
				ExpirationDate = ExpirationDate,
				ExpirationMonth = ExpirationMonth,
				ExpirationType = ExpirationType,
				ParentID = ParentContract?.ID ?? 0,
				// A compound is described by its legs (e.g. one made by CustomCompound.ToContract).
				Compound = IsCompound ? new TORLAFEN.Data.Compound { CompoundType = CompoundType, Legs = System.Linq.Enumerable.ToList(System.Linq.Enumerable.Select(Legs, (leg, i) => new TORLAFEN.Data.CompoundLeg { LegNo = i, ContractID = leg.Contract.ID, Quantity = leg.Quantity, Weight = leg.Weight })) } : null
			};
		}

		internal void ClearHistogram()
		{
			Histogram = null;
		}

		/// <summary>
		/// A new timestamp rebuilds the histogram, while the same timestamp updates it in place.
		/// </summary>
		internal void UpdateHistogram(Data.Histogram histogram, float delta = 0)
		{
			if (Histogram == null || Histogram.Timestamp != histogram.Timestamp)
				Histogram = new Histogram(histogram, TickSize, delta);
			else
				Histogram.Update(histogram, delta);
		}

		internal void Update(int providerId, TORLAFEN.Data.RiskLimitsType riskType)
		{
			_riskLimitsTypes.Update(providerId, riskType);
		}
	}

	/// <summary>
	/// Value key that orders contracts within ContractList.
	/// </summary>
	[Serializable]
	public struct ContractSortKey : IComparable<ContractSortKey>
	{
		private readonly int _additional;
		public readonly string BaseSymbol;
		public readonly int MonthYear;

		public ContractSortKey(string baseSymbol, int monthYear, int additional)
		{
			BaseSymbol = baseSymbol;
			MonthYear = monthYear;
			_additional = additional;
		}

		/// <summary>
		/// Compares the base symbol ordinally (so case-sensitive), then month-year, then the extra
		/// integer.
		/// </summary>
		public int CompareTo(ContractSortKey other)
		{
			int result = String.CompareOrdinal(BaseSymbol, other.BaseSymbol);
			if (result == 0)
				result = MonthYear.CompareTo(other.MonthYear);
			if (result == 0)
				result = _additional.CompareTo(other._additional);
			return result;
		}

		public override int GetHashCode() => BaseSymbol.GetHashCode() + MonthYear.GetHashCode() + _additional.GetHashCode();
	}
}
