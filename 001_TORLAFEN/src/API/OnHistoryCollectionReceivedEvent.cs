/*
 * Callback signature delivering a history Bars collection for a subscription.
 */
namespace TORLAFEN.API
{
	public delegate void OnHistoryCollectionReceivedEvent(Subscription subscription, Bars bars);
}
