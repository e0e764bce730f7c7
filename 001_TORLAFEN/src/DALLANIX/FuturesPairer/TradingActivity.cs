/*
 * Builds and holds the per-business-day trading sessions of one position for the futures pairer.
 * Load groups a data load's transactions by business day and gives each session a comparer for its
 * day. It makes sure the load's own position key has a session, sorts the sessions by day, then
 * links each one to the next. The NextSession setter carries still-open transactions forward, so
 * linking in day order lets carried transactions cascade through every later session. The last
 * session therefore holds the unpaired remainder.
 */
using System;
using System.Collections.Generic;

namespace DALLANIX.FuturesPairer
{
	internal class TradingActivity : CacheItem<AccountAndContract>, AlgorithmDataUnit
	{
		private readonly List<TradingSession> _Sessions;
		private PositionKey _Key;

		public IEnumerable<TradingSession> Sessions { get { return _Sessions; } }

		internal TradingActivity(PositionKey key, IEnumerable<TradingSession> sessions)
		{
			_Key = key;
			_Sessions = new List<TradingSession>(sessions);
		}

		public TradingSession this[DateTime businessDay]
		{
			get
			{
				// Returns null when no session has this business day.
				return _Sessions.Find(x => x.PositionKey.BusinessDay == businessDay);
			}
		}

		public AccountAndContract Key { get { return _Key.AccountAndContract; } }

		internal static TradingActivity Load(DataLoad dataLoad)
		{
			// Each session gets an IntradayPreferedComparer anchored on its own business day.
			return Load(dataLoad, businessDay => new IntradayPreferedComparer(businessDay));
		}

		internal static TradingActivity LoadBasic(DataLoad dataLoad)
		{
			// All sessions share the single static BasicComparer whatever their day.
			return Load(dataLoad, businessDay => BasicComparer);
		}

		private static TradingActivity Load(DataLoad dataLoad, TORLAFEN.Func<DateTime, IComparer<Transaction>> createComparer)
		{
			var sessions = TORLAFEN.Tools.ToList<TradingSession>(
				TORLAFEN.Tools.Convert<TORLAFEN.Pair<DateTime, IList<Transaction>>, TradingSession>(
					TORLAFEN.Tools.GroupBy<DateTime, Transaction>(dataLoad.Transactions, (Transaction x) => x.BusinessDay),
					g => new TradingSession(businessDay: g.Left, comparer: createComparer(g.Left), transactions: g.Right)));
			// Adds an empty session for the load's own position key when none matches, so the list
			// always holds at least one session.
			if (!TORLAFEN.Tools.Any<TradingSession>(sessions, x => x.PositionKey.Equals(dataLoad.PositionKey))) sessions.Add(new TradingSession(positionKey: dataLoad.PositionKey, comparer: createComparer(dataLoad.PositionKey.BusinessDay)));
			sessions.Sort((x, y) => x.PositionKey.BusinessDay.CompareTo(y.PositionKey.BusinessDay));

			TradingSession prevSession = null;
			// Linking must follow the sort above: each assignment copies open items forward, and
			// the next assignment then sees them.
			foreach (TradingSession session in sessions)
			{
				if (prevSession != null) prevSession.NextSession = session;
				prevSession = session;
			}
			return new TradingActivity(dataLoad.PositionKey, sessions);
		}

		public bool IncompleteData(DateTime businessDay)
		{
			// Example with key day the 10th: asking for the 9th returns true even if that session
			// exists; asking for the 11th returns true only when no session has that day.
			return this[businessDay] == null || businessDay < _Key.BusinessDay;
		}

		public IEnumerable<Transaction> UnpairedTransactions
		{
			get
			{
				// Reads only the last session, which holds what the chained carry-forward left
				// open.
				return TORLAFEN.Tools.Last<TradingSession>(Sessions).UnpairedTransactions;
			}
		}

		private static BasicComparer BasicComparer = new BasicComparer();
	}
}
