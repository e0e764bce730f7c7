/*
 * Exposes a contract's risk limits through one RiskLimitParameters list that Update refills in
 * place.
 */
using TORLAFEN.Data;

namespace TORLAFEN.API
{
	public class ContractRiskLimit
	{
		public RiskLimitParameters RiskLimitParameters
		{
			get;
			private set;
		}

		internal ContractRiskLimit(TORLAFEN.Data.ContractRiskLimit data)
		{
			RiskLimitParameters = new RiskLimitParameters();
			// There is no null check here, so data must be non-null.
			Update(data);
		}

		internal void Update(TORLAFEN.Data.ContractRiskLimit data)
		{
			RiskLimitParameters.Update(data.Limits);
		}
	}
}
