using System;
using TORLAFEN.Protocol;

namespace TORLAFEN.Data
{
	/// <summary>
	/// Restriction on price requests with start dates in future
	/// </summary>
	public class StartInFutureRestraint : PriceRestraint
	{
		#region Overrides

		public override string Key => "StartInFuture";

		public override bool Validate(PriceRequest item)
		{
			// Allows a start up to one day ahead of the current UTC time, covering clients in time
			// zones ahead of UTC.
			if (item.Subscribe == SubscribeType.Load && item.Amount == 0)
				return item.StartDate < DateTime.UtcNow.AddDays(1);

			return true;
		}

		#endregion
	}
}
