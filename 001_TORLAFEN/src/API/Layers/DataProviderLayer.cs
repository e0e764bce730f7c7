using System.Collections.Generic;
using TORLAFEN.Data;
using TORLAFEN.Protocol;

namespace TORLAFEN.API.Layers
{
    /// <summary>
    /// A contract whose prices a DataProviderLayer supplies itself.
    /// </summary>
    public abstract class DataProviderContractInfo
    {
        /// <summary>
        /// exclusive: the server does not know the contract, so its price requests stop at the
        /// layer; otherwise they also go on to the server.
        /// </summary>
        protected DataProviderContractInfo(int contractID, bool pit, bool exclusive)
        {
            ContractKey = new Contract.ContractKey(contractID, pit);
            Exclusive = exclusive;
        }

        public Contract.ContractKey ContractKey { get; }

        public bool Exclusive { get; }

        /// <summary>
        /// Set by the layer while real-time prices of the contract are wanted.
        /// </summary>
        public bool RTSubscribed;

        /// <summary>
        /// The subscription types currently open on the contract.
        /// </summary>
        public ICollection<SubscriptionType> Subscriptions { get; } = new HashSet<SubscriptionType>();
    }

    /// <summary>
    /// A layer that supplies prices for its own contracts: price requests for them are turned into
    /// Subscribe and Unsubscribe calls, and the layer sends its prices up with SendResponseUp.
    /// While Enabled is false it passes everything through unchanged.
    /// </summary>
    public abstract class DataProviderLayer<T> : ExecutionLayer where T : DataProviderContractInfo
    {
        protected readonly Dictionary<Contract.ContractKey, T> Contracts = new Dictionary<Contract.ContractKey, T>();

        protected DataProviderLayer(ExecutionLayer next)
            : base(next)
        {
        }

        protected virtual bool Enabled
        {
            get { return true; }
        }

        protected abstract void Subscribe(T contractInfo, SubscriptionType subscriptionType);

        protected abstract void Unsubscribe(T contractInfo, SubscriptionType subscriptionType);

        public override void ExecuteRequest(ClientRequest request)
        {
            PriceRequest price = request.Price;
            if (Enabled && price != null)
            {
                T info;
                if (price.UnsubscribeAll)
                    UnsubscribeAll();
                else if (Contracts.TryGetValue(new Contract.ContractKey(price.ContractID, price.Pit), out info))
                {
                    if (price.Subscribe == SubscribeType.end)
                    {
                        info.Subscriptions.Remove(price.Type);
                        Unsubscribe(info, price.Type);
                    }
                    else
                    {
                        info.Subscriptions.Add(price.Type);
                        Subscribe(info, price.Type);
                    }
                    if (info.Exclusive) return;
                }
            }
            base.ExecuteRequest(request);
        }

        protected sealed override void OnResponseReceived(ClientResponse response)
        {
            if (Enabled)
                OnUpstreamResponseReceived(response);
            else
                SendResponseUp(response);
        }

        /// <summary>
        /// A response from the server side while the layer is enabled; by default passed up.
        /// </summary>
        protected virtual void OnUpstreamResponseReceived(ClientResponse response)
        {
            SendResponseUp(response);
        }

        /// <summary>
        /// Closes every subscription open on the layer's contracts.
        /// </summary>
        protected void UnsubscribeAll()
        {
            foreach (T info in Contracts.Values)
            {
                foreach (SubscriptionType type in new List<SubscriptionType>(info.Subscriptions))
                    Unsubscribe(info, type);
                info.Subscriptions.Clear();
            }
        }

        /// <summary>
        /// The highest ID among items, at least 1, as a base for IDs no server record uses.
        /// </summary>
        protected static int FindMaxID(IEnumerable<IDEntity> items)
        {
            int max = 1;
            foreach (IDEntity item in items)
                if (item.ID > max) max = item.ID;
            return max;
        }

        protected static int FindMaxBaseContractID(IEnumerable<TORLAFEN.Data.BaseContract> baseContracts)
        {
            return FindMaxID(baseContracts);
        }

        protected static int FindMaxContractID(IEnumerable<TORLAFEN.Data.Contract> contracts)
        {
            return FindMaxID(contracts);
        }
    }
}
