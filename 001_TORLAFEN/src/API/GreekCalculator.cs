/*
 * Computes option greeks in the background for subscribed options and writes the results back into
 * each option's current price. Subscribe and Unsubscribe keep a reference count per option
 * contract. ContractPriceUpdate queues a Calculate on the thread pool for each subscribed option
 * whose own price, or whose underlying's price, changed. Calculate does not touch the price
 * directly: it enqueues an action on _results, and the single worker thread created by Start
 * dequeues and runs each action, applying the quote and raising the price-changed event. Enabling
 * only works while the core is closed, and Stop drops subscriptions and pending results before
 * joining the worker.
 */
using System;
using System.Collections.Generic;       
using System.Threading;

using TORLAFEN.Data;

namespace TORLAFEN.API
{
    internal class GreekCalculator
    {
        private bool _isEnabled;

        public bool IsStarted
        {
            // The worker field is non-null only between Start and Stop, so it doubles as the
            // running flag.
            get { return (_worker != null); }
        }

        public bool IsEnabled
        {
            get { return _isEnabled; }
            set
            {
                if (_core.Closed)
                    _isEnabled = value;
                else
                    throw new InvalidOperationException("Cannot set IsEnabled for greek calculation while connected.");
            }
        }

        /// <summary>
        /// Active subscription count per option contract; an entry is removed once Unsubscribe
        /// brings its count to zero or below.
        /// </summary>
        private readonly SafeDictionary<Contract, int> _optionSubscriptions = new SafeDictionary<Contract, int>();
        /// <summary>
        /// Actions produced by Calculate on thread-pool threads, run one at a time and in queue
        /// order by the worker thread.
        /// </summary>
        private readonly SyncQueue<APIAction> _results = new SyncQueue<APIAction>();
        private readonly ManualResetEvent stopping = new ManualResetEvent(false);
        private readonly Core _core;

        public GreekCalculator(Core core)
        {
            _core = core;
        }

        #region Subscription 

        public void Subscribe(Contract contract)
        {
            if (!IsEnabled)
                return;
            // Only option contracts with a pricing model are counted. Subscribing the same option
            // twice gives a count of 2, and it then takes two Unsubscribe calls to remove the
            // entry.
            if (contract.ContractKind == ContractKind.Option && contract.OptionModel != null)
                _optionSubscriptions.Execute(contract, count => _optionSubscriptions[contract] = count + 1);
        }

        public void Unsubscribe(Contract contract)
        {
            if (!IsEnabled)
                return;
            _optionSubscriptions.Execute(contract, count =>
            {
                _optionSubscriptions[contract] = --count;
                if (count <= 0)
                    _optionSubscriptions.Remove(contract);
            });
        }
        #endregion

        #region Updates

        public void ContractPriceUpdate(Contract contract)
        {
            if (!IsEnabled)
                return;
            // Covers both cases: the updated contract is itself a subscribed option, or it is an
            // underlying whose subscribed options must be repriced because their greeks use its
            // mid price.
            if (_optionSubscriptions[contract] > 0)
            {
                // dont block the parent thread        
                ThreadPool.QueueUserWorkItem(state => Calculate(contract));
            };

            if (contract.HasOptions)
            {
                foreach (Contract option in contract.Options)
                    if (_optionSubscriptions[option] > 0)
                        ThreadPool.QueueUserWorkItem(state => Calculate(option)); 
            };
        }

        #endregion

        #region Working thread
        public void Start()
        {
            if (IsStarted)
                return;
            stopping.Reset();
            // Background thread so it does not keep the process alive; stopping is reset first so
            // that a restart after Stop does not exit at once.
            _worker = new Thread(Resultworker) { IsBackground = true };
            _worker.Start();
        }

        public void Stop()
        {
            if (!IsStarted)
                return;
            // Subscriptions and unapplied results are dropped before signalling. Join then waits
            // until the worker sees the stop signal, which it checks after each dequeue attempt.
            _optionSubscriptions.Clear();
            _results.Clear();
            stopping.Set();
            _worker.Join();
            _worker = null;
        }
        private Thread _worker;

        public void Resultworker()
        {
            while (true)
            {
                // Dequeue waits with a timeout of 100 and can return null, so the loop returns
                // regularly to the stop check even when no results arrive.
                _results.Dequeue(100)?.Invoke();
                if (stopping.WaitOne(0))
                    return;
            }
        }
        #endregion

        #region Calculations

        private double? NullifyEpsilon(double d)
        {
            return Tools.EqualDouble(d, 0.0) ? (double?) null : d;
        }

        private void Calculate(Contract contract)
        {
            // A null contract, a missing price and a PnL-only price all end here through the ??
            // true.
            if (contract?.InternalCurrentPrice?.PnLOnly ?? true)
                return;

            if (contract.OptionModel == null)
                return;
            Price cp = contract.InternalCurrentPrice;
            Price up = contract.ParentContract?.InternalCurrentPrice;
            // The default quote only clears the greek fields, so when inputs are incomplete the
            // enqueued update removes stale greeks rather than keeping old values.
            var cq = new Quote { ContractID = contract.ID, Cleared = OptionModel.GreekFields };

            if (cp != null && cp.HasAllFields(PriceFields.OptionAsk, PriceFields.OptionBid) &&
                up != null && up.HasAllFields(PriceFields.OptionAsk, PriceFields.OptionBid))
            {
                // Without a rate for the contract's currency the default rate is used; cost of
                // carry is fixed at zero for every calculation here.
                double interestRate = _core.InterestRates[contract.Currency.ID]?.CurrentRate ?? InterestRate.Default.CurrentRate;
                int costOfCarry = 0;
                double impliedVolatility = contract.OptionModel.CalculateImpliedVolatility(up, cp, interestRate, costOfCarry);
                cq = contract.OptionModel.CalculatePriceAndGreeks(up.MidPrice, interestRate, costOfCarry, impliedVolatility);
            }
            else
            {
                Log.WriteLine($"{contract.ConId} Cannot calculate greeks: {(cp == null)} {(up == null)} - {cp?.HasAllFields(PriceFields.OptionAsk, PriceFields.OptionBid) ?? false} {up?.HasAllFields(PriceFields.OptionAsk, PriceFields.OptionBid) ?? false}");
            }

            // Only the worker thread applies the update, so price writes stay off the thread-pool
            // threads. The price event that follows (posted to the client's thread) lets the
            // program see the greeks, which may be ready after the quote's own event was raised.
            _results.Enqueue(new APIAction(() =>
            {
                contract.InternalCurrentPrice.Update(cq, 0f);
                _core.Client.FireOnPriceChanged(contract, contract.InternalCurrentPrice);
            }));
        }

        #endregion
    }

}
