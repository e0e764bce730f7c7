/*
 * A compound leg's contract, quantity and weight, fixed at construction; also declares the
 * int-keyed risk-limit type list.
 */
namespace TORLAFEN.API
{
	using System;
	using TORLAFEN.API.Bases;

	public class Leg : MarshalByRefObject
	{
		public readonly Contract Contract;
		public readonly int Quantity;
		public readonly Double Weight;

		internal Leg(Contract c, int qty, Double weight)
		{
			Contract = c;
			Quantity = qty;
			Weight = weight;
		}
	}

	public class RiskLimitsTypeList : KeyedList<int, TORLAFEN.Data.RiskLimitsType>
	{
	}
}
