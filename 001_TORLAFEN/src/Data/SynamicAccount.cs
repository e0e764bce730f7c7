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

	class AllocationPair
	{
		public int AccountID;
		public int Weight;
		public int ChildOrderID;
		public AllocationPair(int AccountID, int Weight) : this( AccountID, Weight, 0 ) {}
		public AllocationPair(int AccountID, int Weight, int ChildOrderID)
		{
			this.AccountID = AccountID;
			this.Weight = Weight;
			this.ChildOrderID = ChildOrderID;
		}
	}

	class AllocationBlock
	{
		public AllocationRule AllocationRule;
		public System.Collections.ArrayList AllocationMap;
		public string Name;
		public int OrderID;

		public AllocationBlock(string Name, AllocationRule AllocationRule, System.Collections.ArrayList AllocationMap)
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
