/*
 * Represents a strategy with an ID, a type name, parameters, a root order, a state and its orders.
 * Assigning parameters makes them read-only and points them back at this strategy.
 */
using System.ComponentModel;
using TORLAFEN.API.Bases;
using TORLAFEN.Data;

namespace TORLAFEN.API.Strategies
{
    [EditorBrowsable(EditorBrowsableState.Never)]
    public class ServerStrategy : IDObject
    {
        internal ServerStrategy(int id, string strategyType, ServerStrategyParamList strategyParams)
            : base(id)
        {
            Type = strategyType;
            SetParams(strategyParams);
            Orders = new OrderList();
        }

        /// <summary>
        /// Rebuilt on each read from the cancelled orders other than RootOrder. The quantity
        /// carries the side: a sell order of 5 becomes -5.
        /// </summary>
        public ServerStrategyPhantomOrderList PhantomOrders
        {
            get
            {
                ServerStrategyPhantomOrderList res = new ServerStrategyPhantomOrderList();
                foreach (Order order in Orders)
                {
                    if (RootOrder != order && order.CurrentState == OrderState.Cancelled)
                        res.Add(new ServerStrategyPhantomOrder(this, order.ID, order.IsBuySide ? order.Quantity : -order.Quantity, order.Price));
                }
                return res;
            }
        }

        public string Type { get; private set; }
        public ServerStrategyParamList Params { get; private set; }
        public Order RootOrder { get; internal set; }
        public ServerStrategyState State { get; internal set; }
        public OrderList Orders { get; private set; }

        /// <summary>
        /// strategyParams must not be null, because its ReadOnly and Parent are set.
        /// </summary>
        internal void SetParams(ServerStrategyParamList strategyParams)
        {
            Params = strategyParams;
            Params.ReadOnly = true;
            Params.Parent = this;
        }

        /// <summary>
        /// Copies only ID, State and Type; the parameters and orders are not included.
        /// </summary>
        internal TORLAFEN.Data.ServerStrategy Serialize()
        {
            TORLAFEN.Data.ServerStrategy res = new TORLAFEN.Data.ServerStrategy();
            res.ID = ID;
            res.State = State;
            res.Type = Type;
            return res;
        }
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public class ServerStrategyList : IDList<ServerStrategy> { }
}
