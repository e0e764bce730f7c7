/*
 * Computes the price at which a position would be valued on close, choosing among the contract's
 * current quotes by the position's direction and by whether the session is open, then rounding to
 * the contract's tick size. ForPosition picks the option subclass for options, which may use a
 * theoretical price first.
 */
using System;

namespace TORLAFEN.API.Objects
{
    class ClosingPrice
    {
        private readonly Position _position;

        public double Value
        {
            get
            {
                var contract = _position.Contract;
                var isLong = _position.Net.Volume > 0;
                var intrinsicCalculatedPrice = contract.IntrinsicCalculatedPrice;
                var insideSession = contract.IsInsideSession(DateTime.Now);
                // Falls back from quoted prices to the intrinsic calculated price, then to 0 for a
                // long position or 1000000000 for a short or flat one.
                var price = GetAvailablePrice(contract.InternalCurrentPrice, insideSession, isLong) ?? intrinsicCalculatedPrice ?? (isLong ? 0 : 1000000000);
                var modulus = contract.GetPreciseTickSize(price);
                // Rounds to the nearest multiple of the tick: price 101.37 with tick 0.25 is
                // 405.48 ticks, which rounds to 405, giving 101.25.
                return Math.Round(price / modulus) * modulus;
            }
        }

        protected virtual double? GetAvailablePrice(Price price, bool isInsideSession, bool lowestPrice)
        {
            var ask = Tools.NullifyZero(price?.AskPrice);
            var bid = Tools.NullifyZero(price?.BidPrice);
            var last = Tools.NullifyZero(price?.LastPrice);
            var settlement = Tools.NullifyZero(price?.Settlement);
            // Inside the session a long position (lowestPrice) prefers bid and a short one ask,
            // then last, then settlement, then the opposite side; outside the session it uses
            // pending settlement, else last.
            if (isInsideSession)
                return (lowestPrice ? bid : ask) ?? last ?? (settlement ?? (lowestPrice ? ask : bid));
            var pendingSettlement = Tools.NullifyZero(price?.PendingSettlement);
            return pendingSettlement ?? last;
        }

        protected ClosingPrice(Position position)
        {
            _position = position;
        }

        public static ClosingPrice ForPosition(Position position)
        {
            return position.Contract.IsOption
                ? new OptionClosingPrice(position)
                : new ClosingPrice(position);
        }

        internal sealed class OptionClosingPrice : ClosingPrice
        {
            public OptionsPLCalculationMode CalculationMode { get { return TORLAFENClient.Global.OptionsPLCalculationMode; } }

            internal OptionClosingPrice(Position position) : base(position) { }

            protected override double? GetAvailablePrice(Price price, bool isInsideSession, bool lowestPrice)
            {
                double? result = null;
                // Field mode uses the theoretical price only outside the session, Always uses it
                // at all times, and any other mode goes straight to the quote rules.
                switch (CalculationMode)
                {
                    case OptionsPLCalculationMode.Field:
                        if (!isInsideSession)
                            result = Tools.NullifyZero(price?.TheoreticalPrice);
                        break;
                    case OptionsPLCalculationMode.Always:
                        result = Tools.NullifyZero(price?.TheoreticalPrice);
                        break;
                }
                return result ?? base.GetAvailablePrice(price, isInsideSession, lowestPrice);
            }
        }
    }
}
