/*
 * Wraps a data-layer contract month as an API object under the record's ID, linked to its base
 * contract. The month symbol is computed from the expiration month on every read rather than
 * stored.
 */
namespace TORLAFEN.API
{
    using System;

    using TORLAFEN.Data;

    public class ContractMonth : TORLAFEN.API.Bases.IDObject<int>
    {
        internal ContractMonth(BaseContract baseContract, TORLAFEN.Data.ContractMonth contractMonth)
            : base(contractMonth.ID)
        {
            this.BaseContract = baseContract;

            // Time of day is dropped.
            this.ExpirationDate = contractMonth.ExpirationDate.Date;
            this.ExpirationMonth = contractMonth.ExpirationMonth;
        }

        public BaseContract BaseContract { get; private set; }

        public DateTime ExpirationDate { get; private set; }

        public int ExpirationMonth { get; private set; }

        public string Symbol
        {
            get { return TORLAFEN.Data.Contract.GetMonthYear(this.ExpirationMonth); }
        }
    }
}
