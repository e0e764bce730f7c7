/*
 * Callback signature carrying a currency and its new price.
 */
namespace TORLAFEN.API
{
	public delegate void OnCurrencyPriceChangedEvent(Currency currency, Price price);
}
