using System;
using TORLAFEN.Protocol;

namespace TORLAFEN.API.Layers
{
    /// <summary>
    /// One link of the chain between the engine and the server connection. Requests go down the
    /// chain through ExecuteRequest, responses come up through ResponseReceived. The engine talks to
    /// the front layer; the connection layer is at the back. A public, non-abstract subclass with a
    /// constructor taking the next layer, in an assembly signed with the API's key, can be put in
    /// the chain with AddLayer, and may answer, change or hold back requests and responses.
    /// </summary>
    public abstract class ExecutionLayer : IDisposable
    {
        private ExecutionLayer _nextLayer;
        private TORLAFENClient _client;

        protected ExecutionLayer(ExecutionLayer nextLayer)
        {
            NextLayer = nextLayer;
        }

        /// <summary>
        /// Raised for every response this layer passes up towards the engine.
        /// </summary>
        public event Action<ClientResponse> ResponseReceived;

        /// <summary>
        /// The layer behind this one. Setting it moves this layer's subscription to the responses
        /// of the old next layer over to the new one.
        /// </summary>
        public ExecutionLayer NextLayer
        {
            get { return _nextLayer; }
            set
            {
                if (_nextLayer == value) return;
                if (_nextLayer != null) _nextLayer.ResponseReceived -= OnResponseReceived;
                _nextLayer = value;
                if (_nextLayer != null) _nextLayer.ResponseReceived += OnResponseReceived;
            }
        }

        /// <summary>
        /// The client this chain serves; setting it also sets the layers behind that have none.
        /// </summary>
        public TORLAFENClient TORLAFENClient
        {
            get { return _client; }
            set
            {
                _client = value;
                if (_nextLayer != null && _nextLayer.TORLAFENClient == null) _nextLayer.TORLAFENClient = value;
            }
        }

        /// <summary>
        /// A request on its way to the server; by default it is passed on to the next layer.
        /// </summary>
        public virtual void ExecuteRequest(ClientRequest request)
        {
            _nextLayer?.ExecuteRequest(request);
        }

        /// <summary>
        /// A response from the next layer; by default it is passed up.
        /// </summary>
        protected virtual void OnResponseReceived(ClientResponse response)
        {
            SendResponseUp(response);
        }

        /// <summary>
        /// Passes a response, received or made by this layer, up towards the engine.
        /// </summary>
        protected void SendResponseUp(ClientResponse response)
        {
            ResponseReceived?.Invoke(response);
        }

        public virtual void Connect()
        {
            _nextLayer?.Connect();
        }

        public virtual void Disconnect()
        {
            _nextLayer?.Disconnect();
        }

        /// <summary>
        /// Called on the client's thread each time the engine checks its connection.
        /// </summary>
        public virtual void MainThreadPump()
        {
            _nextLayer?.MainThreadPump();
        }

        public virtual void Dispose()
        {
            _nextLayer?.Dispose();
        }
    }

    /// <summary>
    /// The back of the chain: writes requests to the server connection and, when pumped, passes up
    /// the responses the connection has queued.
    /// </summary>
    internal sealed class TORLAFENConnectionLayer : ExecutionLayer
    {
        private readonly Connection _connection;

        public TORLAFENConnectionLayer(Connection connection)
            : base(null)
        {
            _connection = connection;
        }

        public override void ExecuteRequest(ClientRequest request)
        {
            _connection.Write(request);
        }

        public override void MainThreadPump()
        {
            ClientResponse response;
            while ((response = _connection.Read()) != null)
                SendResponseUp(response);
            base.MainThreadPump();
        }
    }
}
