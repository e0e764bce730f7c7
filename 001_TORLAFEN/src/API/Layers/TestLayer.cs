/*
 * Simulates a live market feed for one made-up EUR/USD contract. When an initialization response
 * passes through, it appends a FOREX exchange, a contract group, a base contract and one contract
 * to the response's data, and registers that contract in Contracts. Subscribe sets a per-contract
 * flag and starts a 100 ms Windows Forms timer. On each tick the timer builds a random-walk quote
 * for every flagged contract and sends it up as if it came from a provider.
 */
using System;
using System.Windows.Forms;
using TORLAFEN.Data;

namespace TORLAFEN.API.Layers
{
    internal class TestLayer : DataProviderLayer<TestContractInfo>
    {
        /// <summary>
        /// A Windows Forms timer raises Tick on the UI thread, so ticks never overlap and Contracts
        /// is touched from one thread. Unsubscribe leaves it running; ticks skip unflagged
        /// contracts.
        /// </summary>
        System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
        Random rnd = new Random();
        public TestLayer(ExecutionLayer next)
            : base(next)
        {
            timer.Tick += new EventHandler(timer_Tick);
            timer.Enabled = false;
            timer.Interval = 100;
        }

        protected override bool Enabled
        {
            get
            {
                return false;
            }
        }

        protected override void OnUpstreamResponseReceived(Protocol.ClientResponse response)
        {
            if (response.InitializationResponse != null)
            {
                // Clears any earlier subscriptions and contracts before a new initialization, so
                // the made-up contract is registered once per response.
                UnsubscribeAll();
                Contracts.Clear();

                var data = response.InitializationResponse;

                var Forex = new TORLAFEN.Data.Exchange()
                {
                    ID = FindMaxID(data.Exchanges) * 10,
                    Name = "FOREX"
                };
                data.Exchanges.Add(Forex);

                var forexGroup = new TORLAFEN.Data.ContractGroup()
                {
                    ID = FindMaxID(data.ContractGroups) * 10,
                    Name = "Forex"
                };
                data.ContractGroups.Add(forexGroup);

                var eurUsd = new TORLAFEN.Data.BaseContract();
                eurUsd.ContractSize = 100000;
                // Takes the ID of the first currency named "USD"; if there is none, CurrencyID
                // keeps its default.
                foreach(var cur in data.Currencies)
                {
                    if (cur.Name == "USD")
                    {
                        eurUsd.CurrencyID = cur.ID;
                        break;
                    }
                }
                eurUsd.Description = "EUR/USD simulation";
                eurUsd.ExchangeID = Forex.ID;
                eurUsd.GroupID = forexGroup.ID;
                eurUsd.ID = FindMaxBaseContractID(data.BaseContracts) * 10;
                eurUsd.PriceFormat = 4;
                eurUsd.PriceMultiplier = 0;
                eurUsd.Symbol = "EUR/USD";
                eurUsd.Type = ContractType.Generic;
                eurUsd.Kind = 5;
                data.BaseContracts.Add(eurUsd);

                TORLAFEN.Data.Contract delivery = new TORLAFEN.Data.Contract();
                delivery.BaseContractID = eurUsd.ID;
                // Expires on 31 December of the current year.
                delivery.ExpirationDate = new DateTime(DateTime.Today.Year, 12, 31);
                delivery.ExpirationMonth = 812;
                delivery.TickSize = 0.0001;
                delivery.ID = FindMaxContractID(data.Contracts) * 100;
                data.Contracts.Add(delivery);

                // The key uses the positive contract ID, matching what TestContractInfo passes to
                // its base.
                Contracts.Add(new Contract.ContractKey(delivery.ID, false), new TestContractInfo(delivery));
            }
            // Always passes the response on, with the appended data when it was an initialization.
            base.OnUpstreamResponseReceived(response);
        }

        protected override void Subscribe(TestContractInfo ci, SubscriptionType subscriptionType)
        {
            ci.RTSubscribed = true;
            timer.Enabled = true;

        }

        protected override void Unsubscribe(TestContractInfo ci, SubscriptionType subscriptionType)
        {
            ci.RTSubscribed = false;
        }

        void timer_Tick(object sender, EventArgs e)
        {
            foreach(var ci in Contracts.Values)
            {
                if (ci.RTSubscribed)
                {
                    var r = new Protocol.ClientResponse()
                    {
                        Price = new Protocol.PriceResponse()
                        {
                            Quote = new Data.Quote()                            
                            {
                                ContractID = ci.ContractKey.ContractID,
                                Pit = false,
                                LastPrice = ci.lastPrice = ci.lastPrice + Math.Round(rnd.NextDouble() * 6 - 3) / 10000,
                                LastVol = ci.lastVol++
                            }
                        }
                    };
                    SendResponseUp(r);
                }
            }
        }
    }

    /// <summary>
    /// Holds the per-contract state of the simulated feed: the last price, which starts at 1.48,
    /// and the next volume to report.
    /// </summary>
    internal class TestContractInfo : DataProviderContractInfo
    {
        public double lastPrice = 1.48;
        public int lastVol = 1;

        public TestContractInfo(TORLAFEN.Data.Contract contract)
            : base(Math.Abs(contract.ID), contract.ID < 0, true)
        {            
        }
    }
}    
