/*
 * Requests for history. A subscribe names a contract, a date range, an interval and a type; an
 * unsubscribe carries only the inherited SubscriptionID.
 */
using System;

namespace TORLAFEN.Data
{
	public abstract class HistRequest : PriceRequest
	{
		public int SubscriptionID;

		/// <summary>
		/// MemberwiseClone copies fields shallowly and keeps the runtime subclass, so the cast
		/// always succeeds.
		/// </summary>
		public HistRequest Clone()
		{
			return (HistRequest) MemberwiseClone();
		}

	}

	public class HistSubscribeRequest : HistRequest
	{
		public int ContractID;

		public DateTime StartDate;

		public DateTime EndDate;

		public int Interval;

		public SubscriptionType Type;

		public bool Pit = false;
	}

	public class HistUnsubscribeRequest : HistRequest
	{
		public HistUnsubscribeRequest() 
		{
		}

	}
}
