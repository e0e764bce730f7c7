/*
 * Base for the Bjerksund–Stensland American approximations, where every price is computed as a
 * call and puts are mapped onto a call by swapping underlying and strike. Subclasses supply
 * CalculateCall and build it from EuropeanCall and Phi.
 */
using System;

using TORLAFEN.Data;

namespace TORLAFEN.API
{
    public abstract class BjerksundStensland : OptionModel
    {
        protected BjerksundStensland(Contract contract) : base(contract) { }

        public override double CalculatePrice(double underlying, double timeToExpiration, double interestRate, double costOfCarry, double volatility)
        {
            // Put-call transformation: a put with (S, X, r, b) is priced as a call with (X, S, r −
            // b, −b).
            return IsPut ? CalculateCall(Strike, underlying, timeToExpiration, interestRate - costOfCarry, -costOfCarry, volatility) : CalculateCall(underlying, Strike, timeToExpiration, interestRate, costOfCarry, volatility);
        }

        protected abstract double CalculateCall(double S, double X, double T, double r, double b, double v);

        /// <summary>
        /// The generalized Black-Scholes call, the American value when early exercise never pays.
        /// </summary>
        protected static double EuropeanCall(double S, double X, double T, double r, double b, double v)
        {
            double d1 = (Math.Log(S / X) + (b + 0.5 * v * v) * T) / (v * Math.Sqrt(T));
            return S * Math.Exp((b - r) * T) * CumulativeNormalDistribution(d1) - X * Math.Exp(-r * T) * CumulativeNormalDistribution(d1 - v * Math.Sqrt(T));
        }

        /// <summary>
        /// Evaluates e^(b1)·S^gamma·[N(b2) − (i/S)^b3·N(b2 − 2·ln(i/S)/(v√T))], with h the level in
        /// the d-term and i the flat exercise trigger. Called with gamma = 0, 1 or the exponent b1,
        /// it gives the subclasses the pieces of their sum.
        /// </summary>
        protected static double Phi(double S, double T, double gamma, double h, double i, double r, double b, double v)
        {
            double b1 = (-r + gamma * b + 0.5 * gamma * (gamma - 1) * v * v) * T;
            double b2 = -(Math.Log(S / h) + (b + (gamma - 0.5) * v * v) * T) / (v * Math.Sqrt(T));
            double b3 = (2 * b) / (v * v) + 2 * gamma - 1;
            return Math.Exp(b1) * Math.Pow(S, gamma) * (CumulativeNormalDistribution(b2) - Math.Pow(i / S, b3) * CumulativeNormalDistribution(b2 - 2 * Math.Log(i / S) / (v * Math.Sqrt(T))));
        }
    }
}
