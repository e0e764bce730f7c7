/*
 * Generalized Black–Scholes with OptionOnFuture true, so Rho stays −T × price.
 */
using TORLAFEN.Data;

namespace TORLAFEN.API
{
    public class Black76 : GeneralizedBlackScholes
    {
        public Black76(Contract contract) : base(contract) { }

        protected override bool OptionOnFuture
        {
            get { return true; }
        }
    }
}
