using System;

using TORLAFEN.Data;

namespace TORLAFEN.API
{
	/// <summary>
	/// Position view shared by single accounts and allocation blocks.
	/// </summary>
	public interface IPositionWrapper : IComparable
	{
		/// <summary>
		/// Account or allocation block the position belongs to.
		/// </summary>
		IAccountOrBlock Account { get; }
		Contract Contract { get; }

		double RealizedCommissions { get; }
		double OpenCommissions { get; }

		VolPrice Long { get; }
		VolPrice Short { get; }
		VolPrice Net { get; }
		/// <summary>
		/// Previous session's position.
		/// </summary>
		VolPrice Prev { get; }

		DateTime Date { get; }

		double CurrencyNetGain { get; }
		double NetGain { get; }

		/// <summary>
		/// Open trade equity in contract currency, then in base currency.
		/// </summary>
		double CurrencyOTE { get; }
		double OTE { get; }

		double CurrencyGain { get; }
		double Gain { get; }

		/// <summary>
		/// Profit and loss against settlement.
		/// </summary>
		double CurrencySettlePnL { get; }
		double SettlePnL { get; }

		double CurrencyHypoPnL { get; }
		double HypoPnL { get; }

		double MarketPrice { get; }

		double CurrencyCostBasis { get; }
		double CostBasis { get; }

		double CurrencyMarketValue { get; }
		double MarketValue { get; }

		bool Detailed { get; }

		string DisplayContractSymbol { get; }
		Contract PositionContract { get; }

		/// <summary>
		/// Settable, unlike the other members. It records when the position went into error.
		/// </summary>
		DateTime ErrorDate { get; set; }

		double InitialMargin { get; }
		double MaintenanceMargin { get; }

		double CurrencyInitialMargin { get; }
		double CurrencyMaintenanceMargin { get; }

		PositionFillList Fills { get; }

		/// <summary>
		/// Price multiplier used for values.
		/// </summary>
		double ContractSize { get; }

		ContractKind ContractKind { get; }

		/// <summary>
		/// fetches updated time of this position.
		/// </summary>
		PositionTime Time { get; }

		/// <summary>
		/// return the parent IPositionWrapper.
		/// </summary>
		IPositionWrapper Parent { get; }

		/// <summary>
		/// resets the PositionWrapper to uninitialized state.
		/// helpful if you want to reuse the object.
		/// </summary>
		void Reset();
	}
}
