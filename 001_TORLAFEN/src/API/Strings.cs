using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.ComponentModel;

namespace TORLAFEN.API
{
	/// <summary>Helper methods and predefined strings.</summary>
	public static class Strings
	{
		/// <summary>Names of standard order types.</summary>
		public static string[] OrderTypeNames = {
                                   "Market",
                                   "Limit",
                                   "Stop",
                                   "Stop Limit",
                                   "Market If Touched",
                                   "Market To Limit",
                                   "Market On Open",
                                   "Market On Close",
                                   "Market On Pit Open",
                                   "Market On Pit Close",
                                   "Trailing Stop",
                                   "Trailing Stop Limit",
                                   "Iceberg"
                               };

		/// <summary>Format strings for standard order types.</summary>
		public static string[] OrderTypeFmts = {
			"MKT",
			"LMT {0}",
			"STP {0}",
			"STP {0} LMT {1}",
			"MIT {0}",
			"MKT2LMT",
			"MOO",
			"MOC",
			"MOOPit",
			"MOCPit",
			"TrSTP {0}",
			"TrSTP {0} LMT {1}",
			"Iceberg {0}"
		};

		/// <summary>
		/// The empty key makes an unnamed currency display as the dollar sign.
		/// </summary>
		private static readonly Dictionary<string, string> CurrencySigns = new Dictionary<string, string>();
		public static string[] ContractTypeName = { "Electronic", "Pit", "Day/Night", "SideBySide" };

		/// <summary>Fixed list of contract months in the order of F, G, ..., X</summary>
		public const string ContractMonths = "FGHJKMNQUVXZ";

		/// <summary>For <see cref="MoneyToString(string,double)"/>.</summary>
		public const string MoneyFormat = "#,0.00";

		/// <summary>Format string for the base currency.</summary>
		public const string BaseCurrencyMoneyFormat = "$" + MoneyFormat;

		static Strings()
		{
			CurrencySigns[string.Empty] = "$";
			CurrencySigns["USD"] = "$";
			CurrencySigns["GBP"] = "£";
			CurrencySigns["EUR"] = "€";
		}

		/// <summary>
		/// Formats a string representation of the currency of interest.
		/// </summary>
		/// <param name="currencyName">Name of the currency of interest.</param>
		public static string GetCurrencySign(string currencyName)
		{
			string s;
			// Asterisks are removed before lookup, so "USD*" maps to "$"; unknown names come back
			// unchanged, asterisk and all. A null name throws.
			if (CurrencySigns.TryGetValue(currencyName.Replace("*",""), out s))
				return s;

			return currencyName;
		}
		/// <summary>Formats money value in specified currency.</summary>
		public static string MoneyToString(string currencyName, double value)
		{
			return GetCurrencySign(currencyName) + value.ToString(MoneyFormat);
		}

		private static T MaxEnumVal<T>()
		{
			T[] values = (T[])System.Enum.GetValues(typeof(T));
			return values[values.Length - 1];
		}

		/// <summary>
		/// Returns the mask of price with fractions for specified format and ticksize.
		/// </summary>
		public static string GetPriceMask( int priceFormat, double tickSize )
		{
			// Any formatting failure is returned as the exception message instead of a mask.
			try
			{
			return new PriceIntern( priceFormat, 0, tickSize, 0 ).getPriceMask( );
			}
			catch ( System.Exception e )
			{
				return e.Message;
			}
		}


		/// <summary>
		/// Converts price format pair to string in current culture formant.
		/// </summary>
		/// <param name="priceFormat">Number of price decimals. May be negative or zero.</param>
		/// <param name="priceMultiplier">Risk adjusted price multiplier for normalization.</param>
		/// <param name="tickSize">The incremental step in tick size.</param>
		/// <param name="price">The price value.</param>
		/// <returns>String representation of the price.</returns>
		public static string PriceToString(int priceFormat, int priceMultiplier, double tickSize, double price)
		{
			return new PriceIntern(priceFormat, priceMultiplier, tickSize, price).ToString();
		}

		/// <summary>
		/// Converts price format pair to string in current culture formatting.
		/// </summary>
		/// <param name="priceFormat">Number of price decimals. May be negative or zero.</param>
		/// <param name="priceMultiplier">Risk adjusted price multiplier for normalization.</param>
		/// <param name="tickSize">The incremental step in tick size.</param>
		/// <param name="price">The price value.</param>
		/// <returns>String representation of the price.</returns>
		public static string PriceToString(int priceFormat, int priceMultiplier, double tickSize, double price, System.Globalization.CultureInfo culture)
		{
			return new PriceIntern(priceFormat, priceMultiplier, tickSize, price).ToString(culture);
		}
		
		/// <summary>
		/// Converts price format pair to string in current culture formatting.
		/// </summary>
		/// <param name="priceFormat">Number of price decimals. May be negative or zero.</param>
		/// <param name="priceMultiplier">Risk adjusted price multiplier for normalization.</param>
		/// <param name="tickSize">The incremental step in tick size.</param>
		/// <param name="price">The price value.</param>
		/// <returns>String representation of the averaged price.</returns>
		public static string AvgPriceToString( int priceFormat, int priceMultiplier, double tickSize, double price )
		{
			// A non-negative format gives decimal ticks, e.g. 2 gives 0.01; a negative one gives
			// fractions, e.g. -32 gives 1/32.
			double realTickSize = ( priceFormat >= 0 ) ? 
				System.Math.Pow( 10, -priceFormat ) : 
				1.0 / -priceFormat;
			
			// The finer of the two ticks wins, so averages keep at least the contract's tick
			// resolution.
			if ( tickSize > 0.0 && realTickSize > tickSize )
				realTickSize = tickSize;

			return new PriceIntern( priceFormat, priceMultiplier, realTickSize, price).ToString( );
		}

		/// <summary>
		/// Parses head of the string until the separator.
		/// </summary>
		/// <param name="str">A string to parse.</param>
		/// <param name="separator">The separator.</param>
		/// <returns>Substring from the beginning to separator</returns>
		public static string Head(string str, string separator)
		{
			// Without the separator, Head returns empty while Tail returns the whole string.
			int i = str.IndexOf(separator);
			return i == -1 ? string.Empty : str.Substring(0, i);
		}

		/// <summary>
		/// Parses tail of the string from the separator until the end.
		/// </summary>
		/// <param name="str">A string to parse.</param>
		/// <param name="separator">The separator.</param>
		/// <returns>Substring from the separator to the end</returns>
		public static string Tail(string str, string separator)
		{
			int i = str.IndexOf(separator);
			// Skips only one character past the match, so multi-character separators leave part of
			// the separator in the tail.
			return i == -1 ? str : str.Substring(i + 1);
		}

		/// <summary>
		/// Converts Universal Time ticks into Execution Time string representation.
		/// </summary>
		/// <returns>String representation of the execution time</returns>
		public static string UTCExecutionTimeToText(System.DateTime value)
		{
			// The boundary sentinels are left unconverted so ExecutionTimeToText still recognises
			// them as "default".
			if(value != Version.MinimumStart &&  value != Version.MaximumEnd)
				value = value.ToLocalTime();
			return ExecutionTimeToText(value);
		}

		/// <summary>
		/// Converts Execution Time value into its string representation.
		/// </summary>
		/// <returns>String representation of the execution time</returns>
		public static string ExecutionTimeToText(System.DateTime value)
		{
			if (value <= Version.MinimumStart || value >= Version.MaximumEnd)
				return "default";

			// Today's times show only the time; other days include the date.
			return value.Date != System.DateTime.Today
			? value.ToString()
			: value.ToLongTimeString();
		}

		/// <summary>
		/// Check whether a Execution Time value is a default. Default values corresponds to DateTime.Now +/- one year.
		/// </summary>
		/// <returns>True if time value is a default, False otherwise.</returns>
		public static bool IsDefaultTime(System.DateTime value)
		{
			// Anything more than 365 days from now is treated as a placeholder, not a real time.
			return (Math.Abs((value - System.DateTime.Now).TotalDays) > 365);
		}

		/// <summary>
		/// Converts Execution Time string into Execution Time value.
		/// </summary>
		/// <param name="text">Execution Time as string.</param>
		/// <param name="defaultvalue">Default value to be validated.</param>
		/// <returns>Execution Time value corresponds to its string representation</returns>
		public static System.DateTime TextToExecutionTime(string text, System.DateTime defaultvalue, System.DateTime minimumtime)
		{
			System.DateTime res;
			if (!System.DateTime.TryParse(text, out res))
				res = defaultvalue;
			else if (minimumtime > res)
				// converts "5:53:30 PM" toward tomorrow 5:53 PM
				res = res.AddDays((int)(minimumtime - res).TotalDays + 1);
			return res;
		}

		internal static System.DateTime Max(System.DateTime x, System.DateTime y)
		{
			return x > y ? x : y;
		}

		internal static string FormatExectime(string prefix, System.DateTime timestamp)
		{
			// Placeholder times print as nothing, including the prefix.
			if (IsDefaultTime(timestamp))
				return string.Empty;

			timestamp = timestamp.ToLocalTime();

			string tstr = timestamp.Date == System.DateTime.Today
			              ? timestamp.ToLongTimeString()
			              : timestamp.ToString();

			return prefix + tstr;
		}
		
		internal static void CheckStringArgNotEmpty(string arg, string argName)
		{
			// Both null and empty raise ArgumentNullException.
			if (string.IsNullOrEmpty(arg))
				throw new System.ArgumentNullException(argName);
		}

		/// <summary>Produces a string representation of an order side for the given contract.</summary>
		public static string FormatSide(Contract contract, Data.OrderSide side)
		{
			return (contract != null && contract.BaseContract.ContractKind == Data.ContractKind.Option) 
				? FormatEquityOptionSide(side)
                : Tools.ExpandCamelCasing(side.ToString());
		}

		/// <summary>Formats a quantity, compressing it for contracts that require it.</summary>
		public static string FormatQuantity(Contract contract, int quantity)
		{
			return QuantityFormattingRequired(contract) ? KiloNumberFormatter.Format(quantity) : quantity.ToString();
		}

		public static bool QuantityFormattingRequired(Contract contract)
		{
			if(contract == null)
			{
				return false;
			}
			// && binds tighter than ||, so a plain equity contract qualifies on its own; otherwise
			// a compound contract qualifies when its first leg is an equity.
			return contract.CompoundType != Data.CompoundType.Undefined
			           && contract.Legs != null
			           && contract.Legs.Count > 0
			           && contract.Legs[0].Contract.BaseContract.ContractKind
			              == Data.ContractKind.Equity || contract.BaseContract.ContractKind == Data.ContractKind.Equity;
		}

		/// <summary>Returns of short string presentation of a <see cref="Data.OrderSide"/> for equity option contracts.</summary>
		public static string FormatEquityOptionSide(Data.OrderSide side)
		{
			switch(side)
			{
				case Data.OrderSide.Buy:
					return "Buy To Open";
				case Data.OrderSide.Sell:
					return "Sell To Close";
				case Data.OrderSide.SellShort:
					return "Sell To Open";
				case Data.OrderSide.BuyToCover:
					return "Buy To Close";
				default:
					return side.ToString();
			}
		}

		/// <summary>Returns of extra short string presentation of a <see cref="Data.OrderSide"/> for equity option contracts.</summary>
		public static string FormatShortEquityOptionSide(Data.OrderSide side)
		{
			switch(side)
			{
				case Data.OrderSide.Buy:
					return "BTO";
				case Data.OrderSide.Sell:
					return "STC";
				case Data.OrderSide.SellShort:
					return "STO";
				case Data.OrderSide.BuyToCover:
					return "BTC";
				default:
					return side.ToString();
			}
		}

		/// <summary>Returns of extra short string presentation of a <see cref="Data.OrderSide"/> for equity contracts.</summary>
		public static string FormatShortEquitySide(Data.OrderSide side)
		{
			switch(side)
			{
				case Data.OrderSide.Buy:
					return "Buy";
				case Data.OrderSide.Sell:
					return "Sell";
				case Data.OrderSide.SellShort:
					return "Short";
				case Data.OrderSide.BuyToCover:
					return "BuyToCover";
				default:
					return side.ToString();
			}
		}

		/// <summary>Returns of short string prefix of a <see cref="Data.TradingSession"/>.</summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public static string FormatTradingSession(Data.TradingSession tradingSession)
		{
			switch(tradingSession)
			{
				case Data.TradingSession.PM:
					return "Ext.PM";
				case Data.TradingSession.AM:
					return "Ext.AM";
				default:
					return string.Empty;
			}
		}

		/// <summary>
		/// Formats long numbers using B, M, K symbols for compressing the resulting string.
		/// </summary>
		public static class KiloNumberFormatter
		{
			/// <summary>
			/// Lazy groups still match the whole string because of the anchors; the fraction and
			/// suffix are optional.
			/// </summary>
			private static readonly Regex Regex = new Regex(@"^([+-])?(\d+?)(\.(\d+?))?([BMK])?$");

			/// <summary>
			/// Ordered largest first so Find picks the biggest level the value reaches.
			/// </summary>
			private static readonly List<Level> Levels = new List<Level>
				{
					new Level(9, "B"),
					new Level(6, "M"),
					new Level(3, "K")
				};

			/// <summary>
			/// Formats an integral number using B, M, K symbols for compressing the resulting string.
			/// </summary>
			public static string Format(long value)
			{
				Level level = GetLevel(value);
				if (level == null)
				{
					return value.ToString();
				}

				string buffer = Math.Abs(value).ToString();
				string sign = value < 0 ? "-" : string.Empty;

				// The last DigitCount digits become the fraction with trailing zeros trimmed, e.g.
				// 1,250,000 gives "1.25M" and 1,000,000 gives "1M".
				int intCount = buffer.Length - level.DigitCount;
				string intPat = buffer.Substring(0, intCount);
				string frcPat = buffer.Substring(intCount).TrimEnd('0');

				return (sign + intPat + (frcPat.Length > 0 ? "." + frcPat : string.Empty) + level.Symbol);
			}

			private static Level GetLevel(string symbol)
			{
				if (string.IsNullOrEmpty(symbol))
				{
					return null;
				}

				symbol = symbol.ToUpperInvariant();
				return Levels.Find(level => level.Symbol == symbol);
			}

			private static Level GetLevel(long value)
			{
				// Values below 1000 get no level and print unchanged.
				return Levels.Find(level => (Math.Abs(value) >= level.Value));
			}

			/// <summary>Parses string presentation of a long number compressed by K, M, B symbols.</summary>
			public static long? Parse(string s)
			{
				if (string.IsNullOrEmpty(s))
				{
					return null;
				}

				Match m = Regex.Match(s.ToUpperInvariant());

				if (!m.Success)
				{
					return null;
				}

				string sign = m.Groups[1].Value;
				string intPat = m.Groups[2].Value;
				string frcPat = m.Groups[4].Value;
				string sym = m.Groups[5].Value;

				long val;
				// Overflowing integer parts return null rather than throwing.
				if(!long.TryParse( sign + intPat, out val ))
					return null;

				Level lv = GetLevel(sym);

				if (null == lv)
				{
					return val;
				}

				// Scaling by the level can overflow silently, e.g. a huge B value wraps around.
				val *= lv.Value;

				if (frcPat.Length > 0)
				{
					// The fraction is fitted to the level's digit count: excess digits are cut,
					// short ones padded, e.g. "1.5K" gives 1000 + 500 = 1500.
					if (frcPat.Length > lv.DigitCount)
					{
						frcPat = frcPat.Substring(0, lv.DigitCount);
					}
					else if (frcPat.Length < lv.DigitCount)
					{
						frcPat = frcPat.PadRight(lv.DigitCount, '0');
					}

					// The sign is reapplied to the fraction so "-1.5K" gives -1500, not -500.
					long p = long.Parse(sign + frcPat);
					val += p;
				}

				return val;
			}

			private class Level
			{
				public readonly int DigitCount;
				public readonly string Symbol;
				public readonly long Value;

				public Level(int digitCount, string symbol)
				{
					Value = (long)Math.Pow(10, digitCount);
					DigitCount = digitCount;
					Symbol = symbol;
				}
			}

		}

	}
}
