/*
 * Reports an account's equity balance in one currency by mixing figures cached from the last
 * balance record with security values summed from the account's positions. Both security sums are
 * lazy values over the average positions. Update swaps in new cached figures and resets both sums,
 * and Clear resets them too, so the next read recomputes them. Cash, margin and money market
 * figures are added to the sums to give net liquidating value.
 */
namespace TORLAFEN.API
{
    using TORLAFEN.API.Bases;

    public class EquityBalance : Balance
    {
        /// <summary>
        /// Sum of market values over option positions, filled on demand and reset by Update and
        /// Clear.
        /// </summary>
        private readonly LazyValueBalanceValue _optionsBalance;
        
        /// <summary>
        /// Sum of market values over stock, note and index positions, kept apart from options.
        /// </summary>
        private readonly LazyValueBalanceValue _stockBalance;

        //cached equity balance data is here
        private TORLAFEN.Data.EquityBalance _data = new TORLAFEN.Data.EquityBalance();

        internal EquityBalance(Currency cur, Account account)
            : base(cur, account)
        {
            // The filter runs on each average position of the account, and GetMarketValue picks
            // the value for the balance's currency mode.
            this._stockBalance = new LazyValueBalanceValue(
                this.Account,
                pos => pos.Contract.BaseContract.ContractKind == TORLAFEN.Data.ContractKind.Stock
                       || pos.Contract.BaseContract.ContractKind == TORLAFEN.Data.ContractKind.Note
                       || pos.Contract.BaseContract.ContractKind == TORLAFEN.Data.ContractKind.Index,
                this.GetMarketValue);

            this._optionsBalance = new LazyValueBalanceValue(
                this.Account,
                pos => pos.Contract.BaseContract.ContractKind == TORLAFEN.Data.ContractKind.Option,
                this.GetMarketValue);
        }

        public override double NetLiquidatingValue
        {
            get
            {
                // Profit and loss is refreshed first so position market values are current before
                // they are combined.
                this.Account.RefreshPL();

                // The securities balance holds the open P&L through position market values.
                // Example: cash 1000, securities 500, open P&L 50 gives 1500.
                return this.TotalMoneyMarketAndCash + this.TotalSecuritiesBalance;
            }
        }

        public double OtherSecurityBalance
        {
            // The lazy value is read here through its conversion to double.
            get { return this._stockBalance; }
        }

        public double OptionsBalance
        {
            get { return this._optionsBalance; }
        }

        public double TotalSecuritiesBalance
        {
            get { return this.OtherSecurityBalance + this.OptionsBalance; }
        }

        public double MarginBalance
        {
            get { return this._data.MarginBalance; }
        }

        public double MoneyMarketBalance
        {
            get { return this._data.MoneyMarketBalance; }
        }

        public double CashBalance
        {
            get { return this._data.CashBalance; }
        }

        /// <summary>
        /// Margin is added to cash, e.g. cash 1000 and margin -200 give 800.
        /// </summary>
        public double Cash
        {
            get { return this.CashBalance + this.MarginBalance; }
        }

        public double TotalMoneyMarketAndCash
        {
            get { return this.Cash + this.MoneyMarketBalance; }
        }

        public double MarginEquityPercentage
        {
            get { return this._data.MarginEquityPercentage; }
        }

        public double PendingPurchases
        {
            get { return this._data.PendingPurchases; }
        }

        public double OptionsRequirements
        {
            get { return this._data.OptionsRequirements; }
        }

        public double CashAvalaible
        {
            get { return this._data.CashAvalaible; }
        }

        public double BuyingPower
        {
            get { return this._data.BuyingPower; }
        }

        public double MarginAvailable
        {
            get { return this._data.MarginAvailable; }
        }

        private double GetMarketValue(Position pos)
        {
            // Without a currency the plain market value is used, otherwise the currency market
            // value.
            return this.Currency == null ? pos.MarketValue : pos.CurrencyMarketValue;
        }

        internal override bool Update(TORLAFEN.Data.Balance balance)
        {
            if (base.Update(balance))
            {
                // A record without equity data yields an empty cache instead of null, so the
                // getters above keep working.
                this._data = balance.EquityBalance ?? new TORLAFEN.Data.EquityBalance();

                // Resetting makes both security sums recompute from current positions on the next
                // read.
                this._stockBalance.Reset();
                this._optionsBalance.Reset();

                return true;
            }
            else
            {
                return false;                
            }
        }

        internal override void Clear()
        {
            base.Clear();

            this._stockBalance.Reset();
            this._optionsBalance.Reset();
        }

        internal override void SumTotal(Balance balance)
        {
            base.SumTotal(balance);

            // Only a default-currency equity balance passes on its cached figures, by reference
            // rather than added together; other currencies leave them unchanged.
            if (balance.Currency.IsDefault && balance is EquityBalance) this._data = (balance as EquityBalance)._data;
        }
    }
}
