/*
 * One margin level: a value that is either an absolute amount or a percentage, with an optional
 * position-limit threshold. Levels sort by Absolute, then PositionLimit, then Value, and ToString
 * shows currency or a percentage.
 */
using System;

namespace TORLAFEN.API
{
    public class RiskLimitMarginLevel : IComparable<RiskLimitMarginLevel>
    {
        public bool Absolute { get; set; }

        public double Value { get; set; }

        public bool IsDeleted { get; internal set; }

        public int PositionLimit { get; set; }

        public int CompareTo(RiskLimitMarginLevel other)
        {
            // A null other boxes to null, and each comparison then returns 1, so every level sorts
            // after null.
            var compare = Absolute.CompareTo(other?.Absolute);
            if (compare != 0)
                return compare;

            compare = PositionLimit.CompareTo(other?.PositionLimit);
            if (compare != 0)
                return compare;

            return Value.CompareTo(other?.Value);
        }

        public override string ToString()
        {
            // Example: PositionLimit 0, Absolute false and Value 0.25 print as the current
            // culture's form of 25 percent; a positive PositionLimit adds the contract-count
            // prefix.
            return (PositionLimit > 0 ? $"< {Strings.KiloNumberFormatter.Format(PositionLimit)} contracts, " : string.Empty) +
                   (Absolute ? $"{Value:C}" : $"{Value:P0}");
        }

        public RiskLimitMarginLevel Clone()
        {
            // IsDeleted is not copied, so a clone is never marked deleted.
            return new RiskLimitMarginLevel { Absolute = Absolute, Value = Value, PositionLimit = PositionLimit };
        }
    }
}
