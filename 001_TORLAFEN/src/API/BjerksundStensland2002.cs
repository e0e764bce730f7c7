/*
 * Prices an American call by the two-step Bjerksund–Stensland approximation, using two flat
 * exercise triggers, b7 and b8, built from one formula at t1 and at T. CalculateCall sums Phi
 * terms over the first step with Ksi terms, which use the three-argument
 * CumulativeNormalDistribution. Puts reach it through the base class transformation.
 */
using System;
using System.Linq;
using TORLAFEN.Data;

namespace TORLAFEN.API
{
    // Ref: Bjerksund, P and Stensland, G. (2002)
    public class BjerksundStensland2002 : BjerksundStensland
    {
        public BjerksundStensland2002(Contract contract) : base(contract) { }

        protected override double CalculateCall(double S, double X, double T, double r, double b, double v)
        {
            // As in the 1993 method, a call with no early-exercise benefit gives the European price.
            if (b >= r)
                return EuropeanCall(S, X, T, r, b, v);
            double s = v * v;
            double b1 = 0.5 - b / s + Math.Sqrt(Math.Pow((b / s - 0.5), 2) + 2 * r / s);
            // As T grows, b6 → −∞ and b8 → b2; as T → 0, b8 → b3. b7 behaves the same way in t1.
            double b2 = (b1 / (b1 - 1)) * X;
            double b3 = Math.Max(X, (r / (r - b)) * X);
            // b4 is the split time t1 = ½(√5 − 1)T ≈ 0.618T; for T = 1 year, t1 ≈ 0.618.
            double b4 = 0.5 * (Math.Sqrt(5) - 1) * T;
            double b5 = -((b * b4 + 2 * v * Math.Sqrt(b4)) * X * X / ((b2 - b3) * b3));
            double b6 = -((b * T + 2 * v * Math.Sqrt(T)) * X * X / ((b2 - b3) * b3));
            double b7 = b3 + (b2 - b3) * (1 - Math.Exp(b5));
            double b8 = b3 + (b2 - b3) * (1 - Math.Exp(b6));
            double b9 = (b7 - X) * Math.Pow(b7, -b1);
            double b10 = (b8 - X) * Math.Pow(b8, -b1);
            // At or above b8 immediate exercise is taken, so the value is intrinsic S − X.
            if (S >= b8)
                return S - X;
            return b10 * Math.Pow(S, b1) - b10 * Phi(S, b4, b1, b8, b8, r, b, v) + Phi(S, b4, 1, b8, b8, r, b, v) -
                   Phi(S, b4, 1, b7, b8, r, b, v) - X * Phi(S, b4, 0, b8, b8, r, b, v) + X * Phi(S, b4, 0, b7, b8, r, b, v) + b9 * Phi(S, b4, b1, b7, b8, r, b, v) - b9 * Ksi(S, T, b1, b7, b8, b7, b4, r, b, v) + Ksi(S, T, 1, b7, b8, b7, b4, r, b, v) - Ksi(S, T, 1, X, b8, b7, b4, r, b, v) - X * Ksi(S, T, 0, b7, b8, b7, b4, r, b, v) + X * Ksi(S, T, 0, X, b8, b7, b4, r, b, v);
        }

        /// <summary>
        /// Mirrors Phi across both steps. d1–d4 use t1 and the trigger I1, and d8–d11 use T2 and h.
        /// Each pair goes to the three-argument CumulativeNormalDistribution with ±√(t1/T2) as the
        /// third argument.
        /// </summary>
        private static double Ksi(double S, double T2, double gamma, double h, double I2, double I1, double t1, double r, double b, double v)
        {
            double s = v * v;
            double d1 = (Math.Log(S / I1) + (b + (gamma - 0.5) * s) * t1) / (v * Math.Sqrt(t1));
            double d2 = (Math.Log(I2 * I2 / (S * I1)) + (b + (gamma - 0.5) * s) * t1) / (v * Math.Sqrt(t1));
            double d3 = (Math.Log(S / I1) - (b + (gamma - 0.5) * s) * t1) / (v * Math.Sqrt(t1));
            double d4 = (Math.Log(I2 * I2 / (S * I1)) - (b + (gamma - 0.5) * s) * t1) / (v * Math.Sqrt(t1));
            double d8 = (Math.Log(S / h) + (b + (gamma - 0.5) * s) * T2) / (v * Math.Sqrt(T2));
            double d9 = (Math.Log(I2 * I2 / (S * h)) + (b + (gamma - 0.5) * s) * T2) / (v * Math.Sqrt(T2));
            double d10 = (Math.Log(I1 * I1 / (S * h)) + (b + (gamma - 0.5) * s) * T2) / (v * Math.Sqrt(T2));
            double d11 = (Math.Log(S * I1 * I1 / (h * I2 * I2)) + (b + (gamma - 0.5) * s) * T2) / (v * Math.Sqrt(T2));
            double t = Math.Sqrt(t1 / T2);
            double b1 = -r + gamma * b + 0.5 * gamma * (gamma - 1) * s;
            double b2 = (2 * b) / (s) + (2 * gamma - 1);
            return Math.Exp(b1 * T2) * Math.Pow(S, gamma) * (CumulativeNormalDistribution(-d1, -d8, t) - Math.Pow(I2 / S, b2) * CumulativeNormalDistribution(-d2, -d9, t) - Math.Pow(I1 / S, b2) * CumulativeNormalDistribution(-d3, -d10, -t) + Math.Pow(I1 / I2, b2) * CumulativeNormalDistribution(-d4, -d11, -t));
        }
    }
}
