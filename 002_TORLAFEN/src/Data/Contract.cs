namespace TORLAFEN.Data
{
	using System;
	using System.ComponentModel;
	using System.Globalization;
	using ProtoSharp.Core;

	/// <summary>
	/// One tradable instrument of a base contract: a future month, an option strike, a forward
	/// date or a compound (then Compound holds the legs).
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	public class Contract: IDEntity
	{
		private const string MonthCodes = "FGHJKMNQUVXZ";

		[Tag(2)]
		public int				BaseContractID;
		/// <summary>
		/// Underlying contract of an option; 0 when there is none.
		/// </summary>
		[Tag(3)]
		public int				ParentID;
		[Tag(4)]
		public string			Symbol;
		[Tag(5)]
		public string			EleSymbol;
		[Tag(6)]
		public DateTime			ExpirationDate;
		/// <summary>
		/// Year and month as yymm or yyyymm, e.g. 1712 for December 2017.
		/// </summary>
		[Tag(7)]
		public int				ExpirationMonth;
		[Tag(8)]
		public DateTime			ExpirationTime;
		[Tag(9)]
		public ExpirationType	ExpirationType;
		[Tag(10)]
		public double			TickSize;
		/// <summary>
		/// 0 means the base contract's size.
		/// </summary>
		[Tag(11)]
		public double			ContractSize;
		[Tag(12)]
		public int				CurrencyID;
		/// <summary>
		/// NOT_SET means the kind of the base contract.
		/// </summary>
		[Tag(13)]
		public ContractKind		ContractKind = ContractKind.NOT_SET;
		[Tag(14)]
		public double			Strike;
		[Tag(15)]
		public bool				Put;
		/// <summary>
		/// First option on this contract; 0 when it has no options.
		/// </summary>
		[Tag(16)]
		public int				FirstChildOptionsID;
		[Tag(17)]
		public double			Initial;
		[Tag(18)]
		public double			Maintenance;
		[Tag(19)]
		public Compound			Compound;

		public override string ToString()
		{
			return string.Format("Contract {0} {1}", ID, Symbol);
		}

		/// <summary>
		/// Month code and two-digit year, e.g. 1712 or 201712 gives "Z17"; a month outside 1..12
		/// gives an empty string.
		/// </summary>
		public static string GetMonthYear(int expirationMonth)
		{
			int month = expirationMonth % 100;
			if (month < 1 || month > 12)
				return string.Empty;
			// The year is not padded, as in the API's own month codes: 0901 gives "F9".
			return MonthCodes[month - 1] + ((expirationMonth / 100) % 100).ToString(CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Standard tenor that settles on the given date, counted from today with weekends skipped
		/// (no holidays): today ON, the next business day TN, two business days SP, three SN,
		/// then SP plus 1-3 weeks or 1-6, 9 and 12 months, rolled forward off a weekend. Any other
		/// date gives NOT_SET.
		/// </summary>
		public static Tenor GetTenorFromDate(DateTime date)
		{
			DateTime day = date.Date, today = DateTime.Today;
			DateTime spot = AddBusinessDays(today, 2);
			if (day == today) return Tenor.ON;
			if (day == AddBusinessDays(today, 1)) return Tenor.TN;
			if (day == spot) return Tenor.SP;
			if (day == AddBusinessDays(spot, 1)) return Tenor.SN;
			for (int weeks = 1; weeks <= 3; weeks++)
				if (day == AddBusinessDays(spot.AddDays(7 * weeks), 0))
					return Tenor._1W + (weeks - 1);
			for (int months = 1; months <= 6; months++)
				if (day == AddBusinessDays(spot.AddMonths(months), 0))
					return Tenor._1M + (months - 1);
			if (day == AddBusinessDays(spot.AddMonths(9), 0)) return Tenor._9M;
			if (day == AddBusinessDays(spot.AddMonths(12), 0)) return Tenor._1Y;
			return Tenor.NOT_SET;
		}

		/// <summary>
		/// Moves count business days on; with 0 it only rolls a weekend date to Monday.
		/// </summary>
		private static DateTime AddBusinessDays(DateTime day, int count)
		{
			while (day.DayOfWeek == DayOfWeek.Saturday || day.DayOfWeek == DayOfWeek.Sunday)
				day = day.AddDays(1);
			for (; count > 0; count--)
				do day = day.AddDays(1);
				while (day.DayOfWeek == DayOfWeek.Saturday || day.DayOfWeek == DayOfWeek.Sunday);
			return day;
		}

		/// <summary>
		/// Option suffix: "C" or "P" and the strike scaled by strikeDisplayFactor (0 means 1), e.g.
		/// a put at 12.5 gives "P12.5". Contracts without a strike (a commodity future, say) get an
		/// empty suffix, whatever their kind.
		/// </summary>
		public static string GetSuffix(ContractKind kind, bool put, double strike, double strikeDisplayFactor)
		{
			if (strike == 0 && !put)
				return string.Empty;
			double display = strikeDisplayFactor > 0 ? strike * strikeDisplayFactor : strike;
			// Six decimals at most, which also hides the noise of strikes stored as float.
			return (put ? "P" : "C") + display.ToString("0.######", CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Expiration of an equity option: month abbreviation and two-digit year, marked by its
		/// expiration type, e.g. 1701 gives "JAN17", "JAN17W" for weeklies, "JAN17Q" for
		/// quarterlies and "JAN17EOM" for end of month. A month outside 1..12 gives an empty string.
		/// </summary>
		public static string GetEquityOptionsExpiration(ExpirationType type, int expirationMonth)
		{
			int month = expirationMonth % 100;
			if (month < 1 || month > 12)
				return string.Empty;
			string result = CultureInfo.InvariantCulture.DateTimeFormat.GetAbbreviatedMonthName(month).ToUpperInvariant()
				+ ((expirationMonth / 100) % 100).ToString("00", CultureInfo.InvariantCulture);
			switch (type)
			{
				case ExpirationType.Weekly: return result + "W";
				case ExpirationType.Quarterly: return result + "Q";
				case ExpirationType.EndOfMonth: return result + "EOM";
				default: return result;
			}
		}
	}

	/// <summary>
	/// Expiration cycle of a contract.
	/// </summary>
	public enum ExpirationType
	{
		Regular = 0,
		Weekly = 1,
		Quarterly = 2,
		EndOfMonth = 3
	}

	/// <summary>
	/// Kind of volatility a ContractVolatility holds.
	/// </summary>
	public enum VolatilityType
	{
		Historical = 0,
		Implied = 1
	}

	/// <summary>
	/// Volatility of one contract from the volatility service. When IsValid is false the figures
	/// are not to be used.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	public class ContractVolatility
	{
		[Tag(1)]
		public int				ContractID;
		[Tag(2)]
		public VolatilityType	Type;
		[Tag(3)]
		public bool				IsDefault;
		[Tag(4)]
		public DateTime			LastUpdate;
		[Tag(5)]
		public bool				IsValid;
		[Tag(6)]
		public double			Threshold;
		[Tag(7)]
		public double			Volatility;
		[Tag(8)]
		public double			PriceChange;
		[Tag(9)]
		public double			PriceChangePercent;
		/// <summary>
		/// Days the volatility is calculated over.
		/// </summary>
		[Tag(10)]
		public int				Period;
	}
}
