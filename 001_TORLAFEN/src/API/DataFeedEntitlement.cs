/*
 * Wraps a data-feed entitlement record. It resolves the exchange ID through the client's exchange
 * list and reads the subscription type as bit flags.
 */
using TORLAFEN.API.Bases;
using TORLAFEN.Data;

namespace TORLAFEN.API
{
    public class DataFeedEntitlement : IDObject
    {
        private readonly TORLAFENClient _client;
        private readonly Data.DataFeedEntitlement _data;

        internal DataFeedEntitlement(TORLAFENClient client, Data.DataFeedEntitlement data)
            : base(data.ID)
        {
            _client = client;
            _data = data;
        }

        public DataFeedEntitlementType EntitlementType { get { return _data.EntitlementType; } }

        public Exchange Exchange { get { return _client.Exchanges[_data.ExchangeID]; } }

        /// <summary>
        /// An unset subscription type counts as full access. DOM is true for NOT_SET or for any
        /// value with the DOM bit set.
        /// </summary>
        public bool DOM { get { return _data.SubscriptionType == DataFeedEntitlementSubscriptionType.NOT_SET || ((_data.SubscriptionType & DataFeedEntitlementSubscriptionType.DOM) == DataFeedEntitlementSubscriptionType.DOM); } }

        /// <summary>
        /// Top of book follows from DOM access or from the BBO bit alone. For example, a BBO-only
        /// value gives TopOfBook true and DOM false.
        /// </summary>
        public bool TopOfBook { get { return (_data.SubscriptionType == DataFeedEntitlementSubscriptionType.NOT_SET || ((_data.SubscriptionType & DataFeedEntitlementSubscriptionType.DOM) == DataFeedEntitlementSubscriptionType.DOM)) || ((_data.SubscriptionType & DataFeedEntitlementSubscriptionType.BBO) == DataFeedEntitlementSubscriptionType.BBO); } }
    }

    public class DataFeedEntitlementList : BasicList<DataFeedEntitlement> { }
}
