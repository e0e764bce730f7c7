/*
 * Turns a data-layer contract record and its base contract into an API Contract. Create derives
 * each value in a fixed order: the kind, the expiration date, a sort key, a month-year string read
 * back from that key, an option suffix, and finally the display symbol built from the month-year
 * and suffix. All of these go to the Contract constructor. CreateForward runs the same path with
 * no core, parent or legs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TORLAFEN.API.Bases;
using TORLAFEN.Data;

namespace TORLAFEN.API
{
	/// <summary>
	/// Builds API contracts from data records. Equities and spot forex have no expiration
	/// (GetExpirationDate, GetSortKey); GetSymbol also takes the server's symbol for the futures
	/// family.
	/// </summary>
	internal class CreateContract : ICreateContract
	{
		private const Char ContinuousContractChar = '@';

		public Contract Create(Core core, Data.Contract contract, Contract parent, List<Leg> legs, BaseContract baseContract)
		{
			var contractKind = GetContractKind(contract, baseContract);
			var expirationDate = GetExpirationDate(baseContract, contract, contractKind);

			// The sort key must come before the month-year, because GetMonthYear reads
			// sortKey.MonthYear rather than the record's ExpirationMonth. For forwards, this makes
			// the month-year follow the expiration date.
			var sortKey = GetSortKey(contract, baseContract, contractKind, expirationDate);

			var monthYear = GetMonthYear(baseContract, contract, sortKey);

			// The suffix is computed before the symbol because option-on-exchange symbols append
			// it.
			var suffix = Suffix(contractKind, baseContract, contract);
			var symbol = GetSymbol(baseContract, contract, parent, contractKind, legs, monthYear, suffix);

			return new Contract(core, contract, parent, legs, baseContract, contractKind, sortKey, expirationDate, symbol, monthYear, suffix);
		}

		/// <summary>
		/// Parent and legs are null here. A compound kind therefore falls back to the bare base
		/// symbol in GetSymbol.
		/// </summary>
		public Contract CreateForward(Data.Contract contract, BaseContract baseContract)
		{
			return Create(null, contract, null, null, baseContract);
		}

		private static ContractKind GetContractKind(Data.Contract contract, BaseContract baseContract)
		{
			// A record whose kind is NOT_SET inherits the base contract's kind.
			return contract.ContractKind == ContractKind.NOT_SET ? baseContract.ContractKind : contract.ContractKind;
		}

		public String Suffix(ContractKind contractKind, BaseContract baseContract, Data.Contract contract)
		{
			// Only option kinds get a put/strike suffix; every other kind gets an empty string.
			return contractKind.IsOption() ? Data.Contract.GetSuffix(baseContract.ContractKind, contract.Put, contract.Strike, baseContract.StrikeDisplayFactor) : String.Empty;
		}

		private static DateTime GetExpirationDate(BaseContract baseContract, Data.Contract contract, ContractKind contractKind)
		{
			// Returns MaxValue when the kind is EQUITY or the base kind is SPOTFOREX: those never
			// expire. Every other kind, futures and their options included, keeps the contract's
			// expiration date.
			if (contractKind == ContractKind.EQUITY || baseContract.ContractKind == ContractKind.SPOTFOREX)
				return DateTime.MaxValue;
			return contract.ExpirationDate;
		}

		private static ContractSortKey GetSortKey(Data.Contract contract, BaseContract baseContract, ContractKind contractKind, DateTime expirationDate)
		{
			// Non-expiring contracts sort by base symbol and the record's month, with 0 in the
			// third slot.
			if (contractKind == ContractKind.EQUITY || baseContract.ContractKind == ContractKind.SPOTFOREX)
				return new ContractSortKey(baseContract.Symbol, contract.ExpirationMonth, 0);

			// Forwards pack the expiration as (Year - 2000) * 100 + Month, so year-part 24 and
			// month 3 give 2403, and the day goes in the third slot.
			if (contractKind == ContractKind.FORWARD)
				return new ContractSortKey(baseContract.Symbol, (expirationDate.Year - 2000) * 100 + expirationDate.Month, expirationDate.Day);
			// The third slot is the strike scaled by 100000, plus 1 for puts. A 1.5 put gives
			// 150001 and the 1.5 call gives 150000, so the call sorts just before the put at the
			// same strike.
			return new ContractSortKey(baseContract.Symbol,
				contract.ExpirationMonth,
				(Int32) ((Single) contract.Strike * 100000f) + (contract.Put ? 1 : 0));
		}

		private static String GetSymbol(BaseContract baseContract, Data.Contract contract, Contract parent, ContractKind contractKind, List<Leg> legs,
			String monthYear, String suffix)
		{
			// This branch is taken when the kind is EQUITY, or the base kind is FUTURE,
			// OPT_ON_FUT, OPT_ON_FUT_SPREAD or SPOTFOREX. Of these, only an EQUITY base contract
			// uses the base symbol.
			if (!(contractKind != ContractKind.EQUITY && baseContract.ContractKind != ContractKind.FUTURE && baseContract.ContractKind != ContractKind.OPT_ON_FUT && baseContract.ContractKind != ContractKind.OPT_ON_FUT_SPREAD) || baseContract.ContractKind == ContractKind.SPOTFOREX)
				return baseContract.ContractKind == ContractKind.EQUITY ? baseContract.Symbol : contract.Symbol;
			if (baseContract.ContractKind == ContractKind.OPT_ON_EXCH)
				return parent.Symbol + " " + monthYear + " " + suffix;
			if (baseContract.ContractKind == ContractKind.COMMODITY)
				return String.Format("{0}{1} {2}", baseContract.Symbol, GetMonthYear(contract.ExpirationMonth), Data.Contract.GetSuffix(baseContract.ContractKind, contract.Put, (Single) contract.Strike, baseContract.StrikeDisplayFactor));
			// Every kind at or above COMPOUND_DECLARATION in enum order is treated as a compound.
			// Without legs or compound data, it gets just the base symbol.
			if (contractKind >= ContractKind.COMPOUND_DECLARATION)
			{
				var compound = contract.Compound;
				if (legs == null || compound == null)
					return baseContract.Symbol;
				// Each leg is reduced to a descriptor that ComposeContractName turns into the
				// compound's name.
				return compound.ComposeContractName(baseContract.Symbol, contract.ExpirationDate, legs.ConvertAll(leg => new Compound.CommonLegDeclaration
				{
					Quantity = leg.Quantity,
					ExpirationDate = leg.Contract.ExpirationDate,
					IsEquity = leg.Contract.IsEquityAsset,
					IsFuture = leg.Contract.IsFuture,
					IsOption = leg.Contract.IsOption,
					IsForex = leg.Contract.IsForex,
					MonthYear = GetLegMonthYear(leg),
					Suffix = leg.Contract.Suffix,
				}));
			}
			if (contractKind == ContractKind.FORWARD)
				return contract.Symbol;
			if (contractKind == ContractKind.CONTINUOUS)
				return ContinuousContractChar + baseContract.Symbol;
			// The remaining kinds read as base symbol plus month-year, with no separator.
			return baseContract.Symbol + monthYear;
		}

		private static String GetMonthYear(Int32 expirationMonth)
		{
			// The month part (value % 100) indexes ContractMonths from 1, so it must be at least
			// 1. The year is the last two digits of value / 100; for example, 202403 yields
			// ContractMonths[2] followed by "24".
			return String.Concat(Strings.ContractMonths[(expirationMonth % 100) - 1].ToString(), ((expirationMonth/100)%100).ToString());
		}

		private static String GetMonthYear(BaseContract baseContract, Data.Contract contract, ContractSortKey sortKey)
		{
			// Exchange options format the month-year together with their expiration type; all
			// other kinds use the plain month-year format.
			return baseContract.ContractKind == ContractKind.OPT_ON_EXCH
				? Data.Contract.GetEquityOptionsExpiration(contract.ExpirationType, sortKey.MonthYear)
				: Data.Contract.GetMonthYear(sortKey.MonthYear);
		}

		private static String GetLegMonthYear(Leg leg)
		{
			// Futures and option legs use their own month-year. A non-forward leg of another kind
			// gets null. A forward leg uses its tenor name without underscores, or its date as
			// yyyy/MM/dd when the tenor is NOT_SET.
			return ((leg.Contract.IsFuture || leg.Contract.IsOption)) ? leg.Contract.MonthYear
				: ((leg.Contract.BaseContract.ContractKind != ContractKind.FORWARD) ? null
					: ((leg.Contract.Tenor != Tenor.NOT_SET) ? leg.Contract.Tenor.ToString().Replace("_", "")
						: leg.Contract.ExpirationDate.ToString("yyyy/MM/dd"))); // actually forward contract date
		}
	}
}
