namespace TORLAFEN.ContinuousContracts
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Xml.Serialization;

	/// <summary>
	/// How a continuous contract picks the month whose data it shows.
	/// </summary>
	public enum SplicingRuleType
	{
		/// <summary>Roll a fixed number of days before each month's expiration.</summary>
		SpotMonth = 0,
		/// <summary>Roll on the dates listed per contract month.</summary>
		Schedule = 1,
		/// <summary>Roll when the next month's traded volume overtakes the current one.</summary>
		Volume = 2,
	}

	/// <summary>
	/// Time interval [Start, End].
	/// </summary>
	public struct Range
	{
		private readonly DateTime start;
		private readonly DateTime end;

		public Range(DateTime start, DateTime end)
		{
			this.start = start;
			this.end = end;
		}

		public DateTime Start { get { return this.start; } }
		public DateTime End { get { return this.end; } }

		/// <summary>
		/// True when the two ranges share at least one moment, an end touching a start included.
		/// </summary>
		public bool IntersectsOrAdjacent(Range other)
		{
			return this.start <= other.end && other.start <= this.end;
		}

		public override string ToString()
		{
			return string.Format("[{0:u} - {1:u}]", this.start, this.end);
		}
	}

	/// <summary>
	/// Rollover rule of a continuous contract. The rule travels as XML text next to its
	/// <see cref="SplicingRuleType"/> (Data.ContinuousContractRule.Splicing/Rule).
	/// </summary>
	public abstract class SplicingRule
	{
		[XmlIgnore]
		public abstract SplicingRuleType Splicing { get; }

		/// <summary>
		/// The rule used for products that have none: the spot month, rolled on expiration.
		/// </summary>
		public static SplicingRule CreateDefault()
		{
			return new SpotMonthSplicingRule();
		}

		public static Type GetRuleType(SplicingRuleType splicing)
		{
			switch (splicing)
			{
				case SplicingRuleType.SpotMonth:
					return typeof(SpotMonthSplicingRule);
				case SplicingRuleType.Schedule:
					return typeof(ScheduleSplicingRule);
				case SplicingRuleType.Volume:
					return typeof(VolumeSplicingRule);
				default:
					throw new ArgumentOutOfRangeException("splicing", splicing, "Unknown splicing rule type.");
			}
		}

		/// <summary>
		/// Reads a rule written by <see cref="Serialize"/>; an empty text gives the type's rule with
		/// its default settings.
		/// </summary>
		public static SplicingRule Deserialize(SplicingRuleType splicing, string rule)
		{
			Type type = GetRuleType(splicing);
			if (string.IsNullOrEmpty(rule))
				return (SplicingRule)Activator.CreateInstance(type);

			using (var reader = new StringReader(rule))
				return (SplicingRule)new XmlSerializer(type).Deserialize(reader);
		}

		public string Serialize()
		{
			using (var writer = new StringWriter())
			{
				new XmlSerializer(GetType()).Serialize(writer, this);
				return writer.ToString();
			}
		}
	}

	/// <summary>
	/// Each month is used until <see cref="Delta"/> days before its expiration.
	/// </summary>
	public class SpotMonthSplicingRule : SplicingRule
	{
		public override SplicingRuleType Splicing { get { return SplicingRuleType.SpotMonth; } }

		/// <summary>Days before expiration at which the next month takes over.</summary>
		public double Delta;
	}

	/// <summary>
	/// Explicit switch dates, one item per contract month.
	/// </summary>
	public class ScheduleSplicingRule : SplicingRule
	{
		public override SplicingRuleType Splicing { get { return SplicingRuleType.Schedule; } }

		public List<ScheduleRuleItem> Items = new List<ScheduleRuleItem>();
	}

	public class ScheduleRuleItem
	{
		/// <summary>Contract month (contract ID) the item applies to.</summary>
		public int ContractID;

		/// <summary>Date on which this month's range ends.</summary>
		public DateTime SwitchDate;

		/// <summary>A disabled item is skipped, as if the month had no item.</summary>
		public bool Disabled;
	}

	/// <summary>
	/// The month with the larger traded volume is used; its ranges come from volume data.
	/// </summary>
	public class VolumeSplicingRule : SplicingRule
	{
		public override SplicingRuleType Splicing { get { return SplicingRuleType.Volume; } }
	}
}
