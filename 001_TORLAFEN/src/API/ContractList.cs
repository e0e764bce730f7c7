/*
 * Holds contracts keyed by ID and pit flag, alongside a symbol index and a view sorted by
 * ContractSortKey. Add links a contract with any stored contract of the same ID and opposite pit
 * flag in both directions, records its symbol, and marks the sorted view stale. Values,
 * enumeration and GetByIndex rebuild that view on demand.
 */
namespace TORLAFEN.API
{
	using System;
	using System.Collections.Generic;
	using TORLAFEN.API.Bases;

	public class ContractList : IDList<Contract.ContractKey, Contract>, IEnumerable<Contract>, System.Collections.IEnumerable
	{
		private bool _sortedDirty;
		private readonly List<Contract> _sorted = new List<Contract>();

		public ContractList()
		{
		}

		internal ContractList(IEnumerable<Contract> contracts)
		{
			foreach (Contract c in contracts)
				Add(c);
		}

		internal new int Capacity
		{
			get { return base.Capacity; }
			set
			{
				base.Capacity = value;
				// Replaces the symbol index with an empty one, so symbol lookups for contracts
				// added earlier are lost; set it before adding.
				this._symbols = new Dictionary<string, Contract>(value);
			}
		}

		private Dictionary<string, Contract> _symbols = new Dictionary<string, Contract>();

		public Contract this[string symbol]
		{
			get
			{
				// An unknown symbol returns null, and a symbol added twice maps to the later
				// contract.
				if (!_symbols.ContainsKey(symbol)) return null;
				return _symbols[symbol];
			}
		}

		public IList<Contract> Values => GetSorted().AsReadOnly();

		public Contract GetContract(int contractID, bool pit)
		{
			return this[new Contract.ContractKey(contractID, pit)];
		}

		public Contract GetContract(int contractID)
		{
			// Prefers the electronic contract when both exist.
			return GetContract(contractID, false) ?? GetContract(contractID, true);
		}

		internal void Add(Contract contract)
		{
			Update(contract);
			var c = GetContract(contract.ID, !contract.Pit);
			if (c != null)
			{
				c.SetOtherContract(contract);
				contract.SetOtherContract(c);
			}
			this._symbols[contract.Symbol] = contract;
			_sortedDirty = true;
		}

		internal void Clear()
		{
			base.Clear();
			this._symbols.Clear();
			_sortedDirty = true;
		}

		private List<Contract> GetSorted()
		{
			if (_sortedDirty)
			{
				_sorted.Clear();
				_sorted.Capacity = Count;
				_sorted.AddRange(base.Values);
				_sorted.Sort(Compare);
				_sortedDirty = false;
			}
			return _sorted;
		}

		private static int Compare(Contract left, Contract right)
		{
			return left.SortKey.CompareTo(right.SortKey);
		}

		public override Contract GetByIndex(int index)
		{
			return Values[index];
		}

		IEnumerator<Contract> IEnumerable<Contract>.GetEnumerator()
		{
			return GetSorted().GetEnumerator();
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return ((IEnumerable<Contract>)this).GetEnumerator();
		}
	}
}
