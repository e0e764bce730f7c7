/*
 * Presents the combined position of every account in an allocation block for one contract, through
 * the same IPosition surface as a single account's position. Positions walks the block's items and
 * yields each account's average position for the contract. Each numeric total and each VolPrice is
 * a lazy value built from one of two summing delegates over that sequence, and each is given
 * CheckCalc as its check. CheckCalc compares the stored Revision with the global
 * PositionRevision.CurrentAvgPositionRevision and calls Reset to drop all cached totals once an
 * underlying position has moved past it. Dates, symbol and market price are not cached and are
 * recomputed on every read.
 */
using System;
using System.Collections.Generic;

using TORLAFEN.API.Bases;

namespace TORLAFEN.API
{
	public class ABAggregatedPosition : IDObject<Contract>, IPosition
	{
		/// <summary>
		/// Revision starts at the current global revision, so CheckCalc does not reset anything
		/// until that global revision advances.
		/// </summary>
		internal ABAggregatedPosition(AllocationBlock allocationBlock, Contract contract) : base(contract)
		{
			if (contract == null) throw new ArgumentNullException("contract");

			AllocationBlock = allocationBlock;
			Contract = contract;
			PositionContract = contract;

			// Each lazy total is summed on first read and checked against revisions by CheckCalc,
			// so reads between revision changes reuse the cached value.
			_currencyGain = new LazyValueDouble(CalculateSumFunc(x => x.CurrencyGain), CheckCalc);
			_currencyInitialMargin = new LazyValueDouble(CalculateSumFunc(x => x.CurrencyInitialMargin), CheckCalc);
			_currencyMaintenanceMargin = new LazyValueDouble(CalculateSumFunc(x => x.CurrencyMaintenanceMargin), CheckCalc);
			_currencyNetGain = new LazyValueDouble(CalculateSumFunc(x => x.CurrencyNetGain), CheckCalc);
			_currencyOTE = new LazyValueDouble(CalculateSumFunc(x => x.CurrencyOTE), CheckCalc);
			_currencySettlePnL = new LazyValueDouble(CalculateSumFunc(x => x.CurrencySettlePnL), CheckCalc);
			_gain = new LazyValueDouble(CalculateSumFunc(x => x.Gain), CheckCalc);
			_initialMargin = new LazyValueDouble(CalculateSumFunc(x => x.InitialMargin), CheckCalc);
			_maintenanceMargin = new LazyValueDouble(CalculateSumFunc(x => x.MaintenanceMargin), CheckCalc);
			_netGain = new LazyValueDouble(CalculateSumFunc(x => x.NetGain), CheckCalc);
			_openCommissions = new LazyValueDouble(CalculateSumFunc(x => x.OpenCommissions), CheckCalc);
			_ote = new LazyValueDouble(CalculateSumFunc(x => x.OTE), CheckCalc);
			_realizedCommissions = new LazyValueDouble(CalculateSumFunc(x => x.RealizedCommissions), CheckCalc);
			_settlePnL = new LazyValueDouble(CalculateSumFunc(x => x.SettlePnL), CheckCalc);
			_hypoPnL = new LazyValueDouble(CalculateSumFunc(x => x.HypoPnL), CheckCalc);
			_currencyHypoPnL = new LazyValueDouble(CalculateSumFunc(x => x.CurrencyHypoPnL), CheckCalc);

			_currencyCostBasis = new LazyValueDouble(CalculateSumFunc(x => x.CurrencyCostBasis), CheckCalc);
			_costBasis = new LazyValueDouble(CalculateSumFunc(x => x.CostBasis), CheckCalc);
			_currencyMarketValue = new LazyValueDouble(CalculateSumFunc(x => x.CurrencyMarketValue), CheckCalc);
			_marketValue = new LazyValueDouble(CalculateSumFunc(x => x.MarketValue), CheckCalc);
			// The four volume and price totals use the volume-weighted summing delegate instead of
			// a plain sum.
			_long = new LazyValue<VolPrice>(CalculateSumVolPriceFunc(x => x.Long), CheckCalc);
			_short = new LazyValue<VolPrice>(CalculateSumVolPriceFunc(x => x.Short), CheckCalc);
			_net = new LazyValue<VolPrice>(CalculateSumVolPriceFunc(x => x.Net), CheckCalc);
			_prev = new LazyValue<VolPrice>(CalculateSumVolPriceFunc(x => x.Prev), CheckCalc);

			Revision = PositionRevision.CurrentAvgPositionRevision;
		}

		/// <summary>
		/// Our Internal zero Revision no (int64.MinValue) for object never calculate
		/// </summary>
		private long Revision { get; set; } = long.MinValue;

		private AllocationBlock AllocationBlock { get; }

		/// <summary>
		/// Yields, in the block's item order, each account's average position for this contract and
		/// skips accounts that hold none, so an empty block yields nothing; the sequence is rebuilt
		/// on every enumeration and so follows the block's current items.
		/// </summary>
		private IEnumerable<Position> Positions { get
			{
				foreach (AllocationBlockItem item in AllocationBlock.Items)
				{
					Position position = item.Account.AvgPositions[Contract];
					if (position != null)
					{
						yield return position;
					}
				}
			}
		}

		/// <summary>
		/// Acts only when the global revision has moved since the last check. One position whose
		/// revision is newer than Revision is enough to reset every cached total. Revision is then
		/// advanced whether or not a reset happened, so positions that have not changed since this
		/// check will not trigger another reset.
		/// </summary>
		private void CheckCalc()
		{
			if (Revision < PositionRevision.CurrentAvgPositionRevision)
			{
				// just reset lazy object if at least one Position change revision , auto recalc if needed
				foreach (Position position in Positions)
				{
					if (position.Revision > Revision)
					{
						Reset();
						break;
					}
				}
				Revision = PositionRevision.CurrentAvgPositionRevision;
			}
		}

		/// <summary>
		/// Builds the delegate for one plain total: it adds the chosen field across all positions,
		/// so Gain values of 10 and -4 give 6, and no positions give 0.0; any exception while
		/// reading a position makes the whole total 0.0.
		/// </summary>
		private MyFunc<Double> CalculateSumFunc(MyFunc<Position,Double> field)
		{
			return delegate()
			{
				try
				{
					Double result = 0;
					foreach (Position position in Positions)
					{
						if (position != null)
							result = result + field(position);
					}
					return result;
				}
				catch
				{
					return 0.0;
				}
			};
		}

		/// <summary>
		/// Builds the delegate for a VolPrice total: volumes are added and the price is their
		/// volume-weighted average, so Long of 2 at 100 and 3 at 110 gives volume 5 and price 530 /
		/// 5 = 106. A total volume of zero, including Net volumes that cancel such as +2 and -2,
		/// gives volume 0 at price 0.0, and any exception gives null.
		/// </summary>
		private MyFunc<VolPrice> CalculateSumVolPriceFunc(MyFunc<Position, VolPrice> field)
		{
			return delegate()
			{
				try
				{
					Double sum = 0;
					int volume = 0;
					foreach (Position position in Positions)
					{
						if (position != null)
						{
							VolPrice longField = field(position);
							volume = volume + longField.Volume;
							sum = sum + longField.Volume*longField.Price;
						}
					}
					return volume != 0 ? new VolPrice(volume, sum/volume) : new VolPrice(0, 0.0);
				}
				catch
				{
					return null;
				}
			};
		}

		// clear LasyValue objects
		internal void Reset()
		{
			// Every lazy total created in the constructor must also be reset here, or it would
			// keep a stale sum after positions change.
			_currencyGain.Reset();
			_currencyInitialMargin.Reset();
			_currencyMaintenanceMargin.Reset();
			_currencyNetGain.Reset();
			_currencyOTE.Reset();
			_currencySettlePnL.Reset();
			_gain.Reset();
			_initialMargin.Reset();
			_maintenanceMargin.Reset();
			_netGain.Reset();
			_openCommissions.Reset();
			_ote.Reset();
			_realizedCommissions.Reset();
			_settlePnL.Reset();
			_hypoPnL.Reset();
			_currencyHypoPnL.Reset();
			_costBasis.Reset();
			_currencyCostBasis.Reset();
			_marketValue.Reset();
			_currencyMarketValue.Reset();
			_long.Reset();
			_short.Reset();
			_net.Reset();
			_prev.Reset();
		}

		

		// IPosition:
		public Boolean Detailed { get { return false; } }

		/// <summary>
		/// An aggregate spans several accounts, so Account returns null and is hidden from editor
		/// browsing.
		/// </summary>
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		public Account Account { get { return null; } }

		public Contract Contract { get; }

		public Double ContractSize
		{
			get
			{
				// Uses the position held by the first block item's account when there is one, and
				// otherwise the contract's own size; later items are never consulted.
				if (AllocationBlock.Items.Count > 0)
				{
					Position pos = AllocationBlock.Items.First.Account.AvgPositions[Contract];
					if (pos != null)
						return pos.ContractSize;
				}
				return Contract.ContractSize;
			}
		}

		public VolPrice Long
		{
			get { return _long; }
		}

		public VolPrice Short
		{
			get { return _short; }
		}

		public VolPrice Net
		{
			get { return _net; }
		}

		public VolPrice Prev
		{
			get { return _prev; }
		}
		private readonly LazyValue<VolPrice> _long, _short, _net, _prev;
		public Double CurrencyNetGain
		{
			get { return _currencyNetGain; }
		}
		private readonly LazyValueDouble _currencyNetGain;

		public Double NetGain
		{
			get { return _netGain; }
		}
		private readonly LazyValueDouble _netGain;

		public Double CurrencyOTE
		{
			get { return _currencyOTE; }
		}

		private readonly LazyValueDouble _currencyOTE;

		public Double OTE
		{
			get { return _ote; }
		}

		private readonly LazyValueDouble _ote;
		public Double CurrencyGain
		{
			get { return _currencyGain; }
		}
		private readonly LazyValueDouble _currencyGain;
		public Double Gain
		{
			get { return _gain; }
		}
		private readonly LazyValueDouble _gain;

		public Double CurrencySettlePnL
		{
			get { return _currencySettlePnL; }
		}
		private readonly LazyValueDouble _currencySettlePnL;

		public Double SettlePnL
		{
			get { return _settlePnL; }
		}
		private readonly LazyValueDouble _settlePnL;


		public Double HypoPnL
		{
			get { return _hypoPnL; }
		}
		private readonly LazyValueDouble _hypoPnL;

	

		public Double CurrencyHypoPnL
		{
			get { return _currencyHypoPnL; }
		}
		private readonly LazyValueDouble _currencyHypoPnL;

		public Double CurrencyMarketValue
		{
			get { return _currencyMarketValue; }
		}
		private readonly LazyValueDouble _currencyMarketValue;

		public Double MarketValue
		{
			get { return _marketValue; }
		}
		private readonly LazyValueDouble _marketValue;

		public Double CurrencyCostBasis
		{
			get { return _currencyCostBasis.Value; }
		}
		private readonly LazyValueDouble _currencyCostBasis;

		public Double CostBasis
		{
			get { return _costBasis.Value; }
		}
		private readonly LazyValueDouble _costBasis;

		/// <summary>
		/// No fill list is kept at aggregate level, so callers get null.
		/// </summary>
		public PositionFillList Fills
		{
			get { return null; }
		}

		/// <summary>
		/// Latest Date among the positions, or DateTime.MinValue when there are none.
		/// </summary>
		public DateTime Date
		{
			get
			{
				DateTime result = DateTime.MinValue;
				foreach (Position position in Positions)
				{
					if ((position != null) && (result < position.Date)) result = position.Date;
				}
				return result;
			}
		}

		public Double RealizedCommissions
		{
			get { return _realizedCommissions.Value; }
		}
		private readonly LazyValueDouble _realizedCommissions;
		
		public Double OpenCommissions
		{
			get { return _openCommissions; }
		}
		private readonly LazyValueDouble _openCommissions;

		public Double CurrencyMaintenanceMargin
		{
			get { return _currencyMaintenanceMargin; }
		}
		private readonly LazyValueDouble _currencyMaintenanceMargin;
		public Double MaintenanceMargin
		{
			get { return _maintenanceMargin; }
		}
		private readonly LazyValueDouble _maintenanceMargin;
		public Double CurrencyInitialMargin
		{
			get { return _currencyInitialMargin; }
		}
		private readonly LazyValueDouble _currencyInitialMargin;
		public Double InitialMargin
		{
			get { return _initialMargin; }
		}
		private readonly LazyValueDouble _initialMargin;

		/// <summary>
		/// Same latest-value rule as Date, applied to CutOff.
		/// </summary>
		public DateTime CutOff
		{
			get
			{
				DateTime result = DateTime.MinValue;
				foreach (Position position in Positions)
				{
					if ((position != null) && (result < position.CutOff)) result = position.CutOff;
				}
				return result;
			}
		}

		/// <summary>
		/// The first position found supplies the symbol; with no positions the contract's Symbol is
		/// used.
		/// </summary>
		public String DisplayContractSymbol
		{
			get
			{
				foreach (Position position in Positions)
				{
					if (position != null) return position.DisplayContractSymbol;
				}
				return Contract.Symbol;
			}
		}

		public Contract PositionContract { get; }

		/// <summary>
		/// Read from the first position only; NaN means no account in the block holds this
		/// contract.
		/// </summary>
		public Double MarketPrice
		{
			get
			{
				foreach (Position position in Positions)
				{
					if (position != null) return position.MarketPrice;
				}
				return Double.NaN;
			}
		}
	}
}
