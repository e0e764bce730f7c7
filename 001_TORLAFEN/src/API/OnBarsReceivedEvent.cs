/*
 * Callback signature delivering an array of bars for a subscription.
 */
namespace TORLAFEN.API
{
	public delegate void OnBarsReceivedEvent(Subscription subscription, Bar[] bars);
}
