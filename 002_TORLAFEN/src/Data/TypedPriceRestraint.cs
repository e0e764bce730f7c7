/*
 * Price restraint set by a restraint kind, a set of group flags and a limit Value, built from or
 * turned into PriceRestraintRec. Validate maps the request's subscription type to a group and
 * checks the limit only when that group overlaps the configured flags.
 */
using System;
using TORLAFEN.Protocol;
using TORLAFEN.ContinuousContracts;

namespace TORLAFEN.Data
{
	public class TypedPriceRestraint : PriceRestraint
	{
		private readonly GroupType _applicableType;
		private readonly RestraintType _type;
		public int Value;

		public TypedPriceRestraint(RestraintType type, GroupType applicableType, int value)
		{
			_type = type;
			_applicableType = applicableType;
			Value = value;
		}

		/// <summary>
		/// E.g. applicable Ticks and kind Days gives "Ticks_Days".
		/// </summary>
		public override string Key => GetKey(_type, _applicableType);

		public static TypedPriceRestraint Create(PriceRestraintRec restraintRec)
		{
			return new TypedPriceRestraint(restraintRec.Type, restraintRec.ApplicableType, restraintRec.Value);
		}

		/// <summary>
		/// Subscription types not listed map to GroupType.None.
		/// </summary>
		static private GroupType GetGroupType(SubscriptionType type)
			{
				switch (type)
				{
					case SubscriptionType.Tick:

						return GroupType.Ticks;

					case SubscriptionType.TickBar:
					case SubscriptionType.VolumeBar:
					case SubscriptionType.RangeBar:
					case SubscriptionType.SecondBar:
					case SubscriptionType.MomentumBar:

						return GroupType.TickBased;

					case SubscriptionType.Bar:

						return GroupType.IntraDay;

					case SubscriptionType.DayBar:
					case SubscriptionType.WeeklyBar:
					case SubscriptionType.MonthlyBar:

						return GroupType.DayBased;

					case SubscriptionType.NLineBreakBar:

						return GroupType.Aggregated;

					default:

						return GroupType.None;
				}
			}

		public override bool Validate(PriceRequest item)
		{
			// Bitwise AND lets one restraint cover several groups; a request outside all of them,
			// or a kind not in the switch, passes.
			if ((GetGroupType(item.Type) & _applicableType) > 0)
				switch (_type)
				{
					case RestraintType.Amount:
						return true;

					case RestraintType.Days:

						// With Amount above zero the range starts at DateTime.MinValue, so only
						// EndDate limits it.
						var dt = item.Amount > 0 ? DateTime.MinValue : item.StartDate;

						return Tools.GetLimitedRange(DateTime.UtcNow.Date, Value).IntersectsOrAdjacent(new Range(dt, item.EndDate));
					case RestraintType.BackprocessItems:
						
						// Limit is inclusive: Interval equal to Value passes.
						return item.Interval <= Value;
				}

			return true;
		}

		public override PriceRestraintRec ToRecord()
		{
			return new PriceRestraintRec
			{
				ApplicableType = _applicableType,
				Type = _type,
				Value = Value
			};
		}

		public static string GetKey(RestraintType type, GroupType applicableType)
		{
			return string.Format("{0}_{1}", applicableType, type);
		}
	}
}
