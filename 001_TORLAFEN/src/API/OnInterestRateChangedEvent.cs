/*
 * Callback signature carrying a currency and its new interest rate.
 */
namespace TORLAFEN.API
{
	public delegate void OnInterestRateChangedEvent(Currency currency, InterestRate rate);
}
