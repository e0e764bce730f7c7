namespace TORLAFEN.Data.Continuous.Slicers
{
	using System;
#if !COMPACT_FRAMEWORK
#endif
	using System.Collections.Generic;
	using System.ComponentModel;

#if COMPACT_FRAMEWORK && PPC
	using ContinuousContracts;
#else
	using TORLAFEN.ContinuousContracts;
#endif

	/// <summary>
	/// Нарезчик данных по ролловер правилам: разбивает время на диапазоны,
	/// в каждом из которых данные отдаются за соответствующий контракт
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	public abstract class Slicer
	{
		public Chunk[] Chunks { get; protected set; }

		public IEnumerable<Chunk> ReverseChunks
		{
			get
			{
				for (int index = Chunks.Length - 1; index >= 0; index--)
				{
					yield return Chunks[index];
				}
			}
		}

		/// <summary>
		/// Перечисление диапазонов, начавшихся до текущего момента,
		/// от ранних к поздним; у текущего диапазона StopDate заменяется на DateTime.MaxValue
		/// </summary>
		public IEnumerable<Chunk> HistoricalChunks
		{
			get
			{
				DateTime now = DateTime.UtcNow;

				foreach (var ch in Chunks)
				{
					if (ch.StartDate > now)
					{
						break;
					}

					yield return ch.StopDate < now ? ch : new Chunk(ch.StartDate, DateTime.MaxValue, ch.ContractMonth);
				}
			}
		}

        protected List<ContractMonth> PrepareProductCalendar(List<ContractMonth> productCalendar)
        {
            List<ContractMonth> newProductCalendar = new List<ContractMonth>(productCalendar);
	        newProductCalendar.Sort(Comparision);

            return newProductCalendar;
        }

		public static Slicer Create(List<ContractMonth> productCalendar, TimeSpan borderTime, SplicingRule rule)
		{
			switch (rule.Splicing)
			{
				case SplicingRuleType.Schedule:
					return new ScheduleSlicer(productCalendar, borderTime, rule as ScheduleSplicingRule);
				case SplicingRuleType.Volume:
					return new VolumeSlicer(productCalendar, rule as VolumeSplicingRule);
				case SplicingRuleType.SpotMonth:
					return new TimeSlicer(productCalendar, borderTime, rule as SpotMonthSplicingRule);
			}

			return null;
		}

		public struct Chunk : IComparable<Chunk>
		{
			private readonly ContractMonth contractMonth;
			private readonly Range range;

			public Chunk(DateTime startDate, DateTime stopDate, ContractMonth contractMonth)
			{
				this.contractMonth = contractMonth;
				this.range = new Range(startDate, stopDate);
			}
			
			internal Chunk(DateTime stopDate)
			{
				this = new Chunk();
				this.range = new Range(DateTime.MinValue, stopDate);
			}

			public ContractMonth ContractMonth { get { return this.contractMonth; } }
			public Range Range { get { return this.range; } }

			public DateTime StartDate { get { return this.range.Start; } }
			public DateTime StopDate { get { return this.range.End; } }

			public int CompareTo(Chunk other)
			{
				return this.StopDate.CompareTo(other.StopDate);
			}
		}

		private int Comparision(ContractMonth x, ContractMonth y)
		{
			if (x == null)
			{
				if (y == null)
					return 0;
				
				return -1;
			}

			if (y == null)
				return 1;

			return x.ExpirationDate.CompareTo(y.ExpirationDate);
		}

        public int GetIndex(DateTime date)
        {
            int index = Array.BinarySearch(Chunks, new Chunk(date));

            if (index < 0)
            {
                index = ~index;
            }

            return index;
        }

		public abstract void Update(List<ContractMonth> productCalendar);

		protected DateTime AddWithBoundaries(DateTime dateTime, TimeSpan value)
		{
			if (value < TimeSpan.Zero)
				return this.SubtractWithBoundaries(dateTime, -value);

			if (DateTime.MaxValue.Ticks - value.Ticks < dateTime.Ticks)
				return DateTime.MaxValue;

			return dateTime.Add(value);
		}

		protected DateTime SubtractWithBoundaries(DateTime dateTime, TimeSpan value)
		{
			if (value < TimeSpan.Zero)
				return this.AddWithBoundaries(dateTime, -value);

			if (dateTime.Ticks < value.Ticks)
				return DateTime.MinValue;

			return dateTime.Subtract(value);
		}
	}
}
