/*
 * Wraps a continuous contract rule made of a base contract, a price adjustment and a splicing
 * rule. A rule built from server data keeps the splicing rule serialized in Source until Rule
 * first parses it. A rule built by user code takes a ready SplicingRule and is marked
 * user-defined. The static helpers turn a rule back into data form, with or without the serialized
 * rule text.
 */
using System;
using TORLAFEN.ContinuousContracts;
using TORLAFEN.Data;

namespace TORLAFEN.API
{
  public class ContinuousContractRule
  {
    private SplicingRule _rule;

    internal ContinuousContractRule(TORLAFEN.Data.ContinuousContractRule rule, BaseContract baseContract, bool isUserDefined)
    {
      // Only baseContract is checked. A null rule would fail on the next lines.
      if (baseContract == null) throw new ArgumentNullException("baseContract");
      this.BaseContract = baseContract;
      Adjustment = rule.Adjustment;
      Source = rule;
      IsUserDefined = isUserDefined;
    }

    public ContinuousContractRule(BaseContract baseContract, SplicingRule ruleSplicing)
      : this(baseContract, ruleSplicing, SplicingRulePriceAdjustment.NoAdjustment)
    {}

    /// <summary>
    /// Source stays null here, so Rule depends on _rule being set.
    /// </summary>
    public ContinuousContractRule(BaseContract baseContract, SplicingRule ruleSplicing, SplicingRulePriceAdjustment adjustment)
    {
      this.BaseContract = baseContract;
      Adjustment = adjustment;
      _rule = ruleSplicing;
      IsUserDefined = true;
    }

    public BaseContract BaseContract { get; private set; }
    public SplicingRulePriceAdjustment Adjustment { get; private set; }
    public bool IsUserDefined { get; private set; }

    public SplicingRule Rule
    {
      // Parses Source once and caches the result in _rule.
      get { return _rule ?? (_rule = SplicingRule.Deserialize(Source.Splicing, Source.Rule)); }
    }

    internal TORLAFEN.Data.ContinuousContractRule Source { get; private set; }
    public SplicingRuleType Splicing { get { return Rule.Splicing; } }

    internal static TORLAFEN.Data.ContinuousContractRule ToEmptyContinuousContractRule(ContinuousContractRule rule)
    {
      if (rule == null) return null;

      var crule = new TORLAFEN.Data.ContinuousContractRule();
      // The data ID is taken from the base contract, and Rule is left empty. A null input gives
      // null.
      crule.ID = rule.BaseContract.ID;
      crule.Adjustment = rule.Adjustment;
      crule.Splicing = rule.Rule.Splicing;
      crule.Rule = string.Empty;
      return crule;
    }

    internal static TORLAFEN.Data.ContinuousContractRule ToContinuousContractRule(ContinuousContractRule rule)
    {
      var crule = ToEmptyContinuousContractRule(rule);
      // Safe after the call above, because ToEmptyContinuousContractRule already returns null for
      // a null rule.
      if (rule == null) return null;
      crule.Rule = rule.Rule.Serialize();
      return crule;
    }
  }
}
