/*
 * Runs symbol lookups in two stages. Execute validates the criteria and answers what it can from
 * contracts Core already holds. It then either posts those local results at once, or records a
 * pending task and sends the serialized request. ProcessResponse matches the reply to its task by
 * request ID, stores and filters the returned contracts, and tops up from local data if Core
 * gained contracts. It then raises the callback for the request and for each merged identical one.
 * Static helpers hold the matching rules that the criteria classes also use.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TORLAFEN.Protocol;
using TORLAFEN.API.Bases;
using TORLAFEN.Protocol.ContractMessage;
using ContractKind = TORLAFEN.Data.ContractKind;
using RiskLimitsType = TORLAFEN.Data.RiskLimitsType;

namespace TORLAFEN.API
{
  internal class SymbolLookupProcessor
  {
    /// <summary>
    /// ValidateExpression starts counting at 0 for the first expression and throws on reaching 5,
    /// so at most five expressions can be chained.
    /// </summary>
    public const int MaxExpressionDepth = 5;
    private readonly Core _core;
    /// <summary>
    /// Pending server requests keyed by criteria ID, which is also the ID sent in the request.
    /// </summary>
    private readonly SafeDictionary<int, Task> _pending = new SafeDictionary<int, Task>();

    private readonly OnSymbolLookupEvent _onSymbolLookup;

    public SymbolLookupProcessor(Core core, OnSymbolLookupEvent onSymbolLookup)
    {
      _onSymbolLookup = onSymbolLookup;
      _core = core;
    }

    public void Execute(SymbolLookupCriteria criteria)
    {
      Validate(criteria);
      // Pending tasks whose criteria no longer pass validation are removed before the new request
      // is matched against them.
      CleanupPendings();

      // A bare-symbol request with the same text as a pending one is attached to that task and
      // answered with its reply; nothing new is sent.
      foreach (Task task in _pending.LockedValues)
      {
        if (IsIdentical(task.Criteria, criteria))
        {
          task.Identicals.Add(criteria);
          return;
        }
      }

      // Serialized first. Normally data is the criteria's own Data record, so the decrements
      // ExecuteLocal makes to DesiredResultCount show in data.MaxRecords. For example, asking for
      // 10 with 3 local hits sends MaxRecords 7.
      Data.SymbolLookupCriteria data = Serialize(criteria);
      var localContracts = new List<Contract>();
      int n = criteria.DesiredResultCount;
      try
      {
        ExecuteLocal(criteria, localContracts);
        // Local matches filled the count, so no request is sent; with no matches at all, no
        // callback fires.
        if (data.MaxRecords < 1)
        {
          if (localContracts.Count > 0)
          {
            _core.ThreadingPolicy.Post(() => _onSymbolLookup(criteria, new ContractList(localContracts)));
          }
        }
        else
        {
          // The contract count snapshot lets ProcessResponse tell whether Core gained contracts in
          // the meantime.
          var task = new Task(criteria, localContracts, _core.Contracts.Count);
          _pending[task.Criteria.ID] = task;
          _core.Write(new ClientRequest {Contracts = new ContractRequest {SymbolLookup = data}});
        }
      }
      finally
      {
        // Restores the caller's count, which ExecuteLocal lowered.
        criteria.DesiredResultCount = n;
      }
    }

    private void CleanupPendings()
    {
      _pending.RemoveAllIf(x =>
                                 {
                                   try
                                   {
                                     Validate(x.Criteria);
                                     return false;
                                   }
                                   catch
                                   {
                                     return true;
                                   }
                                 });
    }

    #region comparer

    /// <summary>
    /// Orders by base contract kind, then expiration month, then symbol. Each space is replaced by
    /// 'я' before the symbols are compared.
    /// </summary>
    private int smartContractSort(Contract c1, Contract c2)
    {
      int res = c1.BaseContract.ContractKind.CompareTo(c2.BaseContract.ContractKind);
      if (res != 0) return res;

      res = c1.ExpirationMonth.CompareTo(c2.ExpirationMonth);
      if (res != 0) return res;

      res = c1.Symbol.Replace(' ', 'я').CompareTo(c2.Symbol.Replace(' ', 'я'));
      return res;
    }
    #endregion

    /// <summary>
    /// Appends local matches to found and lowers criteria.DesiredResultCount by one per match, so
    /// callers must restore the count. It also switches criteria.Mode while scanning and sets it
    /// back. A direct symbol hit is tried first; for an exact base-contract-only search, the
    /// contracts of the named base contract are tried instead. Non-exact modes then scan all
    /// contracts in smartContractSort order.
    /// </summary>
    private void ExecuteLocal(SymbolLookupCriteria criteria, List<Contract> found)
    {
      // found does not change until the last line, so this excludes only contracts that were
      // already in found on entry, not the ones collected in this call.
      Predicate<Contract> additionalFilter = delegate(Contract c) { return !found.Contains(c); };
      var fastResultContracts = new List<Contract>();

      Contract contract;
      if (criteria.Mode != Data.SymbolLookupMode.ExactMatch || !criteria.ByBaseContractsOnly)
      {
        contract = _core.Contracts[criteria.SearchText];
        if (contract != null && ContractFilter(criteria, contract))
        {
          fastResultContracts.Add(contract);
          criteria.DesiredResultCount--;
        }
      }
      else if (criteria.Mode == Data.SymbolLookupMode.ExactMatch && criteria.ByBaseContractsOnly)
      {
        BaseContract baseContract = _core.BaseContracts[criteria.SearchText];
        if (baseContract != null)
        {
          foreach (Contract c in baseContract.Contracts)
          {
            if (ContractFilter(criteria, c))
            {
              fastResultContracts.Add(c);
              criteria.DesiredResultCount--;
              if (criteria.DesiredResultCount <= 0)
              {
                break;
              }
            }
          }
        }
      }

      if (criteria.Mode != Data.SymbolLookupMode.ExactMatch)
      {
        var contracts = new List<Contract>(_core.Contracts.Values);
        contracts.Sort(smartContractSort);
        Data.SymbolLookupMode originalMode = criteria.Mode;
        // The symbol-prefix pass runs for every non-exact mode except DescriptionStartsWith. With
        // Mode set to SymbolStartsWith, ContractFilter tests only symbol prefixes.
        if (criteria.DesiredResultCount > 0 && !(originalMode == Data.SymbolLookupMode.DescriptionStartsWith))
        {
          criteria.Mode = Data.SymbolLookupMode.SymbolStartsWith;
          int before = fastResultContracts.Count;
          fastResultContracts.AddRange(ContractFilter(criteria, contracts, additionalFilter, criteria.DesiredResultCount));
          // The count drops by exactly the number added; for example, 10 remaining with 4 new
          // matches leaves 6.
          criteria.DesiredResultCount -= fastResultContracts.Count - before;
        }

        if (criteria.DesiredResultCount > 0 && !(originalMode == Data.SymbolLookupMode.SymbolStartsWith))
        {
          criteria.Mode = Data.SymbolLookupMode.DescriptionStartsWith;
          int before = fastResultContracts.Count;
          fastResultContracts.AddRange(ContractFilter(criteria, contracts, additionalFilter, criteria.DesiredResultCount));
          criteria.DesiredResultCount -= fastResultContracts.Count - before;
        }

        criteria.Mode = originalMode;
        // The AnyInclusion pass adds contracts that are neither the exact symbol nor a symbol or
        // name prefix match, which the earlier passes already covered. In this mode ContractFilter
        // also accepts names containing a space followed by the text.
        if (criteria.DesiredResultCount > 0 && originalMode == Data.SymbolLookupMode.AnyInclusion)
        {
          string criteriaSearchText = criteria.SearchText.ToUpper();
          foreach (Contract c in contracts)
          {
            if (c.Symbol != criteriaSearchText && ContractFilter(criteria, c) && additionalFilter(c))
            {
              bool found1 = (c.Symbol.StartsWith(criteriaSearchText)
                             || c.Name.ToUpper().StartsWith(criteriaSearchText));
              if (!found1)
              {
                fastResultContracts.Add(c);
                if (--criteria.DesiredResultCount <= 0) break;
              }
            }
          }
        }

        // Sorting with Contract's default comparison replaces the smartContractSort order and puts
        // equal entries next to each other. The loop then removes repeats, such as a direct hit
        // found again by a prefix pass.
        fastResultContracts.Sort();
        for (int i = fastResultContracts.Count - 1; i >= 1; i--)
        {
          if (fastResultContracts[i] == fastResultContracts[i - 1]) fastResultContracts.RemoveAt(i);
        }
      }
      found.AddRange(fastResultContracts);
    }

    /// <summary>
    /// The criteria passed to the first callback is rebuilt from the request echoed in the
    /// response, not the caller's object. Merged identical requests get their own original objects.
    /// </summary>
    public void ProcessResponse(SymbolLookupResponse symbolLookupResponse)
    {
      var task = _pending.Extract(symbolLookupResponse.Request.ID);
      if (task != null)
      {
        List<Contract> foundContracts = task.Contracts;

        SymbolLookupCriteria criteria = new SymbolLookupCriteria(symbolLookupResponse.Request, _core);

        foreach (var c in _core.StoreContracts(symbolLookupResponse.BaseContracts, symbolLookupResponse.Contracts))
        {
          Contract contract = c;
          // When options are required, a contract without options is replaced by its parent. A
          // missing parent, or one already listed, is skipped.
          if (criteria.OptionsRequired)
          {
            if (!contract.HasOptions)
            {
              contract = contract.ParentContract;
            }
            if (contract == null || foundContracts.Contains(contract))
            {
              continue;
            }
          }
          if (ContractFilter(criteria, contract))
          {
            if (!foundContracts.Contains(contract)) foundContracts.Add(contract);
          }
        }

        // Only if Core gained contracts since the request and the results are still short does the
        // local search run again, for the shortfall alone.
        if (task.ContractCountSnapshot < _core.Contracts.Count && foundContracts.Count < criteria.DesiredResultCount)
        {
          int n = criteria.DesiredResultCount;
          try
          {
            criteria.DesiredResultCount -= foundContracts.Count;
            ExecuteLocal(criteria, foundContracts);
          }
          finally
          {
            criteria.DesiredResultCount = n;
          }
        }

        var list = new ContractList(foundContracts);
        _onSymbolLookup(criteria, list);

        foreach (var identical in task.Identicals)
          _onSymbolLookup(identical, list);
      }
    }

    public void Clear()
    {
      _pending.Clear();
    }

    #region helpers

    /// <summary>
    /// Applies the plain filters, then folds in the chain. And and Or combine the result with the
    /// recursive result of the right operand, and any other operator leaves the result unchanged.
    /// Evaluation nests to the right and short-circuits: A And B Or C gives A &amp;&amp; (B || C).
    /// </summary>
    public static bool ContractFilter(SimpleSymbolLookupCriteria criteria, Contract contract)
    {
      bool result = ContractFilterInternal(criteria, contract);
      if (criteria.AdditionalExpression == null ||
          criteria.AdditionalExpression.RightOperand == null)
        return result;

      switch (criteria.AdditionalExpression.Operator)
      {
        case Data.SymbolLookupOperator.And:
          return result && ContractFilter(criteria.AdditionalExpression.RightOperand, contract);
        case Data.SymbolLookupOperator.Or:
          return result || ContractFilter(criteria.AdditionalExpression.RightOperand, contract);
      }
      return result;
    }

    /// <summary>
    /// A value of -1 for type or compound means any, and CompoundType.None also means any. A put or
    /// call setting admits only EquityOption or Option kinds whose Put flag matches. The strike
    /// range applies only to ContractKind.Option and is passed the tick size. LockingType None
    /// skips the lock check.
    /// </summary>
    public static bool ContractFilterInternal(SimpleSymbolLookupCriteria criteria, Contract contract)
    {
      ContractKind contractKind = contract.BaseContract.ContractKind;
      return (criteria.ContractKinds == null || criteria.ContractKinds.Count == 0 || criteria.ContractKinds.Has(contractKind))
             && (criteria.Exchange == null || criteria.Exchange == contract.Exchange)
             && (criteria.ContractGroup == null || criteria.ContractGroup == contract.BaseContract.ContractGroup)
             && (criteria.ContractType == (Data.ContractType) (-1) || contract.Type == criteria.ContractType)
             && (criteria.CompoundType == (Data.CompoundType) (-1) || criteria.CompoundType == Data.CompoundType.None 
                || contract.CompoundType == criteria.CompoundType)
             && (criteria.ParentContract == null || contract.ParentContract == criteria.ParentContract)
             && (criteria.BaseContract == null || contract.BaseContract == criteria.BaseContract)
             && (criteria.OptionType == Data.SymbolLookupCriteriaOptionType.Any ||
                 ((contractKind == ContractKind.EquityOption || contractKind == ContractKind.Option) &&
                  contract.Put == (criteria.OptionType == Data.SymbolLookupCriteriaOptionType.Put)))
             && (contractKind != ContractKind.Option || criteria.Data.StrikeRange == null ||
                 criteria.Data.StrikeRange.In((double) contract.Strike, contract.TickSize))
             && (!criteria.OptionsRequired || contract.HasOptions)
             && (criteria.LockingType == Data.SymbolLookupCriteriaLockingType.None ||
                 (IsLocked(contract) == (criteria.LockingType == Data.SymbolLookupCriteriaLockingType.Locked)));
    }

    /// <summary>
    /// "*" skips text matching. With ByBaseContractsOnly, only contracts whose kind equals their
    /// base's kind pass, and the base symbol is compared. The prefix clauses also hold in
    /// ExactMatch mode, so text "ES" accepts symbol "ESZ" there too.
    /// </summary>
    public static bool ContractFilter(SymbolLookupCriteria criteria, Contract contract)
    {
      if (criteria.SearchText != "*")
      {
        if (criteria.ByBaseContractsOnly && !(contract.ContractKind == contract.BaseContract.ContractKind)) return false;
        string searchText = criteria.SearchText.ToUpper();
        string cSymbol = criteria.ByBaseContractsOnly ? contract.BaseContract.Symbol : contract.Symbol;
        cSymbol = cSymbol.ToUpper();
        string cSearchText = " " + searchText;
        bool found = ((criteria.Mode == Data.SymbolLookupMode.ExactMatch && cSymbol == searchText)
                      || (criteria.Mode != Data.SymbolLookupMode.DescriptionStartsWith && cSymbol.StartsWith(searchText))
                      || (criteria.Mode != Data.SymbolLookupMode.SymbolStartsWith && contract.Name.ToUpper().StartsWith(searchText))
                      || (criteria.Mode == Data.SymbolLookupMode.AnyInclusion && contract.Name.ToUpper().Contains(cSearchText))
          );
        if (!found) return false;
      }
      return ContractFilter((SimpleSymbolLookupCriteria) criteria, contract);
    }

    /// <summary>
    /// Lazily yields up to takeN matches. A takeN of 0 or less never reaches 0 after decrementing,
    /// so every match is yielded.
    /// </summary>
    public static IEnumerable<Contract> ContractFilter(SymbolLookupCriteria criteria, IEnumerable<Contract> originalList, Predicate<Contract> additionalFilter, int takeN)
    {
      foreach (var contract in originalList)
      {
        if (ContractFilter(criteria, contract) && (additionalFilter == null || additionalFilter(contract)))
        {
          yield return contract;
          if (--takeN == 0)
            break;
        }
      }
    }

    public static bool IsLocked(Contract contract)
    {
      return contract.RiskLimitsTypes.Values.Contains(RiskLimitsType.Locked);
    }

    /// <summary>
    /// Only bare-symbol criteria can match, and their text is compared ordinally, ignoring case; no
    /// other settings are compared.
    /// </summary>
    public static bool IsIdentical(SymbolLookupCriteria a, SymbolLookupCriteria b)
    {
      return a.SimpleSymbolSearch && b.SimpleSymbolSearch &&
             string.Compare(a.SearchText, b.SearchText, StringComparison.OrdinalIgnoreCase) == 0;
    }

    /// <summary>
    /// Rejects null or empty text, text longer than 255 characters, and chains that are too deep or
    /// have a missing operand.
    /// </summary>
    public static void Validate(SymbolLookupCriteria criteria)
    {
      if (string.IsNullOrEmpty(criteria.SearchText))
        throw new SymbolLookupException("Search string should not be empty in Symbol Lookup");
      if (criteria.SearchText.Length > 255) throw new SymbolLookupException("Search string is too long");

      if (criteria.AdditionalExpression != null)
      {
        int n = 0;
        ValidateExpression(criteria.AdditionalExpression, ref n);
      }
    }

    /// <summary>
    /// n is the depth of the current expression: it rises before each recursion and falls back
    /// afterwards.
    /// </summary>
    public static void ValidateExpression(SymbolLookupExpression expression, ref int n)
    {
      if (n == MaxExpressionDepth) throw new SymbolLookupException(string.Format("Expression cannot be deeper than {0} levels", MaxExpressionDepth));
      if (expression.RightOperand == null) throw new SymbolLookupException("Undefined expression");
      if (expression.RightOperand.AdditionalExpression != null)
      {
        ++n;
        ValidateExpression(expression.RightOperand.AdditionalExpression, ref n);
        --n;
      }
    }

    /// <summary>
    /// If the criteria's own Serialize throws, a copy is serialized instead, and the result is then
    /// the copy's record, not the criteria's own Data.
    /// </summary>
    public static Data.SymbolLookupCriteria Serialize(SymbolLookupCriteria criteria)
    {
      Data.SymbolLookupCriteria serialized = null;
      try
      {
        serialized = criteria.Serialize();
      }
      catch (Exception)
      {
      }
      return serialized ?? new SymbolLookupCriteria(criteria).Serialize();
    }

    #endregion

    #region Task

    /// <summary>
    /// One sent request: the caller's criteria, a list that starts with the local matches and
    /// receives the server matches, Core's contract count at send time, and the merged identical
    /// requests.
    /// </summary>
    private class Task
    {
      public readonly int ContractCountSnapshot;
      public readonly List<Contract> Contracts;
      public readonly SymbolLookupCriteria Criteria;
      public readonly List<SymbolLookupCriteria> Identicals = new List<SymbolLookupCriteria>();

      public Task(SymbolLookupCriteria criteria, List<Contract> contracts, int contractCountSnapshot)
      {
        Criteria = criteria;
        Contracts = contracts;
        ContractCountSnapshot = contractCountSnapshot;
      }
    }
    #endregion
  }
}
