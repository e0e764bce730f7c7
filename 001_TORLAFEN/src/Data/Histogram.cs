/*
 * A volume-by-price snapshot: a timestamp and a sorted map from price level to volume. Its binary
 * form is the tick count, then the number of levels, then each price/volume pair in ascending
 * price order.
 */
using System;
using System.IO;
using System.Collections.Generic;

namespace TORLAFEN.Data
{
    public class Histogram : IObjectSerializable
    {
        public DateTime Timestamp = DateTime.MinValue;
        public SortedList<float,int> Levels = new SortedList<float,int>();

        public Histogram()
        {
        }
        internal Histogram(Histogram other)
        {
            Timestamp = other.Timestamp;
            // The copy gets its own SortedList, so changing its levels leaves the source
            // untouched.
            Levels = new SortedList<float, int>(other.Levels);
        }

        public void Read(BinaryReader r)
        {
            Timestamp = new DateTime(r.ReadInt64());
            int count = r.ReadInt32();
            Levels = new SortedList<float, int>(count);
            for (int i = 0; i < count; i++)
            {
                float price = r.ReadSingle();
                int vol = r.ReadInt32();
                // SortedList.Add throws on a repeated key, so a stream holding two equal price
                // levels fails to load.
                Levels.Add(price,vol);
            }
        }

        public void Write(BinaryWriter w)
        {
            w.Write(Timestamp.Ticks);
            w.Write(Levels.Count);
            foreach (KeyValuePair<float, int> kv in Levels)
            {
                w.Write(kv.Key);
                w.Write(kv.Value);
            }
        }
    }

}
