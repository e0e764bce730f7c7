/*
 * A state change of an order: the new state, when it happened and a comment. The constructors
 * stamp the current UTC time and limit comments to 64 characters, and Read and Write use one
 * binary field order.
 */
using System;
using System.IO;
using ProtoSharp.Core;

namespace TORLAFEN.Data
{
	public class State : OrderChild, IObjectSerializable 
	{
		#region Data Members

		[Tag(3)]
		public OrderState NewState;
		[Tag(4)]
		public DateTime Timestamp;
		[Tag(5)]
		public string Comments = "";

		#endregion Data Members

		#region ctr
		public State()
		{
			Timestamp = DateTime.UtcNow;
		}

		/// <summary>
		/// Chains to the three-argument constructor with an empty comment, which in turn runs the
		/// parameterless one for the timestamp.
		/// </summary>
		public State(int OrderID, OrderState NewState) : this(OrderID,NewState,"") {}

		public State(int OrderID, OrderState NewState, string Comments) : this()
		{
			this.OrderID = OrderID;
			this.NewState = NewState;
			this.Comments = StrLimit(Comments,64); // truncate
		}
		#endregion ctr

		#region IObjectSerializable Members

		public void Read(BinaryReader r)
		{
			ID = r.ReadInt32();			
			OrderID = r.ReadInt32();			
			NewState = (OrderState)r.ReadInt32();
			Timestamp = new DateTime(r.ReadInt64());
			Comments = r.ReadString();
		}

		public void Write(BinaryWriter w)
		{
			w.Write(ID);
			w.Write(OrderID);
			w.Write((int)NewState);
			w.Write(Timestamp.Ticks);
			w.Write(NullStr(Comments));
		}

		#endregion IObjectSerializable Members
	}
}
