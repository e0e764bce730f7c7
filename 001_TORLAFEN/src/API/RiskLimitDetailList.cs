/*
 * Models risk limits keyed by provider, limit type and optional scope fields (account, exchange,
 * contract kind, contract, underlying symbol, trader category, account type). RiskLimitDetailKey
 * gives keys an ordering and an equality, and IsFit overloads test a key against one scope level
 * each. RiskLimitDetail pairs a key with current, new and approved values and converts to and from
 * the Protocol form. RiskLimitDetailList stores details by key, drops a limit when an update
 * carries no values, and in Find resolves the most specific limit for an account and contract
 * through a fixed chain of fallbacks.
 */
using System;
using System.Collections.Generic;
using TORLAFEN.API.Bases;
using TORLAFEN.Data;

namespace TORLAFEN.API
{
    /// <summary>
    /// Identifies one risk limit. Every scope field but ProviderID and Type may be null, and a null
    /// field means the limit is not narrowed by that field.
    /// </summary>
    public class RiskLimitDetailKey:IComparable<RiskLimitDetailKey>
    {
        /// <summary>
        /// Null objects become null IDs, so a key can be built straight from whichever scope
        /// objects the caller has.
        /// </summary>
        public RiskLimitDetailKey(LimitType limitType, Account account, AccountType? accountType, TraderCategory userCategory, Contract contract, string underlying, Exchange exchange, ContractKind? contractKind, int providerID)
        {
            AccountID = (account != null) ? account.ID : (int?)null;
            ExchangeID = (exchange != null) ? exchange.ID : (int?)null;
            ContractID = (contract != null) ? contract.ID : (int?)null;
            Underlying = underlying;
            ProviderID = providerID;
            Type = limitType;
            ContractKind = contractKind;
            TraderCategoryID = (userCategory != null) ? userCategory.ID : (int?)null;
            AccountType = accountType;
        }
        internal RiskLimitDetailKey(Protocol.RiskLimitDetail data)
        {
            ProviderID = data.ProviderId;
            AccountID = data.AccountId;
            ExchangeID = data.ExchangeId;
            ContractID = data.ContractId;
            Underlying = data.Underlying;
            ContractKind = data.ContractKind;
            TraderCategoryID = data.UserCategory;
            AccountType = data.AccountType;
            Type = data.Type;
        }
        public int? AccountID { get; private set; }
        public int? ExchangeID { get; private set; }
        public int? ContractID { get; private set; }
        public int? TraderCategoryID { get; private set; }
        public string Underlying { get; private set; }
        public ContractKind? ContractKind { get; private set; }
        public AccountType? AccountType { get; private set; }

        public int ProviderID { get; private set; }
        public LimitType Type { get; private set; }
        
        /// <summary>
        /// Compares field by field: provider, account, exchange, kind, contract, underlying, type,
        /// trader category, account type. The first field that differs decides. A null ID compares
        /// as 0 and a null underlying as "", so a key with AccountID null equals one with AccountID
        /// 0.
        /// </summary>
        public int CompareTo(RiskLimitDetailKey other)
        {
            int result;
            result = ProviderID.CompareTo(other.ProviderID);
            if (result == 0)
                result = (AccountID ?? 0).CompareTo(other.AccountID ?? 0);
            if (result == 0)
                result = (ExchangeID ?? 0).CompareTo(other.ExchangeID ?? 0);
            if (result == 0)
                result = (ContractKind ?? 0).CompareTo(other.ContractKind ?? 0);
            if (result == 0)
                result = (ContractID ?? 0).CompareTo(other.ContractID ?? 0);            
            if (result == 0)
                result = (Underlying??"").CompareTo(other.Underlying??"");
            if (result == 0)
                result = Type.CompareTo(other.Type);
            if (result == 0)
                result = (TraderCategoryID ?? 0).CompareTo(other.TraderCategoryID ?? 0);
            if (result == 0)
                result = (AccountType ?? 0).CompareTo(other.AccountType ?? 0);
           
            return result;
        }

        public override bool Equals(object obj)
        {
            // Keys of a different runtime type are never equal; otherwise equality is CompareTo
            // returning 0.
            if (obj == null || GetType() != obj.GetType())
                return false;
            else
                return CompareTo((RiskLimitDetailKey)obj) == 0;
        }

        public override int GetHashCode()
        {
            // Hashes on the account alone. Equal keys have equal AccountID once null is read as 0,
            // so they hash alike and the result agrees with Equals.
            return AccountID??0;
        }

        /// <summary>
        /// With no account, only the account-free general limit matches: no account, contract,
        /// exchange, kind, underlying or account type may be set. With an account, only its
        /// account-wide limit matches: no contract, exchange, kind, underlying or account type may
        /// be set.
        /// </summary>
        internal bool IsFit(Account account)
        {
            if (account == null)
                return AccountID == null && ContractID == null && ExchangeID == null &&
                       ContractKind == null && string.IsNullOrEmpty(Underlying) && AccountType == null;
            else
            {
                return account.ID == AccountID &&
                       ContractID == null && ExchangeID == null && 
                       ContractKind == null && string.IsNullOrEmpty(Underlying)  
                       && AccountType == null;
            }
        }


        /// <summary>
        /// Matches only a limit set on this exact contract. A null contract matches no key, so Find
        /// goes on to the account-wide limit.
        /// </summary>
        internal bool IsFit(Contract contract)
        {
            return contract != null && contract.ID == ContractID;
        }

        internal bool IsFit(string baseSymbol)
        {
            // Matches a limit set on an underlying symbol, as long as it has no contract. The
            // key's exchange, kind and account type are not checked here.
            return baseSymbol == Underlying && ContractID == null;
        }

        internal bool IsFit(Exchange exchange, ContractKind contractKind)
        {
            // Both the exchange and the kind must match exactly, a null exchange matching only a
            // key with no exchange. Contract and underlying must be unset, so this level sits
            // below the contract and symbol levels.
            return (exchange == null && ExchangeID == null || exchange != null && exchange.ID == ExchangeID) &&
                   contractKind == ContractKind &&
                   ContractID == null && string.IsNullOrEmpty(Underlying);
        }
    }
    public class RiskLimitDetail
    {
        public readonly RiskLimitDetailKey Key;

        /// <summary>
        /// ApproveValue is set to newValue only when isApprove is true; otherwise it stays null.
        /// </summary>
        public RiskLimitDetail(RiskLimitDetailKey key, bool isApprove, bool isVirtual, double? value, double? newValue)
        {
            Key = key;
            Value = value;
            IsVirtual = isVirtual;
            NewValue = newValue;
            if (isApprove)
                ApproveValue = newValue;
        }


        internal RiskLimitDetail(Protocol.RiskLimitDetail data)
        {
            Key = new RiskLimitDetailKey(data);
            Value = data.Value;
            ApproveValue = data.ApproveValue;
            NewValue = data.NewValue;
            IsVirtual = data.IsVirtual;
            Submitter = data.Submitter;
        }

        public double? Value { get; private set; }        
        public double? ApproveValue { get; private set; }
        public double? NewValue { get; private set; }
        public bool IsVirtual { get; private set; }
        public string Submitter { get; private set; }

        internal Protocol.RiskLimitDetail Serialize()
        {
            return new Protocol.RiskLimitDetail()
            {
                ProviderId = Key.ProviderID,
                AccountId = Key.AccountID,
                ContractId = Key.ContractID,
                ContractKind = Key.ContractKind,
                ExchangeId = Key.ExchangeID,
                Underlying = Key.Underlying,
                UserCategory = Key.TraderCategoryID,
                AccountType = Key.AccountType,
                Type = Key.Type,
                Value = Value,
                ApproveValue = ApproveValue,
                NewValue = NewValue,
                IsVirtual = IsVirtual
            };
        }

        internal bool IsMarginRelated(Core core)
        {
            // Only margin limits of the API provider can qualify.
            if (Key.ProviderID != (int)DataProvider.API || (Key.Type != LimitType.MaintMargin && Key.Type != LimitType.InitMargin))
                return false;
            // Every scope that is set must point at spot or cash, e.g. a limit on a futures
            // contract or on a margin account is excluded.
            if (Key.ContractKind.HasValue && Key.ContractKind.Value != TORLAFEN.Data.ContractKind.Spot)
                return false;
            if (Key.ContractID.HasValue)
            {
                var contract = core.Contracts.GetContract(Key.ContractID.Value);
                // A contract ID that the core does not know does not exclude the limit; only a
                // known non-spot contract does. The account and underlying checks below work the
                // same way.
                if (contract != null && contract.BaseContract.ContractKind != TORLAFEN.Data.ContractKind.Spot)
                    return false;
            }
            if (Key.AccountID.HasValue)
            {
                var account = core.Accounts[Key.AccountID.Value];
                if (account != null && account.Type != TORLAFEN.Data.AccountType.Cash)
                    return false;
            }
            if (!string.IsNullOrEmpty(Key.Underlying))
            {
                var baseContract = core.BaseContracts[Key.Underlying];
                if (baseContract != null && baseContract.ContractKind != TORLAFEN.Data.ContractKind.Spot)
                    return false;
            }
            return !Key.AccountType.HasValue || Key.AccountType.Value == TORLAFEN.Data.AccountType.Cash;
        }

    }

    public class RiskLimitDetailList : KeyedList<RiskLimitDetailKey, RiskLimitDetail>
    {
        internal RiskLimitDetailList()
        {            
        }
        /// <summary>
        /// Update adds or replaces by key, so among details with equal keys the last one kept wins.
        /// </summary>
        internal RiskLimitDetailList(IEnumerable<RiskLimitDetail> riskLimits)
        {
            foreach (var limit in riskLimits)
            {
                Update(limit.Key, limit);
            } 
        }
        internal RiskLimitDetailList(IEnumerable<Protocol.RiskLimitDetail> list)
        {
            foreach(var i in list)
            {
                var item = new RiskLimitDetail(i);
                Update(item.Key, item);
            }
        }       
        
        internal void Update(Protocol.RiskLimitDetail item)
        {                       
            var real = new RiskLimitDetail(item);
            // A detail with neither a current nor a new value removes any stored limit under its
            // key.
            if (real.NewValue != null || real.Value != null)
                Update(real.Key, real);
            else
            {
                Remove(real.Key);
            }            
        }

        internal RiskLimitDetail Find(Account account, Contract contract, int riskProviderID, LimitType limitType)
        {
            // Keeps limits of the requested type and provider whose account matches exactly. A
            // null account keeps only limits with no account, so per-account and general limits
            // are never mixed in one pass.
            var sorted = Values.Filter(rl => rl.Key.Type == limitType && rl.Key.ProviderID == riskProviderID && 
                               (account == null && rl.Key.AccountID == null || account != null && account.ID == rl.Key.AccountID)).ToList();

            // The most specific level comes first: a limit on this very contract.
            var limit = sorted.FirstOrNull(rl => rl.Key.IsFit(contract));

            if (limit == null)
            {
                if (contract != null)
                {
                    // Falls back in order to the underlying symbol, the exchange with the
                    // contract's kind, any exchange with that kind, and the exchange with kind
                    // Unknown.
                    limit = sorted.FirstOrNull(rl => rl.Key.IsFit(contract.BaseContract.Symbol));
                    if (limit == null)
                        limit = sorted.FirstOrNull(rl => rl.Key.IsFit(contract.BaseContract.Exchange, contract.BaseContract.ContractKind));
                    if (limit == null)
                        limit = sorted.FirstOrNull(rl => rl.Key.IsFit((Exchange)null, contract.BaseContract.ContractKind));
                    if (limit == null)
                        limit = sorted.FirstOrNull(rl => rl.Key.IsFit(contract.BaseContract.Exchange, ContractKind.Unknown));
                    // Then the account-wide limit, or the general limit when no account is given.
                    if (limit == null)
                        limit = sorted.FirstOrNull(rl => rl.Key.IsFit(account));
                    if (limit == null && account != null)
                        limit = Find(null, contract, riskProviderID, limitType);
                }
                else
                {
                    // With no contract only the account-level match is tried, and there is no
                    // fallback to the general limits.
                    limit = sorted.FirstOrNull(rl => rl.Key.IsFit(account));                    
                }
            }
            return limit;
        }

        internal RiskLimitDetailList Select(Predicate<RiskLimitDetail> predicate)
        {
            // Returns a new list built from the matching details; the current list is left as it
            // is.
            return new RiskLimitDetailList(this.Filter(predicate));
        }
    }
}
