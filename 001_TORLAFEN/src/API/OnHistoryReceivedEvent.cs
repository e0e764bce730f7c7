/*
 * Callback signature delivering an array of history bars for a subscription.
 */
namespace TORLAFEN.API
{
	public delegate void OnHistoryReceivedEvent(Subscription subscription, Bar[] bars);
}
