/*
 * Keeps an account's positions keyed by each contract's PositionContract, so contracts that map to
 * the same position contract share one PositionList. Previous positions and fills are fed to a
 * per-contract pairing method, which is created on first use and cached; its AddFills returns the
 * resulting list. ClearContract drops the list, the open position and the pairing together.
 */
using System;
using System.Collections.Generic;
using TORLAFEN.API.Bases;

namespace TORLAFEN.API
{
	using PairingMethod = TORLAFEN.API.FuturesPairer.PairingMethod;
	
	public class DetailedPositionList : KeyedList<Contract, PositionList>
	{
		private readonly Account _account;
		private readonly Dictionary<Contract, PairingMethod> _pairings = new Dictionary<Contract, PairingMethod>();

		internal readonly PositionIDList OpenPositions = new PositionIDList();

		/// <summary>
		/// Constructor for account independent PositionList to serialize/deserialize.
		/// </summary>
		public DetailedPositionList() { }

		internal DetailedPositionList(Account account)
		{
			_account = account;
		}

		internal Account Account { get { return _account; } }

		private PositionList this[Contract contract] { get { return base[contract.PositionContract]; } }

		public void Add(Contract contract, PositionList poslist)
		{
			base.Add(contract.PositionContract, poslist);
		}

		/// <summary>
		/// An open position is returned only while its net volume is non-zero; otherwise the result
		/// is null.
		/// </summary>
		public Position GetOpenPosition(Contract contract)
		{
			if (OpenPositions.ContainsKey(contract.PositionContract))
			{
				Position pos = OpenPositions[contract.PositionContract];
				if (pos.Net.Volume != 0)
					return pos;
			}

			return null;
		}

		internal PositionList AddPrevPosition(Contract contract, Data.Position prev)
		{
			var volPrice = new VolPrice();
			volPrice.Set(prev);
			return AddPrevPosition(contract, volPrice, prev.OpenTrades);
		}

		internal PositionList AddPrevPosition(Contract contract, VolPrice prev, List<Data.Pairer.Transaction> openTrades)
		{
			// Dropping the cached pairing makes a previous position start with a freshly created
			// one.
			_pairings.Remove(contract.PositionContract);

			if (openTrades != null)
			{
				int opentradesum = Tools.Sum(openTrades, x => x.Quantity);
				// Open trades are used only when their quantities sum to the previous volume.
				// Otherwise a warning is logged and the whole previous position is added as one
				// fill.
				if (opentradesum == prev.Volume)
				{
					var pairing = GetPairing(contract, PairingPreference.UBIX);
					return pairing.AddFills(Tools.Convert(openTrades, openTrade => new PositionFill(openTrade)));
				}
				else
					Data.Log.WriteLine(Data.Severity.Warning, "Sum of open trades does not match to prev pos: {0} {1} {2}@{3} vs {4}", Account, contract, prev.Volume, prev.Price, opentradesum);
			}
			
			return GetPairing(contract, PairingPreference.Basic).AddFills(Tools.Single(new PositionFill(prev)));
		}

		internal PositionList AddFills(Contract contract, IEnumerable<Fill> fills)
		{
			var filllist = Tools.ToList(fills);

			// Fills are paired in ascending ID order.
			filllist.Sort((x, y) => x.ID.CompareTo(y.ID));

			var pairing = GetPairing(contract, PairingPreference.Default);
			return pairing.AddFills(Tools.Convert(filllist, fill => new PositionFill(fill)));
		}

		private PairingMethod GetPairing(Contract contract, PairingPreference preference)
		{
			contract = contract.PositionContract;

			PairingMethod ret;
			// Whatever preference is passed, a missing entry is filled with a BasicPairing, which
			// is then reused for that position contract.
			if (!_pairings.TryGetValue(contract, out ret))
			{
				preference = PairingPreference.Basic;
				ret = new FuturesPairer.BasicPairing(this, contract);
				_pairings[contract] = ret;
			}
			return ret;
		}

		internal void ClearContract(Contract contract)
		{
			contract = contract.PositionContract;
			Remove(contract);
			OpenPositions.Remove(contract);
			_pairings.Remove(contract);
		}

		private enum PairingPreference
		{
			Default,
			UBIX,
			Basic
		}
	}
}
