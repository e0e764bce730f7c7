namespace TORLAFEN.API {
    /// <summary>
    /// This class represents a balance of cash in an account.
    /// </summary>
    internal class OXBalance : Balance {
		/// <summary>
		/// constructor
		/// </summary>
		public OXBalance(Currency curr, Account account) : base(curr, account){
		}

		/// <summary>
		/// Get the net liquidating value for this balance, including the settled PnL.
		/// </summary>
		public override double NetLiquidatingValue {
			get {
				double val = base.NetLiquidatingValue;
				// Settled profit and loss is added on top of the base value.
				return val + SettlePnL;
			}
		}
		/// <summary>
		/// Update the balance locally based on a bal type.
		/// </summary>
		/// <param name="balance"></param>
		internal override bool Update(TORLAFEN.Data.Balance balance) {
			// Flag the account's profit and loss as stale before the base update runs, so any
			// later profit and loss read recalculates against the new balance.
			Account.NeedToRecalcPL = true;
			return base.Update(balance);
		}
	}
}
