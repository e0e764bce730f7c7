using System.Collections.Generic;

namespace TORLAFEN.API.FuturesPairer
{
    /// <summary>
    /// Turns the fills of one contract into positions of the detailed position list; returns the
    /// positions changed.
    /// </summary>
    interface PairingMethod
    {
        PositionList AddFills(IEnumerable<PositionFill> fills);
    }
}
