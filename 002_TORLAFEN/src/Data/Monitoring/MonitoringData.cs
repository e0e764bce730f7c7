/*
 * Gathers monitoring rules, signals, a rule ID to remove, one signal status change and one failed
 * operation into a single tagged message, and defines a plus character as the balance group
 * separator.
 */
using System.Collections.Generic;
using ProtoSharp.Core;
using System.ComponentModel;

namespace TORLAFEN.Data.Monitoring {
    [EditorBrowsable(EditorBrowsableState.Never)]
    public class MonitoringData {
        public const char BalanceGroupSplitChar = '+';

        [Tag(1)]
        public List<Rule> Rules;
        [Tag(2)]
        public List<Signal> Signals;

        [Tag(4)]
        public int RemoveRuleID;

        [Tag(5)]
        public SignalStatusChange SignalStatusChange;

        [Tag(6)]
        public FailedOperation FailedOperation;
    }
}
