/*
 * Keeps one side's transactions for a business day sorted by a comparer, so binary search and
 * pairing follow a fixed priority. Inserting or removing a transaction discards the pairs of every
 * transaction from that position onward, because their pairing depends on order; callers receive
 * those discarded pairs. Zip walks a buy list and a sell list in order to build pairs. The
 * remaining methods drop past-day transactions, undo pairs that reach into later days, and compare
 * lists by content.
 */
using System;
using System.Collections.Generic;

namespace DALLANIX.FuturesPairer
{
	internal class TransactionList : IEnumerable<Transaction>, IEquatable<TransactionList>
	{
		/// <summary>
		/// Sort order for List; BinarySearch gives valid results only while List stays sorted by
		/// it.
		/// </summary>
		private readonly IComparer<Transaction> Comparer;
		/// <summary>
		/// The day this list belongs to; transactions and pairs are judged past or later relative
		/// to it.
		/// </summary>
		private readonly DateTime BusinessDay;

		private readonly List<Transaction> List = new List<Transaction>();

		public TransactionList(DateTime businessDay, IComparer<Transaction> comparer)
		{
			BusinessDay = businessDay;
			Comparer = comparer;
		}

		public TransactionList(DateTime businessDay, IComparer<Transaction> comparer, IEnumerable<Transaction> transactions)
			: this(businessDay, comparer)
		{
			AddRange(transactions);
		}

		private int BinarySearch(Transaction transaction)
		{
			return List.BinarySearch(transaction, Comparer);
		}

		private List<Pair> DiscardPairs(int indx)
		{
			// Only pairs whose latest business date is on or after this day are discarded; pairs
			// ending earlier are kept. An index at or past the end discards nothing.
			if (indx < List.Count) return TORLAFEN.Tools.ToList<Pair>(TORLAFEN.Tools.SelectMany<Transaction, Pair>(TORLAFEN.Tools.Skip<Transaction>(List, indx), (Transaction transaction) => transaction.DiscardPairs(pair => BusinessDay <= pair.LatestBusinessDate)));
			else return new List<Pair>();
		}

		public List<Pair> Add(Transaction transaction)
		{
			// A negative result r means not found, with ~r as the insertion point. For example, r
			// = -3 gives index 2, so the transactions from position 2 onward lose their qualifying
			// pairs before the insert.
			int index = BinarySearch(transaction);
			if (index < 0)
			{
				index = ~index;
				List<Pair> result = DiscardPairs(index);
				List.Insert(index, transaction);
				return result;
			}
			else
			{
				// A comparer-equal entry is already present, so nothing is added and null, not an
				// empty list, is returned.
				return null;
			}
		}

		public List<Pair> Remove(Transaction transaction)
		{
			int index = BinarySearch(transaction);
			// Falls back to a linear search when binary search misses the item; null means the
			// transaction is not in the list.
			if (index < 0) index = List.IndexOf(transaction);
			if (index < 0) return null;
			else
			{
				List<Pair> result = DiscardPairs(index);
				List.RemoveAt(index);
				return result;
			}
		}

		public IEnumerable<Pair> Zip(TransactionList opposite)
		{
			// Steps through both lists: a fully paired left entry is skipped (together with the
			// right one if it is also done), a fully paired right entry is skipped alone, and
			// otherwise the two are paired. Each side advances only once its UnpairedQty reads
			// zero. For example, left 3 against right 5 leaves the right side in place if it still
			// has 2 open after PairWith.
			return EnumerableExt.Zip<Transaction, Pair>(List, opposite.List, (Transaction left, Transaction right) =>
			{
				if (left.UnpairedQty == 0) return new ZipResult<Pair> { Result = null, ShiftLeft = true, ShiftRight = right.UnpairedQty == 0 };
				else if (right.UnpairedQty == 0) return new ZipResult<Pair> { Result = null, ShiftLeft = false, ShiftRight = true };
				else
				{
					Pair result = left.PairWith(right);
					return new ZipResult<Pair> { Result = result, ShiftLeft = left.UnpairedQty == 0, ShiftRight = right.UnpairedQty == 0 };
				}
			});
		}

		public IEnumerable<Transaction> UnpairedTransactions
		{
			get
			{
				// Lazy iterator that yields the open transactions from the end of the sort order
				// backwards.
				for (int index = List.Count - 1; index >= 0; index--)
				{
					Transaction prevTransaction = List[index];
					if (prevTransaction.UnpairedQty != 0) yield return prevTransaction;
				}
			}
		}

		internal IEnumerable<Pair> RemovePastSessionTransactions()
		{
			// Walks from the tail and stops at the first entry not older than BusinessDay, so only
			// a trailing run of earlier-day transactions is removed. As an iterator, it removes
			// nothing until enumerated, and removal happens as items are pulled.
			for (int index = List.Count - 1; index >= 0; index--)
			{
				Transaction prevTransaction = List[index];
				if (prevTransaction.BusinessDay < BusinessDay)
				{
					List.RemoveAt(index);
					// Only the pairs that link an earlier day with this day are discarded from the
					// removed transaction.
					foreach (Pair pair in prevTransaction.DiscardPairs(IsCrossSessionPair))
					{
						yield return pair;
					}
				}
				else break;
			}
		}

		internal List<Pair> DiscardNextSessionPairs()
		{
			List<Pair> result = new List<Pair>();
			for (int index = List.Count - 1; index >= 0; index--)
			{
				Transaction transaction = List[index];
				// Only pairs ending strictly after this day are taken here, whereas DiscardPairs
				// also takes pairs that end on this day.
				if (transaction.HasPairedWithNextSession) result.AddRange(transaction.DiscardPairs(pair => BusinessDay < pair.LatestBusinessDate));
			}
			return result;
		}


		#region IEnumerable<Transaction> Members

		public IEnumerator<Transaction> GetEnumerator()
		{
			return List.GetEnumerator();
		}

		#endregion

		#region IEnumerable Members

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return List.GetEnumerator();
		}

		#endregion

		#region IEquatable<TransactionList> Members

		public bool Equals(TransactionList other)
		{
			// Lists are equal only with the same day and, position by position, comparer-equal
			// entries with the same side and open quantity.
			if ((BusinessDay != other.BusinessDay) || (List.Count != other.List.Count)) return false;
			else
			{
				for (int index = 0; index < List.Count; index++)
				{
					Transaction lhs = List[index];
					Transaction rhs = other.List[index];
					if ((Comparer.Compare(lhs, rhs) != 0) || (lhs.IsBuy != rhs.IsBuy) || (lhs.UnpairedQty != rhs.UnpairedQty)) return false;
				}
				return true;
			}
		}

		#endregion

		public int IndexOf(Transaction transaction)
		{
			return List.IndexOf(transaction);
		}

		internal void AddRange(IEnumerable<Transaction> fromPrevSession)
		{
			// Appends, then re-sorts the whole list to restore the order binary search needs;
			// unlike Add, this discards no pairs.
			List.AddRange(fromPrevSession);
			List.Sort(Comparer);
		}

		private bool IsCrossSessionPair(Pair pair)
		{
			// A pair crosses sessions when one leg is before this day and the other is on it.
			return (pair.SellTransaction.BusinessDay < BusinessDay && pair.BuyTransaction.BusinessDay == BusinessDay)
				|| (pair.BuyTransaction.BusinessDay < BusinessDay && pair.SellTransaction.BusinessDay == BusinessDay);
		}
	}
}
