/*
 * Holds an order book as parallel lists of bid and ask sizes, prices and exchanges, rebuilt from
 * one retained Data.DOM snapshot. A non-delta update replaces that snapshot. A delta is merged
 * into it, or logged and dropped if no snapshot exists yet. Either way, SetDOM then sorts both
 * sides and refills all six lists, shifting every price by delta. Clone replays the retained
 * snapshot into a new instance.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using TORLAFEN.API.Bases;

namespace TORLAFEN.API
{
	/// <summary>Represents order book in the application.</summary>
	public class DOM : MarshalByRefObject
	{
		private readonly StringList _askExchanges = new TORLAFEN.API.Bases.StringList();
		private readonly FloatList _askLevels = new TORLAFEN.API.Bases.FloatList();
		private readonly UintList _askSizes = new TORLAFEN.API.Bases.UintList();
		private readonly StringList _bidExchanges = new TORLAFEN.API.Bases.StringList();
		private readonly FloatList _bidLevels = new TORLAFEN.API.Bases.FloatList();
		private readonly UintList _bidSizes = new TORLAFEN.API.Bases.UintList();
		/// <summary>
		/// Latest full snapshot with deltas merged in; null until the first non-delta update, and
		/// the source for Clone.
		/// </summary>
		private Data.DOM _last;

		internal DOM() { }

		/// <summary>Bid sizes.</summary>
		public UintList BidSizes { get { return _bidSizes; } }

		/// <summary>Ask sizes.</summary>
		public UintList AskSizes { get { return _askSizes; } }

		/// <summary>Bid levels.</summary>
		public FloatList BidLevels { get { return _bidLevels; } }

		/// <summary>Ask levels.</summary>
		public FloatList AskLevels { get { return _askLevels; } }

		/// <summary>Last update time stamp.</summary>
		public DateTime LastUpdate { get; private set; }

		/// <summary>Ask exchanges.</summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public StringList AskExchanges { get { return _askExchanges; } }

		/// <summary>Bid exchanges.</summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public StringList BidExchanges { get { return _bidExchanges; } }

		internal void Update(Data.DOM response, double tickPrecision)
		{
			Update(response, 0, tickPrecision);
		}

		internal void Update(Data.DOM response, float delta, double tickPrecision)
		{
			if (response.Delta) // do not allow full dump before update - this is handled by ContractData
			{
				// The delta is merged into the retained snapshot, so SetDOM below rebuilds from
				// the merged book, not from the delta alone.
				if (_last != null)
					_last.Update(response, true, tickPrecision);
				else
				{
					Data.Log.WriteLine(Data.Severity.Info, "Unexpected DOM delta for {0}", response.ContractID);
					return;
				}
			}
			else
				_last = response;

			SetDOM(_last, delta);
		}

		/// <summary>
		/// The asc flag only flips the price order; equal-price ties always sort ascending.
		/// Example: bids 10.5 and 10.25 with asc false give CompareTo 1, negated to -1, so 10.5
		/// comes first.
		/// </summary>
		private static int CompareLevels(Data.PriceLevel x, Data.PriceLevel y, bool asc)
		{
			int diff = x.Price.CompareTo(y.Price);						// first sort by price

			if (diff == 0) 
			{
				// Orders ties by exchange name when both have a name or both have ExchangeID 0,
				// otherwise by ExchangeID.
				if (x.Exchange != null && y.Exchange != null || x.ExchangeID == 0 && y.ExchangeID == 0)	// if at least one is non-Level2 data...
					return string.CompareOrdinal(x.Exchange, y.Exchange);		// then second sort by exchange

				return x.ExchangeID.CompareTo(y.ExchangeID);	// otherwise fall back to exchange id compare
			}

			if (!asc)
				diff = -diff;

			return diff;
		}

		private void SetDOM(Data.DOM response, float delta)
		{
			// Sorts the snapshot's own lists in place: bids highest price first, asks lowest
			// first.
			response.Bids.Sort((x, y) => CompareLevels(x, y, false));
			response.Asks.Sort((x, y) => CompareLevels(x, y, true));

			// Every list is filled from the same sorted order, so index i in each list describes
			// the same level.
			_bidSizes.SetArray(new List<uint>(Tools.Convert(response.Bids, x => x.Size)).ToArray());
			_bidLevels.SetArray(new List<float>(Tools.Convert(response.Bids, x => x.Price + delta)).ToArray());

			_askSizes.SetArray(new List<uint>(Tools.Convert(response.Asks, x => x.Size)).ToArray());
			_askLevels.SetArray(new List<float>(Tools.Convert(response.Asks, x => x.Price + delta)).ToArray());

			LastUpdate = response.Timestamp;

			_askExchanges.SetArray(new List<string>(Tools.Convert(response.Asks, x => x.Exchange)).ToArray());
			_bidExchanges.SetArray(new List<string>(Tools.Convert(response.Bids, x => x.Exchange)).ToArray());
		}

		internal DOM Clone()
		{
			return Clone(0f);
		}

		internal DOM Clone(float delta)
		{
			var clone = new DOM();

			// Passes tick precision 0. With no snapshot, the clone's lists stay empty. A non-delta
			// snapshot is stored as the clone's own _last, so both instances share that object.
			if (_last != null)
				clone.Update(_last, delta, 0);

			return clone;
		}
	}
}
