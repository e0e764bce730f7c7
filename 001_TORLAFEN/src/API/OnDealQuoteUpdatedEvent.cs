/*
 * Callback signature carrying a DealQuote that has been updated.
 */
namespace TORLAFEN.API
{
	public delegate void OnDealQuoteUpdatedEvent(DealQuote dealQuote);
}
