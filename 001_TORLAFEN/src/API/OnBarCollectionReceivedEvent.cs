/*
 * Callback signature delivering a Bars collection for a data subscription.
 */
namespace TORLAFEN.API
{
	public delegate void OnBarCollectionReceivedEvent(Subscription subscription, Bars bars);
}
