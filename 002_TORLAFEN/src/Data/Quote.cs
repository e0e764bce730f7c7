using System;
using System.Collections.Generic;
using System.ComponentModel;
using ProtoSharp.Core;

namespace TORLAFEN.Data
{
	/// <summary>
	/// Price snapshot or update of one contract. A null value means "not in this message"; the
	/// fields to be reset on the receiving side are flagged in <see cref="Cleared"/>.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	public class Quote
	{
		[Tag(1)] public int ContractID;
		[Tag(2)] public bool Pit;
		/// <summary>
		/// True for a full snapshot that replaces the stored price; false for an update of the
		/// fields that carry a value.
		/// </summary>
		[Tag(3)] public bool FullQuote;
		[Tag(4)] public PriceFields Cleared;

		[Tag(5)] public double? LastPrice;
		[Tag(6)] public int? LastVol;
		[Tag(7)] public int? CumLastVol;
		[Tag(8)] public DateTime? LastDateTime;
		[Tag(9)] public int? TotalVol;
		[Tag(10)] public double? AskPrice;
		[Tag(11)] public int? AskVol;
		[Tag(12)] public double? BidPrice;
		[Tag(13)] public int? BidVol;
		[Tag(14)] public double? OpenPrice;
		[Tag(15)] public double? HighPrice;
		[Tag(16)] public double? LowPrice;
		[Tag(17)] public double? Change;
		[Tag(18)] public double? ChangePercent;
		[Tag(19)] public int? OpenInterest;
		[Tag(20)] public double? Settlement;
		[Tag(21)] public DateTime? SettlementTimestamp;
		[Tag(22)] public double? PendingSettlement;
		[Tag(23)] public DateTime? PendingSettlementTimestamp;
		/// <summary>Prices not refreshed in the current session.</summary>
		[Tag(24)] public bool OldPrice;
		[Tag(25)] public bool Hidden;

		[Tag(26)] public double? ImpliedVolatility;
		[Tag(27)] public double? TheoreticalPrice;
		[Tag(28)] public double? Delta;
		[Tag(29)] public double? Gamma;
		[Tag(30)] public double? Theta;
		[Tag(31)] public double? Vega;
		[Tag(32)] public double? Rho;

		/// <summary>
		/// Drops the values of the given fields and flags them as cleared, so the receiver resets
		/// them instead of keeping the old ones.
		/// </summary>
		public void Clean(PriceFields fields)
		{
			Cleared |= fields;
			if (Has(fields, PriceFields.AskPrice)) AskPrice = null;
			if (Has(fields, PriceFields.AskVol)) AskVol = null;
			if (Has(fields, PriceFields.BidPrice)) BidPrice = null;
			if (Has(fields, PriceFields.BidVol)) BidVol = null;
			if (Has(fields, PriceFields.ImpliedVolatility | PriceFields.VolatilityMid))
			{
				ImpliedVolatility = null;
				Cleared |= PriceFields.ImpliedVolatility;
			}
			if (Has(fields, PriceFields.TheoreticalPrice | PriceFields.TheoAsk))
			{
				TheoreticalPrice = null;
				Cleared |= PriceFields.TheoreticalPrice;
			}
			if (Has(fields, PriceFields.Delta)) Delta = null;
			if (Has(fields, PriceFields.Gamma)) Gamma = null;
			if (Has(fields, PriceFields.Theta)) Theta = null;
			if (Has(fields, PriceFields.Vega)) Vega = null;
			if (Has(fields, PriceFields.Rho)) Rho = null;
		}

		private static bool Has(PriceFields fields, PriceFields flag)
		{
			return (fields & flag) != 0;
		}
	}

	/// <summary>
	/// One level of the book (DOM). ExchangeID identifies the exchange of Level2 data; Exchange
	/// holds its name once resolved.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	public class PriceLevel
	{
		[Tag(1)] public float Price;
		[Tag(2)] public uint Size;
		[Tag(3)] public string Exchange;
		[Tag(4)] public int ExchangeID;
	}

	[EditorBrowsable(EditorBrowsableState.Never)]
	public class Tick
	{
		[Tag(1)] public DateTime Timestamp;
		[Tag(2)] public float Price;
		[Tag(3)] public ushort Volume;

		public Tick Clone()
		{
			return (Tick)MemberwiseClone();
		}
	}

	[EditorBrowsable(EditorBrowsableState.Never)]
	public class Ticks
	{
		[Tag(1)] public List<Tick> Items;

		/// <summary>
		/// Copies the list and every tick in it.
		/// </summary>
		public Ticks DeepClone()
		{
			var result = new Ticks();
			if (Items != null)
				result.Items = Items.ConvertAll(t => t?.Clone());
			return result;
		}
	}

	/// <summary>
	/// Descriptive data of a quote, in named sections of name/value pairs.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	public class QuoteDetails
	{
		[Tag(1)] public string Description;
		[Tag(2)] public List<QuoteDetailsProperty> Details;
		[Tag(3)] public List<QuoteDetailsProperty> Fundamentals;
		[Tag(4)] public List<QuoteDetailsProperty> EarningsPerShare;
		[Tag(5)] public List<QuoteDetailsProperty> AnalystRecommendations;
		[Tag(6)] public List<QuoteDetailsProperty> DividendInformation;
		[Tag(7)] public List<QuoteDetailsProperty> KeyValuationRatios;
		[Tag(8)] public List<QuoteDetailsProperty> OptionStatistics;
	}

	public class QuoteDetailsProperty
	{
		[Tag(1)] public string Name;
		[Tag(2)] public string Value;
	}
}
