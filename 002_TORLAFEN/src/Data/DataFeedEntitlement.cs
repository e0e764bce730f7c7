/*
 * Stores a user's data feed entitlement for a trade month, exchange and software, and can split a
 * combined subscription into single-type entries.
 */
namespace TORLAFEN.Data
{
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using ProtoSharp.Core;

	[EditorBrowsable(EditorBrowsableState.Never)]
	public class DataFeedEntitlement: IDEntity
	{
		[Tag(10)]
		public int						UserID;
		[Tag(11)]
		public DateTime					TradeMonth;
		[Tag(12)]
		public DataFeedEntitlementSubscriptionType	SubscriptionType;
		[Tag(13)]
		public int						SoftwareID;
		[Tag(14)]
		public DataFeedEntitlementType	EntitlementType;
		[Tag(30)]
		public int						ExchangeID;

		public IEnumerable<DataFeedEntitlement> SplitByType()
		{
			// Only the exact TopOfBook and DOM combination splits, into two shallow copies with
			// DOM first. Any other value, including a single flag, yields this instance unchanged.
			if(SubscriptionType == (DataFeedEntitlementSubscriptionType.TopOfBook | DataFeedEntitlementSubscriptionType.DOM))
			{
				DataFeedEntitlement clone = MemberwiseClone() as DataFeedEntitlement;
				clone.SubscriptionType = DataFeedEntitlementSubscriptionType.DOM;
				yield return clone;

				clone = MemberwiseClone() as DataFeedEntitlement;
				clone.SubscriptionType = DataFeedEntitlementSubscriptionType.TopOfBook;
				yield return clone;
			}
			else
				yield return this;
		}
	}
}
