/*
 * Tracks up to three versions of one risk limit under a single key: live, waiting for approval,
 * and new. Update routes each incoming value by status into the matching slot, then creates,
 * merges into or clears that slot, and empties it once the value is marked deleted. SerializeAll
 * emits every version that is held. Serialize emits only the new version; for portfolio-margin
 * limits it also adds blank entries for levels that are live but missing from the new version.
 * IsMarginRelated tests the key against the portfolio risk provider and cash or Taylor
 * constraints, looking up referenced objects in core.
 */
using System.Collections.Generic;
using System.Linq;
using TORLAFEN.Protocol;

namespace TORLAFEN.API
{
    public class RiskLimitData
    {
        public readonly RiskLimitEntity Key;

        public RiskLimitData(RiskLimitEntity key)
        {
            Key = key;
        }

        public void Update(Data.RiskLimitStatus status, RiskLimitValue value)
        {
            // Statuses other than these three fall through the switch and leave every slot
            // unchanged.
            switch (status)
            {
                case Data.RiskLimitStatus.Live:
                    // A null value clears the slot; an existing value is merged through
                    // RiskLimitValue.Update rather than replaced, so the slot keeps the same
                    // object.
                    if (value == null)
                        Limit = null;
                    else if (Limit == null)
                        Limit = value;
                    else
                        Limit.Update(value);
                    // Checked after the merge, so an update that marks the value deleted empties
                    // the slot.
                    if (Limit?.IsDeleted ?? false)
                        Limit = null;
                    break;
                case Data.RiskLimitStatus.Waiting:
                    if (value == null)
                        ApproveLimit = null;
                    else if (ApproveLimit == null)
                        ApproveLimit = value;
                    else
                        ApproveLimit.Update(value);
                    if (ApproveLimit?.IsDeleted ?? false)
                        ApproveLimit = null;
                    break;
                case Data.RiskLimitStatus.New:
                    if (value == null)
                        NewLimit = null;
                    else if (NewLimit == null)
                        NewLimit = value;
                    else
                        NewLimit.Update(value);
                    if (NewLimit?.IsDeleted ?? false)
                        NewLimit = null;
                    break;
            }
        }

        public RiskLimitValue Limit { get; private set; }

        public RiskLimitValue NewLimit { get; private set; }

        public RiskLimitValue ApproveLimit { get; private set; }

        /// <summary>
        /// Submitter is taken from the live version first, then the waiting one, then the new one.
        /// </summary>
        public string Submitter => Limit?.Submitter ?? ApproveLimit?.Submitter ?? NewLimit?.Submitter;

        public bool IsEmpty => (Limit ?? ApproveLimit ?? NewLimit) == null;

        internal IEnumerable<RiskLimit> SerializeAll()
        {
            if (Limit != null)
                foreach (var riskLimit in Limit.SerializeWith(Key, false))
                {
                    // Only live entries have their status overwritten here; waiting and new
                    // entries keep the status SerializeWith gives them.
                    riskLimit.Status = Data.RiskLimitStatus.Live;
                    yield return riskLimit;
                }
            if (ApproveLimit != null)
                foreach (var riskLimit in ApproveLimit.SerializeWith(Key, true))
                    yield return riskLimit;
            if (NewLimit != null)
                foreach (var riskLimit in NewLimit.SerializeWith(Key, true))
                    yield return riskLimit;
        }

        internal virtual IEnumerable<RiskLimit> Serialize(bool approve)
        {
            // The owner is used only for the padding entries built below.
            var owner = new RiskLimitOwner(Key.ProviderID, Key.ContractID, Key.ContractKind, Key.Underlying, Key.ExchangeID, Key.AccountID, Key.AccountType, Key.TraderCategoryID, Key.Override);
            // For any other limit type, only the new version is sent, or nothing when NewLimit is
            // null.
            if (Key.Type != Data.LimitType.PortfolioMargin)
                return (NewLimit?.SerializeWith(Key, approve) ?? Enumerable.Empty<RiskLimit>()).ToList();

            // ToDictionary throws if two margin entries share the same Level.
            var oldMargins = (Limit?.SerializeWith(Key, approve) ?? Enumerable.Empty<RiskLimit>()).OfType<Protocol.RiskLimitMarginLevel>().ToDictionary(l => l.Level);
            var newMargins = (NewLimit?.SerializeWith(Key, approve) ?? Enumerable.Empty<RiskLimit>()).OfType<Protocol.RiskLimitMarginLevel>().ToDictionary(l => l.Level);
            // Example: live levels 1 and 2 with new level 1 yield level 1 as given plus a level 2
            // entry with null values and the default margin type.
            foreach (int level in oldMargins.Keys)
                if (!newMargins.ContainsKey(level))
                    newMargins[level] = new Protocol.RiskLimitMarginLevel(owner, level, null, null, default(Data.MarginType));

            return newMargins.Values.Cast<RiskLimit>();
        }

        internal bool IsMarginRelated(Core core)
        {
            // A key field that is absent passes its test, and a contract, account or base contract
            // that core cannot find counts as cash or Taylor, so it does not exclude the key.
            return Key.ProviderID == Account.PortfolioRiskProvider && Key.Type == Data.LimitType.PortfolioMargin &&
                   (!Key.ContractKind.HasValue || Key.ContractKind.Value == Data.ContractKind.Cash) &&
                   (!Key.ContractID.HasValue || (core.Contracts.GetContract(Key.ContractID.Value)?.BaseContract.ContractKind ?? Data.ContractKind.Cash) == Data.ContractKind.Cash) &&
                   (!Key.AccountID.HasValue || (core.Accounts[Key.AccountID.Value]?.Type ?? Data.AccountType.Taylor) == Data.AccountType.Taylor) &&
                   (string.IsNullOrEmpty(Key.Underlying) || (core.BaseContracts[Key.Underlying]?.ContractKind ?? Data.ContractKind.Cash) == Data.ContractKind.Cash) &&
                   (!Key.AccountType.HasValue || Key.AccountType.Value == Data.AccountType.Taylor);
        }
    }
}
