/*
 * Holds the allocation lines for one contract of an order, each naming an internal or external
 * account, a lot count and a price, plus a flag for average price sharing. It is built from a
 * data-layer block, resolving accounts and clearing houses through the client, or filled by Add,
 * and Serialize turns it back. CheckPostAllocationInstructions tests the lines against the order's
 * fills for the contract in a fixed order and returns the first failing result, or Valid.
 */
namespace TORLAFEN.API
{
    using System.Collections.Generic;
    using System.ComponentModel;

    using Data;

    public class PostAllocationBlock
    {
        private readonly PostAllocationBlockItems _items = new PostAllocationBlockItems();

        public PostAllocationBlock(bool isAPS)
        {
            this.IsAPS = isAPS;
        }

        internal PostAllocationBlock(Data.PostAllocationBlock block, TORLAFENClient client)
        {
            // Any rule other than average price sharing reads as not APS.
            this.IsAPS = block.AllocationRule == AllocationRule.AveragePriceSharing;
            _items = new PostAllocationBlockItems();
            // Accounts are looked up by ID in the client's accounts, and Weight becomes the item's
            // lot count.
            _items.AddRange(block.AllocationMap.Convert(pair => new PostAllocationBlockItem(
                client.Accounts[pair.AccountID],
                CreateExternalAccount(pair.ExternalAccount, client),
                pair.Weight,
                pair.AllocationPrice)));
        }

        public bool IsAPS { get; private set; }

        public bool Valid
        {
            get
            {
                // An empty block is never valid, nor is one holding an item with non-positive
                // lots.
                return Items.Count > 0
                    && !Items.Any(item => !item.Valid)
                    && !Items.Any(i => i.Account != null && i.Account.PostAllocationPermission != PostAllocationPermission.Disallowed);
            }
        }

        public PostAllocationBlockItems Items
        {
            get { return _items; }
        }

        //Added for convenience
        public int TotalLots
        {
            get
            {
                // Gives 0 for an empty block.
                int result = 0;

                foreach (PostAllocationBlockItem item in Items)
                {
                    result += item.Lots;
                }

                return result;
            }
        }

        private ExternalAccount CreateExternalAccount(Data.ExternalAccount externalAccount, TORLAFENClient client)
        {
            if (externalAccount == null) return null;

            // The clearing house is looked up by CHID in the client's clearing houses.
            return new ExternalAccount(externalAccount.Spec, client.ClearingHouses[externalAccount.CHID], externalAccount.FirmID); 
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public PostAllocationBlockItem Add(ExternalAccount account, int lots, double allocationPrice)
        {
            var prAlloc = new PostAllocationBlockItem(account, lots, allocationPrice);
            Items.Add(prAlloc);
            return prAlloc;
        }

        public PostAllocationBlockItem Add(Account account, int lots, double allocationPrice)
        {
            var prAlloc = new PostAllocationBlockItem(account, lots, allocationPrice);
            Items.Add(prAlloc);
            return prAlloc;
        }

        public PostAllocationCheckResult CheckPostAllocationInstructions(Order order, Contract contract)
        {
            // An order without an account is rejected before any line is looked at.
            if (order.Account == null || order.Account.PostAllocationPermission == PostAllocationPermission.Disallowed)
                return PostAllocationCheckResult.PostAllocationForbidden;

            if (!Valid) return PostAllocationCheckResult.NotValid;

            if (!AllocationBlock.IsValidABAccounts(Items.Convert(i => i.Account)))
                return PostAllocationCheckResult.BlockListContainsAB;

            // Lines with an internal account must share the order account's clearing house, and
            // only the first such line is compared.
            var blocksClearingHouse = Items.FirstOrNull(i => i.Account != null);
            if (blocksClearingHouse != null && blocksClearingHouse.Account.CH.ID != order.Account.CH.ID)
                    return PostAllocationCheckResult.PostAllocationForbidden;

            // If any line has no account or a direct or omnibus one, orders whose account has
            // parent permission are not valid, and the order must be fully filled.
            if (Items.Any(i => i.Account == null || i.Account.Type == AccountType.Direct || i.Account.Type == AccountType.Omnibus))
            {
                if (order.Account.PostAllocationPermission == PostAllocationPermission.Parent)
                    return PostAllocationCheckResult.NotValid;

                if (order.CurrentState != OrderState.Filled)
                    return PostAllocationCheckResult.NewOrderRequired;
            }

            // A regional order account may not allocate to external accounts.
            if (order.Account.Type == AccountType.Regional
                && Items.Any(i => i.Account == null))
            {
                return PostAllocationCheckResult.PostAllocationForbidden;
            }

            // The fills are grouped for a single leg on this contract, and anything other than
            // exactly one queue fails.
            var filledRange = order.Fills.GetLeggedFills(Tools.Single(new Leg(contract, 1, 1d)));
            if (filledRange.Count != 1) return PostAllocationCheckResult.InvalidHierarchy;

            var filledQueue = filledRange[0];

            // Sum(AllocPrice * Lots)
            double totalValue = Items.Sum(x => x.AllocationPrice * x.Lots);

            int totalLots = this.TotalLots;

            if (filledQueue.FilledQty != totalLots)
            {
                // Total # lots in AB list must be equal to the total lots posted (filled qty)
                return PostAllocationCheckResult.QuantitiesMismatch;
            }

            if (order.Contract.IsCompound)
            {
                // If the order is a spread order make sure this contract is attached to it. Note, that for the 
                // contract on specified in the order attaching to the order would automatically result in the 
                // Tower updating its filled quantity and we would end up in a deadlock here, because we are trying
                // to figure out if AB matches the quantity filled against this particalur contract. 
                Leg leg = order.Contract.Legs.FirstOrNull(l => l.Contract == contract);
                if (leg == null) return PostAllocationCheckResult.InvalidHierarchy;
            }

            // Price tolerance is a hundredth of a tick, e.g. tick 0.25 gives 0.0025.
            double eps = contract.TickSize / 100;

            // some of the AB lines could have a leg component
            if (!Tools.EqualDouble(totalValue, filledQueue.AvgFillPrice * filledQueue.FilledQty, eps))
            {
                // Sum(AllocPrice * Lots) must be equal order's avg fill price * filledqty
                return PostAllocationCheckResult.AverageFilledPriceMismatch;
            }

            // totalLots is not zero here, since it equals the filled quantity and a valid block
            // has positive lots.
            var avgPrice = totalValue / totalLots;

            // Lines all at the average price while some fill differs from it mean average price
            // sharing, e.g. fills of 2 at 100 and 2 at 102 with one line of 4 at 101.
            bool isAPS = Items.All(ab => Tools.EqualDouble(ab.AllocationPrice, avgPrice, eps))
                         && filledQueue.Fills.Any(fill => !Tools.EqualDouble(fill.Price, avgPrice, eps));

            if (isAPS)
            {
                if (!IsAPS) return PostAllocationCheckResult.InvalidHierarchy;

                // Average price sharing is not allowed to external or direct accounts.
                if (Items.Any(ab => ab.Account == null || ab.Account.Type == AccountType.Direct)) return PostAllocationCheckResult.PostAPSForbidden;

                return PostAllocationCheckResult.Valid;
            }

            // Otherwise each fill price's total quantity must equal the lots of the lines at that
            // price, e.g. fills of 2 at 100 and 2 at 102 need lines summing to 2 at each price.
            var fillsByPrice = filledQueue.Fills.GroupBy(fill => fill.Price).Convert(pair => new Pair<double, int>(pair.Left, pair.Right.Sum(fill => fill.Quantity)));

            foreach (var fill in fillsByPrice)
            {
                int totalPriceLots = Items.Sum(item => Tools.EqualDouble(fill.Left, item.AllocationPrice, eps) ? item.Lots : 0);
                if (totalPriceLots != fill.Right)
                    return PostAllocationCheckResult.AverageFilledPriceMismatch;
            }

            return PostAllocationCheckResult.Valid;
        }

        internal Data.PostAllocationBlock Serialize()
        {
            // A block without the APS flag is sent as sequential, missing accounts as ID 0 and
            // missing clearing houses as CHID 0, with lots as Weight.
            return new Data.PostAllocationBlock
            {
                AllocationRule = IsAPS ? AllocationRule.AveragePriceSharing : AllocationRule.Sequential,
                AllocationMap = new List<PostAllocationPair>(Items.Convert(item=>new PostAllocationPair
                {
                    AccountID = item.Account != null ? item.Account.ID : 0,
                    ExternalAccount = item.ExternalAccount == null ? null : new Data.ExternalAccount {
                            Spec = item.ExternalAccount.Spec,
                            FirmID = item.ExternalAccount.FirmID, 
                            CHID = item.ExternalAccount.ClearingHouse != null ? item.ExternalAccount.ClearingHouse.ID : 0 },
                    AllocationPrice = item.AllocationPrice,
                    Weight = item.Lots
                }))
            };
        }
    }
}
