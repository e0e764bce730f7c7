/*
 * RiskMessage is a base whose nested subtypes, each marked with a SubtypeTag number, carry
 * provider, admin and detail requests, monitoring data, a frozen-account list and a snapshot.
 * RiskRequest and RiskResponse hold these in separate tagged fields. RiskLimitDetail is one limit
 * row, scoped by optional account, contract, kind, exchange, underlying, user category and account
 * type, and holding current, new and approved values. RiskLimitKey holds the same scope without
 * the values and compares by value. GetLimitType classifies a set of details by which limits are
 * set to zero.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Text;
using TORLAFEN.Data;
using ProtoSharp.Core;
using Monitoring = TORLAFEN.Data.Monitoring;

namespace TORLAFEN.Protocol {
	[EditorBrowsable( EditorBrowsableState.Never )]
	public class RiskMessage {
		[EditorBrowsable( EditorBrowsableState.Never )]
		[SubtypeTag(1)]
		public class ProviderRequest : RiskMessage {
			[Tag(2)]
			public List<RiskLimitDetail> Data;
			/// <summary>
			/// The only field of this message without a Tag, so it has no wire field number.
			/// </summary>
			public int ProviderId;
		}

		[EditorBrowsable( EditorBrowsableState.Never )]
		[SubtypeTag(2)]
		public class AdminRequest : RiskMessage {
			[Tag(1)]
			public bool IsLock;
			[Tag(2)]
			public bool IsLiq;
			[Tag(3)]
			public List<RiskLimitDetail> Data;
			[Tag(4)]
			public string Comment;
			[Tag(5)]
			public bool IsFinal;
			[Tag(6)]
			public List<RiskLimitOwner> RiskOwners;
			[Tag(7)]
			public bool Compliance;
		}

		[EditorBrowsable( EditorBrowsableState.Never )]
		[SubtypeTag(3)]
		public class DetailRequest : RiskMessage {
			[Tag(1)]
			public RiskDetailRequestType Type;
			[Tag(2)]
			public List<RiskLimitDetail> Data;
			[Tag(3)]
			public List<RiskLimitValue> Values;
			[Tag(4)]
			public List<RiskLimitMarginLevel> MarginLevels;
			[Tag(5)]
			public string Comment;
		}

		[EditorBrowsable( EditorBrowsableState.Never )]
		[SubtypeTag(4)]
		public class MonitoringData : RiskMessage {
			public const char BalanceGroupSplitChar = '+';

			[Tag(1)]
			public List<Monitoring.Rule> Rules;
			[Tag(2)]
			public List<Monitoring.Signal> Signals;
			[Tag(4)]
			public int RemoveRuleID;
			[Tag(5)]
			public Monitoring.SignalStatusChange SignalStatusChange;
			[Tag(6)]
			public Monitoring.FailedOperation FailedOperation;
		}

		[EditorBrowsable( EditorBrowsableState.Never )]
		[SubtypeTag(5)]
		public class FrozenRiskAccountList : RiskMessage {
			[Tag(1)]
			public List<int> Items;
		}

		[EditorBrowsable( EditorBrowsableState.Never )]
		[SubtypeTag(6)]
		public class DataSnapshot : RiskMessage {
			[Tag(1)]
			public List<RiskLimitDetail> Data;
			[Tag(2)]
			public MonitoringData MonitoringData;
		}
	}


	[EditorBrowsable( EditorBrowsableState.Never )]
	public class RiskRequest {
		[Tag(1)]
		public RiskMessage.DetailRequest DetailsRequest;
		[Tag(2)]
		public RiskMessage.AdminRequest AdminRequest;
		[Tag(3)]
		public RiskMessage.ProviderRequest ProviderRequest;
		[Tag(4)]
		public RiskResponse Response;

		[Tag(10)]
		public RiskMessage.MonitoringData MonitoringData;
	}

	[EditorBrowsable( EditorBrowsableState.Never )]
	public class RiskResponse {
		[Tag(1)]
		public List<RiskLimitDetail> Data;

		[Tag(4)]
		public RiskMessage.FrozenRiskAccountList FrozenRiskAccounts;

		[Tag(5)]
		public List<RiskLimit> Limits;
	}

	[EditorBrowsable( EditorBrowsableState.Never )]
	public class RiskLimitKey {
		[Tag(1)]
		public int? AccountId;
		[Tag(2)]
		public int? ContractId;
		[Tag(3)]
		public ContractKind? ContractKind;
		[Tag(4)]
		public LimitType Type;
		[Tag(5)]
		public int ProviderId;
		[Tag(6)]
		public int? ExchangeId;
		[Tag(7)]
		public string Underlying;
		[Tag(8)]
		public int? UserCategory;
		[Tag(9)]
		public AccountType? AccountType;

		public RiskLimitKey() {}

		/// <summary>
		/// Copies the nine scoping fields of a detail. Its values, IsVirtual, Submitter and
		/// Compliance are not part of a key.
		/// </summary>
		public RiskLimitKey(RiskLimitDetail detail) {
			AccountId = detail.AccountId;
			ContractId = detail.ContractId;
			ContractKind = detail.ContractKind;
			Type = detail.Type;
			ProviderId = detail.ProviderId;
			ExchangeId = detail.ExchangeId;
			Underlying = detail.Underlying;
			UserCategory = detail.UserCategory;
			AccountType = detail.AccountType;
		}

		public override bool Equals(object obj) {
			// Requires the exact same runtime type, so an instance of a derived type never equals
			// a plain key.
			if (obj == null || GetType() != obj.GetType()) return false;

			RiskLimitKey other = (RiskLimitKey)obj;

			// A null nullable field matches only null, and Underlying is compared by string value,
			// case-sensitive. So a key with a null Underlying differs from one with an empty
			// string.
			return AccountId == other.AccountId
				&& ContractId == other.ContractId
				&& ContractKind == other.ContractKind
				&& Type == other.Type
				&& ProviderId == other.ProviderId
				&& ExchangeId == other.ExchangeId
				&& Underlying == other.Underlying
				&& UserCategory == other.UserCategory
				&& AccountType == other.AccountType;
		}

		public override int GetHashCode() {
			// Hashes AccountId alone. This stays consistent with Equals, since equal keys share
			// it, but keys of one account that differ elsewhere share a hash, and a null AccountId
			// hashes to 0.
			return AccountId.GetHashCode();
		}

		public override string ToString() {
			var str = new StringBuilder();
			// ProviderId and Type are always written and the rest only when set. For example,
			// ProviderId 3, Type MaxOrderQty and AccountId 7 give "ProviderId: 3, Limit:
			// MaxOrderQty, AccountId: 7".
			str.AppendFormat("ProviderId: {0}", ProviderId);
			str.AppendFormat(", Limit: {0}", Type);
			if (AccountId.HasValue)
				str.AppendFormat(", AccountId: {0}", AccountId.Value);
			if (ContractId.HasValue)
				str.AppendFormat(", ContractId: {0}", ContractId.Value);
			if (ContractKind.HasValue)
				str.AppendFormat(", ContractKind: {0}", ContractKind.Value);
			if (ExchangeId.HasValue)
				str.AppendFormat(", ExchangeId: {0}", ExchangeId.Value);
			if (Underlying != null)
				str.AppendFormat(", UnderlyingId: {0}", Underlying);
			if (UserCategory != null)
				str.AppendFormat(", UserCategory: {0}", UserCategory.Value);
			if (AccountType != null)
				str.AppendFormat(", AccountType: {0}", AccountType.Value);
			return str.ToString();
		}
	}

	[EditorBrowsable( EditorBrowsableState.Never )]
	public class RiskLimitDetail {
		[Tag(1)]
		public LimitType Type;

		[Tag(2)]
		public int ProviderId;
		
		[Tag(3)]
		public int? AccountId;

		[Tag(4)]
		public int? ContractId;

		[Tag(5)]
		public ContractKind? ContractKind;

		[Tag(6)]
		public int? ExchangeId;

		[Tag(7)]
		public double? ApproveValue;
		
		[Tag(8)]
		public double? NewValue;

		[Tag(9)]
		public double? Value;

		[Tag(10)]
		public bool IsVirtual;

		[Tag(11)]
		public string Underlying;

		[Tag(12)]
		public string Submitter;

		[Tag(13)]
		public int? UserCategory;

		[Tag(14)]
		public AccountType? AccountType;

		[Tag(15)]
		public bool Compliance;
		
		public RiskLimitKey GetKey() {
			return new RiskLimitKey(this);
		}

		public RiskLimitDetail() {}

		/// <summary>
		/// The reverse of the key constructor, plus the three values; IsVirtual, Submitter and
		/// Compliance keep their defaults.
		/// </summary>
		public RiskLimitDetail(RiskLimitKey key, double? value, double? newValue, double? approveValue) {
			this.AccountId = key.AccountId;
			this.ContractId = key.ContractId;
			this.ContractKind = key.ContractKind;
			this.Type = key.Type;
			this.ProviderId = key.ProviderId;
			this.ExchangeId = key.ExchangeId;
			this.Underlying = key.Underlying;
			this.UserCategory = key.UserCategory;
			this.AccountType = key.AccountType;
			this.Value = value;
			this.NewValue = newValue;
			this.ApproveValue = approveValue;
		}

		public bool IsOnlyAccountLimit() {
			// True when the row is scoped to an account and nothing else. An empty Underlying
			// counts as unset, and ProviderId and Type play no part.
			return AccountId != null && ContractId == null && ContractKind == null && ExchangeId == null && String.IsNullOrEmpty(Underlying) && AccountType == null && UserCategory == null;
		}

		public bool IsOnlyContractLimit() {
			// The same test with the roles swapped: contract set, every other scope field unset.
			return ContractId != null && AccountId == null && ContractKind == null && ExchangeId == null && String.IsNullOrEmpty(Underlying) && AccountType == null && UserCategory == null;
		}

		public static readonly LimitType[] LiqOnlyLimitTypes = {LimitType.MaxLongPos, LimitType.MaxShortPos, LimitType.SPAN};
		
		public static readonly LimitType[] LiqOnlyMinLimitTypes = {LimitType.MaxLongPos, LimitType.MaxShortPos};
		
		public static readonly LimitType[] LockedLimitTypes = {LimitType.MaxOrderQty, LimitType.SPAN};
		
		public static readonly LimitType[] LockedMinLimitTypes = {LimitType.MaxOrderQty};

		/// <summary>
		/// Locked is tested before LiqOnly, so a set that meets both is reported as Locked.
		/// </summary>
		public static RiskLimitsType GetLimitType(IEnumerable<RiskLimitDetail> dets, bool isAccountCheck) {
			if (IsLimitTypesOf(dets, LockedMinLimitTypes, 0, isAccountCheck))
				return RiskLimitsType.Locked;

			if (IsLimitTypesOf(dets, LiqOnlyMinLimitTypes, 0, isAccountCheck))
				return RiskLimitsType.LiqOnly;

			// When neither zero pattern matched, the result is Special if Tools.Contains reports a
			// detail with a Value, otherwise None.
			return (Tools.Contains(dets, det => det.Value.HasValue)) ? RiskLimitsType.Special : RiskLimitsType.None;
		}

		/// <summary>
		/// Returns true only if, for every type in types, each valued detail of that type equals
		/// val and at least one of them has the scope chosen by isAccountCheck. That scope is
		/// account-only when isAccountCheck is true and contract-only when it is false. Example
		/// with LiqOnlyMinLimitTypes and val 0: MaxLongPos 0 and MaxShortPos 0, both account-only,
		/// give true. A MaxShortPos of 5 anywhere gives false at once.
		/// </summary>
		private static bool IsLimitTypesOf(IEnumerable<RiskLimitDetail> dets, LimitType[] types, int val, bool isAccountCheck) {
			bool atLeastOne = false;
			foreach (var type in types) {
				bool atLeastOneIsOnlyAccountLimit = false;
				foreach (var det in dets) {
					if (det.Value.HasValue && det.Type == type) {
						// The double? is compared with the int val, so 0.0 counts as 0; details
						// without a Value never reach this test.
						if (det.Value != val)
							return false;
						
						atLeastOne = true;
						if ((isAccountCheck && det.IsOnlyAccountLimit()) || (!isAccountCheck && det.IsOnlyContractLimit()))
							atLeastOneIsOnlyAccountLimit = true;
					}
				}
				// Despite its name, the flag tracks contract-only rows when isAccountCheck is
				// false. A type with no matching row fails the whole check.
				if (!atLeastOneIsOnlyAccountLimit)
					return false;
			}
			// Reached only when every type found a matching row, so this is true unless types is
			// empty.
			return atLeastOne;
		}
	}
}
