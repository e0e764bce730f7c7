/*
 * A price bar for one time slot: timestamp, open, high, low and close as floats, and an integer
 * volume. Read and Write use the same field order, so a change to one must be made in the other as
 * well.
 */
using System;
using System.IO;

namespace TORLAFEN.Data
{
	public class Bar : ObjectBase, IObjectSerializable
	{
		#region Data Members
		public DateTime Timestamp;                 	// R
		public float Open;				   		   	    // R
        public float High;                          	// R
        public float Low;                           	// R
		public float Close;			               	    // R
        public int Volume;                          // R
		#endregion Data Members

		#region IObjectSerializable Members

		public void Read(System.IO.BinaryReader r)
		{
			// The timestamp is stored as its 64-bit tick count, and the DateTime is rebuilt from
			// ticks, so its Kind comes back as Unspecified.
			Timestamp = new DateTime(r.ReadInt64());
			Open = r.ReadSingle();
			High = r.ReadSingle();
			Low = r.ReadSingle();
			Close = r.ReadSingle();
            Volume = r.ReadInt32();
		}

		public void Write(System.IO.BinaryWriter w)
		{
            w.Write(Timestamp.Ticks);
			w.Write(Open);
			w.Write(High);
			w.Write(Low);
			w.Write(Close);
            w.Write(Volume);
        }

		#endregion IObjectSerializable Members
	}
}
