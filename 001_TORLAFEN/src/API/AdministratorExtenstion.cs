using System;
using System.ComponentModel;
using System.Collections.Generic;
using TORLAFEN.API.Monitoring;
using TORLAFEN.Data;

namespace TORLAFEN.API {
    /// <summary>
    /// Modifies access to user functions based on user roles.
    /// </summary>

    [EditorBrowsable(EditorBrowsableState.Never)]
    public class AdministratorExtenstion {
        private readonly TORLAFENClient _client;
        private readonly Core _core;

        internal AdministratorExtenstion(TORLAFENClient client, Core core) {
            _client = client;
            _core = core;
            Monitor = new Monitor(client, core);
        }

        /// <summary>
        /// Gets the monitoring object of the client.
        /// </summary>
        public Monitor Monitor { get; private set; }   

        /// <summary>
        /// Fires when an account's FrozenRisk value is changed.
        /// </summary>
        public event OnAccountRiskLimitChangedEvent OnFrozenRiskChanged;

        /// <summary>
        /// Fires when Admin's default Dashboard is changed.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public event OnDashboardChangedEvent OnDashboardChanged;

        /// <summary>
        /// Checks if the user is a member of administrators role.
        /// </summary>
        public bool IsAdmin {
            // Admin rights depend only on whether the administrators-role user exists in the user
            // list.
            get { return AdminUser != null; }
        }

        /// <summary>
        /// Returns <see cref="User"/> object associated with the administrators role.
        /// </summary>
        public User AdminUser {
            // Index -1 selects the administrators-role user; without a client instance the global
            // client's user list is used.
            get { return _client == null ? TORLAFENClient.Global.Users[-1] : _client.Users[-1]; }
        }

        /// <summary>
        /// Checks if <see cref="Client"/> instance is able to lock/unlock specific trading objects or unlock
        /// all previously locked objects.
        /// </summary>
        public bool CanLock {
            // Locking is also allowed for non-admins when the client property AutoLiqRules is
            // exactly "1".
            get { return IsAdmin || _client.Properties["AutoLiqRules"] == "1"; }
        }

        /// <summary>
        /// Gets current active <see cref="DashboardMessages"/> object of the client.
        /// </summary>
        public DashboardMessages DashboardMessages {
            get { return _core.DashboardMessages; }
        }

        /// <summary>
        /// Requests for cash adjustment.
        /// </summary>
        /// <param name="account">Account.</param>
        /// <param name="currency">Currency.</param>
        /// <param name="amount">Amount.</param>
        /// <param name="changeReason">Change reason.</param>
        /// <param name="comment">Comment.</param>
        /// <param name="revertDateTime">Revert date.</param>
        public void RequestCashAdjustment(Account account, Currency currency, double amount, CashChangeReason changeReason, string comment, DateTime? revertDateTime) {
            _client.RequestCashAdjustment(account, currency, amount, changeReason, comment, revertDateTime);
        }

        /// <summary>
        /// Requests go to the server through the client; this method performs no IsAdmin or CanLock
        /// check of its own.
        /// </summary>
        public void LockUnlockAccounts(IEnumerable<Account> accounts, bool isLiq, bool isLock, bool isFinal, string comment, bool compliance) {
            _client.SendRiskRequest(accounts, isLiq, isLock, isFinal, comment, compliance);
        }
        public void LockUnlockContracts(IEnumerable<Contract> contracts, bool isLiq, bool isLock, string comment, bool compliance) {
            // Contract requests always send false for the final flag, which only account requests
            // can set.
            _client.SendRiskRequest(contracts, isLiq, isLock, false, comment, compliance);
        }

        public void SubmitRiskLimitDetails(IEnumerable<RiskLimitData> data, bool approve, string comment) {
            _client.SubmitRiskLimitDetails(data, approve, comment);
        }

        public void SubmitDashboard(DashboardMessages messages) {
            _client.SubmitDashboard(messages);
        }

        internal void FireOnFrozenRiskChanged(Account account) {
            // Handlers run on the calling thread; with no subscribers the change is ignored.
            if (OnFrozenRiskChanged != null)
                OnFrozenRiskChanged(account);
        }

        internal void FireOnDashboardChangedEvent() {
            // Raised with no arguments; subscribers read the new state from DashboardMessages.
            if (OnDashboardChanged != null) OnDashboardChanged();
        }
    }
}
