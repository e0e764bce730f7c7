using System;
using TORLAFEN.Data;

namespace TORLAFEN.API
{
    /// <summary>
    /// Model of Barone-Adesi and Whaley for calculating the price of an American options

    /// Source:
    ///       Barone-Adesi, G. and Whaley, R. 
    ///       "Efficient Analytic Approximation of American Option Values."
    ///       Journal of Finance 42, 301-320, 1987.
    ///       Note that the algorithm below for iteratively finding a critical price does NOT correspond to the algorithm
    ///       given in the original Barone-Adesi and Whaley paper (and does not work!), but is a more direct
    ///       root-finding approach applied to equations (18) and (19).
    /// </summary>

    public class BaroneAdesiWhaley : OptionModel
    {
        private readonly OptionModel _european;

        public BaroneAdesiWhaley(Contract contract) : base(contract) { _european = new Black76(contract); }

        public override TORLAFEN.Data.Quote CalculatePriceAndGreeks(double underlying, double interestRate, double costOfCarry, double volatility)
        {
            // A NaN volatility returns a quote with all greeks cleared instead of propagating NaN
            // values.
            if (OptionModelExtensions.IsNaN(volatility))
                return new TORLAFEN.Data.Quote { Cleared = GreekFields };
            double t = TimeToExpiration;
            double trigger = double.NaN;
            // Trigger starts as NaN, so Calculate solves for the critical price and writes it back
            // for the greek branch below.
            double price = Calculate(underlying, Strike, TimeToExpiration, interestRate, costOfCarry, volatility, 
                ref trigger);
            // Greeks start from the European Black76 quote. The price is then replaced by the
            // American value.
            TORLAFEN.Data.Quote quote = _european.CalculatePriceAndGreeks(underlying, interestRate, costOfCarry, volatility);
            if (quote == null || quote.Cleared == GreekFields) return new TORLAFEN.Data.Quote { Cleared = GreekFields };
            quote.TheoreticalPrice = price;
            // Past the critical price the option is worth its intrinsic value. Delta is then ±1,
            // and every other greek is zero. With no critical price (trigger stays NaN, see
            // Calculate) the option is never exercised early and keeps the European greeks.
            if((IsPut && underlying <= trigger) || (!IsPut && underlying >= trigger))
            {
                quote.Delta = IsPut ? -1 : 1;
                quote.Gamma = 0;
                quote.Vega = 0;
                quote.Theta = 0;
                quote.Rho = 0;
            }
            else if (!Double.IsNaN(trigger))
            {
                // Early-exercise premium corrections are added to the European delta and gamma
                // using the critical price.
                double vs = (Math.Log(trigger / Strike) +
                         0.5 * volatility * volatility * t) / (volatility * Math.Sqrt(t));
                double a = 2 * interestRate / (volatility * volatility);
                double vh = 1 - Math.Exp(-interestRate * t);
                if (IsPut)
                {
                    double b;
                    double s;

                    b = 0.5 * (1 - Math.Sqrt(1 + 4 * a / vh));
                    s = -(1 - (Math.Exp(-interestRate * t) * CumulativeNormalDistribution(-vs))) *
                           (trigger / b);
                    quote.Delta += s * b * Math.Pow(underlying, b - 1) / Math.Pow(trigger, b);
                    quote.Gamma += s * b * (b - 1) * Math.Pow(underlying, b - 2) / Math.Pow(trigger, b);
                }
                else
                {
                    double n;
                    double r;

                    n = 0.5 * (1 + Math.Sqrt(1 + 4 * a / vh));
                    r = (1 - (Math.Exp(-interestRate * t) * CumulativeNormalDistribution(vs))) * (trigger / n);
                    quote.Delta += r * n * Math.Pow(underlying, n - 1) / Math.Pow(trigger, n);
                    quote.Gamma += r * n * (n - 1) * Math.Pow(underlying, n - 2) / Math.Pow(trigger, n);
                }
                // Rho is a central difference over ±1% in rate. A zero cost of carry stays zero,
                // so futures carry is not shifted.
                quote.Rho = (CalculatePrice(underlying, t, interestRate + .01,
                                            costOfCarry == 0 ? 0 : costOfCarry + .01, volatility) -
                             CalculatePrice(underlying, t, interestRate - .01, costOfCarry == 0 ? 0 : costOfCarry - .01,
                                            volatility))/2 *100;
            }
            // Rescales units to the quote convention. In the exercise branch these multiply zeros
            // and have no effect.
            quote.Vega = (quote.Vega*100);
            quote.Theta = quote.Theta*100;
            quote.Rho = quote.Rho*100;
            quote.Gamma = quote.Gamma / 100;
            CleanGreekQuote(quote);
            return quote;
        }

        public override double CalculatePrice(double underlying, double timeToExpiration, double interestRate, 
            double costOfCarry, double volatility)
        {
            double trigger = Double.NaN;
            // The timeToExpiration argument is ignored, and the contract's own TimeToExpiration is
            // always used.
            return Calculate(underlying, Strike, TimeToExpiration, interestRate, costOfCarry, volatility, ref trigger);
        }

        private double Calculate(double f, double x, double t, double r, double b, double v, ref double trigger)
        {
            double sqrtT = Math.Sqrt(t);
            // using a in place of 2r/vv
            // use c in place of 2b/vv
            double a = (2 * r) / (v * v);
            double c = (2 * b) / (v * v);
            double g;
            double h;
            double i;
            double l;
            double triggerN;

            // See equations (12) and (13)
            double p = 1 - Math.Exp(-r * t);
            // p = 1 - e^(-rt) is zero when r or t is zero: early exercise never pays then, and the
            // value is the European one.
            if (p == 0)
                return _european.CalculatePrice(f, t, r, b, v);
            if (IsPut)
            {
                // g is the exponent q2 (call) or q1 (put) from the paper.
                g = (-(c - 1) - Math.Sqrt((c - 1) * (c - 1) + (4 * a) / p)) / 2;
                h = -(c - 1) - Math.Sqrt(((c - 1) * (c - 1) + 4 * a));
                // Seed for the critical price: the perpetual trigger i, moved toward the strike
                // according to time and volatility.
                i = x / (1 - 2 / h);
                l = ((b * t - 2 * v * sqrtT) * (x / (x - i)));
                triggerN = i + (Strike - i) * Math.Exp(l);
            }
            else
            {
                g = (-(c - 1) + Math.Sqrt((c - 1) * (c - 1) + (4 * a) / p)) / 2;
                h = -(c - 1) + Math.Sqrt(((c - 1) * (c - 1) + 4 * a));
                i = x / (1 - 2 / h);
                l = -((b * t + 2 * v * sqrtT) * (x / (i - x)));
                triggerN = x + (i - x) * (1 - Math.Exp(l));
            }

            int z = 0;
            double q = triggerN;
            double y = 0;
            double j = 1.0;
            if (Double.IsNaN(trigger))
            {
                // Newton iteration on the critical price, capped at 100 steps. It stops early if
                // the seed or an iterate drops to zero or below.
                while (Math.Abs(j) > Accuracy && z++ < MaxIterations && q > 0)
                {
                    // get value of European option with b = b and t = t
                    double european = _european.CalculatePrice(q, t, r, b,
                                                               v);
                    y = (Math.Log(q / x) + (b + v * v * 0.5) * t) / (v * sqrtT);
                    if (IsPut)
                    {
                        double j1, j3;

                        j1 = -Math.Exp((b - r) * t) * CumulativeNormalDistribution(-y) * (1 - 1 / g) -
                             (1 + Math.Exp((b - r) * t) * NormalDensity(-y) / (v * sqrtT)) / g;
                        j3 = european - (1 - Math.Exp((b - r) * t) * CumulativeNormalDistribution(-y)) * q / g;
                        j = Math.Abs(x - q - j3);
                        if (j < Accuracy)
                            break;
                        q = (x - j3 + j1 * q) / (1 + j1);
                    }
                    else
                    {
                        double j1, j3;

                        j1 = Math.Exp((b - r) * t) * CumulativeNormalDistribution(y) * (1 - 1 / g) +
                             (1 - Math.Exp((b - r) * t) * NormalDensity(y) / (v * sqrtT)) / g;
                        j3 = european + (1 - Math.Exp((b - r) * t) * CumulativeNormalDistribution(y)) * q / g;
                        j = Math.Abs(q - x - j3);
                        if (j < Accuracy)
                            break;
                        q = (x + j3 - j1 * q) / (1 - j1);
                    }
                }
                // The seed triggerN stands where the iteration did not converge.
                trigger = Math.Abs(j) > Accuracy ? triggerN : q;
            }
            // At or beyond the trigger, the option is priced as immediate exercise.
            if (IsPut && f <= trigger)
                return x - f;
            if (!IsPut && f >= trigger)
                return f - x;
            y = (Math.Log(trigger / x) + (b + v * v * 0.5) * t) / (v * sqrtT);
            double A = (1 - Math.Exp((b - r) * t) * CumulativeNormalDistribution(y * (IsPut ? -1 : 1))) *
                       (trigger / g) * (IsPut ? -1 : 1);
            // The European value plus the early-exercise premium A * (f / trigger)^g.
            return _european.CalculatePrice(f, t, r, b, v) + A * Math.Pow(f / trigger, g);
        }
    }
}
