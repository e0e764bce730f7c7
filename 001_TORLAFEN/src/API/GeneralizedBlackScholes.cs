/*
 * Prices European options and their greeks under the generalized Black–Scholes formula with cost
 * of carry b. CalculatePriceAndGreeks builds price and greeks from shared d1, d2 and discount
 * factors, then rescales theta and vega and passes the quote to CleanGreekQuote. CalculatePrice
 * repeats the price part alone. Subclasses choose only OptionOnFuture, which decides how Rho is
 * computed.
 */
using System;
using TORLAFEN.Data;

namespace TORLAFEN.API
{
    public abstract class GeneralizedBlackScholes : OptionModel
    {
        protected abstract bool OptionOnFuture { get; }

        protected GeneralizedBlackScholes(Contract contract) : base(contract) { }

        public override TORLAFEN.Data.Quote CalculatePriceAndGreeks(double underlying, double interestRate, double costOfCarry, double volatility)
        {
            // A NaN volatility returns a quote whose Cleared is GreekFields instead of computing
            // NaN greeks.
            if (OptionModelExtensions.IsNaN(volatility))
                return new TORLAFEN.Data.Quote { Cleared = GreekFields };
            double sqrtT = Math.Sqrt(TimeToExpiration);
            // d1 = (ln(S/X) + (b + σ²/2)T)/(σ√T). For example, S = X = 100, b = 0, σ = 0.2 and T =
            // 1 give d1 = 0.1 and d2 = −0.1, and with r = 0 a call price of 100·(0.5398 − 0.4602)
            // ≈ 7.97.
            double d1 = (Math.Log(underlying / Strike) + (costOfCarry + 0.5 * volatility * volatility) * TimeToExpiration) / (volatility * sqrtT);
            double d2 = d1 - volatility * sqrtT;
            double cd1 = CumulativeNormalDistribution(d1);
            double cd2 = CumulativeNormalDistribution(d2);
            double nd1 = NormalDensity(d1);
            double ert = Math.Exp(-interestRate * TimeToExpiration);
            double ebrt = Math.Exp((costOfCarry - interestRate) * TimeToExpiration);
            // The put uses 1 − N(d) in place of N(−d). ebrt is e^((b − r)T), the carry-adjusted
            // discount on the underlying.
            double price = IsPut ? Strike * ert * (1 - cd2) - underlying * ebrt * (1 - cd1)
                                  : underlying * Math.Exp((costOfCarry - interestRate) * TimeToExpiration) * cd1 - Strike * Math.Exp(-interestRate *
                                  TimeToExpiration) * cd2;
            double gamma = nd1 * ebrt / (underlying * volatility * sqrtT);
            double vega = ebrt * underlying * nd1 * sqrtT;
            // −T × price is the Rho kept when OptionOnFuture is true. Otherwise the branches below
            // overwrite it with the strike-discounted form.
            double rho = -TimeToExpiration * price;

            var quote = new TORLAFEN.Data.Quote
            {
                ImpliedVolatility = volatility,
                TheoreticalPrice = price,
                Gamma = gamma,
                Vega = vega,
                Rho = rho
            };

            if (IsPut)
            {
                quote.Delta = ebrt * (cd1 - 1);
                quote.Theta = -(underlying * ebrt * nd1 * volatility / (2 * sqrtT)) + ((costOfCarry - interestRate) * underlying * ebrt * (1 - cd1)) + interestRate * Strike * ert * (1 - cd2);
                quote.Rho = OptionOnFuture ? quote.Rho : -Strike * TimeToExpiration * ert * (1 - cd2);
            }
            else
            {
                quote.Delta = ebrt * cd1;
                quote.Theta = -(underlying * ebrt * nd1 * volatility / (2 * sqrtT)) - ((costOfCarry - interestRate) * underlying * ebrt * cd1) - interestRate * Strike * ert * cd2;
                quote.Rho = OptionOnFuture ? quote.Rho : Strike * TimeToExpiration * ert * cd2;
            }
            // Theta is divided by DaysPerYear to give a per-day value, and vega by 100 to give the
            // change per one volatility point.
            quote.Theta = quote.Theta / DaysPerYear;
            quote.Vega = (quote.Vega / 100);
            CleanGreekQuote(quote);
            return quote;
        }

        public override double CalculatePrice(double underlying, double timeToExpiration, double interestRate, double costOfCarry, double volatility)
        {
            double sqrtT = Math.Sqrt(TimeToExpiration);
            double d1 = (Math.Log(underlying / Strike) + (costOfCarry + 0.5 * volatility * volatility) * TimeToExpiration) / (volatility * sqrtT);
            double cd1 = CumulativeNormalDistribution(d1);
            double cd2 = CumulativeNormalDistribution(d1 - volatility * sqrtT);
            // The same price formula as CalculatePriceAndGreeks, without the greeks.
            double price = IsPut ? Strike * Math.Exp(-interestRate * TimeToExpiration) * (1 - cd2) - underlying * 
                                    Math.Exp((costOfCarry - interestRate) * TimeToExpiration)* (1 - cd1)
                                  : underlying * Math.Exp((costOfCarry - interestRate) * TimeToExpiration) * cd1 - Strike * 
                                    Math.Exp(-interestRate * TimeToExpiration) * cd2;
            return price;
        }
    }
}
