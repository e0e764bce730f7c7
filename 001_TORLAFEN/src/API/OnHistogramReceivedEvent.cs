/*
 * Callback signature delivering a Histogram for a data subscription.
 */
namespace TORLAFEN.API
{
	public delegate void OnHistogramReceivedEvent(Subscription subscription, Histogram hist);
}
