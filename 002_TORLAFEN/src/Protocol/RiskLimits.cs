using System.Collections.Generic;
using System.ComponentModel;
using ProtoSharp.Core;
using TORLAFEN.Data;

namespace TORLAFEN.Protocol {
	/// <summary>
	/// What a RiskMessage.DetailRequest asks the server to do with the limits it carries.
	/// </summary>
	public enum RiskDetailRequestType {
		Submit,
		Approve,
		Reject,
	}

	/// <summary>
	/// The scope a risk limit applies to. A null field does not narrow the scope.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	public class RiskLimitOwner {
		[Tag(1)]
		public int ProviderId;
		[Tag(2)]
		public int? ContractId;
		[Tag(3)]
		public ContractKind? ContractKind;
		[Tag(4)]
		public string Underlying;
		[Tag(5)]
		public int? ExchangeId;
		[Tag(6)]
		public int? AccountId;
		[Tag(7)]
		public AccountType? AccountType;
		[Tag(8)]
		public int? UserCategory;
		[Tag(9)]
		public bool Override;

		public RiskLimitOwner() {}

		public RiskLimitOwner(int providerId, int? contractId, ContractKind? contractKind, string underlying, int? exchangeId,
			int? accountId, AccountType? accountType, int? userCategory, bool @override) {
			ProviderId = providerId;
			ContractId = contractId;
			ContractKind = contractKind;
			Underlying = underlying;
			ExchangeId = exchangeId;
			AccountId = accountId;
			AccountType = accountType;
			UserCategory = userCategory;
			Override = @override;
		}
	}

	/// <summary>
	/// One risk limit: its scope, its state (Status) and, in the subclasses, its value. Limits of
	/// the same scope with different Status are the live, the submitted and the approved version.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	public abstract class RiskLimit {
		[Tag(1)]
		public int ProviderId;
		[Tag(2)]
		public int? AccountId;
		[Tag(3)]
		public int? ContractId;
		[Tag(4)]
		public ContractKind? ContractKind;
		[Tag(5)]
		public int? ExchangeId;
		[Tag(6)]
		public string Underlying;
		[Tag(7)]
		public int? UserCategory;
		[Tag(8)]
		public AccountType? AccountType;
		[Tag(9)]
		public bool Override;
		[Tag(10)]
		public RiskLimitStatus Status;
		[Tag(11)]
		public string Submitter;
		[Tag(12)]
		public bool IsDeleted;
		[Tag(13)]
		public bool Compliance;
		[Tag(14)]
		public List<RiskLimitParameter> Parameters;

		public abstract LimitType LimitType { get; }

		protected RiskLimit() {}

		protected RiskLimit(RiskLimitOwner owner) {
			ProviderId = owner.ProviderId;
			AccountId = owner.AccountId;
			ContractId = owner.ContractId;
			ContractKind = owner.ContractKind;
			ExchangeId = owner.ExchangeId;
			Underlying = owner.Underlying;
			UserCategory = owner.UserCategory;
			AccountType = owner.AccountType;
			Override = owner.Override;
		}

		/// <summary>
		/// True when the limit is scoped to an account and nothing else (isAccount), or to a
		/// contract and nothing else.
		/// </summary>
		internal bool IsOnly(bool isAccount) {
			bool rest = ContractKind == null && ExchangeId == null && string.IsNullOrEmpty(Underlying) && AccountType == null && UserCategory == null;
			return rest && (isAccount ? AccountId != null && ContractId == null : ContractId != null && AccountId == null);
		}
	}

	/// <summary>
	/// A limit with a single value; bool limits use 1 for true.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	[SubtypeTag(1)]
	public class RiskLimitValue : RiskLimit {
		[Tag(1)]
		public LimitType Type;
		[Tag(2)]
		public double? Value;

		public override LimitType LimitType => Type;
	}

	/// <summary>
	/// One level of a margin table (portfolio margin): up to Limit lots, Margin as an absolute
	/// amount or a percentage. A level without Limit and Margin is empty.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	[SubtypeTag(2)]
	public class RiskLimitMarginLevel : RiskLimit {
		[Tag(1)]
		public LimitType Type = LimitType.PortfolioMargin;
		[Tag(2)]
		public int Level;
		[Tag(3)]
		public int? Limit;
		[Tag(4)]
		public double? Margin;
		[Tag(5)]
		public MarginType MarginType;

		public RiskLimitMarginLevel() {}

		public RiskLimitMarginLevel(RiskLimitOwner owner, int level, int? limit, double? margin, MarginType marginType) : base(owner) {
			Level = level;
			Limit = limit;
			Margin = margin;
			MarginType = marginType;
		}

		public override LimitType LimitType => Type;

		public bool IsEmpty => Limit == null && Margin == null;
	}

	public static class RiskLimits {
		static readonly LimitType[] LiqOnlyMinLimitTypes = {LimitType.MaxLongPos, LimitType.MaxShortPos};
		static readonly LimitType[] LockedMinLimitTypes = {LimitType.MaxOrderQty};

		/// <summary>
		/// The same rule as RiskLimitDetail.GetLimitType, over the live limits: Locked when the
		/// lock types are all set to 0 for the account (isAccountCheck) or contract alone, then
		/// LiqOnly likewise, else Special when any live limit has a value, else None.
		/// </summary>
		public static RiskLimitsType GetLimitType(IEnumerable<RiskLimit> limits, bool isAccountCheck) {
			var live = new List<RiskLimit>();
			foreach (var limit in limits)
				if (limit != null && limit.Status == RiskLimitStatus.Live && !limit.IsDeleted)
					live.Add(limit);
			if (IsLimitTypesOf(live, LockedMinLimitTypes, 0, isAccountCheck))
				return RiskLimitsType.Locked;
			if (IsLimitTypesOf(live, LiqOnlyMinLimitTypes, 0, isAccountCheck))
				return RiskLimitsType.LiqOnly;
			foreach (var limit in live) {
				var value = limit as RiskLimitValue;
				if (value == null || value.Value.HasValue)
					return RiskLimitsType.Special;
			}
			return RiskLimitsType.None;
		}

		private static bool IsLimitTypesOf(List<RiskLimit> limits, LimitType[] types, int val, bool isAccountCheck) {
			bool atLeastOne = false;
			foreach (var type in types) {
				bool single = false;
				foreach (var limit in limits) {
					var value = limit as RiskLimitValue;
					if (value == null || !value.Value.HasValue || value.Type != type)
						continue;
					if (value.Value != val)
						return false;
					atLeastOne = true;
					if (value.IsOnly(isAccountCheck))
						single = true;
				}
				if (!single)
					return false;
			}
			return atLeastOne;
		}
	}
}
