using System;

using TORLAFEN.Data;

namespace TORLAFEN.API
{
	/// <summary>
	/// Represents the position of contract on an account.
	/// </summary>
	public interface IPosition
	{
		/// <summary>
		/// the key of this position.
		/// </summary>
		Contract ID { get; }

		/// <summary>
		/// whether this position tracks iterative change only (as for detailed server-side positions - monitor) or covers the full position history (as for brokerage positions in Trade)
		/// </summary>
		bool Detailed { get; }
		/// <summary>
		/// Owning account.
		/// </summary>
		Account Account { get; }
		Contract Contract { get; }
		/// <summary>
		/// Multiplier from price to value per contract.
		/// </summary>
		double ContractSize { get; }
		/// <summary>
		/// Values prefixed Currency are in the contract's currency. The plain ones are in base
		/// currency.
		/// </summary>
		double CurrencyMarketValue { get; }
		double MarketValue { get; }
		double CurrencyCostBasis { get; }
		double CostBasis { get; }
		PositionFillList Fills { get; }
		DateTime Date { get; }
		double RealizedCommissions { get; }
		double OpenCommissions { get; }
		double CurrencyMaintenanceMargin { get; }
		double MaintenanceMargin { get; }
		double CurrencyInitialMargin { get; }
		double InitialMargin { get; }

		/// <summary>
		/// Time up to which fills are included.
		/// </summary>
		DateTime CutOff { get; }

		string DisplayContractSymbol { get; }
		Contract PositionContract { get; }

		double MarketPrice { get; }

		/// <summary>
		/// Volume and average price of long, short and net holdings, and the previous day's
		/// position.
		/// </summary>
		VolPrice Long { get; }
		VolPrice Short { get; }
		VolPrice Net { get; }
		VolPrice Prev { get; }

		double CurrencyNetGain { get; }
		double NetGain { get; }

		/// <summary>
		/// Open trade equity.
		/// </summary>
		double CurrencyOTE { get; }
		double OTE { get; }

		double CurrencyGain { get; }
		double Gain { get; }

		/// <summary>
		/// Profit and loss against the settlement price.
		/// </summary>
		double CurrencySettlePnL { get; }
		double SettlePnL { get; }

		/// <summary>
		/// Hypothetical profit and loss.
		/// </summary>
		double CurrencyHypoPnL { get; }
		double HypoPnL { get; }
	}
}
