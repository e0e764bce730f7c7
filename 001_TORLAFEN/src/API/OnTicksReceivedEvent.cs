/*
 * Callback signature delivering Ticks for a data subscription.
 */
namespace TORLAFEN.API
{
	public delegate void OnTicksReceivedEvent(Subscription subscription, Ticks ticks);
}
