/*
 * Builds positions from the engine's pairing results instead of pairing fills directly. AddFills
 * resets the changed list, remembers each fill by id and runs the pairer. Each patch the
 * repository applies comes back through ApplyDataPatch. That method turns every new pair into a
 * closed position, removes positions of discarded pairs, and keeps the open position's fills in
 * line with each transaction's unpaired quantity. BackwardMapping is never cleared, so
 * transactions from earlier calls still find their source fill.
 */
using System.Collections.Generic;
using DALLANIX.FuturesPairer;

namespace TORLAFEN.API.FuturesPairer
{
    class UbixPairing : PairingMethodBase, PairingMethod
    {
        private readonly PositionPairer Pairer;
        private PositionList Changed;

        public UbixPairing(DetailedPositionList Container, Contract Contract) : base(Container, Contract)
        {
            Pairer = new PositionPairer(Contract, ApplyDataPatch);
        }

        /// <summary>
        /// Maps fill ids to the fills passed to AddFills; a transaction id missing here makes the
        /// indexers below throw.
        /// </summary>
        readonly Dictionary<int, PositionFill> BackwardMapping = new Dictionary<int, PositionFill>();
        private void ApplyDataPatch(DataPatch patch)
        {
            var positions = Container[Contract];
            if (positions == null)
            {
                positions = new PositionList();
                Container.Add(Contract, positions);
            }
            var newTransactions = new Dictionary<int, DALLANIX.FuturesPairer.Transaction>();

            // determine changed positions
            Position openPosition;
            // A discarded pair's position is removed and its two transactions are queued for
            // re-adding to the open position.
            if (patch.DiscardedPairs.Count > 0)
            {
                var pairPositions = Tools.ToDictionary(Tools.Filter(positions, x => x.Pair != null), x => x.Pair);
                foreach (var discardedPair in patch.DiscardedPairs)
                {
                    Position position;
                    if (pairPositions.TryGetValue(discardedPair, out position))
                    {
                        positions.Remove(position);
                        newTransactions[discardedPair.BuyTransactionId] = discardedPair.BuyTransaction;
                        newTransactions[discardedPair.SellTransactionId] = discardedPair.SellTransaction;
                    }
                }
            }
            // Each new pair becomes a position with a buy fill of +Quantity and a sell fill of
            // -Quantity, so it nets to zero.
            foreach (var pair in patch.NewPairs)
            {
                var position = new Position(Account, Contract, true) { Pair = pair };
                position.AddFill(new PositionFill((int)pair.Quantity, BackwardMapping[pair.BuyTransactionId].SourceFill, pair.BuyTransaction), false);
                position.AddFill(new PositionFill(-(int)pair.Quantity, BackwardMapping[pair.SellTransactionId].SourceFill, pair.SellTransaction), false);
                positions.Add(position);
                Changed.Add(position);
            }
            openPosition = Container.OpenPositions[Contract];

            if (openPosition != null)
            {
                if (patch.RemovedTransactions.Count > 0)
                {
                    openPosition.Fills.RemoveAll(x => patch.RemovedTransactions.Find(t => t.Id == x.ID) != null);
                }
                // Transactions the open position already holds are not queued again.
                foreach (var fill in openPosition.Fills) newTransactions.Remove(fill.ID);
            }
            // The repository has already copied NewTransactions into its own list before calling
            // here, so the transactions appended now only feed the steps below.
            patch.NewTransactions.AddRange(newTransactions.Values);

            if (patch.NewTransactions.Count > 0)
            {
                foreach (var newTransaction in patch.NewTransactions)
                {
                    // Only the unpaired remainder goes to the open position, keeping the
                    // transaction's sign.
                    if (newTransaction.UnpairedQty != 0)
                    {
                        if (openPosition == null) openPosition = OpenPosition();
                        openPosition.AddFill(new PositionFill((int)newTransaction.UnpairedQtySigned, BackwardMapping[newTransaction.Id].SourceFill, newTransaction), false);
                    }
                }
                if (openPosition != null) Changed.Add(openPosition);
            }
            // After pairing changes, each open fill is resized to its transaction's current
            // unpaired quantity. For a fill of +5 whose transaction now has +2 unpaired, newTr is
            // 2 - 5 = -3. The fill becomes 2, and the position is adjusted by -3 at the
            // transaction price.
            if ((patch.NewPairs.Count > 0 || patch.DiscardedPairs.Count > 0) && openPosition != null)
            {
                var isChanged = false;
                foreach (var fill in openPosition.Fills)
                {
                    if (fill.AbsQuantity != fill.Transaction.UnpairedQty)
                    {
                        var current = fill.Quantity;
                        var newQty = (int)fill.Transaction.UnpairedQtySigned;
                        var newTr = newQty - current;
                        fill.AdjustQty(newQty);
                        openPosition.AdjustQty(fill.Transaction.IsBuy, newTr, (double)fill.Transaction.Price, fill.SourceFill);
                        isChanged = true;
                    }
                }
                if (isChanged)
                {
                    // Fully paired fills are dropped. The position is added to Changed here only
                    // if the new-transaction branch above did not already add it.
                    openPosition.Fills.RemoveAll(x => x.Quantity == 0);
                    if (patch.NewTransactions.Count == 0) Changed.Add(openPosition);
                    if (openPosition.Net.Volume == 0)
                    {
                        // Changed is cleared here and at the end of ApplyDataPatch, so AddFills returns null
                        // whenever the open position closes or pairs or transactions are removed.
                        Changed = null;
                        Container.OpenPositions.Remove(openPosition.Contract);
                        positions.Remove(openPosition);
                    }
                }
            }
            if (patch.DiscardedPairs.Count > 0 || patch.RemovedTransactions.Count > 0) Changed = null;
        }

        /// <summary>
        /// Changed must be set before Process, because ApplyDataPatch adds to it during the call;
        /// it may be null on return.
        /// </summary>
        public PositionList AddFills(IEnumerable<PositionFill> fills)
        {
            Changed = new PositionList();
            foreach (var fill in fills) BackwardMapping[fill.ID] = fill;
            Pairer.Process(fills);
            return Changed;
        }
    }
}
