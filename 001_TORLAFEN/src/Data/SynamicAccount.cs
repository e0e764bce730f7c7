/*
 * Account and allocation records. TraderAccount holds an account's ID, number and clearing house
 * ID, and TypedAccount copies those three from an existing account and adds an AccountType.
 * AllocationBlock names an AllocationRule and a list of AllocationPair entries, each an account
 * with a weight and a child order, for the order given by OrderID.
 */
using System.Collections.Generic;
using ProtoSharp.Core;

namespace TORLAFEN.Data
{
	public class TraderAccount : ObjectBase
	{
		public int ID;
		public string Number;
		public int ClearingHouseID;
		public TraderAccount(int id, string number, int ch)
		{
			ID = id;
			Number = number;
			ClearingHouseID = ch;
		}
	}

	public class AllocationPair
	{
		[Tag(1)]
		public int AccountID;
		[Tag(2)]
		public int Weight;
		[Tag(3)]
		public int ChildOrderID;
		public AllocationPair() {}
		/// <summary>
		/// Leaves ChildOrderID at 0.
		/// </summary>
		public AllocationPair(int AccountID, int Weight) : this( AccountID, Weight, 0 ) {}
		public AllocationPair(int AccountID, int Weight, int ChildOrderID)
		{
			this.AccountID = AccountID;
			this.Weight = Weight;
			this.ChildOrderID = ChildOrderID;
		}
	}

	public class AllocationBlock
	{
		[Tag(1)]
		public AllocationRule AllocationRule;
		[Tag(2)]
		public List<AllocationPair> AllocationMap;
		[Tag(3)]
		public string Name;
		[Tag(4)]
		public int OrderID;

		public AllocationBlock() {}

		/// <summary>
		/// OrderID stays 0 until set separately.
		/// </summary>
		public AllocationBlock(string Name, AllocationRule AllocationRule, List<AllocationPair> AllocationMap)
		{
			this.Name = Name;
			this.AllocationMap = AllocationMap;
			this.AllocationRule = AllocationRule;
		}
	}

	class TypedAccount : TraderAccount
	{
		public AccountType AccountType;
		public TypedAccount(TraderAccount TraderAccount, AccountType AccountType) : base( TraderAccount.ID, TraderAccount.Number, TraderAccount.ClearingHouseID )
		{
			this.AccountType = AccountType;
		}
	}
}
