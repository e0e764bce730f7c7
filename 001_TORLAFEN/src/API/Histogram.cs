using System;
using System.Collections.Generic;

namespace TORLAFEN.API
{
	/// <summary>
	/// Volume traded at each price level, levels sorted by price. Prices are rounded to the
	/// contract's tick, so float noise from the wire does not split one level in two.
	/// </summary>
	public class Histogram : MarshalByRefObject
	{
		private readonly SortedList<double, int> _levels = new SortedList<double, int>();
		private readonly double _tickSize;

		/// <summary>
		/// Delta shifts every price, e.g. the offset of a continuous contract.
		/// </summary>
		internal Histogram(Data.Histogram histogram, double tickSize, float delta)
		{
			_tickSize = tickSize;
			Update(histogram, delta);
		}

		/// <summary>
		/// A copy of another histogram with every price shifted by offset.
		/// </summary>
		internal Histogram(Histogram other, float offset)
		{
			_tickSize = other._tickSize;
			lock (other._levels)
			{
				Timestamp = other.Timestamp;
				foreach (var level in other._levels)
					_levels[RoundPrice(level.Key + offset)] = level.Value;
			}
		}

		/// <summary>Time of the data; a histogram with another time replaces this one.</summary>
		public DateTime Timestamp { get; private set; }

		/// <summary>The price levels in ascending order.</summary>
		public double[] Prices
		{
			get { lock (_levels) return new List<double>(_levels.Keys).ToArray(); }
		}

		/// <summary>The volume of each level; element i belongs to Prices[i].</summary>
		public int[] Volumes
		{
			get { lock (_levels) return new List<int>(_levels.Values).ToArray(); }
		}

		/// <summary>
		/// Merges an update of the same time: each level sent replaces the stored volume at its
		/// price, and a level sent with volume 0 is removed.
		/// </summary>
		internal void Update(Data.Histogram histogram, float delta)
		{
			lock (_levels)
			{
				Timestamp = histogram.Timestamp;
				if (histogram.Levels == null)
					return;
				foreach (var level in histogram.Levels)
				{
					var price = RoundPrice(level.Key + delta);
					if (level.Value == 0)
						_levels.Remove(price);
					else
						_levels[price] = level.Value;
				}
			}
		}

		private double RoundPrice(double price)
		{
			return _tickSize > 0 ? Math.Round(Math.Round(price / _tickSize) * _tickSize, 10) : price;
		}
	}
}
