using System;
using System.IO;

namespace TORLAFEN.Data
{
	/// <summary>
	/// A command sent for an order with its outcome; ResultComments may be null and is written as
	/// through NullStr.
	/// </summary>
	public class OrderCommand : OrderChild, IObjectSerializable
	{
		#region Data Members

		public DateTime Timestamp;
		public CommandType Type;
		public CommandState State;
		public string ResultComments;
		public DateTime ResultTimestamp;
		#endregion Data Members

		#region Ctr
		public OrderCommand()
		{
		}
		#endregion Ctr

		#region IObjectSerializable Members

		public void Read(BinaryReader r)
		{
			// Field order here must mirror Write exactly; IDs come last.
			Timestamp = new DateTime(r.ReadInt64());
			Type = (CommandType)r.ReadInt32();
			State = (CommandState)r.ReadInt32();
			ResultComments = r.ReadString();
			ResultTimestamp = new DateTime(r.ReadInt64());
			OrderID = r.ReadInt32();
			ID = r.ReadInt32();
		}

		public void Write(BinaryWriter w)
		{
			w.Write(Timestamp.Ticks);
			w.Write((int)Type);
			w.Write((int)State);
			w.Write(NullStr(ResultComments));
			w.Write(ResultTimestamp.Ticks);
			w.Write(OrderID);
			w.Write(ID);
		}

		#endregion IObjectSerializable Members
	}
}
