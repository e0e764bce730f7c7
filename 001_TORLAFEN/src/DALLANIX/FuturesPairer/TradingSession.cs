/*
 * Holds one business day's buys and sells for a position as two TransactionLists that share the
 * day's comparer. Sessions form a forward chain through NextSession, and assigning it copies open
 * transactions into the next session. Zip pairs buys against sells. ReplacePast swaps in older
 * transactions and reports both the discarded and the new pairs. DiscardNextSessionPairs unwinds
 * pairs that reach into later days along the whole chain.
 */
using System;
using System.Collections.Generic;

namespace DALLANIX.FuturesPairer
{
	internal class TradingSession
	{
		public readonly PositionKey PositionKey;
		public readonly TransactionList Bought;
		public readonly TransactionList Sold;

		public TradingSession(PositionKey positionKey, IComparer<Transaction> comparer)
		{
			this.PositionKey = positionKey;
			Bought = new TransactionList(positionKey.BusinessDay, comparer);
			Sold = new TransactionList(positionKey.BusinessDay, comparer);
		}

		public TradingSession(DateTime businessDay, IComparer<Transaction> comparer, IEnumerable<Transaction> transactions)
		{
			{
				// The account and contract come from the first transaction; only the business day
				// is taken from the argument.
				PositionKey positionKey = TORLAFEN.Tools.FirstOrNull<Transaction>(transactions).PositionKey;
				this.PositionKey = new PositionKey(positionKey.Account, positionKey.ContractID, businessDay);
			}
			// The transactions are split by IsBuy, and each list sorts its own entries with the
			// comparer.
			Bought = new TransactionList(this.PositionKey.BusinessDay, comparer, TORLAFEN.Tools.Filter<Transaction>(transactions, x => x.IsBuy));
			Sold = new TransactionList(this.PositionKey.BusinessDay, comparer, TORLAFEN.Tools.Filter<Transaction>(transactions, x => !x.IsBuy));
		}

		private TradingSession _NextSession = null;
		public TradingSession NextSession
		{
			get
			{
				return _NextSession;
			}
			set
			{
				_NextSession = value;
				if (_NextSession != null)
				{
					// Carries forward any transaction with quantity still unpaired, or with a
					// pairing whose BusinessDay is on or after the next session's day, so those
					// pairs can be rebuilt there. A fully paired transaction whose pairings all
					// fall earlier stays behind.
					Predicate<Transaction> predicate = x => (x.UnpairedQty != 0) || x.HasPairedWith(y => y.BusinessDay >= _NextSession.PositionKey.BusinessDay);
					// AddRange re-sorts the next session's lists, so the carried items take their
					// place in comparer order.
					_NextSession.Bought.AddRange(TORLAFEN.Tools.Filter<Transaction>(Bought, predicate));
					_NextSession.Sold.AddRange(TORLAFEN.Tools.Filter<Transaction>(Sold, predicate));
				}
			}
		}

		public IEnumerable<Transaction> UnpairedTransactions
		{
			get
			{
				return TORLAFEN.Tools.Concat<Transaction>(Bought.UnpairedTransactions, Sold.UnpairedTransactions);
			}
		}

		public IEnumerable<Transaction> AllTransactions
		{
			get
			{
				return TORLAFEN.Tools.Concat<Transaction>(Bought, Sold);
			}
		}

		internal IEnumerable<Pair> Zip()
		{
			// Buys are walked against sells in comparer order; see TransactionList.Zip.
			return Bought.Zip(Sold);
		}

		internal DataPatch ReplacePast(IEnumerable<Transaction> pastTransactions)
		{
			DataPatch result = new DataPatch();
			// The removal iterators run only when AddRange enumerates the combined sequence, which
			// happens before Zip below. Pairs dropped by removing older entries and by each Add
			// are gathered here, and Add's null for an already-present transaction is filtered
			// out.
			result.DiscardedPairs.AddRange(TORLAFEN.Tools.Concat<Pair>(new IEnumerable<Pair>[]
			{
				Bought.RemovePastSessionTransactions(),
				Sold.RemovePastSessionTransactions(),
				TORLAFEN.Tools.SelectMany<Transaction, Pair>(TORLAFEN.Tools.Filter<Transaction>(pastTransactions, x => x.IsBuy), x => TORLAFEN.Tools.NotNull<Pair>(Bought.Add(x))),
				TORLAFEN.Tools.SelectMany<Transaction, Pair>(TORLAFEN.Tools.Filter<Transaction>(pastTransactions, x => !x.IsBuy), x => TORLAFEN.Tools.NotNull<Pair>(Sold.Add(x)))
			}));
			// Re-pairing runs after the discards so that freed quantities can match again.
			result.NewPairs.AddRange(Zip());
			return result;
		}

		internal List<Pair> DiscardNextSessionPairs()
		{
			// This recurses down the chain, so calling it on one session also unwinds such pairs
			// in every later session.
			List<Pair> result = TORLAFEN.Tools.ToList<Pair>(TORLAFEN.Tools.Concat<Pair>(Bought.DiscardNextSessionPairs(), Sold.DiscardNextSessionPairs()));
			if (NextSession != null) result.AddRange(NextSession.DiscardNextSessionPairs());
			return result;
		}
	}
}
