/*
 * Keeps RiskLimitData entries keyed by RiskLimitEntity. Each protocol RiskLimit record is turned
 * into a key and a value and folded into the entry for that key, where its status picks the live,
 * waiting or new slot. Update also removes an entry once all of its slots are empty. Find chooses
 * the limit that applies to an account and a contract, falling back through progressively broader
 * keys.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TORLAFEN.API.Bases;
using TORLAFEN.Data;
using TORLAFEN.Protocol;

namespace TORLAFEN.API
{
    public class RiskLimitDataList : KeyedList<RiskLimitEntity, RiskLimitData>
    {
        internal RiskLimitDataList()
        {
        }
        internal RiskLimitDataList(IEnumerable<RiskLimitData> riskLimits)
        {
            foreach (var data in riskLimits)
                Update(data.Key, data);
        }
        internal RiskLimitDataList(IEnumerable<RiskLimit> list)
        {
            foreach (var limit in list)
            {
                var key = new RiskLimitEntity(limit);
                // Records that share a key merge into one entry; unlike Update(RiskLimit), this
                // constructor does not remove entries left empty.
                var riskLimitData = this[key] ?? new RiskLimitData(key);
                riskLimitData.Update(limit.Status, RiskLimitValue.Create(limit));
                Update(key, riskLimitData);
            }
        }

        internal RiskLimitData Update(RiskLimit item)
        {
            var key = new RiskLimitEntity(item);
            var riskLimitData = this[key] ?? new RiskLimitData(key);
            riskLimitData.Update(item.Status, RiskLimitValue.Create(item));
            if (riskLimitData.IsEmpty)
                Remove(key);
            else
                Update(key, riskLimitData);
            return riskLimitData;
        }

        internal RiskLimitData Find(Account account, Contract contract, int riskProviderID, LimitType limitType)
        {
            // A null account matches only keys without an account; otherwise the key's AccountID
            // must equal account.ID, with a null AccountID read as 0.
            var list = Values.Filter(rl => rl.Key.Type == limitType && rl.Key.ProviderID == riskProviderID && (account == null
                && rl.Key.AccountID == null
                || account != null && account.ID == (rl.Key.AccountID ?? 0))).ToList();

            // The exact contract match is tried first, even when contract is null.
            var selected = list.FirstOrNull(rl => rl.Key.IsFit(contract));
            if (selected == null)
                if (contract != null)
                {
                    // Fallback order: base symbol, then exchange and kind, then kind alone, then
                    // exchange with the default kind, then a limit set for the whole account.
                    selected = list.FirstOrNull(rl => rl.Key.IsFit(contract.BaseContract.Symbol))
                               ?? list.FirstOrNull(rl => rl.Key.IsFit(contract.BaseContract.Exchange, contract.BaseContract.ContractKind))
                               ?? list.FirstOrNull(rl => rl.Key.IsFit(null, contract.BaseContract.ContractKind))
                               ?? list.FirstOrNull(rl => rl.Key.IsFit(contract.BaseContract.Exchange, default(ContractKind)))
                               ?? list.FirstOrNull(rl => rl.Key.IsFit(account));

                    // When nothing specific to the account fits, the search repeats over keys with
                    // no account; that call passes a null account, so it does not recurse further.
                    if (selected == null && account != null)
                        selected = Find(null, contract, riskProviderID, limitType);
                }
                else
                    selected = list.FirstOrNull(rl => rl.Key.IsFit(account));

            return selected;
        }

        internal RiskLimitDataList Select(Predicate<RiskLimitData> predicate)
        {
            // Builds a new list through the RiskLimitData constructor, which keys each match by
            // its own Key.
            return new RiskLimitDataList(this.Filter(predicate));
        }
    }
}
