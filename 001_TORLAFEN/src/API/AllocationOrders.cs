/*
 * Models the account rows of an allocation block: each AllocationBlockItem pairs an account with a
 * lot count. AllocationBlockItems keeps them in a keyed list and in an ordered sequence that
 * drives enumeration, indexing and moves. Public edits call the owning block's CheckReadOnly
 * first, but the internal Add and Insert do not.
 */
using System;
using System.Collections.Generic;

using TORLAFEN.API.Bases;
using TORLAFEN.Data;

namespace TORLAFEN.API
{
	#region AllocationBlockItem
	public class AllocationBlockItem :NamedObject
	{
		private readonly AllocationBlock _allocBlock;

		private readonly Account _account;
		private Int32 _lots;

		internal AllocationBlockItem(AllocationBlock allocBlock, Account account, Int32 lots) : base(account.ID, account.Name)
		{
			_account = account;
			_lots = lots;
			_allocBlock = allocBlock;
		}

		/// <summary>
		/// A nonzero ChildOrderID keys the item instead of the account ID.
		/// </summary>
		internal AllocationBlockItem(AllocationBlock allocBlock, Account account, AllocationPair data)
			: base(data.ChildOrderID != 0 ? data.ChildOrderID : account.ID, account.Name)
		{
			_account = account;
			_lots = data.Weight;
			_allocBlock = allocBlock;
		}

		public Int32 Lots
		{
			get { return _lots; }
			set
			{
				_allocBlock.CheckReadOnly();
				_lots = value;
			}
		}

		public Account Account
		{
			get { return _account; }
		}

		public Boolean Valid
		{
			get { return _lots > 0; }
		}

		/// <summary>
		/// One-based position in the ordered sequence, or -1 if the item is not in it.
		/// </summary>
		public Int32 Index
		{
			get { return _allocBlock.Items.IndexOf(this); }
		}

		internal AllocationPair Serialize()
		{
			return new AllocationPair()
							{
								AccountID = Account.ID,
								Weight = Lots
							};
		}
	}
	#endregion

	#region AllocationBlockItems
	public class AllocationBlockItems: NamedList<AllocationBlockItem>, IEnumerable<AllocationBlockItem>
	{
		private readonly AllocationBlock _allocBlock;

		internal AllocationBlockItems(AllocationBlock allocBlock)
		{
			_allocBlock = allocBlock;
		}

		/// <summary>
		/// Ordered copy kept beside the keyed base list; Remove and Clear update both.
		/// </summary>
		readonly List<AllocationBlockItem> _sequence = new List<AllocationBlockItem>();


		public new void Remove(AllocationBlockItem item)
		{
			_allocBlock.CheckReadOnly();
			_sequence.Remove(item);
			base.Remove(item.ID);
		}

		public new void Clear()
		{
			_allocBlock.CheckReadOnly();
			_sequence.Clear();
			base.Clear();
		}

		internal new void Add(AllocationBlockItem item)
		{
			base.Add(item);
			_sequence.Add(item);
		}

		internal void Insert(Int32 index, AllocationBlockItem item)
		{
			base.Add(item);
			_sequence.Insert(index, item);
		}

		/// <summary>
		/// Index is zero-based here, unlike IndexOf: moving index 2 up reinserts the item at 1,
		/// swapping it with its neighbour.
		/// </summary>
		public void Move(Int32 index, Boolean up)
		{
			_allocBlock.CheckReadOnly();
			AllocationBlockItem moveItem = _sequence[index];
			_sequence.RemoveAt(index);
			_sequence.Insert(index + (up ? -1 : 1), moveItem);
		}

		public Int32 IndexOf(AllocationBlockItem item)
		{
			var result = _sequence.IndexOf(item);
			if (result > -1) result++;
			return result;
		}


		public void Sort(IComparer<AllocationBlockItem> comparer)
		{
			_sequence.Sort(comparer);
		}

		public new IEnumerator<AllocationBlockItem> GetEnumerator()
		{
			return _sequence.GetEnumerator();
		}
	}
	#endregion
}
