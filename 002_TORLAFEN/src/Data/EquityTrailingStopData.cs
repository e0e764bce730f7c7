/*
 * Holds a trailing stop amount, a percent flag and a trigger type under tags 10 to 12.
 */
using ProtoSharp.Core;

namespace TORLAFEN.Data {
    public class EquityTrailingStopData : ExtendedData {
        [Tag(10)] public double Amount;
        [Tag(11)] public bool IsPercentAmount;
        [Tag(12)] public TriggerType TriggerType;
    }
}
