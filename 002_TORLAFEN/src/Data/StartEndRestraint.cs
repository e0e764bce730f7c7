/*
 * Rejects a Load request with zero Amount whose StartDate is after EndDate; every other request
 * passes.
 */
using TORLAFEN.Protocol;

namespace TORLAFEN.Data
{
	public class StartEndRestraint : PriceRestraint
	{
		#region Overrides

		public override string Key => "StartEndRestraint";

		public override bool Validate(PriceRequest item)
		{
			if (item.Subscribe == SubscribeType.Load && item.Amount == 0 && item.StartDate > item.EndDate)
				return false;

			return true;
		}

		#endregion
	}
}
