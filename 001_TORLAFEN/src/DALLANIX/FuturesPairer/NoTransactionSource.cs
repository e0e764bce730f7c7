/*
 * A transaction source with nothing to read: GetTransactions throws NotSupportedException and
 * Complete ignores its arguments.
 */
using System;
using System.Collections.Generic;

namespace DALLANIX.FuturesPairer
{ 
    internal class NoTransactionSource : TransactionSource
    {
        public IEnumerable<TransactionBatch> GetTransactions()
        {
            throw new NotSupportedException();
        }

        public void Complete(TransactionBatch transactionBatch, bool successful)
        {
        }
    }
}
