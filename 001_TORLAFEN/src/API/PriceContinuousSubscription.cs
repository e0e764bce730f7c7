/*
 * Follows a continuous contract's prices by subscribing and unsubscribing the current month
 * through Core.DoSubscription, passing the permanent flag along. The continuous contract is kept
 * in the month's ParentPriceContinuousContract, which reads as null and ignores writes while
 * SubContract is null.
 */
using TORLAFEN.Data;

namespace TORLAFEN.API
{
  internal class PriceContinuousSubscription : ContinuousSubscription
  {

    public PriceContinuousSubscription(Core core, Contract contract) : base(core, contract, SubscriptionType.Price)
    {}

    public override Contract ParentContract
    {
      get
      {
        return SubContract != null ? SubContract.ParentPriceContinuousContract : null;
      }
      set
      {
        if (SubContract != null)
          SubContract.ParentPriceContinuousContract = value;
      }
    }

    public override void Subscribe(Contract contract, bool isPermanent)
    {
      Core.DoSubscription(true, contract, isPermanent);
    }

    public override void Unsubscribe(Contract contract, bool isPermanent)
    {
      Core.DoSubscription(false, contract, isPermanent);
    }

  }
}
