/*
 * Holds risk limit parameters that Update rebuilds as a whole and that can be looked up by limit
 * type.
 */
using TORLAFEN.API.Bases;
using TORLAFEN.Data;
using TORLAFEN.Protocol;
using System.Collections.Generic;

namespace TORLAFEN.API
{
	public class RiskLimitParameters : BasicList<RiskLimitParameter>
	{
		public RiskLimitParameter this[LimitType limitType]
		{
			get
			{
				// Returns the first match; an absent type yields a new parameter that is not added
				// to the list.
				foreach (RiskLimitParameter item in (IEnumerable<RiskLimitParameter>)this)
				{
					if (item.Type == limitType)
					{
						return item;
					}
				}
				return new RiskLimitParameter(limitType);
			}
		}

		internal RiskLimitParameters()
		{
		}

		internal void Update(RiskLimit riskLimit)
		{
			// Clearing first leaves the list empty, not stale, when riskLimit is null.
			Clear();
			if (riskLimit != null)
			{
				foreach (TORLAFEN.Data.RiskLimitParameter parameter in Tools.NotNull<TORLAFEN.Data.RiskLimitParameter>((IEnumerable<TORLAFEN.Data.RiskLimitParameter>)riskLimit.Parameters))
				{
					Add(new RiskLimitParameter(parameter));
				}
			}
		}
	}
}
