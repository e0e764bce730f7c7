using System.Collections.Generic;
using TORLAFEN.API.Bases;

namespace TORLAFEN.API
{
    /// <summary>
    /// The fills of one order, keyed by fill ID.
    /// </summary>
    public class FillList : IDList<Fill>
    {
        /// <summary>
        /// The fills of one contract of an order, with their total and average price.
        /// </summary>
        public class LeggedFills : System.MarshalByRefObject
        {
            internal LeggedFills(Leg leg, List<Fill> fills)
            {
                Leg = leg;
                Fills = fills;
                long quantity = 0;
                double value = 0;
                foreach (var fill in fills)
                {
                    quantity += fill.Quantity;
                    value += fill.Price * fill.Quantity;
                }
                AvgFillPrice = quantity != 0 ? value / quantity : 0;
                // The filled quantity of the leg counts in units of the leg's own ratio.
                FilledQty = (int)(leg.Quantity > 1 ? quantity / leg.Quantity : quantity);
            }

            public Leg Leg { get; private set; }

            /// <summary>Active fills of the leg's contract, in ID order.</summary>
            public List<Fill> Fills { get; private set; }

            public int FilledQty { get; private set; }

            public double AvgFillPrice { get; private set; }
        }

        /// <summary>
        /// Adds a fill, or replaces the stored fill of the same ID when its Active flag changed
        /// (a busted fill). Returns false for a fill already held unchanged.
        /// </summary>
        internal new bool Add(Fill fill)
        {
            var old = this[fill.ID];
            if (old == null)
            {
                base.Add(fill);
                return true;
            }
            if (ReferenceEquals(old, fill) || old.Active == fill.Active)
                return false;
            base.Update(fill);
            return true;
        }

        /// <summary>
        /// Gets the quantity of all active fills.
        /// </summary>
        public int TotalQuantity
        {
            get
            {
                int total = 0;
                foreach (var fill in Values)
                    if (fill.Active)
                        total += fill.Quantity;
                return total;
            }
        }

        /// <summary>
        /// Groups the active fills by the given legs: one entry for each leg whose contract has
        /// fills, in the order of the legs.
        /// </summary>
        public IList<LeggedFills> GetLeggedFills(IEnumerable<Leg> legs)
        {
            var result = new List<LeggedFills>();
            foreach (var leg in legs)
            {
                var fills = new List<Fill>();
                foreach (var fill in Values)
                {
                    if (fill.Active && fill.Contract != null && leg.Contract != null && fill.Contract.ID == leg.Contract.ID)
                        fills.Add(fill);
                }
                if (fills.Count > 0)
                    result.Add(new LeggedFills(leg, fills));
            }
            return result;
        }
    }
}
