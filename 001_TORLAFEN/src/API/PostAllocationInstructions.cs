/*
 * Keeps one allocation block per contract of an order and reports whether they are complete,
 * caching the result until the order gains a newer fill or state.
 */
namespace TORLAFEN.API
{
    using System.Collections.Generic;

    using Data;

    public class PostAllocationInstructions
    {
        private readonly Order _order;
        /// <summary>
        /// Keyed by contract ID; blocks for contracts outside the order make the state incomplete.
        /// </summary>
        private readonly Dictionary<int, PostAllocationBlock> _allocationBlocks = new Dictionary<int, PostAllocationBlock>();

        /// <summary>
        /// -1 lies below the key of an order with no fills or states, so the first read computes
        /// the state.
        /// </summary>
        private int _cacheSupportID = -1;
        private PostAllocationState _state = PostAllocationState.NotRequired;

        internal PostAllocationInstructions(Order order)
        {
            _order = order;
        }

        public PostAllocationBlock this[Contract contract]
        {
            get
            {
                PostAllocationBlock allocBlock;
                _allocationBlocks.TryGetValue(contract.ID, out allocBlock);
                // Gives null when the contract has no block.
                return allocBlock;
            }
            internal set
            {
                _allocationBlocks[contract.ID] = value;
                _cacheSupportID = -1;
            }
        }

        public PostAllocationState State
        {
            get
            {
                // The cache key is the larger of the last fill ID and the last state ID, e.g. 40
                // and 42 give 42, and the state is only recomputed when the key grows.
                var cacheSupportID = _order.Fills.Count > 0 ? _order.Fills.Last.ID : 0;
                if (_order.States.Count > 0) cacheSupportID = System.Math.Max(cacheSupportID, _order.States.Last.ID);

                if (_cacheSupportID < cacheSupportID)
                {
                    _cacheSupportID = cacheSupportID;
                    _state = GetState();
                }
                return _state;
            }
        }

        private PostAllocationState GetState()
        {
            if (_allocationBlocks.Count == 0) return PostAllocationState.NotRequired;

            Dictionary<int,Contract> contracts;

            // A compound order needs a valid block for each leg contract, and a plain order needs
            // one for its own contract.
            if (_order.Contract.IsCompound) contracts = _order.Contract.Legs.Convert(l => l.Contract).ToDictionary(c => c.ID);
            else
            {
                contracts = new Dictionary<int, Contract>();
                contracts[_order.Contract.ID] = _order.Contract;
            }

            foreach (var contract in contracts.Values)
            {
                PostAllocationBlock block = this[contract];

                if (block == null) return PostAllocationState.Incomplete;

                var res = block.CheckPostAllocationInstructions(_order, contract);
                if (res != PostAllocationCheckResult.Valid) return PostAllocationState.Incomplete;
            }

            return contracts.Count < _allocationBlocks.Count ? PostAllocationState.Incomplete : PostAllocationState.Complete;
        }
    }
}
