/*
 * Holds swept and unswept purchase-and-sale amounts. Add returns the two sums as a new value, and
 * Total converts the combined sum to double, so 1.5 swept and 2 unswept give 3.5.
 */
namespace DALLANIX.FuturesPairer
{
    struct PurchaseAndSalesDifference
    {
        public decimal Swept;
        public decimal Unswept;

        public double Total { get { return (double)(Swept + Unswept); } }

        public PurchaseAndSalesDifference Add(PurchaseAndSalesDifference another)
        {
            return new PurchaseAndSalesDifference { Swept = Swept + another.Swept, Unswept = Unswept + another.Unswept, };
        }
    }
}
