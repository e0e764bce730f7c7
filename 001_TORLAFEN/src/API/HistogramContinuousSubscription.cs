/*
 * Follows a continuous contract's histogram through the current month. Instead of a parent
 * contract link, which is always null here, it records this subscription as the parent on the
 * month's histogram subscription.
 */
using TORLAFEN.Data;

namespace TORLAFEN.API
{
  internal class HistogramContinuousSubscription : ContinuousSubscription
  {

    public HistogramContinuousSubscription(Core core, Contract contract) : base(core, contract, SubscriptionType.Histogram)
    { }

    public override Contract ParentContract
    {
      get { return null; } // Histogram + Continuous have no child-parent relationship
      set { }
    }

    public override void Subscribe(Contract contract, bool isPermanent)
    {
      Core.DoHistogramSubscription(contract, true);
      // The link is set only after DoHistogramSubscription, and only when the month is not itself
      // continuous and has a histogram subscription.
      if (!contract.IsContinuous && contract.HistogramSubscription != null)
        contract.HistogramSubscription.ParentHistorgramSubscription = this;
    }

    public override void Unsubscribe(Contract contract, bool isPermanent)
    {
      if (Contract.HistogramSubscription != null) // Histogram + Continuous have no child-parent relationship
        Contract.HistogramSubscription.ParentHistorgramSubscription = null;
      Core.DoHistogramSubscription(contract, false);
    }

  }
}
