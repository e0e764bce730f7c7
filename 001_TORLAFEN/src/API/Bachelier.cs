/*
 * Prices options under the normal (Bachelier) model on a forward and inverts that price for
 * implied volatility. Strike, underlying and volatility enter the formulas multiplied by 100, and
 * the implied volatility found is divided by 100. Interest rate and cost of carry are never used.
 * CalculateImpliedVolatility estimates a volatility at the mid, ask and bid through
 * EstimateImpiedVolatility. That method picks one of four rational approximations by how much time
 * value the price carries, and Eta and the coefficient tables serve only that estimate.
 */
using System;
using TORLAFEN.Data;

namespace TORLAFEN.API
{
    public class Bachelier : OptionModel
    {
        public Bachelier(Contract contract) : base(contract) { }

        /// <summary>
        /// Takes the base class quote, divides Delta and Gamma by 100 and sets Rho to −T × price (T
        /// = 0.5 and price 4 give −2). Each field flagged in quote.Cleared is skipped.
        /// </summary>
        public override TORLAFEN.Data.Quote CalculatePriceAndGreeks(double underlying, double interestRate, double costOfCarry, double volatility)
        {
            TORLAFEN.Data.Quote quote = base.CalculatePriceAndGreeks(underlying, interestRate, costOfCarry, volatility);

            if ((quote.Cleared & PriceFields.Delta) != PriceFields.Delta)
                quote.Delta = quote.Delta / 100;

            if ((quote.Cleared & PriceFields.Gamma) != PriceFields.Gamma)
                quote.Gamma = quote.Gamma / 100;

            if ((quote.Cleared & PriceFields.Rho) != PriceFields.Rho)
                quote.Rho = -TimeToExpiration * quote.TheoreticalPrice;

            return quote;
        }


        public override double CalculateImpliedVolatility(Price underlying, Price option, double interestRate, double costOfCarry)
        {
            if (!option.HasAllFields(PriceFields.AskPrice, PriceFields.BidPrice)) return double.NaN;
            if (underlying.PnLOnly || option.PnLOnly) return double.NaN;
            double tte = TimeToExpiration;
            double vBid = double.NaN;
            double vAsk = double.NaN;
            // Strike and underlying go in ×100, as in CalculatePrice, while the option price goes
            // in as given.
            double iv = EstimateImpiedVolatility(IsPut, Strike * 100, underlying.MidPrice * 100, tte, option.MidPrice);
            if (option.HasAllFields(PriceFields.AskPrice) && underlying.HasAllFields(PriceFields.AskPrice))
                vAsk = EstimateImpiedVolatility(IsPut, Strike * 100, underlying.AskPrice * 100, tte, option.AskPrice);
            if (option.HasAllFields(PriceFields.BidPrice) && underlying.HasAllFields(PriceFields.BidPrice))
                vBid = EstimateImpiedVolatility(IsPut, Strike * 100, underlying.BidPrice * 100, tte, option.BidPrice);
            // Reading each NullNaN result as null for NaN, the ?? chain takes the ask/bid average
            // (null if either side is null), then mid, ask, bid, else NaN. The /100 undoes the
            // input scaling.
            return ((OptionModelExtensions.NullNaN(vAsk) + OptionModelExtensions.NullNaN(vBid)) / 2 ?? OptionModelExtensions.NullNaN(iv) ?? OptionModelExtensions.NullNaN(vAsk) ??
                    OptionModelExtensions.NullNaN(vBid) ?? double.NaN) / 100;
        }

        public override double CalculatePrice(double underlying, double timeToExpiration, double interestRate, double costOfCarry, double volatility)
        {
            // The forward is not discounted, so interestRate and costOfCarry play no part.
            double price = IsPut ? CalculatePut(underlying * 100, Strike * 100, timeToExpiration, volatility * 100) :
                                 CalculateCall(underlying * 100, Strike * 100, timeToExpiration, volatility * 100);
            return price;
        }

        private static double CalculateCall(double f, double x, double T, double V)
        {
            // The price is (f − x)·N(d) + V√T·n(d). At the money d = 0, giving V√T·n(0) ≈
            // 0.3989·V√T, e.g. 3.989 for V = 10 and T = 1.
            double sd = Math.Sqrt(T);
            double d = ((f - x) / (V * sd));
            double PriceCall = ((f - x) * CumulativeNormalDistribution(d)) + V * sd * NormalDensity(d);

            return PriceCall;
        }

        private static double CalculatePut(double f, double x, double T, double V)
        {
            double sd = Math.Sqrt(T);
            double d = ((f - x) / (V * sd));
            // Since n is symmetric, call − put = (f − x)(N(d) + N(−d)) = f − x.
            double PricePut = ((x - f) * CumulativeNormalDistribution(-d)) + V * sd * NormalDensity(d);

            return PricePut;
        }

        /// <summary>
        ///   Jaeckel, P. "Let's Be Rational." March 18, 2013.
        ///   Jaeckel, P. “By Implication.” March 16, 2006.
        /// 
        ///   helper function for ImpliedVolatility
        /// </summary>
        /// <param name="isput">Whether or not the option is a put</param>
        /// <param name="strike">Strike of the option</param>
        /// <param name="forward">Current futures price</param>
        /// <param name="tte">Time to expiration (as a fraction of a year)</param>
        /// <param name="price">Option price</param>
        /// <returns>Estimated Bachelier implied volatility</returns>
        private static double EstimateImpiedVolatility(bool isput, double strike, double forward, double tte,
                                                double price) {
            // g is intrinsic value signed for the type: forward − strike for a call, strike −
            // forward for a put.
            int isputmod = isput ? -1 : 1;
            double l = -Math.Log(0.15);
            // u, the far bound of the wing below, is -ln(DBL_MIN) (the smallest normal double), as
            // in Jaeckel.
            double u = -Math.Log(2.2250738585072014E-308);
            double beta;
            double g = (forward - strike)*isputmod;
            // At the money the price is σ√(T/2π), so σ = price·√(2π/T); price 4 and T = 1 give
            // about 10.03.
            if (Math.Abs(g) < Double.Epsilon)
                return price*Math.Sqrt(2*Math.PI/tte);
            // beta is time value over |g|: (price − g)/g in the money, price/|g| out of it.
            if (g > 0)
                beta = (price - g)/g;
            else
                beta = -price/g;
            if (beta < 0.15) {
                double num,denom,eta2;
                // eta rescales −ln beta so that beta = 0.15 gives 0 and beta = DBL_MIN gives 1.
                // The breakpoints 0.0091 and 0.088 then pick a table for a degree-9 over degree-7
                // rational function.
                double eta = -(Math.Log(beta) + l)/(u - l);
                if (eta < 0.0091) {
                    num = bLFK4[1]+ eta * (bLFK4[2] + eta * (bLFK4[3] + eta * (bLFK4[4] + eta * (bLFK4[5] + eta * (bLFK4[6] + eta * (bLFK4[7] + eta * (bLFK4[8]+ eta * (bLFK4[9] + eta * bLFK4[10]))))))));
                    denom = 1.0 + eta*(bLFK4[11]+eta*(bLFK4[12]+eta*(bLFK4[13] + eta*(bLFK4[14] + eta*(bLFK4[15] + eta*(bLFK4[16]+eta*bLFK4[17]))))));
                    eta2 = num/denom;
                } else if (eta < 0.088) {
                    num = cLFK4[1]+ eta * (cLFK4[2] + eta * (cLFK4[3] + eta * (cLFK4[4] + eta * (cLFK4[5] + eta * (cLFK4[6] + eta * (cLFK4[7] + eta * (cLFK4[8]+ eta * (cLFK4[9] + eta * cLFK4[10]))))))));
                    denom = 1.0 + eta*(cLFK4[11]+eta*(cLFK4[12]+eta*(cLFK4[13] + eta*(cLFK4[14] + eta*(cLFK4[15] + eta*(cLFK4[16]+eta*cLFK4[17]))))));
                    eta2 = num/denom;
                } else {
                    num = dLFK4[1]+ eta * (dLFK4[2] + eta * (dLFK4[3] + eta * (dLFK4[4] + eta * (dLFK4[5] + eta * (dLFK4[6] + eta * (dLFK4[7] + eta * (dLFK4[8]+ eta * (dLFK4[9] + eta * dLFK4[10]))))))));
                    denom = 1.0 + eta*(dLFK4[11]+eta*(dLFK4[12]+eta*(dLFK4[13] + eta*(dLFK4[14] + eta*(dLFK4[15] + eta*(dLFK4[16]+eta*dLFK4[17]))))));
                    eta2 = num/denom;
                }
                return Math.Abs(g) / Math.Sqrt(eta2*tte);
            }
            // Out of the money, adding |g| gives the in-the-money price at the same strike by call
            // − put = f − x. beta = |g|/price is then 1 when there is no time value.
            if (g < 0)
                price -= g;
            beta = Math.Abs(g) / price;
            double z = Eta(beta);
            double num2, denom2;
            num2 = aLFK4[1] + z * (aLFK4[2] + z * (aLFK4[3] + z * (aLFK4[4] + z * (aLFK4[5] + z * (aLFK4[6] + z * (aLFK4[7] + z * aLFK4[8]))))));
            denom2 = 1.0 + z*(aLFK4[9] + z*(aLFK4[10] + z*(aLFK4[11] + z*(aLFK4[12] + z*aLFK4[13]))));
            return price * num2/denom2/Math.Sqrt(tte);
        }

        private static double Eta(double z)
        {
            // Below 0.01 the series 1 − z/2 − z²/12 − … of −z/ln(1 − z) avoids the cancellation of
            // the direct form near 0. Eta(0) = 1 and Eta(1) = 0.
            if (z < 0.01)
                return 1.0 - z*(.5+z*(1.0/12 +z*(1.0/24+z*(19.0/720+z*(3.0/160+z*(863.0/60480+z*(275.0/24192)))))));
            return -z/Math.Log(1+(-z));
        }

        /// <summary>
        /// Entries 1–8 are the final numerator and 9–13 its denominator; entry 0 is never read.
        /// </summary>
        private static readonly double[] aLFK4 = { 0, 0.06155371425063157, 2.723711658728403,
    10.83806891491789, 301.0827907126612, 1082.864564205999, 790.7079667603721, 109.330638190985, 0.1515726686825187,
    1.436062756519326, 118.6674859663193, 441.1914221318738, 313.4771127147156, 40.90187645954703 };

        /// <summary>
        /// In bLFK4, cLFK4 and dLFK4 (eta below 0.0091, below 0.088, and above), entries 1–10 are
        /// the numerator and 11–17 the denominator; entry 0 is never read.
        /// </summary>
        private static readonly double[] bLFK4 =  { 0, 0.6409168551974357, 788.576935691581,
        445231.8217873989, 149904950.4316367, 32696572166.83277, 4679633190389.852
        , 4.201596696032329e+14, 2.053009222143781e+16, 3.434507977627372e+17, 2.012931197707014e+16,
        644.3895239520735, 211503.4461395385, 42017301.42101825, 5311468782.258145, 411727826816.0715,
        17013504968737.03, 247411313213747.3 };

        private static readonly double[] cLFK4 =  { 0, 0.6421106629595358, 654.5620600001645,
        291531.4455893533, 69009535.38571493, 9248876215.120626, 4.79057753706175e+11, 9.20934168028847e+12,
        6.150244237898176e+13, 1.075449918668575e+14, 6.314643075794501e+10, 437.9924136164148, 90735.89146171122,
        9217405.224889684,400973228.1961834,7020390994.356452,44654661587.93606,7.624850870985632e+10 };

        private static readonly double[] dLFK4 =  { 0, 0.936024443848096, 328.5399326371301,
        177612.3643595535, 8192571.038267588, 110475347.0617102, 5.457923670681282e+08, 1.033254933287134e+09,
        6.950663655403566e+08, 1.236290891036043e+08, 756.3653755877336, 173.9755977685531, 6591.71234898389,
        82796.56941455392, 396398.9698566103, 739196.7396982114, 493626.035952601, 87510.31231623856 };
    }
}
