/*
 * Callback signature carrying a request ID and a continuous contract rule.
 */
namespace TORLAFEN.API
{
	public delegate void OnContinuousContractRuleChangedEvent(int requestID, ContinuousContractRule rule);
}
