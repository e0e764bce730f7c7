/*
 * Holds the filter settings for a symbol lookup. Value settings read and write straight through a
 * wrapped Data.SymbolLookupCriteria record. Exchange, contract group, parent contract and base
 * contract are kept as object references and become IDs only when Serialize runs.
 * AdditionalExpression chains another criteria with an operator, giving a right-leaning list of
 * conditions. The derived SymbolLookupCriteria adds search text, result count and match mode, and
 * both classes leave the actual matching to SymbolLookupProcessor.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using TORLAFEN.API.Bases;

namespace TORLAFEN.API
{
  public class SimpleSymbolLookupCriteria : IDObject
  {
    /// <summary>
    /// Shared by all instances and incremented atomically by the public constructor, so each new
    /// criteria gets its own ID; the processor keys pending requests by that ID.
    /// </summary>
    private static int _idCounter = 0;
    public readonly ContractKindList ContractKinds;
    /// <summary>
    /// Wire record behind most properties; Serialize fills in the reference-based ID fields before
    /// it is sent.
    /// </summary>
    internal readonly Data.SymbolLookupCriteria Data;
    private BaseContract _baseContract;
    private ContractGroup _contractGroup;
    private Exchange _exchange;
    private Contract _parentContract;

    public SimpleSymbolLookupCriteria() : this(System.Threading.Interlocked.Increment(ref _idCounter)) {}

    /// <summary>
    /// ContractType and CompoundType start at -1, which ContractFilterInternal treats as "any".
    /// </summary>
    internal SimpleSymbolLookupCriteria(int id) : base(id)
    {
      ContractKinds = new ContractKindList();
      AdditionalExpression = null;
      Data = new Data.SymbolLookupCriteria
               {
                 ID = ID,
                 ContractType = (Data.ContractType) (-1),
                 CompoundType = (Data.CompoundType) (-1),
                 Is2dYear = true,
               };
    }

    /// <summary>
    /// Copy constructor that keeps the source ID rather than drawing a new one. BaseContract is
    /// copied before ContractType because the BaseContract setter overwrites ContractType; the
    /// later ContractType copy then restores the source value. The chained expression's right
    /// operand is deep-copied recursively.
    /// </summary>
    internal SimpleSymbolLookupCriteria(SimpleSymbolLookupCriteria other) : this(other.ID)
    {
      BaseContract = other.BaseContract;
      ByBaseContractsOnly = other.ByBaseContractsOnly;
      CompoundType = other.CompoundType;
      ContractGroup = other.ContractGroup;
      ContractType = other.ContractType;
      Exchange = other.Exchange;
      LockingType = other.LockingType;
      OptionsRequired = other.OptionsRequired;
      OptionType = other.OptionType;
      ParentContract = other.ParentContract;
      // ContractKinds is readonly and already created by this(id), so the items are added rather
      // than the list replaced.
      if (other.ContractKinds != null) ContractKinds.AddRange(other.ContractKinds);

      if (other.AdditionalExpression != null)
        AdditionalExpression = new SymbolLookupExpression(other.AdditionalExpression.Operator,
                                                          new SimpleSymbolLookupCriteria(
                                                            other.AdditionalExpression.RightOperand));
    }


    /// <summary>
    /// Rebuilds criteria from a received record. The record is adopted as Data, not copied. Each
    /// nonzero ID is resolved through the matching Core collection, and an ID of 0 means the
    /// setting is unset.
    /// </summary>
    internal SimpleSymbolLookupCriteria(Data.SymbolLookupCriteria symbolLookup, Core core) : base(symbolLookup.ID)
    {
      ContractKinds = new ContractKindList();
      AdditionalExpression = null;
      Data = symbolLookup;
      if (Data.ExchangeID != 0) _exchange = core.Exchanges[Data.ExchangeID];
      if (Data.ContractGroupID != 0) _contractGroup = core.ContractGroups[Data.ContractGroupID];
      if (symbolLookup.ContractKinds != null) ContractKinds.AddRange(symbolLookup.ContractKinds);
      if (Data.ParentContractID != 0) _parentContract = core.Contracts.GetContract(Data.ParentContractID);
      if (Data.BaseContractID != 0) _baseContract = core.BaseContracts[Data.BaseContractID];

      // A nested expression is rebuilt only when it has an operand; this recurses through the
      // SymbolLookupExpression constructor.
      if (symbolLookup.AdditionalExpression != null && symbolLookup.AdditionalExpression.Operand != null)
      {
        AdditionalExpression = new SymbolLookupExpression(Data.AdditionalExpression, core);
      }
    }

    public Exchange Exchange
    {
      get { return _exchange; }
      set { _exchange = value; }
    }

    public ContractGroup ContractGroup
    {
      get { return _contractGroup; }
      set { _contractGroup = value; }
    }

    public Data.ContractType ContractType
    {
      get { return Data.ContractType; }
      set { Data.ContractType = value; }
    }

    public Data.CompoundType CompoundType
    {
      get { return Data.CompoundType; }
      set { Data.CompoundType = value; }
    }

    public bool ByBaseContractsOnly
    {
      get { return Data.ByBaseContractsOnly; }
      set { Data.ByBaseContractsOnly = value; }
    }

    public bool OptionsRequired
    {
      get { return Data.OptionsRequired; }
      set { Data.OptionsRequired = value; }
    }

    /// <summary>
    /// The bound lives in Data.StrikeRange, and the filter checks that range only for
    /// ContractKind.Option contracts.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public double MinStrikePrice
    {
      // With no stored range the bound reads as double.MinValue, which means unbounded.
      get { return Data.StrikeRange != null ? Data.StrikeRange.Min : double.MinValue; }
      set
      {
        // Resetting Min to double.MinValue while Max is already double.MaxValue drops the range
        // entirely, so an unbounded range is stored as null rather than as an object. A new range
        // starts open on both ends (not at 0), so setting one bound leaves the other open.
        if (Math.Abs(value - double.MinValue) < 1 && Data.StrikeRange != null &&
            Math.Abs(Data.StrikeRange.Max - double.MaxValue) < 1) Data.StrikeRange = null;
        else
          (Data.StrikeRange ?? (Data.StrikeRange = new Data.StrikeRange { Min = double.MinValue, Max = double.MaxValue })).Min = value;
      }
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public double MaxStrikePrice
    {
      get { return Data.StrikeRange != null ? Data.StrikeRange.Max : double.MaxValue; }
      set
      {
        // Mirror of MinStrikePrice: the range is dropped only when both ends are back at their
        // open extremes.
        if (Math.Abs(value - double.MaxValue) < 1 && Data.StrikeRange != null &&
            Math.Abs(Data.StrikeRange.Min - double.MinValue) < 1) Data.StrikeRange = null;
        else
          (Data.StrikeRange ?? (Data.StrikeRange = new Data.StrikeRange { Min = double.MinValue, Max = double.MaxValue })).Max = value;
      }
    }

    public Data.SymbolLookupCriteriaOptionType OptionType
    {
      get { return Data.OptionType; }
      set { Data.OptionType = value; }
    }

    public Contract ParentContract
    {
      get { return _parentContract; }
      set { _parentContract = value; }
    }

    public BaseContract BaseContract
    {
      get { return _baseContract; }
      set
      {
        _baseContract = value;
        // A non-null base contract forces ContractType to its type; setting null leaves
        // ContractType as it was.
        if (_baseContract != null) ContractType = _baseContract.Type;
      }
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public Data.SymbolLookupCriteriaLockingType LockingType
    {
      get { return Data.LockingType; }
      set { Data.LockingType = value; }
    }

    public SymbolLookupExpression AdditionalExpression { get; set; }

    /// <summary>
    /// Fills Data in place and returns that same object. When BaseContract is set, it alone defines
    /// the scope, so exchange, group, kinds, type and ByBaseContractsOnly are reset in Data.
    /// Because ContractType and ByBaseContractsOnly read through Data, those properties change on
    /// this object too. Otherwise the contract kinds are sent as a sorted copy.
    /// </summary>
    internal virtual Data.SymbolLookupCriteria Serialize()
    {
      Data.ID = ID;

      if (BaseContract != null)
      {
        // The absolute value is sent, so a negative base contract ID goes out as positive.
        Data.BaseContractID = Math.Abs(BaseContract.ID);

        Data.ExchangeID = 0;
        Data.ContractGroupID = 0;
        Data.ContractKinds = null;
        Data.ContractType = (Data.ContractType) (-1);
        Data.ByBaseContractsOnly = false;
      }
      else
      {
        Data.ExchangeID = _exchange != null ? Exchange.ID : 0;
        Data.ContractGroupID = _contractGroup != null ? _contractGroup.ID : 0;
        Data.BaseContractID = 0;
        Data.ContractKinds = new List<Data.ContractKind>(ContractKinds);
        Data.ContractKinds.Sort();
      }
      Data.ParentContractID = _parentContract != null ? _parentContract.ID : 0;

      // Upper-cases the stored search text in place, so later reads of SearchText see the
      // upper-case form.
      if (Data.SearchText != null) Data.SearchText = Data.SearchText.ToUpper();

      // A chained expression without a right operand is dropped from the wire form.
      if (AdditionalExpression != null && AdditionalExpression.RightOperand != null)
        Data.AdditionalExpression = AdditionalExpression.Serialize();
      else
        Data.AdditionalExpression = null;
      return Data;
    }

    /// <summary>
    /// Tests one contract against these filters and the chained expression, without any search
    /// text.
    /// </summary>
    public virtual bool ContractFilter(Contract contract)
    {
      return SymbolLookupProcessor.ContractFilter(this, contract);
    }
  }

  /// <summary>
  /// Adds text search on top of the plain filters; the result count is stored in Data.MaxRecords.
  /// </summary>
  public class SymbolLookupCriteria : SimpleSymbolLookupCriteria
  {
    /// <summary>
    /// True only for criteria built from a bare symbol; the processor merges pending requests only
    /// between such criteria.
    /// </summary>
    public readonly bool SimpleSymbolSearch = false;

    /// <summary>
    /// this() assigns a fresh ID and a count of 10, which is then narrowed to one exact match.
    /// </summary>
    internal SymbolLookupCriteria(string symbol) : this()
    {
      SimpleSymbolSearch = true;
      SearchText = symbol;
      Mode = TORLAFEN.Data.SymbolLookupMode.ExactMatch;
      DesiredResultCount = 1;
    }

    public SymbolLookupCriteria()
    {
      DesiredResultCount = 10;
    }

    internal SymbolLookupCriteria(Data.SymbolLookupCriteria symbolLookup, Core core) : base(symbolLookup, core)
    {
    }

    /// <summary>
    /// Copy that keeps the source ID and also copies the text-search settings.
    /// </summary>
    internal SymbolLookupCriteria(SymbolLookupCriteria other) : base(other)
    {
      DesiredResultCount = other.DesiredResultCount;
      Mode = other.Mode;
      SearchText = other.SearchText;
    }

    public string SearchText
    {
      get { return Data.SearchText; }
      set { Data.SearchText = value; }
    }

    public int DesiredResultCount
    {
      get { return Data.MaxRecords; }
      set { Data.MaxRecords = value; }
    }

    public Data.SymbolLookupMode Mode
    {
      get { return Data.Mode; }
      set { Data.Mode = value; }
    }

    internal override Data.SymbolLookupCriteria Serialize()
    {
      Data.SymbolLookupCriteria result = base.Serialize();
      // Unlike the base, this calls ToUpper without a null check, so SearchText must be non-null
      // here.
      result.SearchText = SearchText.ToUpper();
      return result;
    }

    public IEnumerable<Contract> ContractFilter(IEnumerable<Contract> originalList, Predicate<Contract> additionalFilter, int takeN)
    {
      return SymbolLookupProcessor.ContractFilter(this, originalList, additionalFilter, takeN);
    }

    /// <summary>
    /// Since this is a SymbolLookupCriteria, the call binds to the overload that checks the search
    /// text before the shared filters.
    /// </summary>
    public override bool ContractFilter(Contract contract)
    {
      return SymbolLookupProcessor.ContractFilter(this, contract);
    }
  }
}
