using System;
using System.IO;
using ProtoSharp.Core;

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
		[Tag(2)]
		public int UserID;
    /// <summary>
    /// Account ID in the server
    /// </summary>
		[Tag(3)]
		public int AccountID;
    /// <summary>
    /// See <see cref="TORLAFEN.Data.OrderSide"/>
    /// </summary>
    [Tag(4)]
    public OrderSide Side;
		[Tag(5)]
		public int ContractID;
		[Tag(6)]
		public DateTime Timestamp;
		[Tag(7)]
		public OrderState CurrentState;
    
    [Tag(8)]
    public int PitGroupID;

    /// <summary>
    /// Longest comment the server keeps; longer comments are cut before sending.
    /// </summary>
    public const int COMMENTS_MAX_LENGTH = 64;

    /// <summary>
    /// Compares identity fields only; side, state, comments and the rest are ignored. other must
    /// not be null.
    /// </summary>
    public bool Match(Order other)
    {
      return ID == other.ID && UserID == other.UserID && AccountID == other.AccountID && ContractID == other.ContractID;
    }

    /// <summary>
    /// Field order must match Write exactly. RefOrderID, Short, RouteID, DealQuote and
    /// CustomCompound are not part of this binary form.
    /// </summary>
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
      // Null comments go out as empty, because BinaryWriter.Write(string) throws on null.
      w.Write(ObjectBase.NullStr(Comments));
      // Only ticks travel; Read rebuilds the value with Unspecified kind.
      w.Write(Timestamp.Ticks);
      w.Write((int)CurrentState);
      w.Write(PitGroupID);
    }

    /// <summary>
    /// Orders group under their account for parent-keyed lookups.
    /// </summary>
    int IParentIDKey.Key
    {
      get { return AccountID; }
    }

    [Tag(9)]
    public bool Pit = false;

    /// <summary>
    /// User Comment on the <see cref="Order"/>
    /// </summary>
    [Tag(10)]
    public string Comments = "";

    /// <summary>
    /// ID of the order this one refers to (e.g. the parent of a leg), 0 for none.
    /// </summary>
    [Tag(11)]
    public int RefOrderID;

    /// <summary>
    /// Set for the short sides: Side then holds the flipped side (SellShort travels as Buy with
    /// Short, BuyToCover as Sell with Short).
    /// </summary>
    [Tag(12)]
    public bool Short;

    [Tag(13)]
    public int RouteID;

    /// <summary>
    /// The dealer quote a forex deal order takes, or null.
    /// </summary>
    [Tag(14)]
    public DealQuote DealQuote;

    /// <summary>
    /// The legs of a compound the client builds with the order, or null.
    /// </summary>
    [Tag(15)]
    public Compound CustomCompound;
	}
}
