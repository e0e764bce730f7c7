using System;
using System.IO;

namespace TORLAFEN.Data
{
	/// <summary>
	///  <see cref="Order"/> pertaining to a client account
	/// </summary>
	public class Order : BaseID, IObjectSerializable, IParentIDKey
	{
    /// <summary>
    /// User ID in the server
    /// </summary>
		public int UserID;
    /// <summary>
    /// Account ID in the server
    /// </summary>
		public int AccountID;
    /// <summary>
    /// See <see cref="TORLAFEN.Data.OrderSide"/>
    /// </summary>
    public OrderSide Side;
		public int ContractID;
		public DateTime Timestamp;
		public OrderState CurrentState;
    
    public int PitGroupID;

    public bool Match(Order other)
    {
      return ID == other.ID && UserID == other.UserID && AccountID == other.AccountID && ContractID == other.ContractID;
    }

    public void Read(BinaryReader r)
    {
      ID = r.ReadInt32();
      UserID = r.ReadInt32();
      AccountID = r.ReadInt32();
      Side = (OrderSide)r.ReadInt32();
      ContractID = r.ReadInt32();
      Pit = r.ReadBoolean();
      Comments = r.ReadString();
      Timestamp = new DateTime(r.ReadInt64());
      CurrentState = (OrderState)r.ReadInt32();
      PitGroupID = r.ReadInt32();
    }

    public void Write(BinaryWriter w)
    {
      w.Write(ID);
      w.Write(UserID);	
      w.Write(AccountID);
      w.Write((int)Side);
      w.Write(ContractID);
      w.Write(Pit);
      w.Write(ObjectBase.NullStr(Comments));
      w.Write(Timestamp.Ticks);
      w.Write((int)CurrentState);
      w.Write(PitGroupID);
    }

    int IParentIDKey.Key
    {
      get { return AccountID; }
    }

    public bool Pit = false;

    /// <summary>
    /// User Comment on the <see cref="Order"/>
    /// </summary>
    public string Comments = "";

	}
}
