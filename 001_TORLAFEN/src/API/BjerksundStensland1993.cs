using System;
using System.Linq;
using TORLAFEN.Data;

namespace TORLAFEN.API
{
    // Ref: Bjerksund and Stensland (1993)
    // The following implements (as far as we know) the correct 1993 approximation since it only tests early exercise at a specific trigger price (eq. 22).
    // The known implementations that perform the summation in the paper (e.g. OptionModule) is NOT the correct implementation for the 1993 approximation as described in the paper.
    // The 2002 approximation used in OptionModule is exactly the same, just implemented within a cleaner framework.
    public class BjerksundStensland1993 : BjerksundStensland
    {
        public BjerksundStensland1993(Contract contract) : base(contract) { }

        protected override double CalculateCall(double S, double X, double T, double r, double b, double v)
        {
            // When b >= r an American call is never exercised early, so it is worth the European
            // price.
            if (b >= r)
                return EuropeanCall(S, X, T, r, b, v);
            double s = v * v;
            // b1 is the beta exponent, which is greater than 1 when b < r.
            double b1 = 0.5 - b / s + Math.Sqrt(Math.Pow((b / s - 0.5), 2) + 2 * r / s);
            double b2 = (b1 / (b1 - 1)) * X;
            double b3 = Math.Max(X, (r / (r - b)) * X);
            double b4 = -((b * T + 2 * v * Math.Sqrt(T)) * b3 / (b2 - b3));
            // b5 is the flat early-exercise trigger, interpolated between the value at t = 0 (b3)
            // and the perpetual value (b2).
            double b5 = b3 + (b2 - b3) * (1 - Math.Exp(b4));
            double b6 = (b5 - X) * Math.Pow(b5, -b1);
            // At or above the trigger, the value is intrinsic. Below it, the value is the
            // closed-form approximation with a single flat boundary.
            return S >= b5 ? S - X : b6 * Math.Pow(S, b1) - b6 * Phi(S, T, b1, b5, b5, r, b, v) + Phi(S, T, 1, b5, b5, r, b, v) - Phi(S, T, 1, X, b5, r, b, v) - X * Phi(S, T, 0, b5, b5, r, b, v) +
                X * Phi(S, T, 0, X, b5, r, b, v);
        }
    }
}
