/*
 * Collects an account with hypothetical positions and orders, checks them, and converts them into
 * the protocol request for a margin calculation. ToProtocol calls Check first. It then drops
 * positions whose bounds are both zero, merges orders per contract ID into buy and sell totals,
 * and returns null when nothing remains to send. Each request takes a number from a static counter
 * shared by all instances, and the response carries that number back as RequestID. Positions are
 * held one per Contract, so a second position for the same contract replaces the first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TORLAFEN.API.Objects;
using TORLAFEN.Data;

namespace TORLAFEN.API.MarginCalculator
{
    public class MarginCalculatorRequest : MarshalByRefObject
    {
        /// <summary>
        /// Shared by every instance and raised by each constructor call, so the first request gets
        /// 1.
        /// </summary>
        private static int _requestCounter;

        public MarginCalculatorRequest(Account account)
            : this()
        {
            Account = account;
        }

        public MarginCalculatorRequest()
        {
            Positions = new HypoPositionList();
            Orders = new HypoOrderList();

            RequestID = _requestCounter = ++_requestCounter;
        }

        public int RequestID { get; private set; }

        public Account Account { get; set; }

        public HypoPositionList Positions { get; private set; }

        public HypoOrderList Orders { get; private set; }

        /// <summary>
        /// The limits are 1000 positions and 1000 orders when TORLAFENClient.Global is set and
        /// reports an administrator; otherwise they are 256 positions and 128 orders.
        /// </summary>
        public static int MaxPositions { get { return (TORLAFENClient.Global != null && TORLAFENClient.Global.Administrator.IsAdmin) ? 1000 : 256; } }
        public static int MaxOrders { get { return (TORLAFENClient.Global != null && TORLAFENClient.Global.Administrator.IsAdmin) ? 1000 : 128; } }

        /// <summary>
        /// Throws for the first broken rule, in this order: missing account; a position with no
        /// contract or a compound contract; a position whose minimum exceeds its maximum; an order
        /// with no contract, no side or a negative quantity; too many positions or orders; and
        /// finally totals too large for an int.
        /// </summary>
        public void Check()
        {
            if (Account == null) throw new ArgumentNullException("Account");
            if (Positions.Any(p => p.Contract == null || p.Contract.IsCompound)) throw new ArgumentNullException("HypoPosition.Contract");
            if (Positions.Any(p => p.MinHypoNet > p.MaxHypoNet)) throw new ArgumentNullException("HypoPosition.MinHypoNet");
            if (Orders.Any(o => o.Contract == null)) throw new ArgumentNullException("HypoOrder.Contract");
            if (Orders.Any(o => o.Side == OrderSide.None)) throw new ArgumentNullException("HypoOrder.Side");
            if (Orders.Any(o => o.Qty < 0)) throw new ArgumentNullException("HypoOrder.Qty");
            if (Positions.Count > MaxPositions) throw new ArgumentOutOfRangeException("Positions.Count should be less than " + MaxPositions);
            if (Orders.Count > MaxOrders) throw new ArgumentOutOfRangeException("Orders.Count should be less than " + MaxOrders);

            // Sums the largest net each contract and each base contract could reach: each
            // position's MaxHypoNet plus each order's signed quantity. The sums are long, so
            // totals beyond int range can be caught.
            var contractToPosition = new Dictionary<Contract, long>();
            var baseContractToPosition = new Dictionary<BaseContract, long>();
            long currentValue;
            foreach (var hypo in Positions)
            {
                contractToPosition.TryGetValue(hypo.Contract, out currentValue);
                contractToPosition[hypo.Contract] = currentValue + hypo.MaxHypoNet;
                // A position on a contract that has a parent counts toward the parent's base
                // contract; otherwise it counts toward the contract's own base contract.
                var baseContract = hypo.Contract.ParentContract?.BaseContract ?? hypo.Contract.BaseContract;
                baseContractToPosition.TryGetValue(baseContract, out currentValue);
                baseContractToPosition[baseContract] = currentValue + hypo.MaxHypoNet;
            }
            foreach (var order in Orders)
            {
                // An order on a contract with legs is spread over those legs as quantity times
                // sign times leg weight, truncated to long per leg. Example: buy 5 on a contract
                // with legs A weight 1 and B weight -1 adds 5 to A and -5 to B.
                if (order.Contract.Legs.Count > 0)
                {
                    foreach (var leg in order.Contract.Legs)
                    {
                        contractToPosition.TryGetValue(leg.Contract, out currentValue);
                        contractToPosition[leg.Contract] = currentValue + (long)(order.Qty * (Tools.IsBuySide(order.Side) ? 1 : -1) * leg.Weight);
                        var baseContract = leg.Contract.ParentContract?.BaseContract ?? leg.Contract.BaseContract;
                        baseContractToPosition.TryGetValue(baseContract, out currentValue);
                        baseContractToPosition[baseContract] = currentValue + (long)(order.Qty * (Tools.IsBuySide(order.Side) ? 1 : -1) * leg.Weight);
                    }
                }
                else
                {
                    contractToPosition.TryGetValue(order.Contract, out currentValue);
                    contractToPosition[order.Contract] = currentValue + order.Qty * (Tools.IsBuySide(order.Side) ? 1 : -1);
                    var baseContract = order.Contract.ParentContract?.BaseContract ?? order.Contract.BaseContract;
                    baseContractToPosition.TryGetValue(baseContract, out currentValue);
                    baseContractToPosition[baseContract] = currentValue + order.Qty * (Tools.IsBuySide(order.Side) ? 1 : -1);
                }
            }
            // Only totals above Int32.MaxValue throw; negative totals are not bounded here.
            if (contractToPosition.Values.Any(c => c > Int32.MaxValue))
                throw new ArgumentOutOfRangeException("Total possible net position for any contract should be less than " + Int32.MaxValue);
            if (baseContractToPosition.Values.Any(c => c > Int32.MaxValue))
                throw new ArgumentOutOfRangeException("Total possible net position for any base contract should be less than " + Int32.MaxValue);
        }

        internal Data.MarginCalculator ToProtocol()
        {
            Check();
            var request = new Data.MarginCalculator
            {
                AccountID = Account.ID,
                RequestID = RequestID,
                Positions = new List<Data.HypoPosition>(),
                Orders = new List<Data.HypoOrder>(),
            };
            // Keyed by contract ID, giving one protocol position per contract; positions with both
            // bounds zero are left out.
            var holder = new Dictionary<int, Data.HypoPosition>();
            foreach (var hypo in Positions)
                if (hypo.MinHypoNet != 0 || hypo.MaxHypoNet != 0)
                    holder[hypo.Contract.ID] = new Data.HypoPosition
                    {
                        ContractID = hypo.Contract.ID,
                        MinValue = hypo.MinHypoNet,
                        MaxValue = hypo.MaxHypoNet
                    };
            var orderList = new List<HypoOrder>(Orders);
            // Groups orders by contract ID so each contract sends one buy total and one sell total
            // of absolute quantities, and a contract whose totals are both zero is skipped.
            // Example: buy 3, buy 2 and sell 4 on one contract give BuyQty 5 and SellQty 4.
            var groups = Tools.GroupBy(orderList, x => x.Contract.ID);
            foreach (var pair in groups)
            {
                var ao = new Data.HypoOrder
                {
                    ContractID = pair.Left,
                    BuyQty = Tools.Sum(pair.Right, x => Tools.IsBuySide(x.Side) ? Math.Abs(x.Qty) : 0),
                    SellQty = Tools.Sum(pair.Right, x => Tools.IsBuySide(x.Side) ? 0 : Math.Abs(x.Qty))
                };
                if (ao.BuyQty > 0 || ao.SellQty > 0)
                    request.Orders.Add(ao);
            }
            request.Positions = new List<Data.HypoPosition>(holder.Values);
            // Null means there is nothing to calculate.
            return request.Positions.Count == 0 && request.Orders.Count == 0 ? null : request;
        }
    }
    public class HypoPosition : MarshalByRefObject
    {
        public Contract Contract { get; set; }

        public int MinHypoNet { get; set; }

        public int MaxHypoNet { get; set; }
    }

    public class HypoOrder : MarshalByRefObject
    {
        public Contract Contract { get; set; }

        public OrderSide Side { get; set; }

        public int Qty { get; set; }
    }

    public class HypoOrderList : TORLAFEN.API.Bases.BasicList<HypoOrder>
    {
        public new void Add(HypoOrder item)
        {
            base.Add(item);
        }
    }

    public class HypoPositionList : MarshalByRefObject, IEnumerable<HypoPosition>
    {
        /// <summary>
        /// Keyed by Contract, so there is at most one position per contract and Add replaces any
        /// earlier one.
        /// </summary>
        internal readonly Dictionary<Contract, HypoPosition> List = new Dictionary<Contract, HypoPosition>();

        public int Count { get { return List.Count; } }

        public System.Collections.Generic.IEnumerator<HypoPosition> GetEnumerator()
        {
            return List.Values.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return List.Values.GetEnumerator();
        }

        public void Add(HypoPosition hypoPos)
        {
            List[hypoPos.Contract] = hypoPos;
        }
    }
}
