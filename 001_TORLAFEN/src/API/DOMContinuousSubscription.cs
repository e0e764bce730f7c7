/*
 * Follows a continuous contract's DOM by subscribing and unsubscribing the current month's DOM
 * through Core. The continuous contract is kept in the month's ParentDOMContinuousContract, which
 * reads as null and ignores writes while SubContract is null.
 */
using TORLAFEN.Data;

namespace TORLAFEN.API
{
  internal class DOMContinuousSubscription : ContinuousSubscription
  {

    public DOMContinuousSubscription(Core core, Contract contract) : base(core, contract, SubscriptionType.DOM)
    {}

    public override Contract ParentContract
    {
      get
      {
        return SubContract != null ? SubContract.ParentDOMContinuousContract : null;
      }
      set
      {
        if (SubContract != null)
          SubContract.ParentDOMContinuousContract = value;
      }
    }

    public override void Subscribe(Contract contract, bool isPermanent)
    {
      Core.DoDOMSubscription(contract, true);
    }

    public override void Unsubscribe(Contract contract, bool isPermanent)
    {
      Core.DoDOMSubscription(contract, false);
    }

  }
}
