/*
 * Holds two sets of portfolio margin figures, current and hypothetical, each wrapping a
 * Data.PortfolioMargin record and a delegate that supplies the net option value. Update replaces
 * one set, chosen by the record's Hypothetical flag. Add sums another instance's raw figures into
 * this one's records in place. The requirement properties subtract the net option value from the
 * risk figures and floor the result at zero.
 */
using System;
using System.ComponentModel;

namespace TORLAFEN.API
{
    public class PortfolioMargin
    {
        private readonly Func<double> _netOptionsValue;

        internal PortfolioMargin(Func<double> netOptionsValue)
        {
            _netOptionsValue = netOptionsValue;
            Current = new PortfolioMarginValues(netOptionsValue);
            Hypo = new PortfolioMarginValues(netOptionsValue);
        }

        public PortfolioMarginValues Current { get; private set; }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public PortfolioMarginValues Hypo { get; private set; }

        internal void Update(Data.PortfolioMargin margin)
        {
            if (margin.Hypothetical)
                Hypo = new PortfolioMarginValues(margin, () => margin.NetOptionValue);
            else
                Current = new PortfolioMarginValues(margin, _netOptionsValue);
        }

        internal void Add(PortfolioMargin smallOne)
        {
            // Add changes the records behind Current and Hypo in place; a later Update replaces
            // those objects and so drops anything summed into them.
            Current.Add(smallOne.Current);
            Hypo.Add(smallOne.Hypo);
        }

        public class PortfolioMarginValues
        {
            private readonly Data.PortfolioMargin _data;
            private readonly Func<double> _netOptionsValue;

            internal PortfolioMarginValues(Data.PortfolioMargin data, Func<double> netOptionsValue)
            {
                _data = data;
                _netOptionsValue = netOptionsValue;
            }

            internal PortfolioMarginValues(Func<double> netOptionsValue) : this(new Data.PortfolioMargin(), netOptionsValue)
            {
            }

            public double InitialRisk
            {
                get { return _data.Initial; }
            }
            public double MaintenanceRisk
            {
                get { return _data.Maintenance; }
            }
            public double RiskValue
            {
                get { return _data.RiskValue; }
            }
            public double NetOptionValue
            {
                get { return _netOptionsValue(); }
            }
            public double InitialReq
            {
                // Example: InitialRisk 1000 with NetOptionValue 1200 gives 0; InitialRisk 1500
                // with NetOptionValue 300 gives 1200.
                get { return Math.Max(InitialRisk - NetOptionValue, 0); }
            }
            public double MaintenanceReq
            {
                get { return Math.Max(MaintenanceRisk - NetOptionValue, 0); }
            }

            internal void Add(PortfolioMargin.PortfolioMarginValues smallOne)
            {
                _data.Initial += smallOne._data.Initial;
                _data.Maintenance += smallOne._data.Maintenance;
                _data.RiskValue += smallOne._data.RiskValue;
                // For a Hypo set built by Update, the delegate reads this same record, so the
                // summed value shows through NetOptionValue.
                _data.NetOptionValue += smallOne._data.NetOptionValue;
            }
        }
    }
}
