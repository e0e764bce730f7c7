/*
 * Callback signature carrying a contract whose risk limit changed.
 */
namespace TORLAFEN.API
{
	public delegate void OnContractRiskLimitChangedEvent(Contract contract);
}
