/*
 * Represents a market data subscription and turns it into PriceRequest messages for starting and
 * ending the data flow. Every constructor either chains to the eight-argument field constructor or
 * uses the Duration/BarDescription constructor, and both take a fresh ID from a shared static
 * counter. ToSubscribeReq picks one of two paths. When both Duration and BarDescription are set,
 * they fill the request. Otherwise the readonly fields are copied directly. LastUpdate, once set,
 * replaces Start as the request's start point.
 */
using System;
using System.ComponentModel;
using TORLAFEN.API.Bases;
using TORLAFEN.Data;
using TORLAFEN.Protocol;

namespace TORLAFEN.API
{
    /// <summary>
    /// A market data subscription
    /// </summary>
    public class Subscription : IDObject
    {
        // next available subscription ID
        private static int _nextID = 1;

        [EditorBrowsable(EditorBrowsableState.Never)]
        public readonly int Amount;

        public readonly Contract Contract;

        public readonly Currency Currency;

        public readonly DateTime End;

        public readonly bool IgnoreSessionBoundaries;

        public readonly int IntInterval;

        public readonly DateTime Start;

        public readonly SubscriptionType Type;

        public readonly bool Updatable;

        internal Subscription ParentHistorgramSubscription;

        internal Subscription(Contract contract) : this(contract, SubscriptionType.Price)
        {
        }

        /// <summary>
        /// Defaults to an updatable request with zero interval, and with both Start and End at
        /// DateTime.MaxValue.
        /// </summary>
        internal Subscription(Contract contract, SubscriptionType type) : this(contract, DateTime.MaxValue, DateTime.MaxValue, 0, true, type)
        {
        }

        internal Subscription(Contract contract, DateTime start, DateTime end, int interval, bool updatable, SubscriptionType type)
            : this(contract, start, end, 0, interval, updatable, type, false)
        {
        }

        internal Subscription(Currency currency, Contract contract, DateTime start, DateTime end, int interval, bool updatable, SubscriptionType type)
            : this(contract, start, end, interval, updatable, type)
        {
            // Replaces the currency that the chained constructor copied from the contract, so a
            // caller can give a currency that differs from the contract's.
            Currency = currency;
        }

        /// <summary>
        /// In the amount form, Start and End are both set to end, and the amount is carried
        /// separately in Amount.
        /// </summary>
        internal Subscription(Contract contract, DateTime end, int amount, int interval, bool updatable, SubscriptionType type)
            : this(contract, end, end, amount, interval, updatable, type, false)
        {
        }

        internal Subscription(Contract contract, DateTime start, DateTime end, int interval, bool updatable, SubscriptionType type,
                              bool ignoreSessionBoundaries)
            : this(contract, start, end, 0, interval, updatable, type, ignoreSessionBoundaries)
        {
        }

        internal Subscription(Contract contract, DateTime end, int amount, int interval, bool updatable, SubscriptionType type,
                              bool ignoreSessionBoundaries)
            : this(contract, end, end, amount, interval, updatable, type, ignoreSessionBoundaries)
        {
        }

        /// <summary>
        /// DateTime.MinValue means no update has been recorded. ToSubscribeReq then uses Start;
        /// otherwise it sends this value as StartDate.
        /// </summary>
        internal DateTime LastUpdate = DateTime.MinValue;

        internal Subscription(Contract contract, DateTime start, DateTime end, int amount, int interval, bool updatable,
                              SubscriptionType type, bool ignoreSessionBoundaries)
            : base(GetNextID())
        {
            Contract = contract;

            // With a null contract, Currency keeps its default value unless the currency-taking
            // constructor sets it.
            if (Contract != null)
                Currency = Contract.Currency;

            Start = start;
            End = end;
            Amount = amount;
            IntInterval = interval;
            Updatable = updatable;
            Type = type;
            IgnoreSessionBoundaries = ignoreSessionBoundaries;
        }

        internal Subscription(Contract contract, Duration duration, BarDescription description)
            : base(GetNextID())
        {
            Duration = duration;
            BarDescription = description;

            Contract = contract;

            if (Contract != null)
                Currency = Contract.Currency;

            // Only an open-ended duration yields an updatable subscription, which makes the
            // request use SubscribeType.start.
            Updatable = duration.IsOpenEnd;

            var date = duration as Duration.DateDuration;
            if (date != null)
            {
                Start = date.StartDate;
                End = date.EndDate;
            }
            else
            {
                // An amount duration mirrors the amount constructors by putting EndDate in both
                // Start and End. Any other Duration subtype leaves Start, End and Amount at their
                // defaults.
                var amount = duration as Duration.AmountDuration;
                if (amount != null)
                {
                    Amount = amount.Amount;
                    Start = amount.EndDate;
                    End = amount.EndDate;
                }
            }

            IntInterval = description.Interval;
            Type = description.SubscriptionType;

            // Only this description subtype carries the flag; any other leaves
            // IgnoreSessionBoundaries false.
            var barDescriptionWindow = description as SessionBoundariesBarDescription;
            if (barDescriptionWindow != null)
            {
                IgnoreSessionBoundaries = barDescriptionWindow.IsIgnoreSessionBoundaries;
            }
        }

        public Duration Duration { get; private set; }

        public BarDescription BarDescription { get; private set; }

        [Obsolete]
        public TimeSpan Interval
        {
            get
            {
                // The unit depends on the type. For example, IntInterval 5 means 5 minutes for
                // bar, 5 ticks of 100 ns for tick and 5 ms for value. Any other type gives a zero
                // span.
                switch (Type)
                {
                    case SubscriptionType.bar:
                        return TimeSpan.FromMinutes(IntInterval);
                    case SubscriptionType.tick:
                        return TimeSpan.FromTicks(IntInterval);
                    case SubscriptionType.value:
                        return TimeSpan.FromMilliseconds(IntInterval);
                    default:
                        return new TimeSpan();
                }
            }
        }

        internal virtual bool Valid
        {
            // The null check comes first, so ToSubscribeReq is never reached with a null contract
            // and never throws here.
            get { return Contract != null && Tools.ValidPriceRequest(ToSubscribeReq()); }
        }

        // return the next available subscription ID
        internal static int GetNextID()
        {
            // Post-increment returns the current value before advancing it, so the first
            // subscription gets 1 and the next gets 2.
            return _nextID++;
        }

        internal virtual PriceRequest ToSubscribeReq()
        {
            if (Contract == null)
                throw new ArgumentException("Subscription contract cannot be null");

            // Both properties are set only by the Duration/BarDescription constructor, so every
            // other constructor takes the field-copy path below.
            if(Duration != null && BarDescription != null)
                return ToSubscribeReqInternal();

            // A non-updatable request whose End is DateTime.MaxValue sends an end one second
            // earlier, 9999-12-31 23:59:58.9999999. An updatable one sends End unchanged.
            return new PriceRequest
            {
                ContractID = Contract.ID,
                Pit = Contract != null && Contract.Pit,
                SubscriptionID = ID,
                Type = Type,
                Subscribe = Updatable ? SubscribeType.start : SubscribeType.once,
                StartDate = LastUpdate == DateTime.MinValue ? Start : LastUpdate,
                EndDate = !Updatable && End == DateTime.MaxValue ? End - TimeSpan.FromSeconds(1) : End,
                Amount = Amount,
                Interval = IntInterval,
                IgnoreSessionBoundaries = IgnoreSessionBoundaries,
                ContinuousContractRule = Contract.IsContinuous ? ContinuousContractRule.ToContinuousContractRule(Contract.BaseContract.ContinuousContractRule) : null,
                 
            };
        }

        private PriceRequest ToSubscribeReqInternal()
        {
            var w = new PriceRequest
            {
                ContractID = Contract.ID,
                Pit = Contract != null && Contract.Pit,
                SubscriptionID = ID,
                ContinuousContractRule = Contract.IsContinuous ? ContinuousContractRule.ToContinuousContractRule(Contract.BaseContract.ContinuousContractRule) : null,
            };

            // The date fields come from the Duration, which is given LastUpdate, and the type and
            // interval fields come from the BarDescription.
            Duration.FillSubscribe(w, LastUpdate);

            BarDescription.FillSubscribe(w);

            return w;
        }

        internal virtual PriceRequest ToUnsubscribeReq()
        {
            var w = new PriceRequest
            {
                ContractID = Contract.ID,
                Pit = Contract != null && Contract.Pit,
                SubscriptionID = ID,
                Subscribe = SubscribeType.end,
            };
            
            // Follows the same path choice as ToSubscribeReq. Only the field-copy path sets Type
            // and IgnoreSessionBoundaries directly.
            if (Duration != null && BarDescription != null) BarDescription.FillUnsubscribe(w);
            else
            {
                w.Type = Type;
                w.IgnoreSessionBoundaries = IgnoreSessionBoundaries;
            }
            return w;
        }
    }
}
