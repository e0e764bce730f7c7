/*
 * Loads data with the basic TradingActivity loader and delegates pairing and the logger to a
 * private StandardAlgorithm instance.
 */
namespace DALLANIX.FuturesPairer
{
    internal class BasicAlgorithm : Algorithm<TradingActivity>
    {
        public TradingActivity Preprocess(DataLoad dataLoad)
        {
            return TradingActivity.LoadBasic(dataLoad);
        }

        public DataPatch Pair(TradingActivity loadedDataUnit, TransactionBatch transactionBatch)
        {
            return Standard.Pair(loadedDataUnit, transactionBatch);
        }

        private readonly StandardAlgorithm Standard = new StandardAlgorithm();
        public void SetLogger(Logger logger)
        {
            Standard.SetLogger(logger);
        }
    }
}
