/*
 * Callback signature carrying a contract and its new price.
 */
namespace TORLAFEN.API
{
	public delegate void OnPriceChangedEvent(Contract contract, Price price);
}
