namespace TORLAFEN.Data
{
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using ProtoSharp.Core;

	/// <summary>
	/// Order book of a contract. A full book replaces the previous one; a Delta book carries only
	/// the changed levels, and a level of size 0 in it removes that level.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	public class DOM
	{
		[Tag(1)]
		public int		ContractID;
		[Tag(2)]
		public bool		Delta;
		[Tag(3)]
		public DateTime	Timestamp;
		[Tag(4)]
		public List<PriceLevel>	Bids = new List<PriceLevel>();
		[Tag(5)]
		public List<PriceLevel>	Asks = new List<PriceLevel>();

		/// <summary>
		/// Merges a delta into this book. A level matches when its price is within tickPrecision
		/// (exactly equal when 0) and it comes from the same exchange; the delta's level replaces
		/// it, or is added when nothing matches. With removeEmpty, levels of size 0 are dropped.
		/// The book takes the delta's timestamp.
		/// </summary>
		public void Update(DOM delta, bool removeEmpty, double tickPrecision)
		{
			if (delta == null)
				return;
			Bids = Merge(Bids, delta.Bids, removeEmpty, tickPrecision);
			Asks = Merge(Asks, delta.Asks, removeEmpty, tickPrecision);
			Timestamp = delta.Timestamp;
		}

		private static List<PriceLevel> Merge(List<PriceLevel> levels, List<PriceLevel> changes, bool removeEmpty, double tickPrecision)
		{
			levels = levels ?? new List<PriceLevel>();
			if (changes != null)
				foreach (var change in changes)
				{
					int i = levels.FindIndex(x => Math.Abs(x.Price - change.Price) <= tickPrecision
						&& x.ExchangeID == change.ExchangeID && x.Exchange == change.Exchange);
					if (i < 0)
						levels.Add(change);
					else
						levels[i] = change;
				}
			if (removeEmpty)
				levels.RemoveAll(x => x.Size == 0);
			return levels;
		}
	}

	/// <summary>
	/// Bars of a price subscription, oldest first.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	public class Bars
	{
		[Tag(1)]
		public List<Bar>	Items;

		/// <summary>
		/// Copies the list and every bar in it.
		/// </summary>
		public Bars DeepClone()
		{
			var clone = (Bars)MemberwiseClone();
			if (Items != null)
				clone.Items = Items.ConvertAll(b => b == null ? null : new Bar
					{ Timestamp = b.Timestamp, Open = b.Open, High = b.High, Low = b.Low, Close = b.Close, Volume = b.Volume });
			return clone;
		}

		/// <summary>
		/// Short description for logs: the count and the first and last bar times.
		/// </summary>
		public string DumpFields()
		{
			if (Items == null || Items.Count == 0)
				return "Items=0";
			var first = Items[0];
			var last = Items[Items.Count - 1];
			return string.Format("Items={0} First={1:yyyy-MM-dd HH:mm:ss} Last={2:yyyy-MM-dd HH:mm:ss}", Items.Count,
				first == null ? (DateTime?)null : first.Timestamp, last == null ? (DateTime?)null : last.Timestamp);
		}
	}

	/// <summary>
	/// Trading totals of one exchange for one day.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	public class ExchangeDailyStats
	{
		[Tag(1)]
		public int		ExchangeID;
		[Tag(2)]
		public DateTime	Date;
		[Tag(3)]
		public long		Volume;
	}

	/// <summary>
	/// Groups of subscription types a price restraint can apply to; flags, so one mask can name
	/// several groups.
	/// </summary>
	[Flags]
	public enum GroupType
	{
		None = 0,
		Ticks = 1,
		TickBased = 2,
		IntraDay = 4,
		DayBased = 8,
		Aggregated = 16
	}
}
