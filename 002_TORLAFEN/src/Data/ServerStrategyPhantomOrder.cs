/*
 * Adds a tagged quantity and price to the inherited strategy child data, describing one order.
 */
using System.ComponentModel;
using ProtoSharp.Core;

namespace TORLAFEN.Data {
    [EditorBrowsable(EditorBrowsableState.Never)]
    public class ServerStrategyPhantomOrder : ServerStrategyChild {
        [Tag(11)] public int Quantity;
        [Tag(12)] public double Price;
    }
}
