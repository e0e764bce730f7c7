/*
 * Holds a user-built multi-leg compound as an ordered list of legs, each a contract with an order
 * side and a quantity whose sign follows the side. Legs come from AddLeg, from a data Compound
 * resolved through a ContractList, or from a text template parsed by Create. Verify rejects an
 * empty list and runs the FX swap checks when the first leg is forex. ToContract folds the legs
 * into a synthetic Contract through CreateContract, and Serialize emits a data Compound with legs
 * numbered by position.
 */
using System;
using System.ComponentModel;
using System.Linq;
using TORLAFEN.API.Bases;
using TORLAFEN.Data;

namespace TORLAFEN.API
{
	[EditorBrowsable(EditorBrowsableState.Never)]
	public class CustomCompoundLegList : BasicList<CustomCompoundLeg> {}

	[EditorBrowsable(EditorBrowsableState.Never)]
	public class CustomCompound : IDObject
	{
		public readonly CustomCompoundLegList Legs = new CustomCompoundLegList();
		public readonly CompoundType CompoundType;
		private readonly Core _core;
		private readonly ICreateContract _createContract = new CreateContract();
			
		internal CustomCompound(Core core, CompoundType compoundType) : base(0)
		{
			_core = core;
			CompoundType = compoundType;
		}

		internal CustomCompound(Core core, Compound data, ContractList contracts) : base(data.ID)
		{
			_core = core;
			CompoundType = data.CompoundType;

			if (data.Legs != null)
			{
				// Leg contracts are looked up by ID in the given list; side and quantity are taken
				// from the record.
				Legs.AddRange(data.Legs.ConvertAll(l => new CustomCompoundLeg(contracts.GetContract(l.ContractID), l.Side, l.Quantity)));
			}
		}

		/// <summary>
		/// First and Last index into Legs, so they need at least one leg. With exactly one leg,
		/// both return the same contract.
		/// </summary>
		private Contract First { get { return Legs[0].Contract; } }
		private Contract Last { get { return Legs[Legs.Count - 1].Contract; } }

		/// <summary>
		/// Callers pass a positive quantity. The leg constructor applies the sign: positive for buy
		/// sides, negative otherwise.
		/// </summary>
		public void AddLeg(Contract contract, OrderSide side, int qty)
		{
			if (contract == null)
				throw new ArgumentNullException("contract");
			if (side == OrderSide.NOT_SET)
				throw new ArgumentOutOfRangeException("side");
			if (qty <= 0)
				throw new ArgumentOutOfRangeException("qty");
			CustomCompoundLeg leg = new CustomCompoundLeg(contract, side, qty);
			Legs.Add(leg);
		}

		/// <summary>
		/// This character separates the compound type from the legs and the legs from each other,
		/// both in templates read by Create and in ToString output.
		/// </summary>
		const Char TemplateLegSeparator = ',';

		#region Verify logic
		/// <summary>
		/// Verify the equity legs in a custom compound
		/// </summary>
		private CustomCompoundError VerifyEquity()
		{
			int countOptions = 0; // options count
			int countEquities = 0; // equities count
			bool checkQty = true;

			int qty = Int32.MinValue; // positive int values only so we can use negative as 'value is undefined'

			// countOptions is the total number of legs the type requires. countEquities is how
			// many of those, at the front, must be non-option legs. Butterfly and condor skip the
			// equal-quantity check.
			switch (CompoundType)
			{
				case CompoundType.BUY_WRITE:
					countOptions = 2;
					break;
				case CompoundType.STRADDLE:
					countOptions = 2;
					break;
				case CompoundType.BUTTERFLY:
					countOptions = 3;
					checkQty = false;
					break;
				case CompoundType.CONDOR:
					countOptions = 4;
					checkQty = false;
					break;
				case CompoundType.COVERED_PUT:
					countOptions = 3;
					countEquities = 1;
					break;
				case CompoundType.STRANGLE:
					countOptions = 2;
					break;
				case CompoundType.STRANGLE_BUY_WRITE:
				case CompoundType.STRANGLE_COVERED_PUT:
					countOptions = 2;
					countEquities = 1;
					break;

				default:
					return CustomCompoundError.UnsupportedCompoundType;
			}

			// The leg count must match the type exactly; for example, a condor needs four legs.
			if (countOptions != Legs.Count)
				return CustomCompoundError.IncorrectLegs;

			Contract equityContract = null;

			// check equities
			for (int i = 0; i < countEquities; i++)
			{
				if (Legs[i].Contract.IsOption)
					return CustomCompoundError.IncorrectLegs;
				
				// At most one equity leg is accepted; a second one is rejected.
				if (equityContract == null)
					equityContract = Legs[i].Contract;
				else
					return CustomCompoundError.IncorrectLegs;

				// multiply quantity by 100 for option
				if (checkQty)
				{
					// When option legs follow, the equity quantity must be a whole multiple of
					// 100. It is then compared in hundreds, so 300 shares matches option legs of
					// quantity 3.
					if (countEquities < Legs.Count)
					{
						if (Legs[i].Quantity % 100 != 0)
							return CustomCompoundError.QtyShouldBeSame;
					}
						
					if (qty == Int32.MinValue)
						qty = Math.Abs(Legs[i].Quantity)/100;
					else if (qty != Math.Abs(Legs[i].Quantity)/100)
						return CustomCompoundError.QtyShouldBeSame;
				}
			}

			// check options
			
			if (equityContract == null)
				equityContract = Legs[countEquities].Contract.ParentContract;

			// Without an equity leg, the first leg's absolute quantity is the one every option leg
			// must match.
			if (countEquities == 0 && checkQty)
				qty = Math.Abs(Legs[0].Quantity);

			// Each option leg must be an option on the same parent. Without an equity leg, that
			// parent is taken from the first option leg.
			for (int i = countEquities; i < countOptions; i++)
			{
				Contract c = Legs[i].Contract;
				if (!c.IsOption)
					return CustomCompoundError.IncorrectLegs;

				if (c.ParentContract != equityContract)
					return CustomCompoundError.IncorrectLegs;

				if (checkQty && qty != Math.Abs(Legs[i].Quantity))
					return CustomCompoundError.QtyShouldBeSame;
			}

			switch (CompoundType)
			{
				case CompoundType.BUY_WRITE:
				case CompoundType.STRADDLE:
				case CompoundType.BUTTERFLY:
				case CompoundType.COVERED_PUT:
				case CompoundType.STRANGLE:
				case CompoundType.STRANGLE_BUY_WRITE:
				case CompoundType.STRANGLE_COVERED_PUT:
					break;

				case CompoundType.CONDOR:
					// A condor may not repeat a contract; every pair of legs is compared.
					for (int i = 0; i < Legs.Count; i++)
						for (int j = i + 1; j < Legs.Count; j++)
							if (Legs[i].Contract == Legs[j].Contract)
								return CustomCompoundError.SymbolAppearedMoreThanOnce;
					break;
			}

			return CustomCompoundError.OK;
		}

		public CustomCompoundError Verify(CustomCompoundOrderType orderType)
		{
            // An empty leg list is rejected first, because VerifyForex reads the first and last
            // legs. Legs that are not forex pass without further checks.
            if (Legs.Count == 0)
				return CustomCompoundError.IncorrectLegs;

			if (Legs[0].Contract.IsForex)
				return VerifyForex();

			return CustomCompoundError.OK;
		}

		private CustomCompoundError VerifyForex()
		{
			if (CompoundType != CompoundType.FX_SWAP)
				return CustomCompoundError.UnsupportedCompoundType;

			// A single leg is both First and Last, so it returns here before Legs[1] is read.
			if (First.ID == Last.ID)
				return CustomCompoundError.SymbolAppearedMoreThanOnce;

			if (First.BaseContract.ID != Last.BaseContract.ID)
				return CustomCompoundError.IncorrectLegs;

			// The first two legs must take opposite buy/sell directions, and neither may be a
			// short side.
			if (Tools.IsBuySide(Legs[0].Side) == Tools.IsBuySide(Legs[1].Side))
				return CustomCompoundError.IncorrectSellBuyDirection;

			if (Tools.IsShortSide(Legs[0].Side) || Tools.IsShortSide(Legs[1].Side))
				return CustomCompoundError.IncorrectSellBuyDirection;

			return CustomCompoundError.OK;
		}
		#endregion

		/// <summary>
		/// Builds a contract whose tick size is the smallest among the legs, whose expiration and
		/// month come from the earliest-expiring leg, and whose size is the signed sum of leg size
		/// times absolute quantity (futures and options on futures times 100). The symbol lists
		/// each leg as sign, quantity and symbol, then an abbreviation of the compound type. For
		/// example, buy 2 A and sell 1 B gives "+2 A -1 B " followed by the abbreviation. Needs at
		/// least one leg.
		/// </summary>
		public Contract ToContract()
		{
			var contractType = new Data.Contract
				{
					Compound = new Data.Compound
					{
						CompoundType = CompoundType,
						Legs = new System.Collections.Generic.List<Data.CompoundLeg>(Legs.Count)
					},
					ContractKind = ContractKind.Compound, // so the contract keeps its legs and compound type
					ContractSize = 0,
					ExpirationDate = DateTime.MaxValue,
					ExpirationMonth = 0,
					TickSize = Double.MaxValue,
					Symbol = String.Empty
				};

			// The base contract borrows its price format, group, currency and exchange from the
			// first leg's base contract.
			var baseContractType = new Data.BaseContract
				{
					Active = true,
					ContractSize = 0,
					Type = ContractType.UNSET,
					CompoundType = CompoundType,
					ContractKind = ContractKind.UNSPECIFIED, 
					PriceFormat = First.BaseContract.PriceFormat,
				};

			// TickSize and ExpirationDate start at their maximum values, so the first leg always
			// replaces them.
			foreach (var leg in Legs)
			{
				contractType.TickSize = Math.Min(contractType.TickSize, leg.Contract.TickSize);
				int qty = Math.Abs(leg.Quantity);
				if (leg.Contract.BaseContract.ContractKind == ContractKind.FUTURE || leg.Contract.BaseContract.ContractKind == ContractKind.OPT_ON_FUT)
					qty *= 100;
				contractType.ContractSize += leg.Contract.ContractSize * qty * (leg.IsBuy ? 1 : -1);
				if (leg.Contract.ExpirationDate < contractType.ExpirationDate)
				{
					contractType.ExpirationDate = leg.Contract.ExpirationDate;
					contractType.ExpirationMonth = leg.Contract.ExpirationMonth;
				}
				contractType.Symbol += String.Format("{0}{1} {2} ", leg.IsBuy ? "+" : "-",
				                                     Math.Abs(leg.Quantity), leg.Contract.Symbol);
			}
			contractType.Symbol += Tools.MakeAbbrev(CompoundType.ToString());
			baseContractType.Symbol = Legs[0].Contract.BaseSymbol;

			var contract = _createContract.Create(_core, contractType, null, new System.Collections.Generic.List<Leg>(
					Tools.Convert(Legs, (CustomCompoundLeg x) => new Leg(x.Contract, x.Quantity, x.Weight))), new BaseContract(
						baseContractType, First.BaseContract.ContractGroup,
						First.BaseContract.Currency, First.BaseContract.Exchange));
				return contract;
		}
		internal Compound Serialize()
		{
			var legs = new System.Collections.Generic.List<CompoundLeg>(Legs.Count);
			foreach (var leg in Legs)
				legs.Add(leg.Serialize());
			// Leg numbers follow list order starting at 0.
			for (int i = 0; i < legs.Count; i++)
				legs[i].LegNo = i;

			return new Compound
				{
					CompoundType = CompoundType,
					Legs = legs,
				};
		}

		/// <summary>
		/// The copy gets new leg objects with the same contract, side and quantity. It is built
		/// with ID 0, not the source's ID.
		/// </summary>
		internal CustomCompound Clone()
		{
			var clone = new CustomCompound(_core, CompoundType);
			clone.Legs.AddRange(Tools.Convert(Legs, (CustomCompoundLeg x) => new CustomCompoundLeg(x.Contract, x.Side, x.Quantity)));
			return clone;
		}

		public override String ToString()
		{
			var result = CompoundType + ",";
			foreach (var leg in Legs)
				result += leg + ",";
			// The trailing separator is dropped, giving "Type,Side Qty Symbol,..." in the same
			// form Create parses.
			return result.Substring(0, result.Length - 1);
		}

		/// <summary>
		/// Returns null if there are fewer than two comma-separated parts, if the type name does
		/// not parse (case is ignored), or if any leg fails to parse.
		/// </summary>
		internal static CustomCompound Create(Core core, String template, MyFunc<string, Contract> getContract)
		{
			var legs = template.Split(TemplateLegSeparator);
			if (legs.Length < 2)
				return null;
			CompoundType compoundType;
			if (!Enum<CompoundType>.TryParse(legs[0], true, out compoundType))
				return null;
			var result = new CustomCompound(core, compoundType);
			foreach (var sleg in legs.Skip(1))
			{
				CustomCompoundLeg leg = CustomCompoundLeg.Create(sleg, getContract);
				if (leg == null)
					return null;
				result.Legs.Add(leg);
			}
			return result;
		}
	}

	[EditorBrowsable(EditorBrowsableState.Never)]
	public class CustomCompoundLeg : Leg
	{
		public readonly OrderSide Side;
		
		/// <summary>
		/// The stored quantity is positive for buy sides and negative otherwise, with a weight of
		/// 1. The Side itself is kept for IsBuy, IsLong and IsToOpen.
		/// </summary>
		internal CustomCompoundLeg(Contract contract, OrderSide side, int qty) : base(contract, Tools.IsBuySide(side) ? Math.Abs(qty) : -Math.Abs(qty), 1)
		{
			Side = side;
		}

		internal bool IsBuy { get { return Tools.IsBuySide(Side); } }
		internal bool IsLong { get { return !Tools.IsShortSide(Side); } }
		internal bool IsToOpen { get { return Tools.IsOpenSide(Side); } }

		internal CompoundLeg Serialize()
		{
			return new CompoundLeg
				{
					ContractID = Contract.ID,
					Quantity = Quantity
				};
		}

		public override string ToString()
		{
			// A leg without a contract prints "unknown" in place of the symbol.
			return String.Format("{0} {1} {2}", Side, Quantity, Contract != null ? Contract.Symbol : "unknown");
		}

		internal static CustomCompoundLeg Create(String sleg, MyFunc<string, Contract> getContract)
		{
			// The text is split into at most three parts, so a symbol containing spaces stays
			// whole. A negative quantity such as the one ToString prints is accepted, because the
			// constructor re-signs it from the side.
			var parts = sleg.Split(new[] {' '}, 3);
			if (parts.Length != 3)
				return null;

			OrderSide orderSide;
			if (!Enum<OrderSide>.TryParse(parts[0], true, out orderSide))
				return null;
			
			int orderQty;
			if (!Int32.TryParse(parts[1], out orderQty))
				return null;

			return new CustomCompoundLeg(getContract(parts[2]), orderSide, orderQty);
		}
	}
}
