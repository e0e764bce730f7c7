using System;
using System.IO;

namespace TORLAFEN.Data
{
	/// <summary>
	/// One version of an order's parameters; unlike Fill, the wire order starts with Quantity and
	/// puts the IDs in the middle.
	/// </summary>
	public class OrderVersion : OrderChild, IObjectSerializable
	{
		#region Data Members

		public int Quantity;
		public OrderType Type;
		public double Price;
		public double Price2;
		public OrderFlags Flags;
		public DateTime Start;
		public DateTime End;
		public string Comments = "";

		#endregion Data Members

		#region Ctr
		public OrderVersion()
		{
		}
		#endregion Ctr

		#region Methods

		public bool Match(OrderVersion other)
		{
			return OrderID == other.OrderID
				&& Quantity == other.Quantity
				&& Type == other.Type
                && Math.Abs(Price - other.Price) < 0.000001
                && Math.Abs(Price2 - other.Price2) < 0.000001
				&& Flags == other.Flags;
		}
		/// <summary>
		/// Quantity must match; prices are compared only when both sides have a Type other than
		/// None.
		/// </summary>
		public bool MatchLight(OrderVersion other)
		{
			return Quantity == other.Quantity
				&& (!(Type != OrderType.None && other.Type != OrderType.None) || (Math.Abs(Price - other.Price) < 0.000001 && Math.Abs(Price2 - other.Price2) < 0.000001));
		}
		#endregion Methods

		#region IObjectSerializable Members
		public void Read(BinaryReader r)
		{
			Quantity = r.ReadInt32();
			Type = (OrderType)r.ReadInt32();
			Price = r.ReadDouble();
			Price2 = r.ReadDouble();
			Flags = (OrderFlags)r.ReadInt32();
			Comments = r.ReadString();
			OrderID = r.ReadInt32();
			ID = r.ReadInt32();
			Start = new DateTime(r.ReadInt64());
			End = new DateTime(r.ReadInt64());
		}

		public void Write(BinaryWriter w)
		{
			w.Write(Quantity);
			w.Write((int)Type);
			w.Write(Price);
			w.Write(Price2);
			w.Write((int)Flags);
			w.Write(NullStr(Comments));
			w.Write(OrderID);
			w.Write(ID);
			w.Write(Start.Ticks);
			w.Write(End.Ticks);
		}

		#endregion IObjectSerializable Members

		public OrderVersion Clone()
		{
			// Shallow copy; all fields are values or an immutable string.
			return (OrderVersion)MemberwiseClone();
		}
	}
}
