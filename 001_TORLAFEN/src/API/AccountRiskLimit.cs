/*
 * Exposes an account's risk limits through one RiskLimitParameters list, kept as the same object
 * while Update refills it.
 */
using TORLAFEN.Data;

namespace TORLAFEN.API
{
	public class AccountRiskLimit
	{
		public RiskLimitParameters RiskLimitParameters
		{
			get;
			private set;
		}

		internal AccountRiskLimit(TORLAFEN.Data.AccountRiskLimit data)
		{
			RiskLimitParameters = new RiskLimitParameters();
			// Null data leaves the list empty.
			if (data != null)
			{
				Update(data);
			}
		}

		internal void Update(TORLAFEN.Data.AccountRiskLimit data)
		{
			RiskLimitParameters.Update(data.Limits);
		}
	}
}
