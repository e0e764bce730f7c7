/*
 * Builds prices from contract settings or default bounds, and turns price text into a double:
 * contract format first, plain culture parse otherwise.
 */
using System;

namespace TORLAFEN.API
{
    public class PriceIntern : CommLib.PriceIntern
    {
        public PriceIntern(int pPriceFormat, int pPriceMultiplier, double tickSize, double value, double minvalue, double maxvalue)
            : base(pPriceFormat, pPriceMultiplier, tickSize, value, minvalue, maxvalue)
        { }

        public PriceIntern(Contract contract, double value, double minvalue, double maxvalue)
            : base(contract.PriceFormat, contract.PriceMultiplier, contract.TickSize, value, minvalue, maxvalue)
        { }

        /// <summary>
        /// Minimum is Math.Min(0, value), so a value of -5 gives minimum -5 and any positive value
        /// gives 0.
        /// </summary>
        public PriceIntern(int priceFormat, int priceMultiplier, double tickSize, double value)
            : base(priceFormat, priceMultiplier, tickSize, value, Math.Min(0, value), 1e9)
        { }

        internal static double ParsePrice(Contract c, string priceStr)
        {
            if (c == null)
            {
                var val = 0.0;
                if (Double.TryParse(priceStr, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.CurrentCulture, out val))
                    return val;

                // With no contract, unparseable text gives NaN instead of throwing.
                return Double.NaN;
            }

            var priceInt = new PriceIntern(c, 0.0, Int32.MinValue, Int32.MaxValue);

            if (priceInt.fromString(priceStr))
                return priceInt.Value;

            // Fallback scales by 10^PriceMultiplier, e.g. "12345" with multiplier 2 gives 123.45;
            // bad text throws here.
            return Double.Parse(priceStr, System.Globalization.CultureInfo.CurrentCulture) / Math.Pow(10.0, (double)c.PriceMultiplier);
        }
    }
}
