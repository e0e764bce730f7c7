using System;

namespace TORLAFEN.API
{
	public class Price : MarshalByRefObject
	{
    internal Price(TORLAFEN.Data.Quote price, float delta = 0)
    {
      Update(price, delta);
    }

		internal Price(DateTime timestamp, double rate)
		{
			this.LastPrice = rate;
			this.LastDateTime = timestamp;
      // A rate-only price carries just the Last and Time flags.
      Fields = TORLAFEN.Data.PriceFields.Last | TORLAFEN.Data.PriceFields.Time;
		}

    internal Price(Price price, float delta = 0)
    {
      Fields = price.Fields;
      // ApplyDelta leaves zero prices at zero, so an absent quote does not gain an offset.
      // Settlement is never shifted.
      LastPrice = ApplyDelta(price.LastPrice, delta);
      LastVol = price.LastVol;
      CumLastVol = price.CumLastVol;
      AskPrice = ApplyDelta(price.AskPrice, delta);
      AskVol = price.AskVol;
      BidPrice = ApplyDelta(price.BidPrice, delta);
      BidVol = price.BidVol;
      TotalVol = price.TotalVol;
      LastDateTime = price.LastDateTime;
      OpenPrice = ApplyDelta(price.OpenPrice, delta);
      HighPrice = ApplyDelta(price.HighPrice, delta);
      LowPrice = ApplyDelta(price.LowPrice, delta);
      Change = price.Change;
      ChangePercent = price.ChangePercent;
      OpenInterest = price.OpenInterest;
      Settlement = price.Settlement;
      SettlementDateTime = price.SettlementDateTime;
      PendingSettlement = price.PendingSettlement;
      PendingSettlementDateTime = price.PendingSettlementDateTime;
      ImpliedVolatility = price.ImpliedVolatility;
      Vega = price.Vega;
      Theta = price.Theta;
      Gamma = price.Gamma;
      Delta = price.Delta;
      Rho = price.Rho;
      TheoreticalPrice = price.TheoreticalPrice;
      Hidden = price.Hidden;
      PnLOnly = price.PnLOnly;
      // A PnL-only copy keeps its values but exposes no field flags.
      if (PnLOnly) Fields = 0;
    }

    internal Price Clone(float delta = 0)
    {
        return new Price(this, delta);
    }
    /// <summary>
		/// Most recent price value. 
		/// </summary>
    public double LastPrice { get; private set; }

		/// <summary>
		/// Volume of the last trade.
		/// </summary>
    public int LastVol { get;  private set; }
    /// <summary>
    /// Volume for the day.
    /// </summary>
    public int CumLastVol { get; private set; }
		/// <summary>
		/// Highest priced currently offered to buy (price that seller is asking)
		/// </summary>
    public double AskPrice { get; private set; }

		/// <summary>
		/// The number of orders at the ask price zone High. (For details use GetDetailedPrice.)
		/// </summary>
    public int AskVol { get; private set; }

		/// <summary>
		/// Lowest priced currently offered to buy (price that buyer asking to buy)
		/// </summary>
    public double BidPrice { get; private set; }

     /// <summary>
	   /// The number of orders at the bid price zone Low. (For details use GetDetailedPrice.)
	   /// </summary>
    public int BidVol { get; private set; }

		/// <summary>
		/// The total number of orders.
		/// </summary>
    public int TotalVol { get; private set; }

		/// <summary>
		/// Date and timestamp. 
		/// </summary>
    public DateTime LastDateTime { get; private set; }

		/// <summary>
		/// Session Open Price
		/// </summary>
    public double OpenPrice { get; private set; }

		/// <summary>
		/// The highest traded price for the day.
		/// </summary>
    public double HighPrice { get; private set; }

		/// <summary>
		/// The lowest price for the day.
		/// </summary>
    public double LowPrice { get; private set; }

		/// <summary>
		/// The change from yesterday's price.
		/// </summary>
    public double Change { get; private set; }

		/// <summary>
		/// The change from yesterday's price in percent.
		/// </summary>
    public double ChangePercent { get; private set; }

    /// <summary>
    /// Previous day closed price.
    /// </summary>
    [Obsolete]
    public double PrevPrice { get { return 0; } }

		/// <summary>
		/// The setlement price for this contracts last month.
		/// </summary>
    public double Settlement { get; private set; }

		/// <summary>
		/// Date of last setlement price.
		/// </summary>
    public DateTime SettlementDateTime { get; private set; }

    /// <summary>
    /// The pending setlement price for this contracts last month.
    /// </summary>
    public double PendingSettlement { get; private set; }

    /// <summary>
    /// Date of last pending setlement price.
    /// </summary>
    public DateTime PendingSettlementDateTime { get; private set; }

		///<summary>
		/// Total number of contracts that are currently open.
    ///</summary> 
    public Int32 OpenInterest { get; private set; }
    /// <summary>
    /// Hidden flag
    /// </summary>
    public bool Hidden { get; private set; }
    /// <summary>
    /// True if a used as a carrier of PnLPrice
    /// </summary>
    public bool PnLOnly { get; private set; }

		/// <summary>
		/// Returns the implied volatility of the option depending on current market activity. 
		/// Implied volatility is the key input factor in the pricing of an option.
		/// If implied volatility increases, the premiums of options on that underlying instrument go up,
    /// Each expiring month has its own implied volatility.
    /// </summary>
		public double ImpliedVolatility { get; private set; }

    /// <summary>
    /// This is the rate of change of the theoretical option value 
    /// with respect to changes in implied volatility. Vega has significance for options only.
    /// </summary>
    public double Vega { get; private set; }

    /// <summary>
    /// This is the rate of change of the theoretical option value with respect to time.
    /// Theta has significance for both futures and options contracts.
    /// Theta for short expires fast, while longer options have less time decay.
    /// Theta for long options is highest for At-The-Money strike.
    /// </summary>
    public double Theta { get; private set; }

    /// <summary>
    /// This is the sensitivity of a delta with respect to price. 
    /// Gamma has significance for options only.
    /// Gamma typically get higher for shorter life spans.
    /// </summary>
    public double Gamma { get; private set; }

    /// <summary>
    /// This is the theoretic rate of change in the options value with respect to the underlying value.
    /// Delta has significance for both futures and options contracts.
    /// </summary>
    public double Delta { get; private set; }

    /// <summary>
    /// This is the rate of change of the theoretical option value 
    /// with respect to the interest rate. Rho has significance for options only.
    /// </summary>
    public double Rho { get; private set; }

    /// <summary>
    /// Theoretical value of the option.
    /// </summary>
    public double TheoreticalPrice { get; private set; }

    /// <summary>
    /// QuoteField mask for predefined fields
    /// </summary>
    public TORLAFEN.Data.PriceFields Fields { get; private set; }

    internal double MidPrice
    {
      get
      {
        var hasAsk = ((Fields & TORLAFEN.Data.PriceFields.Ask) == TORLAFEN.Data.PriceFields.Ask);
        var hasBid = ((Fields & TORLAFEN.Data.PriceFields.Bid) == TORLAFEN.Data.PriceFields.Bid);
        // The mid price falls back to one side when only one side is flagged, and to last when
        // neither is. Example: ask 10.5 and bid 10.0 give 10.25.
        if (hasAsk & hasBid)
          return (AskPrice + BidPrice) / 2;
        if (hasAsk)
          return AskPrice;
        else if (hasBid)
          return BidPrice;
        return LastPrice;
      }
    }

    private double ApplyDelta(double originalPrice, float delta)
    {
        // A zero price means no price and is returned unshifted.
        if (Tools.EqualDouble(originalPrice, 0))
            return originalPrice;
        return originalPrice + delta;
    }

    internal void Update(TORLAFEN.Data.Quote price, float delta = 0)
    {
      if (price.LastPrice.HasValue)
      {
        // Incoming values are offset by delta here without a zero check, unlike ApplyDelta in the
        // copy constructor.
        LastPrice = price.LastPrice.Value + delta;
        Fields |= TORLAFEN.Data.PriceFields.Last;
      }

      if (price.LastVol.HasValue)
      {
        LastVol = price.LastVol.Value;
        Fields |= TORLAFEN.Data.PriceFields.LastVol;
      }

      if (price.CumLastVol.HasValue)
      {
        CumLastVol = price.CumLastVol.Value;
        Fields |= TORLAFEN.Data.PriceFields.CumLastTradeVolume;
      }

      if (price.AskPrice.HasValue)
      {
        AskPrice = price.AskPrice.Value + delta;
        Fields |= TORLAFEN.Data.PriceFields.Ask;
      }
      else if ((price.Cleared & TORLAFEN.Data.PriceFields.Ask) == TORLAFEN.Data.PriceFields.Ask)
      {
        AskPrice = 0;
        // The flag is tested before XOR so that the toggle can only turn it off.
        if ((Fields & TORLAFEN.Data.PriceFields.Ask) == TORLAFEN.Data.PriceFields.Ask) Fields ^= TORLAFEN.Data.PriceFields.Ask;
      }

      if (price.AskVol.HasValue)
      {
        AskVol = price.AskVol.Value;
        Fields |= TORLAFEN.Data.PriceFields.AskVol;
      }
      else if ((price.Cleared & TORLAFEN.Data.PriceFields.AskVol) == TORLAFEN.Data.PriceFields.AskVol)
      {
        AskVol = 0;
        if ((Fields & TORLAFEN.Data.PriceFields.AskVol) == TORLAFEN.Data.PriceFields.AskVol) Fields ^= TORLAFEN.Data.PriceFields.AskVol;
      }

      if (price.BidPrice.HasValue)
      {
        BidPrice = price.BidPrice.Value + delta;
        Fields |= TORLAFEN.Data.PriceFields.Bid;
      }
      else if ((price.Cleared & TORLAFEN.Data.PriceFields.Bid) == TORLAFEN.Data.PriceFields.Bid)
      {
        BidPrice = 0;
        if ((Fields & TORLAFEN.Data.PriceFields.Bid) == TORLAFEN.Data.PriceFields.Bid) Fields ^= TORLAFEN.Data.PriceFields.Bid;
      }

      if (price.BidVol.HasValue)
      {
        BidVol = price.BidVol.Value;
        Fields |= TORLAFEN.Data.PriceFields.BidVol;
      }
      else if ((price.Cleared & TORLAFEN.Data.PriceFields.BidVol) == TORLAFEN.Data.PriceFields.BidVol)
      {
        BidVol = 0;
        if ((Fields & TORLAFEN.Data.PriceFields.BidVol) == TORLAFEN.Data.PriceFields.BidVol) Fields ^= TORLAFEN.Data.PriceFields.BidVol;
      }

      if (price.TotalVol.HasValue)
      {
        TotalVol = price.TotalVol.Value;
        Fields |= TORLAFEN.Data.PriceFields.TotalVol;
      }

      if (price.LastDateTime.HasValue)
      {
        LastDateTime = price.LastDateTime.Value;
        Fields |= TORLAFEN.Data.PriceFields.Time;
      }

      if (price.OpenPrice.HasValue)
      {
        OpenPrice = price.OpenPrice.Value + delta;
        Fields |= TORLAFEN.Data.PriceFields.Open;
      }

      if (price.HighPrice.HasValue)
      {
        HighPrice = price.HighPrice.Value + delta;
        Fields |= TORLAFEN.Data.PriceFields.High;
      }

      if (price.LowPrice.HasValue)
      {
        LowPrice = price.LowPrice.Value + delta;
        Fields |= TORLAFEN.Data.PriceFields.Low;
      }

      if (price.Change.HasValue)
      {
        Change = price.Change.Value;
        Fields |= TORLAFEN.Data.PriceFields.Change;
      }

      if (price.ChangePercent.HasValue)
      {
        ChangePercent = price.ChangePercent.Value;
        Fields |= TORLAFEN.Data.PriceFields.ChangePercent;
      }

      if (price.OpenInterest.HasValue)
      {
        OpenInterest = price.OpenInterest.Value;
        Fields |= TORLAFEN.Data.PriceFields.OpenInterest;
      }

      if (price.Settlement.HasValue)
      {
        Settlement = price.Settlement.Value;
        // A missing timestamp becomes DateTime.MinValue, which the check below treats as unknown.
        SettlementDateTime = price.SettlementTimestamp ?? DateTime.MinValue;
        Fields |= TORLAFEN.Data.PriceFields.Settlement;
      }

      if (price.PendingSettlement.HasValue)
      {
        PendingSettlement = price.PendingSettlement.Value;
        PendingSettlementDateTime = price.PendingSettlementTimestamp ?? DateTime.MinValue;
        Fields |= TORLAFEN.Data.PriceFields.PendingSettlement;
      }

      if ((Fields & TORLAFEN.Data.PriceFields.Settlement) == TORLAFEN.Data.PriceFields.Settlement &&
          (Fields & TORLAFEN.Data.PriceFields.PendingSettlement) == TORLAFEN.Data.PriceFields.PendingSettlement)
      {
        // A pending settlement no newer than a known final settlement is stale, so its flag is
        // dropped while its value is kept.
        if (PendingSettlementDateTime <= SettlementDateTime && SettlementDateTime != DateTime.MinValue)
        {
          Fields &= ~TORLAFEN.Data.PriceFields.PendingSettlement;
        }
      }

      // The OldPrice flag mirrors each update and is not accumulated.
      if (price.OldPrice)
        Fields |= TORLAFEN.Data.PriceFields.OldPrice;
      else
        Fields &= ~TORLAFEN.Data.PriceFields.OldPrice;

      Hidden = price.Hidden;

      // This runs before the greeks, so a PnL-only price keeps no quote flags but can still flag
      // greeks set in this update.
      if (PnLOnly)
        Fields = 0;

      if (price.Rho.HasValue)
      {
        Rho = price.Rho.Value;
        Fields |= TORLAFEN.Data.PriceFields.Rho;
      }
      else if ((price.Cleared & TORLAFEN.Data.PriceFields.Rho) == TORLAFEN.Data.PriceFields.Rho)
      {
        Rho = 0;
        if ((Fields & TORLAFEN.Data.PriceFields.Rho) == TORLAFEN.Data.PriceFields.Rho) Fields ^= TORLAFEN.Data.PriceFields.Rho;
      }

      if (price.Vega.HasValue)
      {
        Vega = price.Vega.Value;
        Fields |= TORLAFEN.Data.PriceFields.Vega;
      }
      else if ((price.Cleared & TORLAFEN.Data.PriceFields.Vega) == TORLAFEN.Data.PriceFields.Vega)
      {
        Vega = 0;
        if ((Fields & TORLAFEN.Data.PriceFields.Vega) == TORLAFEN.Data.PriceFields.Vega) Fields ^= TORLAFEN.Data.PriceFields.Vega;
      }

      if (price.Theta.HasValue)
      {
        Theta = price.Theta.Value;
        Fields |= TORLAFEN.Data.PriceFields.Theta;
      }
      else if ((price.Cleared & TORLAFEN.Data.PriceFields.Theta) == TORLAFEN.Data.PriceFields.Theta)
      {
        Theta = 0;
        if ((Fields & TORLAFEN.Data.PriceFields.Theta) == TORLAFEN.Data.PriceFields.Theta) Fields ^= TORLAFEN.Data.PriceFields.Theta;
      }

      if (price.Gamma.HasValue)
      {
        Gamma = price.Gamma.Value;
        Fields |= TORLAFEN.Data.PriceFields.Gamma;
      }
      else if ((price.Cleared & TORLAFEN.Data.PriceFields.Gamma) == TORLAFEN.Data.PriceFields.Gamma)
      {
        Gamma = 0;
        if ((Fields & TORLAFEN.Data.PriceFields.Gamma) == TORLAFEN.Data.PriceFields.Gamma) Fields ^= TORLAFEN.Data.PriceFields.Gamma;
      }

      if (price.Delta.HasValue)
      {
        Delta = price.Delta.Value;
        Fields |= TORLAFEN.Data.PriceFields.Delta;
      }
      else if ((price.Cleared & TORLAFEN.Data.PriceFields.Delta) == TORLAFEN.Data.PriceFields.Delta)
      {
        Delta = 0;
        if ((Fields & TORLAFEN.Data.PriceFields.Delta) == TORLAFEN.Data.PriceFields.Delta) Fields ^= TORLAFEN.Data.PriceFields.Delta;
      }

      // Implied volatility and theoretical price follow the same set, clear or keep rule as the
      // quote fields.
      if (price.ImpliedVolatility.HasValue)
      {
        ImpliedVolatility = price.ImpliedVolatility.Value;
        Fields |= TORLAFEN.Data.PriceFields.ImpliedVolatility;
      }
      else if ((price.Cleared & TORLAFEN.Data.PriceFields.ImpliedVolatility) == TORLAFEN.Data.PriceFields.ImpliedVolatility)
      {
        ImpliedVolatility = 0;
        if ((Fields & TORLAFEN.Data.PriceFields.ImpliedVolatility) == TORLAFEN.Data.PriceFields.ImpliedVolatility) Fields ^= TORLAFEN.Data.PriceFields.ImpliedVolatility;
      }

      if (price.TheoreticalPrice.HasValue)
      {
        TheoreticalPrice = price.TheoreticalPrice.Value;
        Fields |= TORLAFEN.Data.PriceFields.TheoreticalPrice;
      }
      else if ((price.Cleared & TORLAFEN.Data.PriceFields.TheoreticalPrice) == TORLAFEN.Data.PriceFields.TheoreticalPrice)
      {
        TheoreticalPrice = 0;
        if ((Fields & TORLAFEN.Data.PriceFields.TheoreticalPrice) == TORLAFEN.Data.PriceFields.TheoreticalPrice) Fields ^= TORLAFEN.Data.PriceFields.TheoreticalPrice;
      }
    }

    /// <summary>
    /// Set all fields of the Price object to 0 to indicate it is created for PnL purposes only.
    /// </summary>
    internal void SetAsPnLOnly()
    {
      PnLOnly = true;
      // The values are kept. Only the flags are cleared, so HasAllFields fails for every non-empty
      // request.
      Fields = 0;
    }

    /// <summary>
    /// Checks if Price has all needed fields
    /// </summary>
    /// <param name="fields">Fields to check</param>
    /// <returns>True or false</returns>
    internal bool HasAllFields(params TORLAFEN.Data.PriceFields[] fields)
    {
      // Requested fields are combined into one mask. With no arguments the mask is empty and the
      // result is true.
      var bitmask = default(TORLAFEN.Data.PriceFields);
      foreach (var f in fields)
        bitmask |= f;

      return (Fields & bitmask) == bitmask;
    }
  }
}
