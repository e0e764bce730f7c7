/*
 * Describes a base contract as a tagged serializable record of naming, pricing, session times,
 * exchange, currency and expiration data, plus its list of extended parameters. Kind packs two
 * values: its low 16 bits hold the contract kind and its higher bits the compound type. Key
 * returns ProviderName.
 */
namespace TORLAFEN.Data
{
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Globalization;
	using ProtoSharp.Core;

	[EditorBrowsable(EditorBrowsableState.Never)]
	public class BaseContract: NamedEntityEx
	{
		[Tag(2)]
		public string	Name;
		[Tag(3)]
		public string	PitName;
		[Tag(4)]
		public string	ProviderName;
		[Tag(5)]
		public string	Description;
		[Tag(6)]
		public int		PriceFormat;
		[Tag(7)]
		public int		PriceMultiplier;
		[Tag(8)]
		public int		GroupID;
		[Tag(9)]
		public bool		Active;
		[Tag(10)]
		public ContractType	Type;
		[Tag(11)]
		public TimeSpan	PitStartTime;
		[Tag(12)]
		public TimeSpan	PitStopTime;
		[Tag(13)]
		public TimeSpan	StartTime;
		[Tag(14)]
		public TimeSpan	StopTime;
		[Tag(15)]
		public TimeSpan	DayClose;

		[Tag(18)]
		public int		Kind;
		[Tag(19)]
		public double	TickSize;
		[Tag(20)]
		public int			ExchangeID;
		[Tag(21)]
		public string		Symbol;
		[MandatoryTag(34)]
		public bool			IsTradable = true;
		[Tag(22)]
		public int			CurrencyID;
		[Tag(23)]
		public double		ContractSize;
		[Tag(24)]
		public string		ParentSymbol;
		[Tag(25)]
		public string		ExchangeName;
		[Tag(26)]
		public string		CurrencyName;
		[Tag(27)]
		public int			FrontExpirationMonth;
		[Tag(30)]
		public ContinuousContractRule	ContinuousContractRule;
		[Tag(32)]
		public DateTime					Timestamp;
		[Tag(33)]
		public double					StrikeDisplayFactor;
		public Contract					FirstContract;
		[Tag(31)]
		public string Months;

		[Tag(28)]
		public bool HasActiveContracts;
		[Tag(29)]
		public List<BaseContractExtendedParameter> ExtParams;

		public override string Key { get { return ProviderName; } }
		public override string ToString()
		{
            return  string.Format(CultureInfo.InvariantCulture, "{0} {1}/{2} {3}",
				ProviderName, Name, PitName, Description);
		}

		/// <summary>
		/// Kind 0x00020005 reads as kind 5 with compound type 2. Setting kind 3 keeps the upper
		/// bits and gives 0x00020003. The 0x7fff0000 mask also clears the sign bit.
		/// </summary>
		public ContractKind ContractKind
		{
			get { return (ContractKind)(Kind & 0xffff); }
			set { Kind = (Kind & 0x7fff0000) | ((int)value & 0xffff); }
		}

		public CompoundType CompoundType
		{
			get { return (CompoundType)(Kind >> 16); }
			// The setter keeps the low 16 kind bits and shifts the new value into the bits above
			// them.
			set { Kind = (Kind & 0xffff) | ((int)value << 16); }
		}

		public bool IsActiveAndTradable { get { return Active && IsTradable; } }
		/// <summary>
		/// ForexForward gives -3, any other non-option kind gives -1, and options give 0.
		/// </summary>
		public int DefaultID
		{
			get
			{
				if(ContractKind == ContractKind.ForexForward)
					return -3;
				if(ContractKind != ContractKind.Option)
					return -1;
				return 0;
			}
		}

		public static DateTime GetBusinessDay(DateTime timestamp, TimeSpan closingTime, TimeSpan closingShift)
		{
			// A timestamp past the day's close plus shift belongs to the next date, and a Sunday
			// result moves to Monday. For example, with a 16:00 close, Saturday 18:00 gives
			// Sunday, which becomes Monday.
			DateTime businessDay = timestamp.Date + TimeSpan.FromDays(timestamp > timestamp.Date + closingTime + closingShift ? 1 : 0);
			return businessDay.DayOfWeek == DayOfWeek.Sunday
				? businessDay.AddDays(1)
				: businessDay;
		}

		public BaseContract Clone()
		{
			// MemberwiseClone is shallow, so the copy shares ExtParams and FirstContract with the
			// original.
			return MemberwiseClone() as BaseContract;
		}
	}
}
