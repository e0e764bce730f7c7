/*
 * Collects subscriptions in a list keyed by ID.
 */
using TORLAFEN.API.Bases;

namespace TORLAFEN.API {
    public class SubscriptionList : IDList<Subscription> { }
}
