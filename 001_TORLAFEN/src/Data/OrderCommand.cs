using System;
using System.IO;
using ProtoSharp.Core;

namespace TORLAFEN.Data
{
	/// <summary>
	/// A command sent for an order with its outcome; ResultComments may be null and is written as
	/// through NullStr.
	/// </summary>
	public class OrderCommand : OrderChild, IObjectSerializable
	{
		#region Data Members

		[Tag(3)]
		public DateTime Timestamp;
		[Tag(4)]
		public CommandType Type;
		[Tag(5)]
		public CommandState State;
		[Tag(6)]
		public string ResultComments;
		[Tag(7)]
		public DateTime ResultTimestamp;
		[Tag(8)]
		public string ExchangeOrderID;
		/// <summary>
		/// Name of the program that sent the command.
		/// </summary>
		[Tag(9)]
		public string AppSoftware;
		/// <summary>
		/// Whether a person (true) or a program (false) gave the command; null when not told.
		/// </summary>
		[Tag(10)]
		public bool? IsManual;
		/// <summary>
		/// Where the sender was, in its string form.
		/// </summary>
		[Tag(11)]
		public string SenderLocation;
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
