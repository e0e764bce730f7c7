/*
 * Orders transactions for pairing so that those in the comparer's business-day session come first.
 * Ties are broken in turn by business day, price, execution time and Id.
 */
using System;
using System.Collections.Generic;

namespace DALLANIX.FuturesPairer
{
	internal class IntradayPreferedComparer : IComparer<Transaction>
	{
		internal readonly DateTime BusinessDay;

		public IntradayPreferedComparer(DateTime businessDay)
		{
			BusinessDay = businessDay;
		}

		public int Compare(Transaction x, Transaction y)
		{
			bool xInSameSession = x.IsSameSession(BusinessDay);
			bool yInSameSession = y.IsSameSession(BusinessDay);
			// Arguments are swapped so that true sorts first: x in the session and y not gives
			// false.CompareTo(true) = -1, which places x ahead.
			int result = yInSameSession.CompareTo(xInSameSession);
			if (result == 0)
			{
				// The business day is compared only when neither transaction is in the session;
				// two in-session transactions go straight to price.
				if (!xInSameSession) result = x.BusinessDay.CompareTo(y.BusinessDay);
				if (result == 0)
				{
					result = x.Price.CompareTo(y.Price);
					if (result == 0)
					{
						result = x.ExecutionDateTime.CompareTo(y.ExecutionDateTime);
						if (result == 0) result = x.Id.CompareTo(y.Id);
					}
				}
			}
			return result;
		}
	}
}
