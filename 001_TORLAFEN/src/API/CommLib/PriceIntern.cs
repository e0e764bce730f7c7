using System;
using System.Globalization;

namespace TORLAFEN.CommLib
{
    /// <summary>
    /// A price held within a range, converted to and from text by a contract's price format.
    /// A format of 0 or more is a number of decimals ("101.25"); a negative format -N shows
    /// fractions of 1/N ("101'08" for 101 8/32 with -32). When the tick is finer than 1/N, one more
    /// digit gives the part of the last fraction (2, 5 or 7 for a quarter, half or three quarters:
    /// "101'085" is 101 8.5/32). The text shows the price times 10^priceMultiplier, rounded to
    /// the tick.
    /// </summary>
    public class PriceIntern
    {
        private const char FractionSeparator = '\'';
        private const double Epsilon = 1e-9;

        private readonly int _priceFormat;
        private readonly int _priceMultiplier;
        private readonly double _tickSize;
        private readonly double _minValue;
        private readonly double _maxValue;
        private double _value;

        /// <exception cref="ArgumentOutOfRangeException">The value lies outside the range.</exception>
        public PriceIntern(int priceFormat, int priceMultiplier, double tickSize, double value, double minValue, double maxValue)
        {
            _priceFormat = priceFormat;
            _priceMultiplier = priceMultiplier;
            _tickSize = tickSize;
            _minValue = minValue;
            _maxValue = maxValue;
            Value = value;
        }

        /// <summary>
        /// The price.
        /// </summary>
        /// <exception cref="ArgumentOutOfRangeException">Set outside the range.</exception>
        public double Value
        {
            get { return _value; }
            set
            {
                if (double.IsNaN(value) || value < _minValue || value > _maxValue)
                    throw new ArgumentOutOfRangeException("value", value, string.Format("Price must be between {0} and {1}", _minValue, _maxValue));
                _value = value;
            }
        }

        /// <summary>
        /// Reads a price in this format (or a plain number in the current culture). Returns false,
        /// and keeps the value, for unreadable text or a price outside the range.
        /// </summary>
        public bool fromString(string text)
        {
            if (string.IsNullOrEmpty(text) || text.Trim().Length == 0)
                return false;
            text = text.Trim();

            double shown;
            if (!(_priceFormat < 0 && TryParseFraction(text, out shown))
                && !double.TryParse(text, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.CurrentCulture, out shown))
                return false;

            var value = RoundToTick(shown / Scale);
            if (double.IsNaN(value) || double.IsInfinity(value) || value < _minValue || value > _maxValue)
                return false;
            _value = value;
            return true;
        }

        /// <summary>
        /// The shape of a price in this format with every digit 0, e.g. "0.00" or "0'00".
        /// </summary>
        public string getPriceMask()
        {
            if (_priceFormat >= 0)
            {
                var decimals = Decimals;
                return decimals > 0 ? "0" + CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator + new string('0', decimals) : "0";
            }
            return "0" + FractionSeparator + new string('0', FractionDigits + (HasSubFraction ? 1 : 0));
        }

        public override string ToString()
        {
            return ToString(CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// The price as text in this format; a null culture means the current one.
        /// </summary>
        public string ToString(CultureInfo culture)
        {
            culture = culture ?? CultureInfo.CurrentCulture;
            var shown = RoundToTick(_value) * Scale;

            if (_priceFormat >= 0)
                return shown.ToString("F" + Decimals, culture);

            var negative = shown < 0;
            shown = Math.Abs(shown);
            var denominator = -_priceFormat;
            var whole = Math.Floor(shown + Epsilon);
            var fraction = Math.Max(0, (shown - whole) * denominator);
            var numerator = (int)Math.Floor(fraction + Epsilon);
            if (numerator >= denominator)
            {
                whole += 1;
                numerator -= denominator;
                fraction -= denominator;
            }

            var text = (negative && (whole > 0 || fraction > Epsilon) ? "-" : "")
                + whole.ToString("F0", culture) + FractionSeparator
                + numerator.ToString(CultureInfo.InvariantCulture).PadLeft(FractionDigits, '0');
            if (HasSubFraction)
                text += ((int)Math.Floor((fraction - numerator) * 10 + 1e-6)).ToString(CultureInfo.InvariantCulture);
            return text;
        }

        #region Helpers

        private double Scale
        {
            get { return Math.Pow(10, _priceMultiplier); }
        }

        /// <summary>
        /// Decimals shown: the format's, or more when the (scaled) tick needs them, up to 10.
        /// </summary>
        private int Decimals
        {
            get
            {
                var decimals = Math.Max(0, _priceFormat);
                var tick = _tickSize * Scale;
                if (tick <= 0)
                    return decimals;
                for (var d = 0; d <= 10; d++)
                {
                    var scaled = tick * Math.Pow(10, d);
                    if (Math.Abs(scaled - Math.Round(scaled)) < 1e-6)
                        return Math.Max(decimals, d);
                }
                return Math.Max(decimals, 10);
            }
        }

        /// <summary>Digits of the numerator: as many as the largest one (N - 1) has.</summary>
        private int FractionDigits
        {
            get { return Math.Max(1, (-_priceFormat - 1).ToString(CultureInfo.InvariantCulture).Length); }
        }

        /// <summary>True when the tick is finer than 1/N of a fractional format.</summary>
        private bool HasSubFraction
        {
            get { return _priceFormat < 0 && _tickSize > 0 && _tickSize * Scale < 1.0 / -_priceFormat - Epsilon; }
        }

        private double RoundToTick(double value)
        {
            var tick = _tickSize;
            if (tick <= 0 && _priceFormat < 0)
                tick = 1.0 / -_priceFormat / Scale;
            return tick > 0 ? Math.Round(Math.Round(value / tick) * tick, 10) : value;
        }

        /// <summary>
        /// Reads "W'NN", "W'NNd" (with a sub-fraction digit) or "W NN/N"; a leading '-' makes it
        /// negative. The result is in shown units.
        /// </summary>
        private bool TryParseFraction(string text, out double shown)
        {
            shown = 0;
            var sign = 1;
            if (text.StartsWith("-", StringComparison.Ordinal))
            {
                sign = -1;
                text = text.Substring(1).Trim();
            }
            var denominator = -_priceFormat;

            int whole = 0, numerator, position = text.IndexOf(FractionSeparator);
            double sub = 0;
            if (position >= 0)
            {
                var wholeText = text.Substring(0, position).Trim();
                var fractionText = text.Substring(position + 1).Trim();
                if ((wholeText.Length > 0 && !int.TryParse(wholeText, NumberStyles.None, CultureInfo.InvariantCulture, out whole))
                    || fractionText.Length == 0 || fractionText.Length > FractionDigits + 1 || !IsDigits(fractionText))
                    return false;
                var numeratorText = fractionText.Length > FractionDigits ? fractionText.Substring(0, FractionDigits) : fractionText;
                numerator = int.Parse(numeratorText, CultureInfo.InvariantCulture);
                if (fractionText.Length > FractionDigits)
                    sub = (fractionText[FractionDigits] - '0') / 10.0;
            }
            else
            {
                // "W N/D" or "N/D"
                var slash = text.IndexOf('/');
                if (slash < 0)
                    return false;
                var space = text.LastIndexOf(' ', slash);
                if (space >= 0 && !int.TryParse(text.Substring(0, space).Trim(), NumberStyles.None, CultureInfo.InvariantCulture, out whole))
                    return false;
                int n, d;
                if (!int.TryParse(text.Substring(space + 1, slash - space - 1).Trim(), NumberStyles.None, CultureInfo.InvariantCulture, out n)
                    || !int.TryParse(text.Substring(slash + 1).Trim(), NumberStyles.None, CultureInfo.InvariantCulture, out d) || d <= 0)
                    return false;
                shown = sign * (whole + (double)n / d);
                return true;
            }

            if (numerator >= denominator)
                return false;
            shown = sign * (whole + (numerator + sub) / denominator);
            return true;
        }

        private static bool IsDigits(string text)
        {
            foreach (var c in text)
                if (c < '0' || c > '9')
                    return false;
            return true;
        }

        #endregion
    }
}
