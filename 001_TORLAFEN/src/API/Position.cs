using System;
using System.Collections.Generic;
using System.Linq;
using TORLAFEN.API.Objects;
using TORLAFEN.API.Bases;
using DALLANIX.FuturesPairer;
using TORLAFEN.Data;

namespace TORLAFEN.API
{
  /// <summary>
  /// Position includes data about open and close positions as well as estimated profit and loss.
  /// </summary>
  public class Position : IDObject<Contract>, IPosition
  {
    #region Internal properties

    /// <summary>
    /// Two electronic price time tolerance(in minutes).
    /// </summary>
    private const int ElectronicPriceTimePreference = 1;

    internal long Revision { get; set; } = long.MinValue;

    internal List<Data.Pairer.Transaction> OpenTrades;

    #endregion
    #region Constructors

    /// <summary>
    /// internal constructor
    /// </summary>
    internal Position(Account account, Contract newContract, bool isDetailed)
      : base(newContract.PositionContract)
    {
      _account = account;
      _detailed = isDetailed;
      _closingPrice = ClosingPrice.ForPosition(this);
    }

    #endregion
    #region Internal methods

    /// <summary>
    /// Warning: This calculation is valid only when the volume doesn't change.
    /// </summary>
    internal void PreCalculateAverage(bool recalcRealized)
    {
      // Only account-level (non-detailed) positions cache values here. Detailed positions compute
      // theirs on demand in _GetCurrencyGain and _GetCommissions.
      if (!Detailed)
      {
        Position openPos;

        if (recalcRealized)
        {
          _preCalcCurrencyNetGain = 0;
          _preCalcRealizedCommissions = 0;

          // Realized figures are summed only from detailed positions that are flat, because only a
          // closed detailed position reports non-zero net gain and realized commissions.
          var detailedPositions = Account.DetailedPositions[Contract];
          if (detailedPositions != null)
          {
            foreach (var pos in detailedPositions)
            {
              if (pos.Net.Volume != 0)
                continue;

              _preCalcCurrencyNetGain += pos.CurrencyNetGain;
              _preCalcRealizedCommissions += pos.RealizedCommissions;
            }
          }
        }

        _preCalcOpenCommissions = 0;
        openPos = Account.DetailedPositions.GetOpenPosition(Contract);
        if (openPos != null)
          _preCalcOpenCommissions = openPos.OpenCommissions;

        double initialMargin = 0;
        double maintenanceMargin = 0;

        // Margins are looked up only for a non-zero volume. A flat position keeps both margins at
        // 0.
        if (Net.Volume != 0)
        {
          initialMargin = Contract.GetInitialMargin(Account, Net.Volume, Net.Price);
          maintenanceMargin = Contract.GetMaintenanceMargin(Account, Net.Volume, Net.Price);
        }

        // Long options carry no margin, while short options and all other contracts do.
        if (!Contract.IsOption || Net.Volume < 0)
        {
          if (Contract.BaseContract.ContractKind == ContractKind.YieldDerivative)
          {
            // valid for Future Spread Pair
            _preCalcMaintenanceMargin = _preCalcInitialMargin = Math.Abs(Net.Volume) * initialMargin;
          }
          else
          {
            _preCalcMaintenanceMargin = Math.Abs(Net.Volume) * maintenanceMargin;
            _preCalcInitialMargin = Math.Abs(Net.Volume) * initialMargin;
          }
        }
        else
        {
          _preCalcInitialMargin = 0;
          _preCalcMaintenanceMargin = 0;
        }
      }

      // This runs even for detailed positions, so the account always knows its P&L totals are
      // stale after any change.
      Account.NeedToRecalcPL = true;
    }

    /// <summary>
    /// Set position volume and calc average
    /// </summary>
    internal void SetNetPosition(Data.Position position)
    {
      Net.Set(position);
      PreCalculateAverage(false);
    }

    /// <summary>
    /// Add Fill to detailed Position
    /// </summary>
    /// <returns>Part of fills that didn't fit into position</returns>
    internal PositionFillList AddDetailedFill(PositionFill newFill)
    {
      PositionFillList results = new PositionFillList();

      // A fill on the same side as the net position, or any fill into an empty position, is simply
      // added. An opposite-side fill instead closes old fills in list order until its quantity is
      // used up.
      if (_long.Volume + _short.Volume == 0 || Math.Sign(_net.Volume) == Math.Sign(newFill.Quantity))
        AddFill(newFill, true);
      else
      {
        PositionFillList oldFills = Fills;
        PositionFillList newFills = new PositionFillList();
        int qtySum = 0;
        bool isOld = false;
        foreach (PositionFill oldFill in oldFills)
        {
          if (isOld)
            results.Add(oldFill);
          else
          {
            // An old fill that fits wholly inside the remaining closing quantity is kept. isOld
            // becomes true once the closing quantity is matched exactly, so every later fill is
            // handed back to the caller.
            if (oldFill.AbsQuantity <= newFill.AbsQuantity - qtySum)
            {
              isOld = oldFill.AbsQuantity == newFill.AbsQuantity - qtySum;
              newFills.Add(oldFill);
              qtySum += oldFill.AbsQuantity;
            }
            else
            {
              // An old fill larger than what is left to close is split. The head stays in this
              // position and the tail is returned. Example: old fill 5, closing fill 3 with
              // nothing matched yet: a head of 3 stays and a tail of 2 is returned.
              PositionFill tail = oldFill.Split(newFill.AbsQuantity - qtySum);
              newFills.Add(oldFill);
              results.Add(tail);
              qtySum = newFill.AbsQuantity;
              isOld = true;
            }
          }
        }

        // The closing fill was larger than all old fills together, so its excess is split off and
        // returned to be placed elsewhere.
        if (qtySum < newFill.AbsQuantity)
          results.Add(newFill.Split(qtySum));
        newFills.Add(newFill);

        // The position is rebuilt from scratch so that long, short, net and commissions reflect
        // only the kept fills.
        RecalcPosition(newFills);
      }

      return results;
    }

    /// <summary>
    /// Add a list of fills(or a single fill)
    /// </summary>
    internal void AddFills(PositionFillList newFills)
    {
      RecalcPosition(newFills);
    }

    /// <summary>
    /// Recalculate postion using list of fills
    /// </summary>
    /// <param name="fills">List of fills</param>
    private void RecalcPosition(PositionFillList fills)
    {
      // ClearFills resets net and commissions only for detailed positions. An account-level
      // position keeps the net set through SetNetPosition.
      ClearFills();
      foreach (var fill in fills)
        AddFill(fill, true);
    }

    /// <summary>
    /// ClearFills
    /// </summary>
    internal void ClearFills()
    {
      Fills.Clear();
      _long.Clear();
      _short.Clear();
      
      if (Detailed)
      {
        _net.Clear();
        _commissions = 0;
      }
    }

    /// <summary>
    /// internal use only
    /// </summary>
    internal void AddFill(PositionFill fill, bool recalculateAveragePosition)
    {
      int qty;
      if (fill.SourceFill != null)
      {
        // The first fill fixes the contract type. A later fill from the other venue turns it into
        // Both, and it never reverts.
        var contractType = fill.SourceFill.Order.Contract.Pit ? PositionContractType.Pit : PositionContractType.Electronic;
        if (_contractType == PositionContractType.None)
          _contractType = contractType;
        else if (_contractType != contractType)
          _contractType = PositionContractType.Both;
      }

      // Reset so that _GetOpeningContractType looks the opening type up again on its next read.
      _openingContractType = PositionContractType.NotAssigned;

      qty = fill.Quantity;
      if (qty > 0)
      {
        // This is a volume-weighted average. Example: long 2 at 100 plus a fill of 3 at 105 gives
        // 5 at (200 + 315) / 5 = 103.
        _long.Set(_long.Volume + qty,
                  (_long.Volume * _long.Price + qty * fill.Price) / (_long.Volume + qty));
      }
      else
      {
        qty = -qty;
        _short.Set(_short.Volume + qty,
                  (_short.Volume * _short.Price + qty * fill.Price) / (_short.Volume + qty));
      }

      if (Detailed)
      {
        if (fill.SourceFill != null)
          _commissions += fill.SourceFill.CommissionInBaseCurrency * fill.AbsQuantity /
                         fill.SourceFill.Quantity;
        // Net price is stored as long price plus short price. _GetCurrencyGain and GetWorstPrice
        // use Net.Price directly, so this sum is what they see.
        _net.Set(_long.Volume - _short.Volume, _long.Price + _short.Price);
      }

      _fills.Add(fill);

      if (Detailed)
      {
        // In a detailed position every fill is repriced to its side's average, so split fills all
        // carry the averaged price.
        foreach (PositionFill f in _fills)
          f.Price = f.Quantity > 0 ? _long.Price : _short.Price;
      }

      if (fill.SourceFill != null) //revised positions have no sourcefills
        _date = fill.SourceFill.Timestamp;

      if (recalculateAveragePosition)
        PreCalculateAverage(true);
    }

    /// <summary>
    /// Check if potential is better or worse than target. Use volume to detect direction
    /// </summary>
    /// <param name="target">Target value to compare</param>
    /// <param name="potential">Potential value</param>
    /// <returns>True if worse, false if better or potential is zero</returns>
    private bool IsWorst(double target, double potential)
    {
      // A zero potential means no price, so it is never treated as worse.
      if (Tools.EqualDouble(potential, 0, 1e-9)) // potential == 0
        return false;

      // For a short position a higher price is worse, and for a long position a lower one is.
      if (Net.Volume < 0)
        return potential > target;
      else
        return potential < target;
    }
    /// <summary>Current contract worst price</summary>
    private double GetWorstPrice(Price p, bool forPnL = false)
    {
      double val = 0;
      // A PnL-only price is ignored unless the caller asks for a P&L price.
      if (p != null && (forPnL || !p.PnLOnly))
      {
        // Inside the session the order is the opposing quote (ask for short, bid for long), then
        // last if it is worse or the quote is missing, then pending settlement if the chosen price
        // is older than it. Outside the session, settlement is preferred.
        if (Contract.IsInsideSession(DateTime.Now))
        {
          // Start from worst
          DateTime dt = DateTime.MaxValue;
          // Start from ask/bid
          val = Net.Volume < 0 ? p.AskPrice : p.BidPrice;
          if (Tools.EqualDouble(val, 0, 1e-9) || IsWorst(val, p.LastPrice))
          {
            val = p.LastPrice;
            dt = p.LastDateTime;
          }
          if (Tools.EqualDouble(val, 0, 1e-9) || dt < p.PendingSettlementDateTime)
            val = p.PendingSettlement;
        }
        else
        {
          // start with Settlement
          if (!Tools.EqualDouble(p.PendingSettlement, 0, 1e-9))
            val = p.PendingSettlement;
          else if (!Tools.EqualDouble(p.LastPrice, 0, 1e-9))
            val = p.LastPrice;
          else
            val = 0;
        }
      }
      // With no usable market price, the position's own net price is used, which makes open P&L
      // zero.
      if (Tools.EqualDouble(val, 0, 1e-9))
        // easy finish
        return Net.Volume == 0 ? 0 : Net.Price;
      else
      {
        // round by market tick size
        var sizeRounded = Contract.GetPreciseTickSize(val);
        // Example: with a tick of 0.25, 100.3 rounds to 100.25.
        return Math.Round(val / sizeRounded) * sizeRounded;
      }
    }

    /// <summary>
    /// Get profit/loss for open/closed position 
    /// </summary>
    /// <param name="open">Open or closed position profit/loss</param>
    /// <returns></returns>
    private double _GetCurrencyGain(bool open, PriceMode priceMode)
    {
      bool settleMode = priceMode == PriceMode.Settle;

      if (open)
      {
        // Options have no settle-mode open P&L, and neither do forex or equity assets.
        if (Contract.IsOption && settleMode)
          return 0;

        double marketPrice;
        if (Contract.IsForex || Contract.IsEquityAsset || Contract.IsOption)
        {
          if (settleMode)
            return 0;

          var price = Contract.InternalCurrentPrice;
          if (price == null)//it can be null
            return 0;

          marketPrice = _closingPrice.Value;
        }
        else
        {
          // In Last mode outside the session, the same worst-price logic as Worst mode is used.
          if (priceMode == PriceMode.Worst ||
              (priceMode == PriceMode.Last && !Contract.IsInsideSession(DateTime.Now)))
            marketPrice = PnLMarketPrice;
          else
          {
              var price = settleMode ? _GetLastPriceForSettle() : _GetLastPrice();
              if (price == null)//it can be null
                  return 0;

              // A zero last price falls back to settlement.
              marketPrice = settleMode || Math.Abs(price.LastPrice) < float.Epsilon ? price.Settlement : price.LastPrice;
          }

          if (settleMode)
            marketPrice = Math.Round(marketPrice, 7);
          else
            marketPrice = Math.Round(marketPrice / Contract.TickSize) * Contract.TickSize;
        }

        // A missing market price yields zero open P&L instead of a loss of the whole cost.
        if (Math.Abs(marketPrice) < float.Epsilon && !settleMode)
          return 0;


        // Example: size 50, market 102, net price 100, volume -3 gives 50 * 2 * -3 = -300.
        return ContractSize * (marketPrice - Net.Price) * Net.Volume;
      }

      if (Detailed)
      {
        // A detailed position reports realized gain only once flat. Long.Volume then equals
        // Short.Volume. Example: size 10, long 4 at 100, short 4 at 103 gives 120.
        return Net.Volume != 0 ? 0 : ContractSize * (Short.Price - Long.Price) * Long.Volume;
      }

      return _preCalcCurrencyNetGain;
    }

    /// <summary>
    /// Get commissions for open/closed position 
    /// </summary>
    /// <param name="open">Open or closed position commission</param>
    /// <returns></returns>
    private double _GetCommissions(bool open)
    {
      if (Detailed)
      {
        // Detailed commissions count as open while volume remains and as realized once the
        // position is flat, never both.
        if (open && Net.Volume == 0 || !open && Net.Volume != 0)
          return 0;
        return _commissions;
      }

      return open ? _preCalcOpenCommissions : _preCalcRealizedCommissions;
    }

    private PositionContractType ContractType
    {
      get { return _GetContractType(); }
    }

    private PositionContractType OpeningContractType
    {
      get { return _GetOpeningContractType(); }
    }

    private PositionContractType _GetContractType()
    {
      return _contractType != PositionContractType.None ? _contractType : PositionContractType.Both;
    }

    private PositionContractType _GetOpeningContractType()
    {
      //accunt-level position
      if (!Detailed)
      {
        // The opening type is cached until the next fill resets it. It comes from the open
        // detailed position if there is one.
        if (_openingContractType == PositionContractType.NotAssigned)
        {
          var openPosition = Account.DetailedPositions.GetOpenPosition(Contract);
          _openingContractType = openPosition != null
                                  ? openPosition.ContractType
                                  : ContractType;
        }

        return _openingContractType;
      }

      //virtual/detailed-level position
      return ContractType;
    }

    private Price _GetLastPrice()
    {
      var contract = Contract;
      if (contract.PitContract == null || contract.PitContract.InternalCurrentPrice == null)
        return contract.InternalCurrentPrice;
      if (contract.ElectronicContract == null || contract.ElectronicContract.InternalCurrentPrice == null)
        return contract.InternalCurrentPrice;

      var electronicPrice = contract.ElectronicContract.InternalCurrentPrice;
      var pitPrice = contract.PitContract.InternalCurrentPrice;
      // When pit and electronic last times differ by more than the tolerance, the fresher quote
      // wins regardless of the opening type.
      var priceTimeDelta = (electronicPrice.LastDateTime - pitPrice.LastDateTime).Duration();
      if (priceTimeDelta.TotalMinutes > ElectronicPriceTimePreference)
      {
        //significant delay, return type of price that has latest timestamp
        return electronicPrice.LastDateTime > pitPrice.LastDateTime ? electronicPrice : pitPrice;
      }

      if (OpeningContractType == PositionContractType.Electronic)
        return electronicPrice;
      if (OpeningContractType == PositionContractType.Pit)
        return pitPrice;

      //both contract types
      if (OpeningContractType == PositionContractType.Both)
        return electronicPrice.LastDateTime.AddMinutes(ElectronicPriceTimePreference) > pitPrice.LastDateTime
                ? electronicPrice
                : pitPrice;

      return contract.InternalCurrentPrice;
    }

    private Price _GetLastPriceForSettle()
    {
      var pos = this.Contract;

      // For settlement the electronic quote is preferred, then pit, then the position contract's
      // own.
      if (this.Contract.ElectronicContract != null && this.Contract.ElectronicContract.InternalCurrentPrice != null)
          pos = this.Contract.ElectronicContract;
      else
          if (this.Contract.PitContract != null && this.Contract.PitContract.InternalCurrentPrice != null)
              pos = this.Contract.PitContract;

      return pos.InternalCurrentPrice; 
    }

    private string _GetDisplayContractSymbol()
    {
      if (ContractType == PositionContractType.Electronic && this.Contract.ElectronicContract != null)
        return this.Contract.ElectronicContract.Symbol;

      if (ContractType == PositionContractType.Pit && this.Contract.PitContract != null)
        return this.Contract.PitContract.Symbol;

      if (ContractType == PositionContractType.Both && this.Contract.ElectronicContract != null
          && this.Contract.PitContract != null)
        return this.Contract.ElectronicContract.Symbol + "(" + this.Contract.PitContract.Symbol + ")";

      return this.Contract.PositionContract.Symbol;
    }

    /// <summary>
    /// Contract used to display the position
    /// </summary>
    /// <returns></returns>
    private Contract _GetPositionContract()
    {
      if (ContractType == PositionContractType.Electronic && this.Contract.ElectronicContract != null)
        return this.Contract.ElectronicContract;

      if (ContractType == PositionContractType.Pit && this.Contract.PitContract != null)
        return this.Contract.PitContract;

      return this.Contract.PositionContract;
    }

    /// <summary>
    /// Internal call for update prices only
    /// </summary>
    internal void AdjustQty(bool isLong, int delta, double price, Fill sourceFill)
    {
      if (isLong)
      {
        var volume = _long.Volume + delta;
        // A volume that drops to zero resets the price to 0 instead of dividing by zero.
        _long.Set(volume, volume == 0 ? 0 : (_long.Volume * _long.Price + delta * price) / volume);
      }
      else
      {
        // For short, delta is negated so the short volume grows with a negative delta. The
        // commission below uses this negated value.
        delta = -delta;
        var volume = _short.Volume + delta;
        _short.Set(volume, volume == 0 ? 0 : (_short.Volume * _short.Price + delta * price) / volume);
      }

      if (Detailed)
      {
        if (sourceFill != null) //revised positions have no sourcefills
          _commissions += sourceFill.CommissionInBaseCurrency * delta / sourceFill.Quantity;
        _net.Set(_long.Volume - _short.Volume, _long.Price + _short.Price);
      }
    }

    /// <summary>
    /// Check who this Position compare Tradetime with provided Fill.
    /// </summary>
    /// <param name="fill"></param>
    /// <returns>True if this Position compare Tradetime with provided Fill.</returns>
    internal bool IsAfterCutOff(Fill fill)
    {
      var diff = fill.Timestamp.Subtract(CutOff);

      var thresholdMs = 100d;
      if (fill.Order != null && fill.Order.Contract != null && fill.Order.Contract.IsCompound)
        thresholdMs = 200d;

      // Fills within 100 ms after the cutoff (200 ms for compound contracts) are still treated as
      // before it, unless they fall on a later trade date.
      return diff.TotalMilliseconds > thresholdMs || CutOffTradeDate < fill.TradeDate;
    }

    internal DateTime CutOffTradeDate
    {
      get { return CutOff.ToLocalTime().GetBusinessDay(Contract.BaseContract.DayClose); }
    }

    #endregion
    #region Private fields

    private readonly bool _detailed;
    private readonly Account _account;
    private PositionContractType _contractType = PositionContractType.None;
    private PositionContractType _openingContractType = PositionContractType.NotAssigned; //opening contract type
    private readonly PositionFillList _fills = new PositionFillList();
    internal const double InfiniteOptionsCost = 1e+9;
    private double _commissions;
    private DateTime _date;
    private readonly ClosingPrice _closingPrice;


    internal DALLANIX.FuturesPairer.Pair Pair = null;

    #endregion
    #region Public interface

    #region Public Fields

    /// <summary>
    /// Long VolPrice
    /// </summary>
    public VolPrice Long
    {
      get { return _long; }
    }

    /// <summary>
    /// Short VolPrice
    /// </summary>
    public VolPrice Short
    {
      get { return _short; }
    }

    /// <summary>
    /// Net VolPrice
    /// </summary>
    public VolPrice Net
    {
      get { return _net; }
    }

    /// <summary>
    /// True if contract postion is closed (volume = 0)
    /// </summary>
    public bool IsFlat
    {
      get { return _net.Volume == 0; }
    }

    /// <summary>
    /// Previous day of the closed position
    /// </summary>
    public VolPrice Prev
    {
      get { return _prev; }
    }

    /// <summary>
    /// Previous day gain/loss
    /// </summary>
    public double CurrencyPrevGain
    {
      get
      {
        double val = 0;
        // Non-marginal contracts also count their previous-day value at the previous price.
        if (!Contract.IsMarginal) val += Prev.Volume * Prev.Price * ContractSize;
        if (!Contract.IsForex && !Contract.IsEquityAsset && !Contract.IsOption)
        {
          Price price = this._GetLastPriceForSettle();
          // Settlement is rounded to 7 digits, matching settle mode in _GetCurrencyGain.
          if (price != null && Math.Abs(price.Settlement) > float.Epsilon)
            val += (Math.Round(price.Settlement, 7) - Prev.Price) * ContractSize * Prev.Volume;
        }
        return val;
      }
    }
    public double PrevGain { get { return CurrencyPrevGain * CurrencyRate; } }

    /// <summary>
    /// Converts from contract currency to account base currency through both currencies' current
    /// prices.
    /// </summary>
    private double CurrencyRate { get { return Contract.Currency.CurrentPrice / Account.BaseCurrency.CurrentPrice; } }

    //Net Gain

    /// <summary>
    /// Net Gain (in value currency)
    /// </summary>
    public double CurrencyNetGain
    {
      get { return _GetCurrencyGain(false, PriceMode.Last); }
    }
    /// <summary>
    /// Net Gain (converted to account base currency)
    /// </summary>
    public double NetGain
    {
      get { return CurrencyNetGain * CurrencyRate - RealizedCommissions; }
    }

    // Open Trade Equity

    /// <summary>
    /// Open Trade Equity (in value currency)
    /// </summary>
    public double CurrencyOTE
    {
      get { return _GetCurrencyGain(true, PriceMode.Last); }
    }
    /// <summary>
    /// Open Trade Equity (converted to account base currency)
    /// </summary>
    public double OTE
    {
      get { return CurrencyOTE * CurrencyRate - OpenCommissions; }
    }

    /// <summary>
    /// Gain/loss (in value currency): Net Gain + Open Trade Equity
    /// </summary>
    public double CurrencyGain
    {
      get { return CurrencyNetGain + CurrencyOTE; }
    }
    /// <summary>
    /// Gain/loss (converted to account base currency): Net Gain + Open Trade Equity
    /// </summary>
    public double Gain
    {
      get { return NetGain + OTE; }
    }

    /// <summary>
    /// Open settlement PnL (value currency)
    /// </summary>
    public double CurrencySettlePnL
    {
      get { return _GetCurrencyGain(true, PriceMode.Settle); }
    }
    /// <summary>
    /// Open settlement PnL (converted to base currency)
    /// </summary>
    public double SettlePnL
    {
      get { return CurrencySettlePnL * CurrencyRate; }
    }

    /// <summary>
    /// Open off-market price PnL (valut currency)
    /// </summary>
    public double CurrencyHypoPnL
    {
      get { return _GetCurrencyGain(true, PriceMode.Worst); }
    }
    /// <summary>
    /// Open off-market price PnL (converted to base currency)
    /// </summary>
    public double HypoPnL
    {
      get { return CurrencyHypoPnL * CurrencyRate; }
    }

    /// <summary>
    /// Gain/loss from commissions for closed (realized) part of the position
    /// </summary>
    public double RealizedCommissions
    {
      get { return _GetCommissions(false); }
    }

    /// <summary>
    /// Gain/loss from commissions for open part of the position
    /// </summary>
    public double OpenCommissions
    {
      get { return _GetCommissions(true); }
    }

    /// <summary>
    /// Maintenance Margin (in value currency)
    /// </summary>
    public double CurrencyMaintenanceMargin
    {
      get { return _preCalcMaintenanceMargin; }
    }
    /// <summary>
    /// Maintenance Margin (converted to account base currency)
    /// </summary>
    public double MaintenanceMargin
    {
      get { return CurrencyMaintenanceMargin * CurrencyRate; }
    }

    /// <summary>
    /// Initial Margin (in value currency)
    /// </summary>
    public double CurrencyInitialMargin
    {
      get { return _preCalcInitialMargin; }
    }
    /// <summary>
    /// Initial Margin (converted to account base currency)
    /// </summary>
    public double InitialMargin
    {
      get { return CurrencyInitialMargin * CurrencyRate; }
    }

    /// <summary>
    /// Current market value (in value currency)
    /// </summary>
    public double CurrencyMarketValue
    {
      get
      {
        // Marginal contracts report no market value or cost basis.
        if (Contract.IsMarginal || Net.Volume == 0) return 0;
        return Net.Volume * _closingPrice.Value * ContractSize;
      }
    }
    /// <summary>
    /// Current market value (converted to account base currency)
    /// </summary>
    public double MarketValue
    {
      get { return CurrencyMarketValue * CurrencyRate; }
    }

    /// <summary>
    /// Cost basis (in value currency)
    /// </summary>
    public double CurrencyCostBasis
    {
      get
      {
        if (Contract.IsMarginal) return 0;
        return Net.Volume * Net.Price * ContractSize;
      }
    }
    /// <summary>
    /// Cost basis (converted to account base currency)
    /// </summary>
    public double CostBasis
    {
      get { return CurrencyCostBasis * CurrencyRate; }
    }

    /// <summary>
    /// List of position fills
    /// </summary>
    public PositionFillList Fills
    {
      get { return _fills; }
    }

    /// <summary>
    /// Date of the last fill
    /// </summary>
    public DateTime Date
    {
      get { return _date; }
      protected internal set
      {
        _date = value;
      }
    }
    #endregion

    #region PreCalculate API
    // Calculate cached position values:
    private double _preCalcCurrencyNetGain;
    private double _preCalcInitialMargin;
    private double _preCalcMaintenanceMargin;
    private double _preCalcOpenCommissions;
    private double _preCalcRealizedCommissions;
    private readonly VolPrice _long = new VolPrice();
    private readonly VolPrice _net = new VolPrice();
    private readonly VolPrice _prev = new VolPrice();
    private readonly VolPrice _short = new VolPrice();
    #endregion

    #region Public Properties

    /// <summary>
    /// True for a detailed (fill-level) position
    /// </summary>
    public bool Detailed
    {
      get { return _detailed; }
    }

    /// <summary>
    /// Account
    /// </summary>
    public Account Account
    {
      get { return _account; }
    }

    /// <summary>
    /// Contract
    /// </summary>
    public Contract Contract
    {
      get { return ID; }
    }

    /// <summary>
    /// Size of the contract (how much price is changing for 1 tick).
    /// For Forex contract size depends on the Account type.
    /// </summary>
    public double ContractSize
    {
      get { return GetContractSize(Contract, Account); }
    }

    /// <summary>
    /// Cutoff time (default - DateTime.MinValue)
    /// </summary>
    public DateTime CutOff { get; internal set; }

    /// <summary>
    /// Gets displayed in UI contract symbol
    /// </summary>
    public string DisplayContractSymbol
    {
      get
      {
        return _GetDisplayContractSymbol();
      }
    }

    /// <summary>
    /// Gets property for UI positions display
    /// </summary>
    public Contract PositionContract
    {
      get
      {
        return _GetPositionContract();
      }
    }

    /// <summary>
    /// Gets the worst price for the current contract
    /// It uses the current ask/bid/last/pendingSettlement. see enum PriceField for more details
    /// </summary>
    public double MarketPrice
    {
      get { return GetWorstPrice(_GetLastPrice()); }
    }
    //	this is for _GetCurrencyGain only(this is a price for P&L)
    protected double PnLMarketPrice { get { return GetWorstPrice(_GetLastPrice(), true); } }
    #endregion
    #endregion

    /// <summary>
    /// Gets contract size for particular contract and account
    /// </summary>
    /// <param name="contract">Contract</param>
    /// <param name="account">Account</param>
    /// <returns>Contract size</returns>
    public static double GetContractSize(Contract contract, Account account)
    {
      if (contract.IsForex)
      {
       if (contract.ContractKind == ContractKind.Cfd)
        return 1;
       else if (contract.IsSpotMetal)
        return contract.ContractSize;

        // Forex size is divided by 10 for Fb accounts and by 100 for Swapnote accounts. CFD and
        // spot-metal contracts return earlier without the divisor.
        int accDivizor = 1;
        if (account.Type == AccountType.Fb)
          accDivizor = 10;
        else if (account.Type == AccountType.Swapnote)
          accDivizor = 100;

        return contract.ContractSize / accDivizor;
      }
      return contract.ContractSize;
    }

    public static double GetContractSize(Contract contract, AllocationBlock allocationBlock)
    {
      return contract.ContractSize;
    }

    /// <summary>
    /// Identifies either position contains orders from Electronic or Pit contracts
    /// </summary>
    internal enum PositionContractType
    {
      /// <summary>
      /// NotAssigned marks an opening type not yet computed. None marks a position with no fill
      /// from a source order yet.
      /// </summary>
      NotAssigned = 0,
      None = 1,
      Electronic = 2,
      Pit = 3,
      Both = 4
    }
  }
}
