/*
 * Describes how much price history a subscription covers: either a count of bars up to an end
 * date, or a range of dates. The static factories build one of two nested kinds. Update widens an
 * existing duration when a later request needs more, and otherwise returns the same instance.
 * FillSubscribe writes the duration into a PriceRequest: the base step picks real-time for
 * open-ended durations and a snapshot otherwise, then each kind adds its own fields. Both kinds
 * pass their end date through PrepareEndDate.
 */
using System;
using TORLAFEN.Protocol;

namespace TORLAFEN.API
{
    public abstract class Duration
    {
        public abstract Duration Update(DateTime startDate, int amount);

        internal Duration(bool isOpenEnd)
        {
            IsOpenEnd = isOpenEnd;
        }
        public bool IsOpenEnd { get; set; }

        public static Duration Amount(int amount, DateTime endDate, bool isOpenEnd = false)
        {
            return new AmountDuration(amount, endDate, isOpenEnd);
        }
        /// <summary>
        /// Unlike the overload that takes an end date, this one defaults to open-ended, and its end
        /// is DateTime.MaxValue.
        /// </summary>
        public static Duration Amount(int amount, bool isOpenEnd = true)
        {
            return new AmountDuration(amount, isOpenEnd);
        }
        public static Duration Date(DateTime start)
        {
            // With only a start, the range has no end and is always open-ended.
            return new DateDuration(start, DateTime.MaxValue, true);
        }
        public static Duration Date(DateTime start, DateTime end, bool isOpenEnd = false)
        {
            return new DateDuration(start, end, isOpenEnd);
        }
        internal class AmountDuration : Duration
        {
            public AmountDuration(int amount, bool isOpenEnd): this(amount, DateTime.MaxValue, isOpenEnd)
            {
            }
            public AmountDuration(int amount, DateTime endDate, bool isOpenEnd): base(isOpenEnd)
            {
                Amount = amount;
                EndDate = endDate;
            }

            public int Amount { get; set; }
            public DateTime EndDate { get; set; }

            internal override void FillSubscribe(PriceRequest request, DateTime lastUpdate)
            {
                base.FillSubscribe(request, lastUpdate);
                request.Amount = Amount;
                request.EndDate = PrepareEndDate(EndDate);
            }

            /// <summary>
            /// Only grows: the duration is replaced only if more bars are requested. The
            /// replacement keeps the same EndDate.
            /// </summary>
            public override Duration Update(DateTime startDate, int count)
            {
                return count > Amount ? new AmountDuration(count, EndDate, IsOpenEnd) : this;
            }

            public override string ToString()
            {
                return String.Format("Amount: {0}; End: {1}; {2}", Amount, EndDate, base.ToString());
            }
        }

        internal class DateDuration : Duration
        {
            public DateDuration(DateTime start, DateTime end, bool isOpenEnd): base(isOpenEnd)
            {
                StartDate = start;
                EndDate = end;
            }

            public DateTime StartDate { get; set; }
            public DateTime EndDate { get; set; }

            internal override void FillSubscribe(PriceRequest request, DateTime lastUpdate)
            {
                base.FillSubscribe(request, lastUpdate);
                // When lastUpdate is DateTime.MinValue the request starts at StartDate; any other
                // value makes the request start at lastUpdate instead.
                request.StartDate = lastUpdate == DateTime.MinValue ? StartDate : lastUpdate;
                request.EndDate = PrepareEndDate(EndDate);
            }

            public override Duration Update(DateTime startDate, int count)
            {
                // Only widens backwards: an earlier start gives a new duration with the same
                // EndDate and IsOpenEnd, and the count argument is ignored.
                return startDate < StartDate ? new DateDuration(startDate, EndDate, IsOpenEnd) : this;
            }

            public override string ToString()
            {
                return String.Format("Start: {0}; End: {1}; {2}", StartDate, EndDate, base.ToString());
            }
        }

        internal virtual void FillSubscribe(PriceRequest request, DateTime lastUpdate)
        {
            // Each override calls this first, so Subscribe is set before the subclass writes its
            // own request fields.
            request.Subscribe = IsOpenEnd ? SubscribeType.RealTime : SubscribeType.SnapShot;
        }

        internal DateTime PrepareEndDate(DateTime date)
        {
            // Only a closed duration ending at DateTime.MaxValue is changed, becoming MaxValue
            // minus one second; open-ended durations and any other end date pass through
            // unchanged.
            return IsOpenEnd || date != DateTime.MaxValue ? date : date - TimeSpan.FromSeconds(1);
        }

        public override string ToString()
        {
            return String.Format("Is OpenEnd: {0}", IsOpenEnd);
        }
    }
}
