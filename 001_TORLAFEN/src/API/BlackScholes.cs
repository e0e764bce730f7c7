/*
 * Generalized Black–Scholes with OptionOnFuture false, so Rho uses the discounted-strike formula
 * instead.
 */
using TORLAFEN.Data;

namespace TORLAFEN.API
{
    public class BlackScholes : GeneralizedBlackScholes
    {
        public BlackScholes(Contract contract) : base(contract) { }

        protected override bool OptionOnFuture
        {
            get { return false; }
        }
    }
}
