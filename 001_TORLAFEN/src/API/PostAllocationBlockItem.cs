/*
 * Defines one allocation line, naming an internal account or an external account with a lot count
 * and an allocation price, and the list type that holds such lines.
 */
namespace TORLAFEN.API
{
    using TORLAFEN.API.Bases;
    using TORLAFEN.Data;


    public class PostAllocationBlockItem 
    {
        private readonly Account _account;
        private readonly ExternalAccount _externalAccount;

        private int _lots;

        /// <summary>
        /// Only the external account is set; the internal one stays null.
        /// </summary>
        internal PostAllocationBlockItem(ExternalAccount externalAccount, int lots, double allocationPrice)
            :this(null, externalAccount, lots, allocationPrice)
        {
        }

        internal PostAllocationBlockItem(Account account, int lots, double allocationPrice)
            :this(account, null, lots, allocationPrice)
        {
        }

        /// <summary>
        /// The accounts are fixed once built, while lots and price stay settable.
        /// </summary>
        internal PostAllocationBlockItem(Account account, ExternalAccount extAccount, int lots, double allocationPrice)
        {
            _account = account;
            _externalAccount = extAccount;
            _lots = lots;
            
            AllocationPrice = allocationPrice;
        }

        public bool Valid
        {
            // Zero or negative lots make the item, and any block holding it, invalid.
            get { return _lots > 0; }
        }

        public int Lots
        {
            get { return _lots; }
            set { _lots = value; }
        }

        public Account Account
        {
            get { return _account; }
        }

        public ExternalAccount ExternalAccount
        {
            get { return _externalAccount; }
        }

        public double AllocationPrice
        {
            get;
            set;
        }

        internal PostAllocationPair Serialize()
        {
            // A missing external account serializes as null and a missing account as ID 0, with
            // lots sent as Weight.
            Data.ExternalAccount extAccount = null;
            if (_externalAccount != null) extAccount = _externalAccount.Serialize();

            return new PostAllocationPair
            {
                AccountID = this.Account != null ? this.Account.ID : 0,
                Weight = this.Lots,
                AllocationPrice = this.AllocationPrice,
                ExternalAccount = extAccount
            };
        }
    }

    /// <summary>   Order's AllocationBlock items collection. </summary>
    public class PostAllocationBlockItems : BasicList<PostAllocationBlockItem>
    {
    }
}
