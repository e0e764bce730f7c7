namespace TORLAFEN.Data.Continuous.Slicers
{
	using System.Collections.Generic;
	
#if COMPACT_FRAMEWORK && PPC
	using ContinuousContracts;
#else
	using TORLAFEN.ContinuousContracts;
#endif

	using System.ComponentModel;

	/// <summary>
	/// Нарезчик по дате истечения: диапазон контракта заканчивается за заданное правилом
	/// количество дней до даты истечения с учетом пограничного времени
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	public class TimeSlicer : Slicer
	{
		private readonly SpotMonthSplicingRule rule;
		private readonly System.TimeSpan borderTime;

		public TimeSlicer(List<ContractMonth> productCalendar, System.TimeSpan borderTime, SpotMonthSplicingRule rule)
		{
			this.rule = rule;
			this.borderTime = borderTime;

            this.InitRanges(this.PrepareProductCalendar(productCalendar));
		}

		private void InitRanges(List<ContractMonth> productCalendar)
		{
			this.Chunks = new Chunk[productCalendar.Count];

			System.DateTime start = System.DateTime.MinValue;

			for (int i = 0; i < this.Chunks.Length; i++)
			{
				ContractMonth contractMonth = productCalendar[i];
				var stop = this.SubtractWithBoundaries(contractMonth.ExpirationDate.Date + this.borderTime, System.TimeSpan.FromDays(this.rule.Delta));

				this.Chunks[i] = new Chunk(start, stop, contractMonth);
				start = stop;
			}
		}

	    public override void Update(List<ContractMonth> productCalendar)
	    {
            this.InitRanges(this.PrepareProductCalendar(productCalendar));
	    }
	}
}
