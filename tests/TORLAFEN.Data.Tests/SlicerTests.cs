/*
 * Builds continuous-contract slicers from an unsorted three-month ES calendar with Slicer.Create
 * and checks the chunks it cuts. Each chunk's stop date takes the rule's switch day at the 17:00
 * border, and the next chunk starts there.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TORLAFEN.ContinuousContracts;
using TORLAFEN.Data;
using TORLAFEN.Data.Continuous.Slicers;
using Xunit;

namespace TORLAFEN.Data.Tests
{
	// The continuous-contract slicers cut a month list by the time and schedule rules.
	public class SlicerTests
	{
		/// <summary>
		/// Time of day given to every chunk's stop date in place of the month's own time.
		/// </summary>
		private static readonly TimeSpan Border = TimeSpan.FromHours(17);

		private static ContractMonth Month(int id, int month)
		{
			// Each month expires on the 20th at 9:30.
			return new ContractMonth { ID = id, BaseSymbol = "ES", ExpirationDate = new DateTime(2026, month, 20, 9, 30, 0), ExpirationMonth = month };
		}

		// Unsorted on purpose: the slicers order the calendar by expiration.
		private static List<ContractMonth> Calendar()
		{
			return new List<ContractMonth> { Month(3, 9), Month(1, 3), Month(2, 6) };
		}

		[Fact]
		public void SpotMonthRuleRollsDeltaDaysBeforeExpiration()
		{
			// Delta 2 moves the roll to the 18th: 20 − 2 = 18, at 17:00 instead of 9:30.
			var slicer = Slicer.Create(Calendar(), Border, new SpotMonthSplicingRule { Delta = 2 });

			Assert.IsType<TimeSlicer>(slicer);
			Assert.Equal(new[] { 1, 2, 3 }, slicer.Chunks.Select(c => c.ContractMonth.ID));
			// The first chunk is open from the start.
			Assert.Equal(DateTime.MinValue, slicer.Chunks[0].StartDate);
			Assert.Equal(new DateTime(2026, 3, 18, 17, 0, 0), slicer.Chunks[0].StopDate);
			Assert.Equal(slicer.Chunks[0].StopDate, slicer.Chunks[1].StartDate);
			Assert.Equal(new DateTime(2026, 9, 18, 17, 0, 0), slicer.Chunks[2].StopDate);
			// April 1 falls after the March stop, so it belongs to chunk 1 (June); dates past the
			// last stop give 3, the chunk count.
			Assert.Equal(1, slicer.GetIndex(new DateTime(2026, 4, 1)));
			Assert.Equal(3, slicer.GetIndex(new DateTime(2027, 1, 1)));
		}

		[Fact]
		public void ScheduleRuleSkipsMonthsWithoutAnEnabledItem()
		{
			var rule = new ScheduleSplicingRule();
			rule.Items.Add(new ScheduleRuleItem { ContractID = 3, SwitchDate = new DateTime(2026, 9, 1, 8, 0, 0) });
			rule.Items.Add(new ScheduleRuleItem { ContractID = 1, SwitchDate = new DateTime(2026, 3, 10) });
			rule.Items.Add(new ScheduleRuleItem { ContractID = 2, SwitchDate = new DateTime(2026, 6, 10), Disabled = true });

			var slicer = Slicer.Create(Calendar(), Border, rule);

			// The disabled item for contract 2 drops June, so March runs straight into September.
			Assert.Equal(new[] { 1, 3 }, slicer.Chunks.Select(c => c.ContractMonth.ID));
			Assert.Equal(new DateTime(2026, 3, 10, 17, 0, 0), slicer.Chunks[0].StopDate);
			Assert.Equal(slicer.Chunks[0].StopDate, slicer.Chunks[1].StartDate);
			// The 8:00 switch time is replaced by the 17:00 border.
			Assert.Equal(new DateTime(2026, 9, 1, 17, 0, 0), slicer.Chunks[1].StopDate);
		}
	}
}
