namespace TORLAFEN.API
{
	using System;
	using TORLAFEN.API.Bases;
	using TORLAFEN.Data;

	/// <summary>
	/// Volatility data for one contract, keyed by that contract's ID.
	/// </summary>
	public class ContractVolatility : IDObject<int>, IKeyed<int>
	{
		public int Key => ID;

		public Contract Contract { get; }

		/// <summary>
		/// Indicates if this value is provided by volatilities service according to remote configuration
		/// </summary>
		public bool IsDefault { get; private set; }

		/// <summary>
		/// Type of volatility represented in this entry
		/// </summary>
		public VolatilityType Type { get; private set; }

		/// <summary>
		/// Period in days used to calculate this volatility
		/// </summary>
		public int CalculationPeriod { get; private set; }

		/// <summary>
		/// Volatility value
		/// </summary>
		public double Volatility { get; private set; }

		/// <summary>
		/// Threshold used to calculate this volatility
		/// </summary>
		public double Threshold { get; private set; }

		/// <summary>
		/// Price change in pips
		/// </summary>
		public double PriceChange { get; private set; }

		/// <summary>
		/// Price change in percentage
		/// </summary>
		public double PriceChangePercent { get; private set; }

		/// <summary>
		/// Time of the last volatility update in UTC
		/// </summary>
		public DateTime LastUpdate { get; private set; }

		/// <summary>
		/// Indicates if the volatility is valid
		/// </summary>
		public bool IsValid { get; private set; }

		internal ContractVolatility(Contract contract, TORLAFEN.Data.ContractVolatility volatility) : base(contract.ID)
		{
			this.Contract = contract;

			this.Type = volatility.Type;
			this.IsDefault = volatility.IsDefault;
			this.LastUpdate = volatility.LastUpdate;
			this.IsValid = volatility.IsValid;

			// Invalid entries keep their type, flags and time, but their numbers are reset to NaN
			// and the period to 0.
			if (this.IsValid)
			{
				this.Threshold = volatility.Threshold;
				this.Volatility = volatility.Volatility;
				this.PriceChange = volatility.PriceChange;
				this.CalculationPeriod = volatility.Period;
				this.PriceChangePercent = volatility.PriceChangePercent;
			}
			else
			{
				this.ResetValues();
			}
		}

		/// <summary>
		/// Takes another entry for the same contract ID; null input or a different ID throws.
		/// </summary>
		internal void Update(ContractVolatility volatility)
		{
			if (volatility == null) throw new ArgumentNullException();
			if (this.ID != volatility.ID) throw new InvalidOperationException("Contract ID mistmatch");

			this.Type = volatility.Type;
			this.IsDefault = volatility.IsDefault;
			this.LastUpdate = volatility.LastUpdate;
			this.IsValid = volatility.IsValid;

			if (volatility.IsValid)
			{
				this.Threshold = volatility.Threshold;
				this.Volatility = volatility.Volatility;
				this.PriceChange = volatility.PriceChange;
				this.CalculationPeriod = volatility.CalculationPeriod;
				this.PriceChangePercent = volatility.PriceChangePercent;
			}
			else
			{
				this.ResetValues();
			}
		}

		/// <summary>
		/// NaN marks a value as absent, so it is not mistaken for a real zero volatility.
		/// </summary>
		internal void ResetValues()
		{
			this.CalculationPeriod = 0;
			this.Threshold = Double.NaN;
			this.Volatility = Double.NaN;
			this.PriceChange = Double.NaN;
			this.PriceChangePercent = Double.NaN;
		}
	}

	public sealed class ContractVolatilityList : IDList<int, ContractVolatility>
	{
		/// <summary>
		/// Stores the first entry for an ID; later entries update it in place, so references
		/// already handed out stay current.
		/// </summary>
		internal ContractVolatility AddOrUpdate(ContractVolatility volatility)
		{
			this.Dictionary.TryGetValue(volatility.ID, out var result);

			if (result == null)
			{
				base.Add(volatility.ID, volatility);
				return volatility;
			}
			else
			{
				result.Update(volatility);
				return result;
			}
		}
	}
}
