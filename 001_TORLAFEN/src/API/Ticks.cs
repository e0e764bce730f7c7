using System;
using System.Collections.Generic;

namespace TORLAFEN.API
{
	/// <summary>
	/// A run of trades as three parallel arrays: element i of Timestamps, Prices and Volumes
	/// describes the same tick. Ticks travel to remote clients by value.
	/// </summary>
	[Serializable]
	public class Ticks
	{
		/// <summary>
		/// A null list gives empty arrays; null ticks in the list are skipped.
		/// </summary>
		internal Ticks(IEnumerable<Data.Tick> ticks)
		{
			var items = new List<Data.Tick>();
			if (ticks != null)
				foreach (var tick in ticks)
					if (tick != null)
						items.Add(tick);

			Timestamps = new DateTime[items.Count];
			Prices = new float[items.Count];
			Volumes = new ushort[items.Count];
			for (int i = 0; i < items.Count; i++)
			{
				Timestamps[i] = items[i].Timestamp;
				Prices[i] = items[i].Price;
				Volumes[i] = items[i].Volume;
			}
		}

		public DateTime[] Timestamps { get; private set; }

		public float[] Prices { get; private set; }

		public ushort[] Volumes { get; private set; }

		public int Count
		{
			get { return Timestamps.Length; }
		}
	}
}
