/*
 * Wraps risk limit records from the protocol layer in typed values that can be compared, cloned,
 * cleared, shown and turned back into protocol records. Create picks the subclass from the
 * record's limit type. Integer quantities and day counts become integers, VegaTotal a real, Active
 * an enabled flag, and CoveredCalls a keyed set of margin levels. Incoming records reach an
 * existing value through Update(RiskLimit), which either builds a fresh value and copies it in or,
 * for margin levels, merges one level record at a time. SerializeWith runs the other way, stamping
 * the entity's identifying fields onto each emitted record, with a status chosen by the approve
 * flag.
 */
using System;
using System.Collections.Generic;
using TORLAFEN.Data;
using TORLAFEN.Protocol;

namespace TORLAFEN.API
{
    /// <summary>
    /// Base of the typed values. Equals is defined as CompareTo returning 0, so each subclass's
    /// comparison also decides equality.
    /// </summary>
    public abstract class RiskLimitValue : IComparable<RiskLimitValue>
    {
        /// <summary>
        /// Takes the deleted flag from the incoming record; the subclass constructor reads the
        /// value itself.
        /// </summary>
        protected RiskLimitValue(RiskLimit limit)
        {
            IsDeleted = limit.IsDeleted;
        }

        /// <summary>
        /// Values built locally start as not deleted and with no submitter.
        /// </summary>
        protected RiskLimitValue()
        {
            IsDeleted = false;
        }

        // internal
        internal static RiskLimitValue Create(RiskLimit data)
        {
            // Maps the record's limit type to a subclass and copies the record's submitter onto
            // the new value. Limit types not listed give null.
            switch (data.LimitType)
            {
                case TORLAFEN.Data.LimitType.QtyTotal:
                case TORLAFEN.Data.LimitType.QtyNet:
                case TORLAFEN.Data.LimitType.QtyLong:
                case TORLAFEN.Data.LimitType.QtyShort:
                case TORLAFEN.Data.LimitType.OpenOrderQty:
                    // These quantity types arrive as the protocol's single-value record and are
                    // held as integers.
                    return new RiskLimitIntValue(data as TORLAFEN.Protocol.RiskLimitValue)
                           { Submitter = data.Submitter };
                case TORLAFEN.Data.LimitType.CoveredCalls:
                    RiskLimitMarginLevels ret = new RiskLimitMarginLevels { Submitter = data.Submitter };
                    // The cast selects the Update(RiskLimit) overload, which stores the single
                    // level record under its level number in the empty set.
                    ret.Update((RiskLimit)(data as TORLAFEN.Protocol.RiskLimitMarginLevel));
                    return ret;
                case TORLAFEN.Data.LimitType.MaturityDays:
                case TORLAFEN.Data.LimitType.MaxOrderQty:
                case TORLAFEN.Data.LimitType.DailyTradeQty:
                    return new RiskLimitIntValue(data as TORLAFEN.Protocol.RiskLimitValue)
                           { Submitter = data.Submitter };
                case TORLAFEN.Data.LimitType.Active:
                    return new RiskLimitBoolValue(data as TORLAFEN.Protocol.RiskLimitValue)
                           { Submitter = data.Submitter };
                case TORLAFEN.Data.LimitType.VegaTotal:
                    return new RiskLimitRealValue(data as TORLAFEN.Protocol.RiskLimitValue)
                           { Submitter = data.Submitter };
                default:
                    return null;
            }
        }

        /// <summary>
        /// Builds a fresh value from the record and copies it in through the public Update. A
        /// record whose type maps to another subclass therefore leaves this value cleared rather
        /// than set.
        /// </summary>
        internal virtual void Update(RiskLimit data)
        {
            Update(Create(data));
        }

        /// <summary>
        /// Copies only the shared state. Subclasses call this first and then take their typed
        /// value.
        /// </summary>
        public virtual void Update(RiskLimitValue value)
        {
            Submitter = value.Submitter;
            IsDeleted = value.IsDeleted;
        }

        /// <summary>
        /// Turns the value back into protocol records for the entity. Passing approve as true gives
        /// status Submitted, and false gives OverrideApproved.
        /// </summary>
        internal abstract IEnumerable<RiskLimit> SerializeWith(RiskLimitEntity entity, bool approve = false);

        protected internal string Submitter;
        public bool IsDeleted { get; protected set; }

        /// <summary>
        /// IsCleared means no value is set, and Cleared returns a new empty value of the same
        /// subclass.
        /// </summary>
        public abstract bool IsCleared { get; }
        public abstract RiskLimitValue Cleared { get; }

        // object overrides
        public abstract RiskLimitValue Clone();
        /// <summary>
        /// A null argument or a value of another subclass compares as non-zero in every override
        /// here, so it is never equal.
        /// </summary>
        public override bool Equals(object obj) { return CompareTo(obj as RiskLimitValue) == 0; }
        public abstract int CompareTo(RiskLimitValue other);
        public abstract override string ToString();
        public abstract string GetEditString();
    }

    public class RiskLimitRealValue : RiskLimitValue
    {
        public RiskLimitRealValue(double? value) { RealValue = value; }

        /// <summary>
        /// The protocol value is a nullable double and is stored as is.
        /// </summary>
        internal RiskLimitRealValue(TORLAFEN.Protocol.RiskLimitValue value) : base(value) { RealValue = value.Value; }

        internal override IEnumerable<RiskLimit> SerializeWith(RiskLimitEntity entity, bool approve = false)
        {
            // Yields exactly one record carrying the entity's identifying fields and this value.
            yield return new TORLAFEN.Protocol.RiskLimitValue
                         {
                             ProviderId = entity.ProviderID,
                             AccountId = entity.AccountID,
                             ContractId = entity.ContractID,
                             ContractKind = entity.ContractKind,
                             ExchangeId = entity.ExchangeID,
                             Underlying = entity.Underlying,
                             UserCategory = entity.TraderCategoryID,
                             AccountType = entity.AccountType,
                             Override = entity.Override,
                             Type = entity.Type,
                             Value = RealValue,
                             Status = approve ? RiskLimitStatus.Submitted : RiskLimitStatus.OverrideApproved
                         };
        }

        public override void Update(RiskLimitValue value)
        {
            base.Update(value);
            // A value of another subclass leaves RealValue null, that is, cleared.
            RealValue = (value as RiskLimitRealValue)?.RealValue;
        }

        protected internal double? RealValue;

        public override bool IsCleared => !RealValue.HasValue;
        public override RiskLimitValue Cleared => new RiskLimitRealValue((double?)null);

        public override RiskLimitValue Clone() => new RiskLimitRealValue(RealValue);

        /// <summary>
        /// A set value compares numerically and sorts after a null or another subclass. A cleared
        /// value compares HasValue flags, so cleared sorts before set and two cleared values are
        /// equal. For example, null vs 5.0 gives false vs true, which is -1, and 3.0 vs 5.0 also
        /// gives -1.
        /// </summary>
        public override int CompareTo(RiskLimitValue other) => RealValue.HasValue ? RealValue.Value.CompareTo((other as RiskLimitRealValue)?.RealValue) : RealValue.HasValue.CompareTo(((other as RiskLimitRealValue)?.RealValue.HasValue));
        /// <summary>
        /// Shows a dash when cleared.
        /// </summary>
        public override string ToString() => RealValue?.ToString() ?? "-";
        public override string GetEditString() => ToString();
    }

    public class RiskLimitIntValue : RiskLimitValue
    {
        public RiskLimitIntValue(int? value) { IntValue = value; }
        /// <summary>
        /// The explicit cast truncates toward zero, so 2.9 is held as 2 and -2.9 as -2.
        /// </summary>
        internal RiskLimitIntValue(TORLAFEN.Protocol.RiskLimitValue value) : base(value) { IntValue = (int?)value.Value; }

        internal override IEnumerable<RiskLimit> SerializeWith(RiskLimitEntity entity, bool approve = false)
        {
            // The integer is widened back to a double in the single record.
            yield return new TORLAFEN.Protocol.RiskLimitValue
                         {
                             ProviderId = entity.ProviderID,
                             AccountId = entity.AccountID,
                             ContractId = entity.ContractID,
                             ContractKind = entity.ContractKind,
                             ExchangeId = entity.ExchangeID,
                             Underlying = entity.Underlying,
                             UserCategory = entity.TraderCategoryID,
                             AccountType = entity.AccountType,
                             Override = entity.Override,
                             Type = entity.Type,
                             Value = IntValue,
                             Status = approve ? RiskLimitStatus.Submitted : RiskLimitStatus.OverrideApproved
                         };
        }

        public override void Update(RiskLimitValue value)
        {
            base.Update(value);
            // As with the real value, another subclass leaves IntValue null.
            IntValue = (value as RiskLimitIntValue)?.IntValue;
        }

        protected internal int? IntValue;
        public override bool IsCleared => !IntValue.HasValue;
        public override RiskLimitValue Cleared => new RiskLimitIntValue((int?)null);

        public override RiskLimitValue Clone() => new RiskLimitIntValue(IntValue);

        /// <summary>
        /// Same ordering rule as the real value: cleared sorts before set, and a set value sorts
        /// after another subclass.
        /// </summary>
        public override int CompareTo(RiskLimitValue other) => IntValue.HasValue ? IntValue.Value.CompareTo((other as RiskLimitIntValue)?.IntValue) : IntValue.HasValue.CompareTo(((other as RiskLimitIntValue)?.IntValue.HasValue));
        /// <summary>
        /// The display form goes through the shared kilo formatter, while GetEditString gives the
        /// unformatted integer for editing.
        /// </summary>
        public override string ToString() => IntValue.HasValue ? Strings.KiloNumberFormatter.Format(IntValue.Value) : "-";
        public override string GetEditString() => IntValue.ToString();
    }

    public class RiskLimitBoolValue : RiskLimitValue
    {
        public RiskLimitBoolValue(bool? value) { BoolValue = value; }
        /// <summary>
        /// Any value of 1 or more reads as enabled. For example, 1 and 2 give true, 0 and 0.5 give
        /// false, and null stays null.
        /// </summary>
        internal RiskLimitBoolValue(TORLAFEN.Protocol.RiskLimitValue value) : base(value) { BoolValue = value.Value.HasValue ? value.Value.Value >= 1 : (bool?)null; }

        internal override IEnumerable<RiskLimit> SerializeWith(RiskLimitEntity entity, bool approve = false)
        {
            // Writes enabled as 1, disabled as 0 and cleared as null, so reading the record back
            // through the constructor restores the same flag.
            yield return new TORLAFEN.Protocol.RiskLimitValue
                         {
                             ProviderId = entity.ProviderID,
                             AccountId = entity.AccountID,
                             ContractId = entity.ContractID,
                             ContractKind = entity.ContractKind,
                             ExchangeId = entity.ExchangeID,
                             Underlying = entity.Underlying,
                             UserCategory = entity.TraderCategoryID,
                             AccountType = entity.AccountType,
                             Override = entity.Override,
                             Type = entity.Type,
                             Value = BoolValue.HasValue ? BoolValue.Value ? 1 : 0 : (double?)null,
                             Status = approve ? RiskLimitStatus.Submitted : RiskLimitStatus.OverrideApproved
                         };
        }

        public override void Update(RiskLimitValue value)
        {
            base.Update(value);
            BoolValue = (value as RiskLimitBoolValue)?.BoolValue;
        }

        protected internal bool? BoolValue;
        public override bool IsCleared => !BoolValue.HasValue;
        public override RiskLimitValue Cleared => new RiskLimitBoolValue((bool?)null);

        public override RiskLimitValue Clone() => new RiskLimitBoolValue(BoolValue);

        /// <summary>
        /// Disabled sorts before enabled, and cleared sorts before either.
        /// </summary>
        public override int CompareTo(RiskLimitValue other) => BoolValue.HasValue ? BoolValue.Value.CompareTo((other as RiskLimitBoolValue)?.BoolValue) : BoolValue.HasValue.CompareTo(((other as RiskLimitBoolValue)?.BoolValue.HasValue));
        public override string ToString() => BoolValue.HasValue ? (BoolValue.Value ? "Enabled" : "Disabled") : "-";
        public override string GetEditString() => ToString();
    }

    /// <summary>
    /// Holds margin levels keyed by level number. Enumerating yields only the levels, in dictionary
    /// order, without their keys.
    /// </summary>
    public class RiskLimitMarginLevels : RiskLimitValue, IEnumerable<RiskLimitMarginLevel>
    {
        readonly Dictionary<int, RiskLimitMarginLevel> _levels = new Dictionary<int, RiskLimitMarginLevel>();

        public RiskLimitMarginLevels() { }
        public RiskLimitMarginLevels(IEnumerable<RiskLimitMarginLevel> levels)
        {
            // ReSharper disable once AccessToModifiedClosure
            int i = 0;
            // Renumbers the levels 0,1,2… in enumeration order, whatever keys they had. For
            // example levels that had keys {0,3} become {0,1}.
            _levels = Tools.ToDictionary(levels, l => i++);
        }

        protected int MaxIndex => 9;

        /// <summary>
        /// Counts every stored level, including levels kept with their deleted flag set.
        /// </summary>
        public int Count => _levels.Count;

        /// <summary>
        /// Clone keeps each level under its original key.
        /// </summary>
        public override RiskLimitValue Clone()
        {
            var ret = new RiskLimitMarginLevels();
            foreach (var kv in _levels) ret._levels[kv.Key] = kv.Value.Clone();
            return ret;
        }

        /// <summary>
        /// Merges the incoming levels key by key. A deleted level removes that key, any other level
        /// is cloned in, and keys absent from the incoming set are kept. For example, {0,1} merged
        /// with {1 deleted, 2} gives {0,2}. IsDeleted follows the last level processed and is true
        /// only if a removal left the set empty. A value of another type is ignored, submitter
        /// included.
        /// </summary>
        public override void Update(RiskLimitValue value)
        {
            var levels = value as RiskLimitMarginLevels;
            if (levels == null) return;
            foreach (var kv in levels._levels)
                if (kv.Value.IsDeleted)
                {
                    _levels.Remove(kv.Key);
                    IsDeleted = _levels.Count == 0;
                }
                else
                {
                    _levels[kv.Key] = kv.Value.Clone();
                    IsDeleted = false;
                }

            Submitter = value.Submitter;
        }

        /// <summary>
        /// Applies one protocol level record directly instead of going through Create, so the other
        /// stored levels stay as they were.
        /// </summary>
        internal override void Update(RiskLimit data)
        {
            var margin = data as TORLAFEN.Protocol.RiskLimitMarginLevel;
            if (margin == null) return;

            // An empty, non-deleted record drops the level and leaves IsDeleted untouched. A
            // deleted record is instead kept in the map with its deleted flag set.
            if (margin.IsEmpty && !margin.IsDeleted) _levels.Remove(margin.Level);
            else
            {
                // A missing limit or margin is stored as 0, and any margin type other than
                // Absolute becomes a percentage level.
                _levels[margin.Level] = new RiskLimitMarginLevel
                                        {
                                            IsDeleted = margin.IsDeleted,
                                            Absolute = margin.MarginType == MarginType.Absolute,
                                            PositionLimit = margin.Limit ?? 0,
                                            Value = margin.Margin ?? 0
                                        };

                // The whole set counts as deleted once every stored level is flagged deleted.
                IsDeleted = Tools.All(_levels, l => l.Value.IsDeleted);
            }
        }

        internal override IEnumerable<RiskLimit> SerializeWith(RiskLimitEntity entity, bool approve = false)
        {
            // Emits one record per stored level in dictionary order, including levels flagged
            // deleted, each carrying its key as the level number.
            foreach (var limit in _levels)
                yield return new TORLAFEN.Protocol.RiskLimitMarginLevel
                             {
                                 ProviderId = entity.ProviderID,
                                 AccountId = entity.AccountID,
                                 ContractId = entity.ContractID,
                                 ContractKind = entity.ContractKind,
                                 ExchangeId = entity.ExchangeID,
                                 Underlying = entity.Underlying,
                                 UserCategory = entity.TraderCategoryID,
                                 AccountType = entity.AccountType,
                                 Override = entity.Override,

                                 Level = limit.Key,
                                 Limit = limit.Value.PositionLimit,
                                 Margin = limit.Value.Value,
                                 MarginType = limit.Value.Absolute ? MarginType.Absolute : MarginType.Percentage,
                                 Status = approve ? RiskLimitStatus.Submitted : RiskLimitStatus.OverrideApproved
                             };
        }

        /// <summary>
        /// Only an empty map counts as cleared; a set holding only deleted levels is not cleared.
        /// </summary>
        public override bool IsCleared => _levels.Count == 0;
        public override RiskLimitValue Cleared => new RiskLimitMarginLevels();

        public override int CompareTo(RiskLimitValue obj)
        {
            var other = obj as RiskLimitMarginLevels;
            int res = 0;
            // The set with fewer levels sorts first. A null or non-margin argument gives 1 here,
            // so the loop below only runs against a margin set of equal size.
            res = Count.CompareTo(other?.Count);
            if (res != 0) return res;
            // Walks both lists' keys in ascending order, comparing the keys first and then the
            // levels stored under them.
            var keys = new List<int>(_levels.Keys);
            keys.Sort();
            var otherKeys = new List<int>(other._levels.Keys);
            otherKeys.Sort();
            // For example, {0,2} against {0,1} stops at the second key, where 2 vs 1 gives 1.
            for (int i = 0; i < Count; i++)
            {
                res = keys[i].CompareTo(otherKeys[i]);
                if (res != 0) return res;
                int k = keys[i];
                // ReSharper disable ImpureMethodCallOnReadonlyValueField
                res = _levels[k].Absolute.CompareTo(other?._levels[k].Absolute);
                if (res != 0) return res;
                res = _levels[k].PositionLimit.CompareTo(other?._levels[k].PositionLimit);
                if (res != 0) return res;
                res = _levels[k].Value.CompareTo(other?._levels[k].Value);
                if (res != 0) return res;
                // ReSharper restore ImpureMethodCallOnReadonlyValueField
            }
            return 0;
        }

        public override int GetHashCode()
        {
            // Combines each level's Absolute, PositionLimit and Value using the multipliers 17 and
            // 23, in dictionary order. The keys themselves are not mixed in.
            int hash = 17;

            foreach (var kv in _levels)
            {
                hash = hash * 23 + kv.Value.Absolute.GetHashCode();
                hash = hash * 23 + kv.Value.PositionLimit.GetHashCode();
                hash = hash * 23 + kv.Value.Value.GetHashCode();
            }

            return hash;
        }

        public IEnumerator<RiskLimitMarginLevel> GetEnumerator() => _levels.Values.GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();

        /// <summary>
        /// Joins each level's own text with semicolons, or shows a dash for an empty set.
        /// </summary>
        public override string ToString() => _levels?.Count > 0 ? string.Join("; ", Tools.ToArray(Tools.Select(_levels.Values, d => d.ToString()))) : "-";
        /// <summary>
        /// A set of levels has no single edit string.
        /// </summary>
        public override string GetEditString() => null;
    }
}
