/*
 * Callback signature delivering a list of received risk limit details.
 */
namespace TORLAFEN.API
{
	public delegate void OnRiskLimitDetailsReceivedEvent(RiskLimitDataList riskLimitDataList);
}
