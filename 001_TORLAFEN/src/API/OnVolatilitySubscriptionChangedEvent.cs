/*
 * Callback signature carrying the subscription state and the affected contract volatilities.
 */
using System.Collections.Generic;

namespace TORLAFEN.API
{
	public delegate void OnVolatilitySubscriptionChangedEvent(bool isSubscribed, ICollection<ContractVolatility> contractsVolatility);
}
