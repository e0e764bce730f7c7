/*
 * Describes how price bars are built for a subscription and copies that description into
 * PriceRequest messages. Static factories pick a SubscriptionType and an interval. Subclasses
 * extend FillSubscribe and FillUnsubscribe, always calling the base version first and then adding
 * their own fields. Session-boundary kinds also set IgnoreSessionBoundaries. Aggregate kinds build
 * a nested PriceRequest from a sub-description and attach it as UnderlyingRequest.
 */
using System;
using TORLAFEN.Data;
using TORLAFEN.Protocol;

namespace TORLAFEN.API {
    public class BarDescription {
        /// <summary>
        /// The constructor is internal, so outside code gets instances only through the static
        /// factories below.
        /// </summary>
        internal BarDescription(SubscriptionType type, int interval) {
            Interval = interval;
            SubscriptionType = type;
        }

        public int Interval { get; private set; }
        public SubscriptionType SubscriptionType { get; private set; }

        /// <summary>
        /// Writes Interval and Type into the request; overrides run this before setting their extra
        /// fields.
        /// </summary>
        internal virtual void FillSubscribe(PriceRequest request) {
            request.Interval = Interval;
            request.Type = SubscriptionType;
        }

        /// <summary>
        /// Only Type is written here; Interval is left untouched on unsubscribe.
        /// </summary>
        internal virtual void FillUnsubscribe(PriceRequest request) {
            request.Type = SubscriptionType;
        }

        /// <summary>
        /// The interval argument carries a volume amount, e.g. Volume(500) yields type Vol1 with
        /// Interval 500.
        /// </summary>
        public static BarDescription Volume(int volume) {
            return new BarDescription(SubscriptionType.Vol1,  volume);
        }

        public static BarDescription Ticks(int interval) {
            return new BarDescription(SubscriptionType.Tick, interval);
        }

        public static BarDescription HoursMinutes(int interval) {
            return new BarDescription(SubscriptionType.Min, interval);
        }

        public static BarDescription Days(int interval) {
            return new BarDescription(SubscriptionType.EOD, interval);
        }

        public static BarDescription Seconds(int interval) {
            return new BarDescription(SubscriptionType.Sec, interval);
        }

        public static BarDescription Weeks(int interval) {
            return new BarDescription(SubscriptionType.Wly, interval);
        }
        public static BarDescription Months(int interval) {
            return new BarDescription(SubscriptionType.Mly, interval);
        }

        /// <summary>
        /// Returns a subclass whose flag is copied into both subscribe and unsubscribe requests.
        /// </summary>
        public static BarDescription Momentum(int interval, bool isIgnoreSessionBoundaries) {
            return new MomentumBarDescription(interval, isIgnoreSessionBoundaries);
        }

        public static BarDescription Range(int interval, bool isIgnoreSessionBoundaries) {
            return new RangeBarDescription(interval, isIgnoreSessionBoundaries);
        }

        /// <summary>
        /// linesToBreak becomes Interval; e.g. NLineBreak(3, Seconds(10)) subscribes with type
        /// NLineBreak and Interval 3, plus an UnderlyingRequest of type Sec with Interval 10.
        /// </summary>
        public static BarDescription NLineBreak(int linesToBreak, BarDescription subDescription) {
            return new NLineBreak(linesToBreak, subDescription);
        }

        /// <summary>
        /// Produces text such as "Interval: 5; Type: Min".
        /// </summary>
        public override string ToString() {
            return string.Format("Interval: {0}; Type: {1}",
                Interval, SubscriptionType);
        }
    }

    public abstract class SessionBoundariesBarDescription : BarDescription {
        public readonly bool IsIgnoreSessionBoundaries;

        internal SessionBoundariesBarDescription(SubscriptionType type, int interval, bool isIgnoreSessionBoundaries)
            : base(type, interval) {
            IsIgnoreSessionBoundaries = isIgnoreSessionBoundaries;
        }

        /// <summary>
        /// Calls the base first so Interval and Type are set before the flag is added.
        /// </summary>
        internal override void FillSubscribe(PriceRequest request) {
            base.FillSubscribe(request);
            request.IgnoreSessionBoundaries = IsIgnoreSessionBoundaries;
        }

        internal override void FillUnsubscribe(PriceRequest request) {
            base.FillUnsubscribe(request);
            request.IgnoreSessionBoundaries = IsIgnoreSessionBoundaries;
        }

        public override string ToString() {
            return string.Format("{0}; IgnoreSessionBoundaries: {1}",
                base.ToString(), IsIgnoreSessionBoundaries);
        }
    }

    class MomentumBarDescription : SessionBoundariesBarDescription {
        public MomentumBarDescription(int interval, bool isIgnoreSessionBoundaries)
            : base(SubscriptionType.Momentum, interval, isIgnoreSessionBoundaries) { }
    }

    class RangeBarDescription : SessionBoundariesBarDescription {
        public RangeBarDescription(int interval, bool isIgnoreSessionBoundaries)
            : base(SubscriptionType.Range, interval, isIgnoreSessionBoundaries) { }
    }

    /// <summary>
    /// Bars derived from other bars; the inner bars are described by SubDescription.
    /// </summary>
    public class AggregateBarDescription : BarDescription {
        internal AggregateBarDescription(SubscriptionType type, int interval, BarDescription subDescription)
            : base(type, interval) {
            SubDescription = subDescription;
        }

        public BarDescription SubDescription { get; private set; }

        /// <summary>
        /// A fresh PriceRequest is filled by the sub-description, so nested aggregates recurse one
        /// level per description. Unsubscribe uses the inherited FillUnsubscribe, which sets only
        /// Type.
        /// </summary>
        internal override void FillSubscribe(PriceRequest request) {
            base.FillSubscribe(request);
            PriceRequest underlyingRequest = new PriceRequest();
            SubDescription.FillSubscribe(underlyingRequest);
            request.UnderlyingRequest = underlyingRequest;
        }

        public override string ToString() {
            // Nests the sub-description text, e.g. "Interval: 3; Type: NLineBreak;
            // SubDescr(Interval: 10; Type: Sec)".
            return string.Format("{0}; SubDescr({1})", base.ToString(), SubDescription);
        }
    }

    class NLineBreak : AggregateBarDescription {
        public NLineBreak(int interval, BarDescription subDescription)
            : base(SubscriptionType.NLineBreak, interval, subDescription) { }
    }

}
