/*
 * Base class for option pricing models: subclasses supply CalculatePrice, and this class builds
 * implied volatility and greeks on top of it. CalculateImpliedVolatility rounds the option's mid
 * price to its tick size and searches for the volatility at which CalculatePrice reproduces that
 * price. CalculatePriceAndGreeks then reprices with small shifts in underlying, time, volatility
 * and rate to get each greek by finite differences, and CleanGreekQuote clears any field left null
 * or NaN. Time to expiration runs from the current UTC time in 365-day years. Normal density and
 * one- and two-variable cumulative normal functions are provided for use in subclasses' pricing
 * formulas.
 */
using System;

using TORLAFEN.Data;

namespace TORLAFEN.API
{
    public abstract class OptionModel
    {
        #region Constants

        private const double Split = 7.07106781186547;
        private const double N0 = 220.206867912376;
        private const double N1 = 221.213596169931;
        private const double N2 = 112.079291497871;
        private const double N3 = 33.912866078383;
        private const double N4 = 6.37396220353165;
        private const double N5 = 0.700383064443688;
        private const double N6 = 0.0352624965998911;
        private const double M0 = 440.413735824752;
        private const double M1 = 793.826512519948;
        private const double M2 = 637.333633378831;
        private const double M3 = 296.564248779674;
        private const double M4 = 86.7807322029461;
        private const double M5 = 16.064177579207;
        private const double M6 = 1.75566716318264;
        private const double M7 = 0.0883883476483184;
        /// <summary>
        /// LowerBound is the low end of the volatility search bracket and also stands in for the
        /// remaining time when theta is taken within the last day; UpperBound limits how far the
        /// bracket's upper end may grow.
        /// </summary>
        private const double LowerBound = 0.00001;
        private const double UpperBound = 10000000000.0;
        protected const double DaysPerYear = 365.0;
        protected const double Accuracy = 0.0001;
        protected const int MaxIterations = 100;

        #endregion

        #region Variables

        /// <summary>
        /// Source of the put flag, the expiration time and the tick sizes; it must have a
        /// ParentContract when the model is built.
        /// </summary>
        private readonly Contract _contract;

        #endregion

        #region Implied Functions

        public abstract double CalculatePrice(double underlying, double timeToExpiration, double interestRate, double costOfCarry, double volatility);

        #endregion
        #region Properties

        public bool IsPut
        {
            get { return _contract.Put; }
        }

        public double Strike { get; }

        public DateTime Expiration
        {
            get { return _contract.ExpirationTime.ToUniversalTime(); }
        }

        public double TimeToExpiration
        {
            // Example: 73 days left gives 73 / 365 = 0.2 years. The value turns negative once
            // expiration has passed, and it changes on every read.
            get { return (Expiration - DateTime.UtcNow).TotalDays / DaysPerYear; }
        }

        public static PriceFields GreekFields = PriceFields.TheoAsk | PriceFields.VolatilityMid | PriceFields.Delta | PriceFields.Gamma | PriceFields.Theta | PriceFields.Vega | PriceFields.Rho;
        #endregion
        #region Constructors

        protected OptionModel(Contract contract)
        {
            _contract = contract;
            // The strike is snapped to the nearest multiple of the underlying's tick size using
            // decimal arithmetic: strike 101.3 with tick 0.25 is 405.2 ticks, rounded to 405,
            // giving 101.25. Math.Round on a decimal rounds exact halves to the even neighbour.
            Strike = (double) Math.Round((decimal) _contract.Strike / (decimal) _contract.ParentContract.TickSize) * _contract.ParentContract.TickSize;
        }

        #endregion

        #region Implied Volatility



        public virtual double CalculateImpliedVolatility(Price underlying, Price option, double interestRate, double costOfCarry)
        {
            double timeToExpiration = TimeToExpiration;
            // The option mid price is snapped to the option's own tick the same way: mid 1.237
            // with tick 0.05 is 24.74 ticks, rounded to 25, giving 1.25. The search tolerance
            // passed below is one tenth of that tick.
            double cTargetPrice = (double) Math.Round((decimal) option.MidPrice / (decimal) _contract.TickSize) * _contract.TickSize;
            return ImpliedVolitilitySearch(cTargetPrice, v => CalculatePrice(underlying.MidPrice, timeToExpiration, interestRate, costOfCarry, v), _contract.TickSize / 10);
        }

        /// <summary>
        /// Finds a sigma whose generated price lies within accuracy of target. First the upper end
        /// b doubles from 0.3 until generate(b) exceeds target; then the bracket [a, b] is halved
        /// up to MaxIterations times. The search assumes the generated price rises with volatility,
        /// and it returns NaN when no bracket is found or the bisection does not converge.
        /// </summary>
        protected static double ImpliedVolitilitySearch(double target, MyFunc<double, double> generate, double accuracy = Accuracy)
        {
            double a = LowerBound;
            double b = 0.3;
            while (true)
            {
                // Starting at 0.3, b passes UpperBound after 35 doublings (0.3 × 2^35 ≈ 1.03e10),
                // so a price that no volatility up to that point can reach yields NaN.
                if (b > UpperBound)
                    return double.NaN;
                if (generate(b) > target)
                    break;
                b *= 2.0;
            }
            for (int i = 0; i < MaxIterations; ++i)
            {
                double iterationSigma = (a + b) * 0.5;
                double d = generate(iterationSigma) - target;
                if (Math.Abs(d) < accuracy)
                    return iterationSigma;
                // A negative difference means the price at this sigma is still below target, so
                // under the rising-price assumption the answer lies above it and the lower end
                // moves up.
                if (d < 0.0)
                    a = iterationSigma;
                else
                    b = iterationSigma;
            }
            return double.NaN;
        }
        #endregion

        #region Greeks

        public virtual Quote CalculatePriceAndGreeks(double underlying, double interestRate, double costOfCarry, double volatility)
        {

            // When the volatility search failed, the returned quote only clears the greek fields
            // and carries no values.
            if (double.IsNaN(volatility))
                return new Quote {Cleared = GreekFields};
            // Time is read once so that every repricing below uses the same time to expiration.
            double timeToExpiration = TimeToExpiration;
            double price = CalculatePrice(underlying, timeToExpiration, interestRate, costOfCarry, volatility);
            double valueP = CalculatePrice(underlying + 0.01, timeToExpiration, interestRate, costOfCarry, volatility);
            double valueN = CalculatePrice(underlying - 0.01, timeToExpiration, interestRate, costOfCarry, volatility);
            // Delta is a central difference over an underlying shift of ±0.01, hence the division
            // by 0.02; gamma is the second difference over the same shift, divided by 0.01² =
            // 0.0001. Theta is the price change over one day, using LowerBound as the time when a
            // day or less remains. Vega is half the difference over volatility ±0.01. Rho shifts
            // the rate by ±0.01, and the cost of carry as well unless it is zero, then halves the
            // difference and scales it by 100.
            Quote q = new Quote
            {
                ImpliedVolatility = volatility,
                TheoreticalPrice = price,
                Delta = (valueP - valueN) / 0.02,
                Gamma = (valueP - 2.0 * price + valueN) / 0.0001,
                Theta = (timeToExpiration <= 1.0 / DaysPerYear ? CalculatePrice(underlying, LowerBound, interestRate, costOfCarry, volatility) - price : CalculatePrice(underlying, timeToExpiration - 1.0 / DaysPerYear, interestRate, costOfCarry, volatility) - price),
                Vega = (CalculatePrice(underlying, timeToExpiration, interestRate, costOfCarry, volatility + 0.01) - CalculatePrice(underlying, timeToExpiration, interestRate, costOfCarry, volatility - 0.01)) / 2.0,
                Rho = (CalculatePrice(underlying, timeToExpiration, interestRate + 0.01, (Math.Abs(costOfCarry) < double.Epsilon ? 0.0 : costOfCarry + 0.01), volatility) - CalculatePrice(underlying, timeToExpiration, interestRate - 0.01, (Math.Abs(costOfCarry) < double.Epsilon ? 0.0 : costOfCarry - 0.01), volatility)) / 2.0 * 100.0
            };
            CleanGreekQuote(q);
            return q;
        }

        /// <summary>
        /// Each greek that is null or NaN has its field cleaned from the quote, so the price update
        /// does not apply it; finite values and infinities are kept.
        /// </summary>
        protected void CleanGreekQuote(Quote q)
        {
            if (!q.ImpliedVolatility.HasValue || double.IsNaN(q.ImpliedVolatility.Value))
                q.Clean(PriceFields.VolatilityMid);
            if (!q.TheoreticalPrice.HasValue || double.IsNaN(q.TheoreticalPrice.Value))
                q.Clean(PriceFields.TheoAsk);
            if (!q.Delta.HasValue || double.IsNaN(q.Delta.Value))
                q.Clean(PriceFields.Delta);
            if (!q.Gamma.HasValue || double.IsNaN(q.Gamma.Value))
                q.Clean(PriceFields.Gamma);
            if (!q.Theta.HasValue || double.IsNaN(q.Theta.Value))
                q.Clean(PriceFields.Theta);
            if (!q.Vega.HasValue || double.IsNaN(q.Vega.Value))
                q.Clean(PriceFields.Vega);
            if (!q.Rho.HasValue || double.IsNaN(q.Rho.Value))
                q.Clean(PriceFields.Rho);
        }
        #endregion

        #region Normal Distribution

        /// <summary>
        /// 4·acos(0) is 2π, so RT2PI is √(2π) and RSQRT2PI is 1/√(2π).
        /// </summary>
        private static readonly double RT2PI = Math.Sqrt(4.0 * Math.Acos(0.0));
        private static readonly double RSQRT2PI = 1.0 / Math.Sqrt(4.0 * Math.Acos(0.0));
        /// <summary>
        /// Rows of W and X are chosen by |rho| in the two-variable function, which reads only the
        /// first 3, 6 or 10 entries of the row it uses (j runs up to ng = 2, 5 or 9); the trailing
        /// zeros in the first two rows are never read.
        /// </summary>
        private static readonly double[,] W = {
            { 0.1713244923791700, 0.3607615730481380, 0.4679139345726910, 0, 0, 0, 0, 0, 0, 0 },
            { 0.0471753363865118, 0.1069393259953180, 0.1600783285433460, 0.2031674267230660, 0.2334925365383550, 0.2491470458134030, 0, 0, 0, 0 },
            { 0.0176140071391521, 0.0406014298003869, 0.0626720483341091, 0.0832767415767048, 0.1019301198172400, 0.1181945319615180, 0.1316886384491770, 0.1420961093183820, 0.1491729864726040, 0.152753387130726 }
        };
        private static readonly double[,] X = {
            { -0.9324695142031520, -0.6612093864662650, -0.2386191860831970, 0, 0, 0, 0, 0, 0, 0 },
            { -0.9815606342467190, -0.9041172563704750, -0.7699026741943050, -0.5873179542866170, -0.3678314989981800, -0.1252334085114690, 0, 0, 0, 0 },
            { -0.9931285991850950, -0.9639719272779140, -0.9122344282513260, -0.8391169718222190, -0.7463319064601510, -0.6360536807265150, -0.5108670019508270, -0.3737060887154200, -0.2277858511416450, -0.0765265211334973 }
        };

        protected static double NormalDensity(double x)
        {
            // exp(-x²/2)/√(2π); at x = 0 this is about 0.3989.
            return Math.Exp(x * x * -0.5) * RSQRT2PI;
        }

        protected static double CumulativeNormalDistribution(double x)
        {
            // The tail beyond |x| is computed first and mirrored at the end. For |x| above 37 temp
            // stays 0, so the result is exactly 0 for negative x and exactly 1 for positive x.
            // Below Split a ratio of two polynomials in z is used, above it a continued fraction.
            double z = Math.Abs(x);
            double temp = 0;
            if (z <= 37.0)
            {
                double exponential = Math.Exp(-z * z / 2.0);
                if (z < Split)
                {
                    double n = (((((N6 * z + N5) * z + N4) * z + N3) * z + N2) * z + N1) * z + N0;
                    double d = ((((((M7 * z + M6) * z + M5) * z + M4) * z + M3) * z + M2) * z + M1) * z + M0;
                    temp = exponential * n / d;
                }
                else
                {
                    double d = z + 1.0 / (z + 2.0 / (z + 3.0 / (z + 4.0 / (z + 0.65))));
                    temp = exponential / (RT2PI * d);
                }
            }
            // For x = -1 this returns the tail computed for z = 1; for x = 1 it returns one minus
            // that same tail.
            return (x <= 0.0 ? temp : 1.0 - temp);
        }

        protected static double CumulativeNormalDistribution(double x, double y, double rho)
        {
            int i, ng;
            // |rho| selects the row and point count: below 0.3 uses three points, below 0.75 six,
            // otherwise ten.
            if (Math.Abs(rho) < 0.3)
            {
                i = 0;
                ng = 2;
            }
            else if (Math.Abs(rho) < 0.75)
            {
                i = 1;
                ng = 5;
            }
            else
            {
                i = 2;
                ng = 9;
            }
            double h = -x, k = -y;
            double hk = h * k;
            double bVN = 0;
            // For |rho| below 0.925 the result is a weighted sum plus the product of the two
            // one-variable values Φ(x)·Φ(y). At rho = 0 the sum is skipped, so the result is
            // exactly that product.
            if (Math.Abs(rho) < 0.925)
            {
                if (Math.Abs(rho) > 0)
                {
                    double hs = (h * h + k * k) / 2.0;
                    // ArcSin is reached only with 0 < |rho| < 0.925, so the square root inside it
                    // stays positive.
                    double asr = ArcSin(rho);
                    for (int j = 0; j <= ng; j++)
                    {
                        for (int zSign = -1; zSign <= 1; zSign += 2)
                        {
                            // Each point in the row is used twice, mirrored by zSign = -1 and +1,
                            // with the same weight.
                            double sn = Math.Sin(asr * (zSign * X[i, j] + 1.0) / 2.0);
                            bVN = bVN + W[i, j] * Math.Exp((sn * hk - hs) / (1 - sn * sn));
                        }
                    }
                    bVN = bVN * asr / (Math.PI * 4.0);
                }
                bVN = bVN + CumulativeNormalDistribution(-h) * CumulativeNormalDistribution(-k);
            }
            else
            {
                // For |rho| of 0.925 or more a second expansion is used; for negative rho, k and
                // hk change sign so the same formulas apply.
                if (rho < 0.0)
                {
                    k = -k;
                    hk = -hk;
                }
                // At |rho| = 1 or beyond the expansion is skipped, bVN stays 0 and only the terms
                // added after this block make up the result.
                if (Math.Abs(rho) < 1)
                {
                    double Ass = (1 - rho) * (1 + rho);
                    double a = Math.Sqrt(Ass);
                    double bs = (h - k) * (h - k);
                    double c = (4 - hk) / 8;
                    double d = (12 - hk) / 16;
                    double asr = -(bs / Ass + hk) / 2.0;
                    // Terms whose exponent is -100 or lower are left out rather than computed as
                    // vanishing exponentials.
                    if (asr > -100.0) bVN = a * Math.Exp(asr) * (1.0 - c * (bs - Ass) * (1.0 - d * bs / 5.0) / 3.0 + c * d * Ass * Ass / 5.0);
                    if (-hk < 100.0)
                    {
                        double B = Math.Sqrt(bs);
                        bVN = bVN - Math.Exp(-hk / 2.0) * Math.Sqrt(2.0 * Math.PI) * CumulativeNormalDistribution(-B / a) * B * (1.0 - c * bs * (1.0 - d * bs / 5.0) / 3.0);
                    }
                    a = a / 2.0;
                    for (int j = 0; j <= ng; j++)
                    {
                        for (int zSign = -1; zSign <= 1; zSign += 2)
                        {
                            double xs = Math.Pow(a * (zSign * X[i, j] + 1), 2.0);
                            double rs = Math.Sqrt(1 - xs);
                            asr = -(bs / xs + hk) / 2.0;
                            if (asr > -100.0) bVN = bVN + a * W[i, j] * Math.Exp(asr) * (Math.Exp(-hk * (1 - rs) / (2.0 * (1.0 + rs))) / rs - (1.0 + c * xs * (1.0 + d * xs)));
                        }
                    }
                    bVN = -bVN / (Math.PI * 2.0);
                }
                // Positive rho adds the one-variable value at -max(h, k); negative rho negates the
                // sum and adds Φ(k) − Φ(h) when k > h.
                if (rho > 0.0)
                {
                    bVN = bVN + CumulativeNormalDistribution(-Math.Max(h, k));
                }
                else
                {
                    bVN = -bVN;
                    if (k > h) bVN = bVN + CumulativeNormalDistribution(k) - CumulativeNormalDistribution(h);
                }
            }
            return bVN;
        }

        private static double ArcSin(double x)
        {
            // Within double.Epsilon of 1 the result is π/2; otherwise arcsine is taken as
            // atan(x/√(1−x²)).
            return (Math.Abs(x - 1) < double.Epsilon ? Sign(x) * Math.PI / 2 : Math.Atan(x / Math.Sqrt(1 - x * x)));
        }

        private static double Sign(double x)
        {
            // Zero counts as positive here.
            return (x >= 0 ? 1.0 : -1.0);
        }

        #endregion Normal Distribution
    }

    /// <summary>
    /// Contains extension methods used by the OptionModel class
    /// </summary>
    public static class OptionModelExtensions
    {
        /// <summary>
        /// Returns the nullable class for a given double
        /// </summary>
        /// <param name="d">The double in question</param>
        /// <returns>The nullable class</returns>
        public static double? NullNaN(this double d)
        {
            return !double.IsNaN(d) ? (double?) d : (double?) null;
        }

        /// <summary>
        /// Returns if a double is not a number
        /// </summary>
        /// <param name="d">The double in question</param>
        /// <returns>True or false</returns>
        public static bool IsNaN(this double d)
        {
            return double.IsNaN(d);
        }

        /// <summary>
        /// Returns if a double is finite
        /// </summary>
        /// <param name="d">The double in question</param>
        /// <returns>True or false</returns>
        public static bool IsFinite(this double d)
        {
            return !double.IsNaN(d) && !double.IsInfinity(d);
        }
    }
}
