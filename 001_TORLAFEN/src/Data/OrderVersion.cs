/*
 * One version of an order: quantity, type, up to two prices, flags, a validity window and
 * comments. GetPriceCount tells how many of Price and Price2 a type uses. Match and MatchLight
 * compare versions with a price tolerance of 0.000001, and Read and Write keep one binary field
 * order.
 */
using System;
using System.IO;
using ProtoSharp.Core;

namespace TORLAFEN.Data
{
	public class OrderVersion : OrderChild, IObjectSerializable
	{
		#region Data Members

		[Tag(3)]
		public int Quantity;
		[Tag(4)]
		public OrderType Type;
		[Tag(5)]
		public double Price;
		[Tag(6)]
		public double Price2;
		[Tag(7)]
		public OrderFlags Flags;
		[Tag(8)]
		public DateTime Start;
		[Tag(9)]
		public DateTime End;
		[Tag(10)]
		public string Comments = "";

		#endregion Data Members

		#region Ctr
		public OrderVersion()
		{
		}
		#endregion Ctr

		#region Methods

		/// <summary>
		/// How many prices an order type takes: 0 for market types, 1 for limit, stop, MIT,
		/// trailing stop, iceberg and volume based stop, 2 for stop limit and trailing stop limit.
		/// </summary>
		public static int GetPriceCount(OrderType type)
		{
			// Types not listed, including None, fall to the default and count as taking no price.
			switch (type)
			{
				case OrderType.Limit:
				case OrderType.Stop:
				case OrderType.MarketIfTouched:
				case OrderType.TrailingStopLoss:
				case OrderType.Iceberg:
				case OrderType.VolumeBasedStop:
					return 1;
				case OrderType.StopLimit:
				case OrderType.TrailingStopLimit:
					return 2;
				default:
					return 0;
			}
		}

		public bool Match(OrderVersion other)
		{
			// This is the full comparison: same order, quantity, type and flags, and both prices
			// within 0.000001. ID, Start, End and Comments are ignored.
			return OrderID == other.OrderID
				&& Quantity == other.Quantity
				&& Type == other.Type
                && Math.Abs(Price - other.Price) < 0.000001
                && Math.Abs(Price2 - other.Price2) < 0.000001
				&& Flags == other.Flags;
		}
		public bool MatchLight(OrderVersion other)
		{
			// Quantities must be equal, but prices are checked only when both types are set.
			// Example: quantities 5 and 5, one type None, prices 10 and 12 gives true.
			return Quantity == other.Quantity
				&& (!(Type != OrderType.None && other.Type != OrderType.None) || (Math.Abs(Price - other.Price) < 0.000001 && Math.Abs(Price2 - other.Price2) < 0.000001));
		}
		#endregion Methods

		#region IObjectSerializable Members
		/// <summary>
		/// The order here is Quantity, Type, Price, Price2, Flags, Comments, OrderID, ID, Start,
		/// End, and Write must keep it.
		/// </summary>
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
			// This is a shallow copy; the clone refers to the same Comments string.
			return (OrderVersion)MemberwiseClone();
		}
	}
}
