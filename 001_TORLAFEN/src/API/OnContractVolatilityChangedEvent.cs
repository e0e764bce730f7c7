/*
 * Callback signature carrying a contract and its new volatility data.
 */
namespace TORLAFEN.API
{
	public delegate void OnContractVolatilityChangedEvent(Contract contract, ContractVolatility volatility);
}
