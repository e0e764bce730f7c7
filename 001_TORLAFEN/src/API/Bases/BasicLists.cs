/*
 * Provides read-only list wrappers over arrays and the balance-group model used by monitoring.
 * Each value list exposes Length and an indexer over an array that internal code swaps in through
 * SetArray. A BalanceGroup combines trader and account items, renders them as a '+'-joined string,
 * and is rebuilt from such a string by looking each part up in a client's Traders and then its
 * Accounts. Parts found in neither are dropped and the group is marked incomplete.
 * BalanceGroupList joins groups with ';', and a group's Accounts property flattens its items into
 * one cached, de-duplicated account list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;
using TORLAFEN.API.Bases;

namespace TORLAFEN.API.Bases
{
	/// <summary>
	/// As a MarshalByRefObject, a caller in another application domain gets a proxy, and every call
	/// runs against the wrapped enumerator in the domain that created it.
	/// </summary>
	internal class MarshaledEnumerator<T> : MarshalByRefObject, IEnumerator<T>
	{
		readonly IEnumerator<T> _underlying;

		public MarshaledEnumerator(IEnumerator<T> underlying)
		{
			_underlying = underlying;
		}

		public T Current { get { return _underlying.Current; } }

		public void Dispose()
		{
			_underlying.Dispose();
		}

		object IEnumerator.Current { get { return _underlying.Current; } }

		public bool MoveNext()
		{
			return _underlying.MoveNext();
		}

		public void Reset()
		{
			_underlying.Reset();
		}
	}

	[Serializable]
	[ComVisible(false)]
	public class ValueList<T>
	{
		T[] _array;

		/// <summary>
		/// Before SetArray has been called the list reports a Length of 0 rather than failing.
		/// </summary>
		public int Length { get { return _array == null ? 0 : _array.Length; } }

		/// <summary>
		/// Indexing before SetArray throws NullReferenceException, because the array is still null.
		/// </summary>
		public T this[int index] { get { return _array[index]; } }
		
		/// <summary>
		/// Stores the given array reference, so later changes to that array show through this list.
		/// </summary>
		internal void SetArray(T[] newArray)
		{
			_array = newArray;
		}
	}

	[Serializable]
	[ComVisible(false)]
	public class UintList : ValueList<uint>
	{
	}

	[Serializable]
	[ComVisible(false)]
	public class FloatList : ValueList<float>
	{
	}

	[Serializable]
	[ComVisible(false)]
	public class DateTimeList : ValueList<DateTime>
	{
	}

	[Serializable]
	[ComVisible(false)]
	public class IntList
	{
		uint[] _array;

		public int Length { get { return _array == null ? 0 : _array.Length; } }

		/// <summary>
		/// Values are kept as uint and cast on read, so in an unchecked context 4294967295 comes
		/// back as -1.
		/// </summary>
		public int this[int index] { get { return (int)_array[index]; } }
		
		internal void SetArray(uint[] newArray)
		{
			_array = newArray;
		}
	}

	[Serializable]
	[ComVisible(false)]
	public class StringList
	{
		string[] _array;

		public int Length { get { return _array == null ? 0 : _array.Length; } }

		public string this[int index] { get { return _array[index]; } }
		
		internal void SetArray(string[] newArray)
		{
			_array = newArray;
		}
	}
}

namespace TORLAFEN.API.Monitoring
{
	[EditorBrowsable(EditorBrowsableState.Never)]
	public class BalanceGroup
	{
		/// <summary>
		/// Text is each item's Serialize output joined with '+', so a trader named T and an account
		/// spec A give "T+A". A group built here is always marked Complete.
		/// </summary>
		public BalanceGroup(IEnumerable<BalanceGroupItem> items)
			: this(string.Join("+", items.Convert(x => x.ToString()).ToArray()), new BalanceGroupItemList(items), true)
		{
		}

		internal BalanceGroup(string text, BalanceGroupItemList items, bool complete)
		{
			Text = text;
			Items = items;
			Complete = complete;
		}

		// User-friendly text of the balance group
		public string Text { get; private set; }
		
		// List of parts of the balance group
		public BalanceGroupItemList Items { get; private set; }
		
		// Whether all parts of balance group where resolved
		public bool Complete { get; private set; }

		public IEnumerable<Account> Accounts
		{
			// The account list is built on first read and then reused, so later changes to Items
			// are not reflected in it.
			get { return _accounts ?? (_accounts = CreateAccountList()); }
		}

		List<Account> CreateAccountList()
		{
			// A trader item contributes all of that trader's accounts, and Distinct drops an
			// account that two items both reach.
			return new List<Account>(Items.SelectMany(x => x.Accounts).Distinct());
		}

		public override string ToString()
		{
			var r = Text;
			if (!Complete) r += " (incomplete)";
			return r;
		}

		public static BalanceGroup CreateSingle(Account account)
		{
			return new BalanceGroup(BalanceGroupItem.Create(account).Single());
		}

		public static BalanceGroup CreateSingle(Trader trader)
		{
			return new BalanceGroup(BalanceGroupItem.Create(trader).Single());
		}

		internal static BalanceGroup Deserialize(TORLAFENClient client, string balanceGroup)
		{
			var complete = true;
			var items = new BalanceGroupItemList();
			// Both '+' and space separate parts, and empty entries are dropped, so "T + A" yields
			// the two parts T and A.
			var parts = balanceGroup.Split(new char[] { '+', ' ' }, StringSplitOptions.RemoveEmptyEntries);
			foreach (var part in parts)
			{
				// Trader names are tried before accounts, so a part matching both becomes a trader
				// item.
				var trader = client.Traders[part];
				if (trader != null)
				{
					items.Add(BalanceGroupItem.Create(trader));
					continue;
				}
				var account = client.Accounts[part];
				if (account != null)
				{
					items.Add(BalanceGroupItem.Create(account));
					continue;
				}
				// An unresolved part is left out of Items; with "T+X" where X matches nothing,
				// Items holds only T, Complete is false, and ToString gives "T+X (incomplete)".
				complete = false;
			}
			// Text keeps the raw input string, including any unresolved parts and spacing.
			return new BalanceGroup(balanceGroup, items, complete);
		}

		internal string Serialize()
		{
			return string.Join("+", Items.Convert(x => x.Serialize()).ToArray());
		}

		/// <summary>
		/// The comparison is order-sensitive: the same items listed in a different order are not
		/// equal. Each item is compared by its trader or account ID.
		/// </summary>
		public bool Equals(BalanceGroup another)
		{
			if (Items.Count != another.Items.Count) return false;
			for (var i = 0; i < Items.Count; ++i)
			{
				if (!Items[i].Equals(another.Items[i])) return false;
			}
			return true;
		}

		public bool Contains(Account account)
		{
			// Compares by account ID against the flattened, cached Accounts list.
			foreach (var acc in Accounts) if (acc.ID == account.ID) return true; // not using recursion because accounts are already flattenized
			return false;
		}

		List<Account> _accounts;
	}

	[EditorBrowsable(EditorBrowsableState.Never)]
	public class BalanceGroupList : BasicList<BalanceGroup>
	{
		internal string Serialize()
		{
			return string.Join(";", this.Convert(x => x.Serialize()).ToArray());
		}

		public static BalanceGroupList Deserialize(TORLAFENClient client, string balanceGroupList)
		{
			var target = new BalanceGroupList();
			// Comma, semicolon and space all separate groups, so "T+A;B" yields two groups, while
			// Serialize writes only ';'.
			var splitted = balanceGroupList.Split(new char[] { ',', ';', ' ' }, StringSplitOptions.RemoveEmptyEntries);
			foreach (var balanceGroup in splitted) target.Add(BalanceGroup.Deserialize(client, balanceGroup));
			return target;
		}

		public override string ToString()
		{
			return Serialize();
		}
	}

	[EditorBrowsable(EditorBrowsableState.Never)]
	public abstract class BalanceGroupItem
	{
		public abstract IEnumerable<Account> Accounts { get; }
		public abstract bool Equals(BalanceGroupItem another);
		internal abstract string Serialize();

		public class TraderBalance : BalanceGroupItem
		{
			public readonly Trader Trader;

			internal TraderBalance(Trader trader)
			{
				Trader = trader;
			}

			/// <summary>
			/// Returns the trader's own account collection rather than a copy taken at construction
			/// time.
			/// </summary>
			public override IEnumerable<Account> Accounts { get { return Trader.Accounts; } }

			internal override string Serialize()
			{
				// Deserialize looks this name up in client.Traders, so a trader item is written as
				// its name alone.
				return Trader.Name;
			}

			public override bool Equals(BalanceGroupItem another)
			{
				var anotherTrader = another as TraderBalance;
				// A trader item never equals an account item, even when the trader owns that
				// account.
				return anotherTrader != null && Trader.ID == anotherTrader.Trader.ID;
			}
		}

		public class AccountBalance : BalanceGroupItem
		{
			public readonly Account Account;

			internal AccountBalance(Account account)
			{
				Account = account;
			}

			public override IEnumerable<Account> Accounts
			{
				get
				{
					yield return Account;
				}
			}

			internal override string Serialize()
			{
				// Written as the account's Spec, which Deserialize looks up in client.Accounts
				// when no trader matches.
				return Account.Spec;
			}

			public override bool Equals(BalanceGroupItem another)
			{
				var anotherAccount = another as AccountBalance;
				return anotherAccount != null && Account.ID == anotherAccount.Account.ID;
			}
		}

		public static BalanceGroupItem Create(Trader trader)
		{
			return new TraderBalance(trader);
		}

		public static BalanceGroupItem Create(Account account)
		{
			return new AccountBalance(account);
		}

		public override string ToString()
		{
			return Serialize();
		}
	}

	[EditorBrowsable(EditorBrowsableState.Never)]
	public class BalanceGroupItemList : BasicList<BalanceGroupItem>
	{
		public BalanceGroupItemList(IEnumerable<BalanceGroupItem> items)
			: base(items)
		{
		}

		public BalanceGroupItemList()
		{
		}
	}
}
