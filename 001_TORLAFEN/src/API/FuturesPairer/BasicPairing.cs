/*
 * Adds fills to the contract's open position one at a time and returns every position touched. A
 * fill carrying a previous position moves the open position's cut-off, and a fill from a source
 * fill before that cut-off is skipped. When a fill flattens the position, the position leaves the
 * open-position map. Any overflow fills then start a new open position.
 */
using System.Collections.Generic;
using DALLANIX.FuturesPairer;

namespace TORLAFEN.API.FuturesPairer
{
    class BasicPairing : PairingMethodBase, PairingMethod
    {
        public BasicPairing(DetailedPositionList Container, Contract Contract) : base(Container, Contract) { }

        public PositionList AddFills(IEnumerable<PositionFill> fills)
        {
            var changed = new PositionList();
            var c = Contract.PositionContract;
            foreach (var fill in fills)
            {
                if (fill.Quantity == 0)
                {
                    continue;
                }
                var p = Container.OpenPositions[c];
                if (p == null) p = OpenPosition();

                if (fill.SourcePreviousPosition != null)
                {
                    p.CutOff = fill.SourcePreviousPosition.TimeStamp;
                }
                else if (fill.SourceFill != null)
                {
                    if (!p.IsAfterCutOff(fill.SourceFill)) continue;
                }

                // The position is listed before the fill is added, so it is reported even when
                // this fill closes it.
                changed.Add(p);
                var restFills = p.AddDetailedFill(fill);
                // Removing the flat position first lets the OpenPosition call below register the
                // overflow as the new open one.
                if (p.Net.Volume == 0) Container.OpenPositions.Remove(c);
                if (restFills.Count > 0)
                {
                    p = OpenPosition();
                    p.AddFills(restFills);
                    changed.Add(p);
                }
            }
            return changed;
        }
    }
}
