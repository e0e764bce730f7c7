/*
 * Describes a risk limit scoped by an optional account, exchange, contract, trader category,
 * underlying, contract kind and account type, plus provider, limit type and override flag, built
 * from API objects or a protocol record. Entities are ordered field by field through CompareTo,
 * which Equals also uses. The IsFit overloads test whether a limit applies at account, contract,
 * underlying or exchange-and-kind level.
 */
using TORLAFEN.Protocol;

namespace TORLAFEN.API
{
    using System;

    using Data;

    public class RiskLimitEntity : IComparable<RiskLimitEntity>
    {
        /// <summary>
        /// A null account, exchange, contract or category leaves the matching ID unset.
        /// </summary>
        public RiskLimitEntity(LimitType limitType, Account account, AccountType? accountType, TraderCategory userCategory, Contract contract, 
            string underlying, Exchange exchange, ContractKind? contractKind, int providerID, bool _override = false)
        {
            AccountID = account?.ID;
            ExchangeID = exchange?.ID;
            ContractID = contract?.ID;
            Underlying = underlying;
            ProviderID = providerID;
            Type = limitType;
            ContractKind = contractKind;
            TraderCategoryID = userCategory?.ID;
            AccountType = accountType;
            Override = _override;
        }

        internal RiskLimitEntity(RiskLimit data)
        {
            ProviderID = data.ProviderId;
            AccountID = data.AccountId;
            ExchangeID = data.ExchangeId;
            ContractID = data.ContractId;
            Underlying = data.Underlying;
            ContractKind = data.ContractKind;
            TraderCategoryID = data.UserCategory;
            AccountType = data.AccountType;
            Type = data.LimitType;
            Override = data.Override;
        }

        public int? AccountID { get; }
        public int? ExchangeID { get; }
        public int? ContractID { get; }
        public int? TraderCategoryID { get; }
        public string Underlying { get; }
        public ContractKind? ContractKind { get; }
        public AccountType? AccountType { get; }
        public int ProviderID { get; }
        public LimitType Type { get; }
        public bool Override { get; }

        public int CompareTo(RiskLimitEntity other)
        {
            // Keys are compared in a fixed order and the first difference decides. Unset values
            // count as their defaults and a null underlying counts as empty, so an unset ID and an
            // ID of 0 sort alike.
            int result = ProviderID.CompareTo(other.ProviderID);
            if (result == 0) result = AccountID.GetValueOrDefault().CompareTo(other.AccountID.GetValueOrDefault());
            if (result == 0) result = ExchangeID.GetValueOrDefault().CompareTo(other.ExchangeID.GetValueOrDefault());
            if (result == 0) result = ContractKind.GetValueOrDefault().CompareTo(other.ContractKind.GetValueOrDefault());
            if (result == 0) result = ContractID.GetValueOrDefault().CompareTo(other.ContractID.GetValueOrDefault());
            if (result == 0) result = string.Compare(Underlying ?? "", other.Underlying ?? "", StringComparison.Ordinal);            
            if (result == 0) result = Type.CompareTo(other.Type);
            if (result == 0) result = TraderCategoryID.GetValueOrDefault().CompareTo(other.TraderCategoryID.GetValueOrDefault());
            if (result == 0) result = AccountType.GetValueOrDefault().CompareTo(other.AccountType.GetValueOrDefault());
            if (result == 0) result = Override.CompareTo(other.Override);
            return result;
        }

        public override bool Equals(object obj)
        {
            // Objects of a derived type never equal a base instance, whatever their fields.
            if (obj == null || GetType() != obj.GetType())
                return false;

            return CompareTo((RiskLimitEntity)obj) == 0;
        }

        public override int GetHashCode() => HashCode.Generate(true, ProviderID, AccountID, AccountType, ContractID, ContractKind, ExchangeID, Override, TraderCategoryID, Underlying);

        internal bool IsFit(Account account)
        {
            // The limit fits when its account ID is the account's, or unset with no account, and
            // no contract, exchange, kind, underlying or account type is set.
            return (account == null ? !AccountID.HasValue : account.ID == AccountID.GetValueOrDefault()) &&
                !ContractID.HasValue && !ExchangeID.HasValue && !ContractKind.HasValue && string.IsNullOrEmpty(Underlying) && !AccountType.HasValue;
        }

        internal bool IsFit(Contract contract)
        {
            // An unset ContractID compares as its default value. A null contract fits no limit.
            return contract != null && contract.ID == ContractID.GetValueOrDefault();
        }

        internal bool IsFit(string baseSymbol)
        {
            // The underlying must match exactly, including case, and the limit may not name a
            // contract; other scopes are not checked.
            return baseSymbol == Underlying && !ContractID.HasValue;
        }

        internal bool IsFit(Exchange exchange, ContractKind contractKind)
        {
            // A null exchange fits only a limit without an exchange ID. An unset kind compares as
            // its default, e.g. an unset kind fits the kind whose value is 0.
            return (exchange == null && !ExchangeID.HasValue || exchange != null && exchange.ID == ExchangeID.GetValueOrDefault()) && contractKind == ContractKind.GetValueOrDefault() && !ContractID.HasValue && string.IsNullOrEmpty(Underlying);
        }
    }
}
