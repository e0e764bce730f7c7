/*
 * Copies a protocol margin-calculator reply into read-only values for callers; RequestID matches
 * the number of the request it answers.
 */
using System;
using TORLAFEN.Data;

namespace TORLAFEN.API.MarginCalculator
{
    public class MarginCalculatorResponse : MarshalByRefObject
    {
        internal MarginCalculatorResponse(Data.MarginCalculator response)
        {
            RequestID = response.RequestID;
            // When the reply has no result, all five amounts stay at their default of 0.
            if (response.Result != null)
            {
                InitialMarginRequirements = response.Result.Initial;
                MaintenanceMarginRequirements = response.Result.Maintenance;
                NetOptionValue = response.Result.NetOptionValue;
                PreTradeCashRequirements = response.Result.PreTradeCashReq;
                RiskValue = response.Result.RiskValue;
            }
        }

        public int RequestID { get; private set; }

        public double InitialMarginRequirements { get; private set; }

        public double MaintenanceMarginRequirements { get; private set; }

        public double NetOptionValue { get; private set; }

        public double PreTradeCashRequirements { get; private set; }

        public double RiskValue { get; private set; }
    }
}
