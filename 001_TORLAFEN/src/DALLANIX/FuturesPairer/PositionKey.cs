using System;
using System.Collections.Generic;

namespace DALLANIX.FuturesPairer
{
    /// <summary>
    /// Identifies the position of an account in a contract; the unit that is paired and cached.
    /// </summary>
    internal class AccountAndContract : IEquatable<AccountAndContract>
    {
        public readonly int Account;
        public readonly int ContractID;

        public AccountAndContract(int account, int contractID)
        {
            Account = account;
            ContractID = contractID;
        }

        public bool Equals(AccountAndContract other)
        {
            return other != null && Account == other.Account && ContractID == other.ContractID;
        }

        public override bool Equals(object obj) { return Equals(obj as AccountAndContract); }

        public override int GetHashCode() { return Account * 397 ^ ContractID; }

        public override string ToString() { return string.Format("{0}/{1}", Account, ContractID); }
    }

    /// <summary>
    /// An account and contract on one business day.
    /// </summary>
    internal class PositionKey : IEquatable<PositionKey>
    {
        public readonly AccountAndContract AccountAndContract;
        public readonly DateTime BusinessDay;

        public PositionKey(int account, int contractID, DateTime businessDay)
        {
            AccountAndContract = new AccountAndContract(account, contractID);
            BusinessDay = businessDay;
        }

        public int Account { get { return AccountAndContract.Account; } }
        public int ContractID { get { return AccountAndContract.ContractID; } }

        public bool Equals(PositionKey other)
        {
            return other != null && AccountAndContract.Equals(other.AccountAndContract) && BusinessDay == other.BusinessDay;
        }

        public override bool Equals(object obj) { return Equals(obj as PositionKey); }

        public override int GetHashCode() { return AccountAndContract.GetHashCode() ^ BusinessDay.GetHashCode(); }

        public override string ToString() { return string.Format("{0} {1:d}", AccountAndContract, BusinessDay); }
    }

    /// <summary>
    /// The open position after a pairing step: net quantity (signed) and its average price.
    /// </summary>
    internal struct CostBasis
    {
        public decimal AvgPrice;
        public long NetPos;

        public static CostBasis Of(IEnumerable<Transaction> openTransactions)
        {
            decimal amount = 0;
            long abs = 0, net = 0;
            foreach (var transaction in openTransactions)
            {
                amount += transaction.Price * transaction.UnpairedQty;
                abs += transaction.UnpairedQty;
                net += transaction.UnpairedQtySigned;
            }
            return new CostBasis { NetPos = net, AvgPrice = abs == 0 ? 0m : amount / abs };
        }
    }

    /// <summary>
    /// What one PositionPairer.Process call changed: cash from pairing and the open position.
    /// </summary>
    internal class PairingResult
    {
        public double CashDiff;
        public double AvgPrice;
        public int NetPos;
    }

    /// <summary>
    /// Fills handed to the pairer together.
    /// </summary>
    internal class TransactionBatch
    {
        public readonly List<Transaction> Transactions;

        public TransactionBatch(List<Transaction> transactions)
        {
            Transactions = transactions;
        }
    }
}
