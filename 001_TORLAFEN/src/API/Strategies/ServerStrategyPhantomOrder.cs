/*
 * Records a strategy order that was cancelled, with its ID, its price and a signed quantity where
 * a negative value means the sell side; the list type collects such records by ID.
 */
using System.ComponentModel;
using TORLAFEN.API.Bases;

namespace TORLAFEN.API.Strategies
{
    [EditorBrowsable(EditorBrowsableState.Never)]
    public sealed class ServerStrategyPhantomOrder : ServerStrategyChild
    {
        internal ServerStrategyPhantomOrder(ServerStrategy parent, int id, int quantity, double price)
            : base(parent, id)
        {
            Quantity = quantity;
            Price = price;
        }

        public int Quantity { get; private set; }
        public double Price { get; private set; }
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public sealed class ServerStrategyPhantomOrderList : IDList<ServerStrategyPhantomOrder> { }
}
