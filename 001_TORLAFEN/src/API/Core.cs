/*
 * Keeps the client's in-memory copy of server data (accounts, contracts, orders, fills, positions,
 * prices, risk limits, subscriptions), drives the connection and reconnect cycle, and turns server
 * responses into model updates and client events. Connect starts the order and price connections.
 * VerifyConnection, called repeatedly by its owner, flushes queued price changes, pumps the front
 * layer, watches for drops and schedules reconnects. Every response from FrontLayer reaches
 * DispatchClientResponse: a successful login runs LoadClient, which rebuilds the model and then
 * replays responses held while loading, and later responses update the model and queue events on a
 * DeferredEvents scope. Outgoing requests go through Write, which stamps a UUID and hands them to
 * FrontLayer.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Management;
using System.Net;
using System.Reflection;
using System.Security;
using System.Security.Permissions;
using System.Security.Principal;
using System.Text;
using System.Threading;
using TORLAFEN.API.Bases;
using TORLAFEN.API.MarginCalculator;
using TORLAFEN.API.Objects;
using TORLAFEN.API.OSM.Info;
using TORLAFEN.API.Security;
using TORLAFEN.API.Strategies;
using TORLAFEN.API.Layers;
using TORLAFEN.Data;
using TORLAFEN.HashTools;
using TORLAFEN.Protocol;
using TORLAFEN.Protocol.ContractMessage;
using static TORLAFEN.Protocol.RiskMessage;
using IntervalAlignCase = TORLAFEN.API.Objects.ContractConstants.IntervalAlignCase;
using Log = TORLAFEN.Data.Log;

#pragma warning disable 665

namespace TORLAFEN.API
{
    // Connection loop and data transfer
    internal class Core : IDisposable
    {
        /// <summary>
        /// Delay in milliseconds before the next order reconnect attempt, and the minimum gap
        /// between price-connection reconnects; added to DateTime.Now to set _nextReconnectTime.
        /// </summary>
        private const int ReconnectTimeOut = 1000; // 1 Sec
        /// <summary>
        /// CheckEvents flushes coalesced price changes at most once per this many milliseconds.
        /// </summary>
        private const int EventsTimeOut = 50; //0.05 sec, 20 times/sec
        /// <summary>
        /// Once _reconnectAttempt exceeds this, the reconnect is no longer treated as light. The
        /// first attempt sets the counter to 1, which is not over the limit. The second sets it to
        /// 2, so VerifyConnection raises the disconnected event.
        /// </summary>
        private const int LightReconnectAttempts = 1;
        private readonly TORLAFENClient _client;
        private readonly GreekCalculator _greekCalculator;
        private readonly Connection _connection;
        internal readonly SymbolLookupProcessor SymbolLookupProcessor;
        /// <summary>
        /// Subset of RiskLimits whose IsMarginRelated is true, computed on first use;
        /// CheckMarginChanges calls Reset so it is recomputed after margin-related limits change.
        /// </summary>
        internal readonly LazyValue<RiskLimitDataList> MarginRelatedRiskLimits;
        /// <summary>
        /// Coordinates the order login and the price login after a reconnect, so server-side price
        /// subscriptions end up matching Subscriptions whichever login finishes first.
        /// </summary>
        private readonly SubsSync _subsSync;
        internal DateTime ExpirationPasswordDate;
        /// <summary>
        /// Set only at the end of a successful LoadClient and cleared when the connection drops;
        /// until it is true, DispatchClientResponse queues non-login responses in
        /// _heldClientResponses instead of applying them.
        /// </summary>
        internal bool CompleteConnected;
        internal Certificate Certificate;
        /// <summary>
        /// Head of the layer chain: Write sends through ExecuteRequest and responses come back
        /// through ResponseReceived; AddLayer can replace it.
        /// </summary>
        internal Layers.ExecutionLayer FrontLayer;
        internal readonly ServerStrategyManager ServerStrategyManager;
        private readonly Scheduler _scheduler;
        private ServerInfo _server;
        private NetworkCredential _credentials;
        /// <summary>
        /// The auto-reconnect setting the caller asked for. Features keeps auto-reconnect off until
        /// a login succeeds, so a failed first login does not loop, and DispatchClientResponse
        /// copies this value back afterwards.
        /// </summary>
        private bool _needAutoReconnect;
        /// <summary>
        /// True while the order connection is down and a reconnect is scheduled; VerifyConnection
        /// then only retries connecting and skips timeout and keep-alive handling.
        /// </summary>
        private bool _waitingAutoReconnect;
        /// <summary>
        /// Reconnect attempts since the last successful load; LoadClient resets it to 0 and
        /// LightReconnectFailed compares it with LightReconnectAttempts.
        /// </summary>
        private int _reconnectAttempt;
        /// <summary>
        /// Makes FireOnDisconnect raise the client event once per loss of connection; cleared in
        /// Connect and when a login raises the login-complete event.
        /// </summary>
        private bool _onDisconnectedFired;
        /// <summary>
        /// Remoting UUID last sent in a RemotingSession request; the RemotingUUID getter registers
        /// again whenever it differs from _ruuid.
        /// </summary>
        private string _lastRegisteredUUID;
        private bool _useHypoPnL;
        private OptionsPLCalculationMode _optionsOpenPlCalculationMode;
        /// <summary>
        /// Round-robin position in _priceHosts used by DoPriceConnect.
        /// </summary>
        private int _currentPriceHostIndex;
        private readonly ContinuousSubscriptionMachine _continuousSubscriptionMachine;

        /// <summary>
        /// Pending price changes per contract between CheckEvents flushes; each entry keeps the
        /// price from before the first change and the newest price, so one flush sees the net
        /// change.
        /// </summary>
        private readonly SafeSortedList<Contract, PricePair> _priceEvents = new SafeSortedList<Contract, PricePair>();
        /// <summary>
        /// Loaded from the login data in LoadClient; Subscribe asks it whether a price request may
        /// be sent to the server.
        /// </summary>
        private readonly PriceRestraints _priceRestraints = new PriceRestraints();

        internal bool IsGreekCalculationEnabled
        {
            get { return _greekCalculator.IsEnabled; }
            set { _greekCalculator.IsEnabled = value; }
        }

        internal TORLAFENClient Client
        {
            get { return _client; }
        }

        internal ThreadingPolicy ThreadingPolicy
        {
            get { return _client.ThreadingPolicy; }
        }

        /// <summary>
        /// These lists are cleared and rebuilt in LoadClient on a full login; a light login keeps
        /// them and only adds contracts.
        /// </summary>
        internal readonly AccountList Accounts = new AccountList();
        internal readonly ExchangeList Exchanges = new ExchangeList();
        internal readonly CurrencyList Currencies = new CurrencyList();
        internal readonly InterestRateList InterestRates = new InterestRateList();
        internal readonly OrderList Orders = new OrderList();
        internal readonly ContractGroupList ContractGroups = new ContractGroupList();
        internal readonly BaseContractList BaseContracts = new BaseContractList();
        internal readonly ContractList Contracts = new ContractList();
        internal readonly UserList Users = new UserList();
        internal readonly ChannelList Channels = new ChannelList();
        internal readonly TraderList Traders = new TraderList();
        internal readonly PitGroupList PitGroups = new PitGroupList();
        internal readonly RouteList Routes = new RouteList();
        internal readonly ClearingHouseList ClearingHouses = new ClearingHouseList();
        internal readonly PropertyList Props = new PropertyList();
        internal readonly NewsMessages News = new NewsMessages();
        internal readonly ChatMessages Chat = new ChatMessages();
        internal readonly CategoryList Categories = new CategoryList();
        internal readonly AccountList WashAccounts = new AccountList();
        internal readonly ContractVolatilityList ContractsVolatility = new ContractVolatilityList();

        /// <summary>
        /// For each position contract, the accounts holding an open detailed position in it.
        /// _CheckOpenPosition keeps it current, and ProcessPrice uses it to find the accounts a
        /// price change affects.
        /// </summary>
        internal readonly SortedList<Contract, SortedList<Account, Position>> OpenPositions =
            new SortedList<Contract, SortedList<Account, Position>>();

        /// <summary>
        /// Replaced by a new list on every algo list response.
        /// </summary>
        internal AlgoList OsmAlgoList = new AlgoList();

        internal readonly SubscriptionList Subscriptions = new SubscriptionList();
        internal readonly AllocationBlockList AllocationBlocks = new AllocationBlockList();
        internal readonly LoggedUserClientList LoggedUserClients = new LoggedUserClientList();
        /// <summary>
        /// Not readonly because the initial risk load in ProcessRisks replaces the whole list; live
        /// updates are merged into it instead.
        /// </summary>
        internal RiskLimitDataList RiskLimits = new RiskLimitDataList();
        internal readonly DashboardMessages DashboardMessages = new DashboardMessages(Tools.Empty<DashboardMessage>());

        /// <summary>
        /// Accounts whose parent account was not known when linking was tried; LinkAccounts retries
        /// them each time ProcessTraders runs.
        /// </summary>
        private readonly List<TORLAFEN.Data.Account> _PendingLinkAccounts = new List<TORLAFEN.Data.Account>();
        /// <summary>
        /// Distinct values of the "TASPair" base-contract property gathered in AddBaseContract;
        /// cleared on a full login.
        /// </summary>
        internal readonly List<string> TASBaseContractSymbols = new List<string>();

        /// <summary>
        /// Changed only by full volatility updates in ProcessVolatility; ResubscribeAll uses it to
        /// restore the volatility subscription after a reconnect.
        /// </summary>
        internal bool IsVolatilitySubscribed
        {
            get; private set;
        }

        /// <summary>
        /// Detaches the response handler first so the old layer stops delivering responses to this
        /// Core. The finally block reattaches the handler to whatever FrontLayer now is: if
        /// Loader.Load throws, the previous layer is kept and gets its handler back.
        /// </summary>
        internal void AddLayer(Assembly assembly)
        {
            FrontLayer.ResponseReceived -= FrontLayer_ResponseReceived;
            try
            {
                FrontLayer = Loader.Load(FrontLayer, assembly, _client);
            }
            catch (Exception ex)
            {
                _client.LogCore("Assembly failed to load: {0} {1}", assembly.ToString(), ex);
            }
            finally
            {
                FrontLayer.TORLAFENClient = _client;
                FrontLayer.ResponseReceived += FrontLayer_ResponseReceived;
            }
        }

        /// <summary>
        /// Minimum time between currency-changed events for one currency when its rate comes from
        /// FX contract prices rather than from server rate messages.
        /// </summary>
        internal TimeSpan FxCurrencyUpdateInterval = TimeSpan.FromSeconds(10);
        /// <summary>
        /// Core's own record of whether the order connection is closed. VerifyConnection compares
        /// it with _connection.Closed to handle each drop once; DoConnect sets it to false.
        /// </summary>
        internal bool Closed = true;
        private readonly ICreateContract _createContract = new CreateContract();

        /// <summary>
        /// Copies the continuous subscriptions into a new list, so callers can stop or update them
        /// while Subscriptions changes.
        /// </summary>
        private IList<ContinuousSubscription> GetContinuousSubscriptions()
        {
            return Subscriptions.Values.OfType<ContinuousSubscription>().AsList();
        }

        /// <summary>
        /// Current connection options; every change builds a new instance through
        /// ConnectionFeatures.Builder instead of editing this one.
        /// </summary>
        internal ConnectionFeatures Features = new ConnectionFeatures();
        /// <summary>
        /// Set when an account message carries DisableAutoreconnect; VerifyConnection then does not
        /// schedule a reconnect, and FireOnDisconnect raises the forcibly-disconnected event.
        /// </summary>
        internal bool ForciblyDisconnected = false;

        /// <summary>
        /// Passed to the client's disconnected event. Disconnect sets it to false, and so does each
        /// reconnect attempt, so the connect-failed error in VerifyConnection is not raised for
        /// retries.
        /// </summary>
        private bool _unexpectedDisconnect = true;
        /// <summary>
        /// Earliest time VerifyConnection may try the next order reconnect or price reconnect.
        /// </summary>
        private DateTime _nextReconnectTime = DateTime.MinValue;
        /// <summary>
        /// Responses that arrived before CompleteConnected; LoadClient takes a copy, clears the
        /// queue, and replays them in arrival order after loading.
        /// </summary>
        private readonly Queue<ClientResponse> _heldClientResponses = new Queue<ClientResponse>();
        /// <summary>
        /// Holds PriceHost when one is set; when empty, DoPriceConnect uses the order server's
        /// host.
        /// </summary>
        private readonly List<string> _priceHosts = new List<string>();
        private string _ruuid = "<none>";

        internal string PriceHost = string.Empty;

        private DateTime _nextEvents = DateTime.Now;

        /// <summary>
        /// Time of the last currency-changed event per currency ID. An unknown ID yields
        /// default(DateTime), so the first derived rate for a currency always passes the interval
        /// check.
        /// </summary>
        private readonly CreatingDictionary<int, DateTime> _lastCurrencyUpdate = new CreatingDictionary<int, DateTime>(i => default(DateTime));
        /// <summary>
        /// Local order IDs count down from -1 (-1, -2, ...); ConfirmOrder later moves an order from
        /// its local ID to the server's ID given in ReplaceLocalID.
        /// </summary>
        private int _localOrderID = -1;
        private int _contractRequestID = 1;

        /// <summary>
        /// Application identifiers pushed by callers; SelectUUID uses the top entry when the
        /// permission demand fails.
        /// </summary>
        internal readonly Stack<string> AppIdentifiers = new Stack<string>();

        /// <summary>
        /// Order matters: _subsSync must exist before Connection is built, because the connection's
        /// OnPriceLogin points at it, and the scheduler is started before the continuous
        /// subscription machine that runs on it is created.
        /// </summary>
        internal Core(TORLAFENClient client)
        {
            _client = client;
            _subsSync = new SubsSync(ResubscribeAll, UnsubscribeAll);
            ServerStrategyManager = new ServerStrategyManager(this);
            _connection = new Connection(client)
            {
                OnPriceLogin = _subsSync.OnPriceLogin
            };
            FrontLayer = new TORLAFENConnectionLayer(_connection);
            FrontLayer.ResponseReceived += FrontLayer_ResponseReceived;
            FrontLayer.TORLAFENClient = client;
            SymbolLookupProcessor = new SymbolLookupProcessor(this, client.FireOnSymbolLookup);
            _scheduler = new Scheduler();
            _scheduler.Start();
            _continuousSubscriptionMachine = new ContinuousSubscriptionMachine(this, _scheduler);
            MarginRelatedRiskLimits = new LazyValue<RiskLimitDataList>(() =>
                RiskLimits.Select(rl => rl.IsMarginRelated(this)));
            _greekCalculator = new GreekCalculator(this);
        }


        /// <summary>
        /// Returns false only for one exact server version string; for that server, the challenge
        /// handler resubscribes every subscription itself.
        /// </summary>
        private bool ServerSupportsFeatures(string serverVersion)
        {
            return serverVersion != "TORLAFEN Server 4.0.0.0";
        }

        /// <summary>
        /// Sorts incoming responses: a reconnect instruction restarts the session, a challenge
        /// marks the price connection ready, and everything else goes to DispatchClientResponse.
        /// </summary>
        private void FrontLayer_ResponseReceived(ClientResponse response)
        {
            var initiateReconnect = response as InitiateReconnect;
            if (initiateReconnect != null)
            {
                Reconnect(true);
                return;
            }

            if (response.Challenge != null)
            {
                _connection.PriceConnectionReady = true;
                if (!ServerSupportsFeatures(response.Challenge.ServerVersion))
                {
                    ResubscribeAll();
                }
                return;
            }

            DispatchClientResponse(response);
        }


        /// <summary>
        /// True from the second reconnect attempt onward; after that the reconnect no longer counts
        /// as light, and the disconnected event is raised.
        /// </summary>
        private bool LightReconnectFailed
        {
            get { return _reconnectAttempt > LightReconnectAttempts; }
        }

        /// <summary>
        /// Shared guard for the UUID setters: assigning the reserved Connection.UUIDTorlafen value
        /// throws and leaves the destination unchanged.
        /// </summary>
        private void SetUUID(ref string dest, string value)
        {
            if (value != Connection.UUIDTorlafen)
                dest = value;
            else
                throw new InvalidOperationException(
                    "TORLAFEN Unique Identifier is not allowed to be used in 3rd party applications.");
        }

        /// <summary>
        /// The getter registers the remoting session lazily when _ruuid has not been sent yet. The
        /// setter registers right away, but only when the value actually changes.
        /// </summary>
        internal string RemotingUUID
        {
            get
            {
                if (_lastRegisteredUUID != _ruuid)
                    RegisterRemotingSession();
                return _ruuid;
            }
            set
            {
                if (value != _ruuid)
                {
                    SetUUID(ref _ruuid, value);
                    RegisterRemotingSession();
                }
            }
        }

        internal string UUID
        {
            get { return _connection.UUID; }
            set
            {
                SetUUID(ref _connection.UUID, value);
            }
        }

        /// <summary>
        /// Records the UUID before writing, so a RemotingUUID read during Write does not register
        /// it a second time.
        /// </summary>
        private void RegisterRemotingSession()
        {
            _lastRegisteredUUID = _ruuid;
            Write(new ClientRequest
                      {
                          UUID = UUID,
                          Order = new OrderRequest
                                      {
                                          RemotingSession = new RemotingSession()
                                                                {StartTime = DateTime.UtcNow, UUID = _ruuid}
                                      }
                      });
        }

        /// <summary>
        /// Turning hypothetical P&amp;L on while fully connected recalculates all positions;
        /// turning it off only changes the flag, and later price handling in ProcessPrice picks it
        /// up.
        /// </summary>
        public bool UseHypoPnL
        {
            get { return _useHypoPnL; }
            set
            {
                if (_useHypoPnL != value)
                {
                    _useHypoPnL = value;
                    if (_useHypoPnL && CompleteConnected)
                    {
                        RecalculatePositions();
                    }
                }
            }
        }

        /// <summary>
        /// Any change while fully connected marks accounts for P&amp;L recalculation and raises
        /// position and summary events for every account.
        /// </summary>
        public OptionsPLCalculationMode OptionsPLCalculationMode
        {
            get { return _optionsOpenPlCalculationMode; }
            set
            {
                if (_optionsOpenPlCalculationMode != value)
                {
                    _optionsOpenPlCalculationMode = value;
                    if (CompleteConnected) RecalculatePositions();
                }
            }
        }

        /// <summary>
        /// Resets every piece of connection state before connecting. Features is copied with
        /// auto-reconnect off, so a failed first login does not start reconnect attempts;
        /// DispatchClientResponse restores the caller's choice from _needAutoReconnect once a login
        /// succeeds. The order connection is opened before the price connection.
        /// </summary>
        internal void Connect(ServerInfo server, NetworkCredential credentials, ConnectionFeatures features, Certificate certificate)
        {
            _server = server;
            _credentials = credentials;
            Features = new ConnectionFeatures.Builder(features).SetAutoReconnect(false).Build();
            Certificate = certificate;
            ForciblyDisconnected = false;
            _needAutoReconnect = features.AutoReconnect;
            _waitingAutoReconnect = false;
            _unexpectedDisconnect = true;
            Certificate = certificate;
            _priceHosts.Clear();
            if (!string.IsNullOrEmpty(PriceHost)) _priceHosts.Add(PriceHost);
            Subscriptions.Clear();
            _onDisconnectedFired = false;
            _connection.ResetSessions();
            DoConnect();
            DoPriceConnect();
        }

        /// <summary>
        /// Gives the assembly's public key token as hyphen-separated hex, or an empty string for a
        /// null assembly, so two assemblies can be compared by signing key.
        /// </summary>
        private static string GetAssemlyTokenString(Assembly assembly)
        {
            return assembly == null
                       ? string.Empty
                       : BitConverter.ToString(new AssemblyName(assembly.FullName).GetPublicKeyToken());
        }

        /// <summary>
        /// True when the entry assembly has the same public key token as this assembly; DoConnect
        /// and SelectUUID use it to decide whether the reserved UUID may be used.
        /// </summary>
        private static bool IsTORLAFENExecuting
        {
            get
            {
                var exec = GetAssemlyTokenString(Assembly.GetExecutingAssembly());
                var entry = GetAssemlyTokenString(Assembly.GetEntryAssembly());
                return exec == entry;
            }
        }

        /// <summary>
        /// When no UUID is set and the host app shares this assembly's key, the reserved UUID is
        /// filled in automatically. Any other host using it gets an InvalidOperationException
        /// before any connection is opened. Closed is cleared before the front layer connects.
        /// </summary>
        internal void DoConnect()
        {
            if (string.IsNullOrEmpty(_connection.UUID))
            {
                if (IsTORLAFENExecuting)
                {
                    _connection.UUID = Connection.UUIDTorlafen;
                }
            }
            if (!IsTORLAFENExecuting && (_connection.UUID ?? string.Empty).Equals(Connection.UUIDTorlafen))
                throw new InvalidOperationException("Cannot connect with TORLAFEN UUID when not an TORLAFEN application.");
            _connection.Connect(_server, _credentials, Features, Certificate);
            Closed = false;
            FrontLayer.Connect();
        }

        /// <summary>
        /// Queued price events belong to the old price connection and are dropped. With configured
        /// hosts it takes the next one in turn: with [A, B] and index 0 it connects to A and moves
        /// the index to 1, and the next call uses B and wraps to 0. The price port is always the
        /// order port plus one, so 5000 becomes 5001.
        /// </summary>
        private void DoPriceConnect()
        {
            _priceEvents.Clear();
            string host = _server.Host;
            if (_priceHosts.Count > 0)
            {
                host = _priceHosts[_currentPriceHostIndex];
                _currentPriceHostIndex = (_currentPriceHostIndex + 1) % _priceHosts.Count;
            }
            var info = new ServerInfo(host, _server.Port + 1);
            _connection.ConnectPrice(info);
        }


        /// <summary>
        /// Disconnect on request: the drop is marked as expected, sync state is reset, Greek
        /// calculation stops, and auto-reconnect is turned off in Features, so VerifyConnection
        /// will not schedule a reconnect for this close.
        /// </summary>
        internal void Disconnect()
        {
            _unexpectedDisconnect = false;
            _subsSync.Disconnect();
            _greekCalculator.Stop();
            Features = new ConnectionFeatures.Builder(Features).SetAutoReconnect(false).Build();
            _waitingAutoReconnect = false;
            _connection.Close("by request");
            FrontLayer.Disconnect();
        }

        /// <summary>
        /// Guarded so the client hears about a disconnection once even though several paths call
        /// it; subscriptions are cleared because they belong to the lost session.
        /// </summary>
        private void FireOnDisconnect()
        {
            if (_onDisconnectedFired) return;
            _onDisconnectedFired = true;
            _client.FireOnDisconnected(_unexpectedDisconnect);
            if (ForciblyDisconnected)
                _client.FireOnForciblyDisconnected("User has been disconnected from Admin user.");
            Subscriptions.Clear();
        }

        /// <summary>
        /// Heartbeat of the connection. It flushes coalesced price events, pumps the front layer,
        /// and then either retries a pending reconnect or checks the live connection for drops,
        /// price-connection loss and keep-alive.
        /// </summary>
        internal void VerifyConnection()
        {
            CheckEvents();
            FrontLayer.MainThreadPump();
            // While a reconnect is pending and the connection is closed, nothing else runs:
            // timeout checks and keep-alives need an open connection.
            if (_waitingAutoReconnect && Closed)
            {
                if (_nextReconnectTime < DateTime.Now)
                {
                    // The attempt counter feeds LightReconnectFailed; from the second attempt on,
                    // the client is told about the disconnect before trying again.
                    _reconnectAttempt++;
                    if (LightReconnectFailed)
                        FireOnDisconnect();
                    try
                    {
                        // Marks the attempt as expected, so a failure here does not raise the
                        // connect-failed error from the drop branch below.
                        _unexpectedDisconnect = false;
                        DoConnect();
                        if (_connection.PriceClosed) DoPriceConnect();
                    }
                    catch
                    {
                        // A failed attempt waits ReconnectTimeOut (1 second) before the next try.
                        _nextReconnectTime = DateTime.Now.AddMilliseconds(ReconnectTimeOut);
                    }
                }
                return;
            }
            // Lets the connection close itself on timeout; CompleteConnected is passed so it can
            // treat a fully loaded session differently from one still logging in.
            _connection.CheckTimeout(CompleteConnected);
            // Runs once per drop: the underlying connection has closed but Core has not yet marked
            // itself Closed.
            if (_connection.Closed && !Closed)
            {
                Closed = true;
                // The connect-failed error is raised only for an unexpected failure before login
                // finished, outside a reconnect wait, and when the connection recorded an error
                // text.
                if (!CompleteConnected && !_waitingAutoReconnect && _unexpectedDisconnect && _connection.LastError != string.Empty)
                {
                    _client.FireOnError(
                            new TORLAFENError(null,
                                                         "Connect to TORLAFEN Server failed. Please check your internet connection.\n" +
                                                         _connection.LastError));
                }
                CompleteConnected = false;
                // Schedules a reconnect unless an administrator disabled it or auto-reconnect is
                // off. SubsSync is started with the price connection's state, so its price login
                // flag is reset only when the price side also dropped.
                if (!ForciblyDisconnected && Features.AutoReconnect)
                {
                    _nextReconnectTime = DateTime.Now.AddMilliseconds(ReconnectTimeOut);
                    _waitingAutoReconnect = true;
                    _subsSync.Start(_connection.PriceClosed);
                }
                // Price events and connection buffers from the dead session are discarded.
                _priceEvents.Clear();
                _connection.Clear();
                // Without a pending reconnect the client is told now. With one, the event waits
                // until the second attempt or a full login shows the session could not be
                // restored.
                if (!_waitingAutoReconnect)
                    FireOnDisconnect();
            }
            else
            {
                // Only the price connection dropped while the order session is fine. The price
                // side is reconnected at most once per ReconnectTimeOut, and SubsSync is told the
                // price login is gone so the next price login resubscribes.
                if (_connection.PriceClosed && CompleteConnected && !Closed)
                    if (_nextReconnectTime < DateTime.Now)
                    {
                        _subsSync.OnPriceDisconect();
                        DoPriceConnect();
                        _nextReconnectTime = DateTime.Now.AddMilliseconds(ReconnectTimeOut);
                    }
                // Keep-alive goes out on every pass while the order connection is open.
                _connection.WriteKeepAlive();
            }
        }

        /// <summary>
        /// Sends a subscribe request for each updatable subscription except those on continuous
        /// contracts, which the continuous subscription machine handles. The volatility
        /// subscription is also restored for every contract whose volatility is not the default.
        /// </summary>
        private void ResubscribeAll()
        {
            foreach (var subscription in Subscriptions)
            {
                if (subscription.Updatable && (subscription.Contract == null || !subscription.Contract.IsContinuous))
                    Write(new ClientRequest { Price = subscription.ToSubscribeReq() });
            }

            if (IsVolatilitySubscribed)
            {
                DoVolatilitySubscription(true, ContractsVolatility.Where(v => !v.IsDefault).Select(v => v.Contract));
            }
        }

        /// <summary>
        /// One request tells the server to drop every price subscription of this session.
        /// </summary>
        private void UnsubscribeAll()
        {
            Write(new ClientRequest { Price = new PriceRequest { UnsubscribeAll = true } });
        }


        /// <summary>
        /// Routes one server response. A failed login disconnects and reports the reason; for
        /// LogoutLoggedUser the other logged-in sessions are filled in first. A successful login
        /// loads the client and restores the caller's auto-reconnect setting with force-login for
        /// later reconnects. Any other response is applied only once fully connected, otherwise it
        /// is queued.
        /// </summary>
        private void DispatchClientResponse(ClientResponse response)
        {
            if (response.InitializationResponse != null && response.InitializationResponse.LoginStatus != FailReason.NoError)
            {
                Disconnect();
                if (response.InitializationResponse.LoginStatus == FailReason.LogoutLoggedUser)
                {
                    FillLoggedUserSessions(response.InitializationResponse.LoggedUserClients);
                }
                _client.FireOnLoginFailed((FailReason)response.InitializationResponse.LoginStatus);
            }
            else if (response.InitializationResponse != null && FailReason.NoError == response.InitializationResponse.LoginStatus)
            {
                LoadClient(response.InitializationResponse);
                _waitingAutoReconnect = false;
                Features = new ConnectionFeatures.Builder(Features).SetAutoReconnect(_needAutoReconnect).SetForceLogin(true).Build();
            }
            else
            {
                // Handlers queue client events on deferredEvents instead of raising them inline;
                // an exception from any handler goes to HandleCaughtException, so one bad message
                // does not break the connection loop.
                if (CompleteConnected)
                    using (var deferredEvents = DeferredEventsPool.Instance.Get(this, response))
                    {
                        try
                        {
                            if (response.Order != null)
                            {
                                // A non-zero ReplaceLocalID means the server is confirming an
                                // order or command created locally under a negative ID.
                                if (response.Order.ReplaceLocalID != 0)
                                {
                                    if (response.Order.Order != null)
                                        ConfirmOrder(response.Order);
                                    else if (response.Order.Command != null)
                                        ConfirmCommand(response.Order);
                                }
                                else
                                {
                                    // Sub-messages are applied in dependency order: order,
                                    // version, link, command, state, fill, allocation block,
                                    // extended data, then post-allocation.
                                    if (response.Order.Order != null)
                                        ProcessOrderCreated(response.Order);
                                    if (response.Order.Version != null)
                                        ProcessOrderVersion(response.Order);
                                    if (response.Order.ServerStrategyLink != null)
                                        ServerStrategyManager.ProcessStrategyLink(response.Order.ServerStrategyLink);
                                    if (response.Order.Command != null)
                                        UpdateCommand(response.Order);
                                    if (response.Order.State != null)
                                        AddOrderState(response.Order.State, true);
                                    // The filled event is raised here only when no fill extended
                                    // data comes with it; otherwise ProcessFillExtendedData raises
                                    // it after attaching that data, so the event fires once with
                                    // complete data.
                                    if (response.Order.Fill != null)
                                        AddOrderFill(response.Order.Fill, response.Order.FillExtData == null, deferredEvents);
                                    if (response.Order.AllocBlock != null)
                                        ProcessAllocationBlock(response.Order.AllocBlock);
                                    if (response.Order.OrderExtData != null)
                                        ProcessOrderExtendedData(response.Order.OrderExtData);
                                    if (response.Order.FillExtData != null)
                                        ProcessFillExtendedData(response.Order.FillExtData, true, deferredEvents); //must be after fills
                                    if (response.Order.PostAllocation != null)
                                        ProcessPostAllocation(response.Order.PostAllocation);
                                }
                            }
                            if (response.Account != null)
                            {
                                // Blocks auto-reconnect in VerifyConnection and makes
                                // FireOnDisconnect raise the forcibly-disconnected event.
                                if (response.Account.DisableAutoreconnect)
                                    ForciblyDisconnected = true;
                                if (response.Account.Position != null)
                                    StorePosition(response.Account.Position, true, deferredEvents);
                                if (response.Account.Balance != null)
                                    UpdateBalance(response.Account.Balance, true, deferredEvents);
                                if (response.Account.SpanMargin != null)
                                    UpdatePortfolioMargin(response.Account.SpanMargin, true, deferredEvents);
                                if (response.Account.MarginCalculator != null)
                                    RaiseMarginCalculatorResponse(response.Account.MarginCalculator);
                                if (response.Account.Margins != null)
                                    ProcessMargin(response.Account.Margins, deferredEvents);
                                if (response.Account.ContractMargins != null)
                                    ProcessContractMargin(response.Account.ContractMargins, deferredEvents);
                                if (response.Account.CurrencyRate != null)
                                    ProcessCurrencyRate(response.Account.CurrencyRate, true, true, deferredEvents);
                                // initialLoading is false, so an existing group is updated rather
                                // than replaced.
                                if (response.Account.CompoundPositionGroup != null)
                                    StoreCompoundPositionGroup(response.Account.CompoundPositionGroup, false);
                                if (response.Account.InterestRates != null)
                                {
                                    foreach (var dataRate in response.Account.InterestRates)
                                    {
                                        ProcessInterestRate(dataRate, true, deferredEvents);
                                    }
                                }

                            }
                            var price = response.Price;
                            if (price != null)
                            {
                                if (price.Quote != null)
                                    StorePrice(price.Quote);
                                if (price.DOM != null)
                                    StoreDOM(price.DOM);
                                if (price.Ticks != null)
                                    ProcessTicks(price);
                                if (price.Tick != null)
                                    ProcessTick(price);
                                if (price.Bars != null)
                                    ProcessBars(price);
                                if (price.Histogram != null)
                                    ProcessHistogram(price);
                                if (price.DealQuote != null)
                                    ProcessDealQuotes(price);
                                if (price.ContinuousContractOffsets != null)
                                    ProcessContinuousContractOffsets(price);
                            }
                            if (response.Message != null)
                            {
                                if (response.Message.ChatMessage != null)
                                    ProcessUserMessage(response.Message.ChatMessage);
                                else if (response.Message.NewsMessage != null)
                                    ProcessNewsMessage(response.Message.NewsMessage);
                                else if (response.Message.Dashboard != null)
                                    ProcessDashboard(response.Message.Dashboard);
                            }
                            if (response.OsmAlgoList != null)
                                ProcessOsmAlgoListLoaded(response.OsmAlgoList);
                            if (response.Contracts != null)
                                ProcessContracts(response.Contracts, deferredEvents);
                            if (response.Risk != null)
                                ProcessRisks(response.Risk, true, deferredEvents);
                            if (response.Traders != null)
                                ProcessTraders(response.Traders, true);
                            if (response.UserStatus != null)
                                UpdateUserStatus(response.UserStatus);
                            if (response.Relations != null)
                                ProcessRelations(response.Relations, true);
                            if (response.PitGroups != null)
                                ProcessPitGroups(response.PitGroups, true);
                            if (response.Error != null)
                                ProcessError(response.Error);
                            if (response.AllocationBlocks != null)
                                ProcessAllocationBlockDescriptions(response.AllocationBlocks);
                            if (response.LoggedUserClients != null)
                                ProcessLoggedUserClients(response.LoggedUserClients);
                            if (response.Strategy != null)
                                ServerStrategyManager.ProcessStrategyResponse(response.Strategy);
                            if (response.UpdateContinuousContractRule != null)
                                ProcessContinuousContractRuleUpdate(response.UpdateContinuousContractRule);
                            // Contracts in the same response that are not yet known (looked up as
                            // non-pit) are added first, so ProcessVolatility can resolve them.
                            if (response.Volatility != null)
                            {
                                Tools.ForEachOrNull(response.Contracts?.Contracts.Where(c => Contracts.GetContract(c.ID, false) == null), c => AddContract(c));
                                ProcessVolatility(response.Volatility);
                            }
                        }
                        catch (Exception ex)
                        {
                            HandleCaughtException(response, ex);
                        }
                    }
                else
                    _heldClientResponses.Enqueue(response);
            }
        }

        /// <summary>
        /// The instruction is stored only when the server's check reports NoError; the
        /// post-allocation event is raised either way, with the check result. The order's
        /// instruction set is created on first use.
        /// </summary>
        private void ProcessPostAllocation(PostAllocationRequest postAllocationInstructions)
        {
            Order order = _client.Orders[postAllocationInstructions.OrderID];
            if (order == null)
            {
                WriteLog("Post-allocation for unknown order: " + postAllocationInstructions.OrderID);
                return;
            }

            Contract contract = _client.Contracts.GetContract(postAllocationInstructions.Instruction.ContractID);
            if (contract == null)
            {
                WriteLog("Post-allocation for unknown contract: " + postAllocationInstructions.Instruction.ContractID);
                return;
            }

            PostAllocationBlock result = new PostAllocationBlock(postAllocationInstructions.Instruction.AllocationBlock, _client);

            if (postAllocationInstructions.CheckResult == PostAllocationCheckResult.NoError)
            {
                PostAllocationInstructions instructions = order.PostAllocationInstructions ??
                                                          (order.PostAllocationInstructions = new PostAllocationInstructions(order));
                instructions[contract] = result;
                AssignABOrderLinks(postAllocationInstructions.Instruction.AllocationBlock.CreateAllocationBlock(), order);
            }

            _client.FireOnPostAllocation(order, contract, result, postAllocationInstructions.CheckResult);
        }

        /// <summary>
        /// Initial-load variant: replaces the order's whole instruction set; instructions with
        /// unknown contracts are logged and skipped one by one.
        /// </summary>
        private void StorePostAllocation(TORLAFEN.Data.PostAllocationInstructions postAllocationInstructions)
        {
            Order order = _client.Orders[postAllocationInstructions.OrderID];
            if (order == null)
            {
                WriteLog("Post-allocation for unknown order: " + postAllocationInstructions.OrderID);
                return;
            }

            order.PostAllocationInstructions = new PostAllocationInstructions(order);
            Tools.ForEachOrNull(postAllocationInstructions.Instructions, instruction => ProcessPostAllocationInstruction(order, instruction));
        }

        /// <summary>
        /// Stores one contract's block on the order and links the block's child orders to it as
        /// allocation-block children.
        /// </summary>
        private void ProcessPostAllocationInstruction(Order order, PostAllocationInstruction instruction)
        {
            Contract contract = _client.Contracts.GetContract(instruction.ContractID);
            if (contract == null)
            {
                WriteLog("Post-allocation for unknown contract: " + instruction.ContractID);
                return;
            }

            PostAllocationBlock result = new PostAllocationBlock(instruction.AllocationBlock, _client);
            order.PostAllocationInstructions[contract] = result;
            AssignABOrderLinks(instruction.AllocationBlock.CreateAllocationBlock(), order);
        }

        /// <summary>
        /// Live updates (raiseevent true) merge each changed limit into RiskLimits and report only
        /// the merged entries. The initial load replaces RiskLimits with the received list. Either
        /// way, contract and account limit types and margin-dependent positions are then
        /// recomputed.
        /// </summary>
        private void ProcessRisks(RiskRequest response, bool raiseevent, DeferredEvents deferredEvents)
        {
            if (response.Response != null)
            {
                if (response.Response.Limits?.Any() == true)
                {
                    var changedRiskList = response.Response.Limits.ToList();
                    var modifiedRisksList = new RiskLimitDataList();
                    if (raiseevent)
                    {
                        foreach (var dataRiskLimit in changedRiskList)
                        {
                            var riskLimitData = this.RiskLimits.Update(dataRiskLimit);
                            modifiedRisksList.Update(riskLimitData.Key, riskLimitData);
                        }
                        _client.FireOnRiskLimitDetailsReceivedEvent(modifiedRisksList);
                    }
                    else
                    {
                        modifiedRisksList = new RiskLimitDataList(changedRiskList);
                        this.RiskLimits = modifiedRisksList;
                    }
                    StoreContractRiskLimits(changedRiskList, raiseevent);
                    StoreAccountRiskLimits(changedRiskList, raiseevent);
                    CheckMarginChanges(new List<RiskLimitData>(modifiedRisksList.Values), deferredEvents);
                }
                if (response.Response.FrozenRiskAccounts != null)
                    StoreFrozenRiskAccounts(response.Response.FrozenRiskAccounts, true);
            }

            // Monitoring data is processed only when an Administrator object exists.
            if (_client.Administrator == null)
                return;

            if (response.MonitoringData != null)
                _client.Administrator.Monitor.ProcessMonitoringMessage(response.MonitoringData, raiseevent);
        }

        /// <summary>
        /// Ignores limits that are not margin-related. A limit with no account ID applies to
        /// everyone, so all accounts are recomputed; otherwise only the named accounts are, and IDs
        /// with no stored account are dropped.
        /// </summary>
        private void CheckMarginChanges(List<RiskLimitData> riskLimits, DeferredEvents deferredEvents)
        {
            riskLimits.RemoveAll(rl => !rl.IsMarginRelated(this));
            if (riskLimits.Count <= 0)
                return;
            MarginRelatedRiskLimits.Reset();
            if (riskLimits.Any(rl => rl.Key.AccountID == null))
                AfterMarginChanged(new List<Account>(Accounts), deferredEvents);
            else
                AfterMarginChanged(new List<Account>(riskLimits.Convert(rl => Accounts[rl.Key.AccountID.Value]).Filter(acc => acc != null)), deferredEvents);
        }

        /// <summary>
        /// Every account is re-evaluated against the full frozen list; null Items means no account
        /// is frozen. The event fires only on a real change.
        /// </summary>
        private void StoreFrozenRiskAccounts(TORLAFEN.Protocol.RiskMessage.FrozenRiskAccountList frozenRisksAccountList, bool raiseEvent)
        {
            foreach (var account in Accounts)
            {
                var previousValue = account.FrozenRisks;
                account.FrozenRisks = frozenRisksAccountList.Items != null && frozenRisksAccountList.Items.Contains(account.ID);
                if (raiseEvent && previousValue != account.FrozenRisks)
                    _client.Administrator.FireOnFrozenRiskChanged(account);
            }
        }

        /// <summary>
        /// For each contract touched by the change, limits are grouped by provider, with provider 0
        /// counted as the API provider, and the resulting limit type is applied to both the pit and
        /// non-pit contract with that ID. A contract whose stored type for that provider already
        /// matches is skipped, so the change event fires only on a real change.
        /// </summary>
        private void StoreContractRiskLimits(List<RiskLimit> list, bool raiseevent)
        {
            foreach (var dicEntry in GetRelated(list, r => r.ContractId, r => r.Key.ContractID))
            {
                int contractID = dicEntry.Key;
                foreach (var groupedByRiskIdList in dicEntry.Value.GroupBy(risk => risk.ProviderId == 0 ? (int)DataProvider.API : risk.ProviderId))
                {
                    int providerID = groupedByRiskIdList.Left;
                    RiskLimitsType limitType = Protocol.RiskLimits.GetLimitType(groupedByRiskIdList.Right, false);
                    foreach (bool pit in new bool[] { true, false })
                    {
                        var contract = Contracts.GetContract(contractID, pit);
                        if (contract == null || (contract.RiskLimitsTypes.ContainsKey(providerID) && contract.RiskLimitsTypes[providerID] == limitType))
                            continue;
                        contract.Update(providerID, limitType);
                        if (raiseevent)
                            _client.FireOnContractRiskLimitChanged(contract);
                    }
                }
            }
        }

        /// <summary>
        /// Only limits from the account's own risk provider count (the API provider when
        /// RiskProviderId is not positive). The compliance flag is set when any remaining limit has
        /// Compliance. Subaccounts get the change event too.
        /// </summary>
        private void StoreAccountRiskLimits(List<RiskLimit> list, bool raiseEvent)
        {
            foreach (var dicEntry in GetRelated(list, r => r.AccountId, r => r.Key.AccountID))
            {
                int accountID = dicEntry.Key;
                var account = Accounts[accountID];
                if (account == null)
                    continue;
                int riskProviderID = account.RiskProviderId > 0 ? account.RiskProviderId : (int)DataProvider.API;
                dicEntry.Value.RemoveAll(r => r.ProviderId != riskProviderID);
                RiskLimitsType limitType = Protocol.RiskLimits.GetLimitType(dicEntry.Value, true);
                if (account.RiskLimitsType == limitType)
                    continue;
                account.Update(limitType, dicEntry.Value.Exists(det => det.Compliance ));
                if (raiseEvent)
                {
                    _client.FireOnAccountRiskLimitChanged(account);
                    foreach (var subaccount in account.Subaccounts)
                        _client.FireOnAccountRiskLimitChanged(subaccount);
                }
            }
        }

        /// <summary>
        /// Buckets changed limits by contract or account ID, then adds every stored limit for the
        /// same IDs, so the type is computed from the full set. Example: changes for contract 7,
        /// stored limits for 7 and 9 → {7: changes plus stored 7}; 9 is left out because nothing
        /// for it changed.
        /// </summary>
        private CreatingDictionary<int, List<RiskLimit>> GetRelated(List<RiskLimit> changedRiskList,
                                                                   Func<RiskLimit, int?> getRiskId,
                                                                   Func<RiskLimitData, int?> getApiRiskId)
        {
            var related = new CreatingDictionary<int, List<RiskLimit>>(c => new List<RiskLimit>());
            foreach (var risk in changedRiskList)
            {
                int? riskId = getRiskId(risk);
                if (riskId.HasValue)
                    related[riskId.Value].Add(risk);
            }
            foreach (var apiRisk in RiskLimits)
            {
                int? apiRiskId = getApiRiskId(apiRisk);
                if (apiRiskId.HasValue && related.ContainsKey(apiRiskId.Value))
                {
                    foreach (var risk in apiRisk.SerializeAll())
                        related[apiRiskId.Value].Add(risk);
                }
            }
            return related;
        }


        /// <summary>
        /// isCommonRate is true for server rate messages and false for rates derived from FX prices
        /// in UpdateCurrency. Live server rates for "*"-prefixed currencies are ignored; those
        /// follow FX prices. The rate is always stored, but derived rates raise an event at most
        /// once per FxCurrencyUpdateInterval: with 10 s, updates at 0 s and 4 s store both but only
        /// the first fires, and one at 11 s fires again.
        /// </summary>
        private void ProcessCurrencyRate(CurrencyRate rate, bool fireEvent, bool isCommonRate,
                                         DeferredEvents deferredEvents)
        {
            var cy = Currencies[rate.CurrencyID];
            if (cy == null) return;
            if (isCommonRate && cy.Name.StartsWith("*") && fireEvent) return;

            var oldprice = cy.CurrentPrice;
            cy.SetPrice(rate.Rate);
            if (!fireEvent || Math.Abs(oldprice - rate.Rate) <= float.Epsilon)
                return;
            if (!isCommonRate && DateTime.Now - _lastCurrencyUpdate[cy.ID] < FxCurrencyUpdateInterval)
                return;
            _lastCurrencyUpdate[cy.ID] = DateTime.Now;
            deferredEvents.CallEvent(() => _client.FireOnCurrencyPriceChanged(cy, new Price(rate.Date, cy.CurrentPrice)));

            RecalculatePositions(cy, deferredEvents);
        }


        /// <summary>
        /// The old rate is read before the update; the event fires for a newly seen rate or a
        /// change larger than float.Epsilon. During the initial load fireEvent is false and
        /// deferredEvents is null.
        /// </summary>
        private void ProcessInterestRate(TORLAFEN.Data.InterestRate dataRate, bool fireEvent, DeferredEvents deferredEvents)
        {
            var currency = Currencies[dataRate.CurrencyID];
            if (currency == null)
                return;
            var oldRate = InterestRates[currency.ID]?.CurrentRate;

            var apiRate = InterestRates[currency.ID] ?? new InterestRate(currency.ID, currency.Name);
            apiRate.CurrentRate = dataRate.Rate;
            InterestRates.Update(apiRate);

            if (fireEvent && (oldRate == null || Math.Abs(oldRate.Value - apiRate.CurrentRate) > float.Epsilon))
            {
                deferredEvents.CallEvent(() => _client.FireOnInterestRateChanged(currency, apiRate));
            }
        }

        /// <summary>
        /// An empty XML string yields an empty algo list; the loaded event fires either way.
        /// </summary>
        private void ProcessOsmAlgoListLoaded(OsmAlgoList response)
        {
            OsmAlgoList = new AlgoList();

            if (!string.IsNullOrEmpty(response.XmlString))
            {
                var osmAlgoInfoList = new OsmAlgoInfoList();
                osmAlgoInfoList.DeserializeFromXml(response.XmlString);
                OsmAlgoList.Deserialize(osmAlgoInfoList);
            }

            _client.FireOnOsmAlgoListLoaded(OsmAlgoList);
        }

        /// <summary>
        /// Extended data belongs to one specific version of the order; an unknown order or version
        /// is logged and ignored.
        /// </summary>
        private void ProcessOrderExtendedData(OrderExtendedData response)
        {
            var order = Orders[response.OrderID];
            if (order == null)
            {
                WriteLog("Order {0} not found for order extended data", response.OrderID);
                return;
            }

            var version = order.Versions[response.VersionID];
            if (version == null)
            {
                WriteLog("Version {0} not found in order {1} for order extended data", response.VersionID, response.OrderID);
                return;
            }

            version.ExtData = ExtendedData.CreateInstance(response, this);
            version.ExtData.Version = version;
        }

        /// <summary>
        /// Attaches the data to the fill and raises the filled event for the order. If the data
        /// names an existing child order, the same fill object is added to it and the event is
        /// raised for the child too. The initial load passes callEvent false and no deferredEvents.
        /// </summary>
        private void ProcessFillExtendedData(TORLAFEN.Data.FillExtendedData response, bool callEvent, DeferredEvents deferredEvents)
        {
            var order = Orders[response.OrderID];
            if (order == null)
            {
                WriteLog("Order {0} not found for extended data", response.OrderID);
                return;
            }

            var sourceFill = order.Fills[response.FillID];
            if (sourceFill == null)
            {
                WriteLog("Fill {0} not found in order {1} for fill extended data", response.FillID, response.OrderID);
                return;
            }

            sourceFill.ExtData = new FillExtendedData();
            sourceFill.ExtData.Deserialize(response, this);

            if (callEvent)
                deferredEvents.CallEvent(() => _client.FireOnOrderFilled(order, sourceFill));

            var childOrder = Orders[response.OsmChildID];
            if (childOrder == null)
                return;

            childOrder.Fills.Add(sourceFill);

            if (callEvent)
                deferredEvents.CallEvent(() => _client.FireOnOrderFilled(childOrder, sourceFill));
        }

        /// <summary>
        /// An iterator: base contracts and contracts are added only while the caller enumerates the
        /// result. Base contracts not yet stored are added first. Contracts with an unknown base
        /// are skipped, and a contract that AddContract cannot build is not returned. Pit or
        /// non-pit lookup follows the base contract's type.
        /// </summary>
        internal IEnumerable<Contract> StoreContracts(
            IEnumerable<TORLAFEN.Data.BaseContract> baseContracts,
            IEnumerable<TORLAFEN.Data.Contract> contracts)
        {
            Tools.ForEachOrNull(baseContracts, AddMissingBaseContract);
            if (contracts != null)
            {
                foreach (var contract in contracts)
                {
                    var baseContract = BaseContracts[contract.BaseContractID];
                    if (baseContract == null)
                        continue;

                    Contract c = Contracts.GetContract(contract.ID, baseContract.Type == ContractType.Pit) ?? AddContract(contract);
                    if (c != null)
                        yield return c;
                }
            }
        }

        /// <summary>
        /// Prevents AddBaseContract from adding a second copy of a base contract already in the
        /// list.
        /// </summary>
        private void AddMissingBaseContract(TORLAFEN.Data.BaseContract baseContract)
        {
            if (!BaseContracts.ContainsKey(baseContract.ID))
                AddBaseContract(baseContract);
        }

        /// <summary>
        /// Maps a currency to the accounts that need a position-summary event for it; the bool
        /// values only mark membership.
        /// </summary>
        private class CurrencyAccountCheckList : SortedList<Currency, SortedList<Account, bool>>
        {
        }


        
        /// <summary>
        /// For contract updates under a base contract, the base is added first if it is unknown and
        /// was sent along. A new contract is added. An existing one is updated, and when Update
        /// reports a change, positions holding it are recalculated and their events raised. Symbol
        /// lookup, info and created-contract parts are handled whatever the base contract ID.
        /// </summary>
        private void ProcessContracts(ContractResponse response, DeferredEvents deferredEvents)
        {
            if (response.BaseContractID != 0)
            {
                BaseContract baseContract = BaseContracts[response.BaseContractID];
                if (baseContract == null && response.BaseContract != null)
                    baseContract = AddBaseContract(response.BaseContract);
                if (baseContract != null)
                {
                    CurrencyAccountCheckList currencyAccountCheckList = new CurrencyAccountCheckList();
                    Tools.ForEachOrNull(response.Contracts, contract =>
                    {
                        Contract c = Contracts.GetContract(contract.ID, baseContract.Type == ContractType.Pit);
                        if (c == null) AddContract(contract);
                        else
                        {
                            // if a contract has changed AND it is a contract we already have AND it has been updated 
                            if (!c.Update(contract)) return;
                            _client.FireOnContractChanged(c);
                            foreach (var account in Accounts)
                            {
                                Position avg = account.AvgPositions[c];
                                PositionList det = account.DetailedPositions[c];
                                // Equivalent to NeedToRecalcPL || det != null || avg != null: a
                                // flag already set stays set, and any position in the contract
                                // sets it.
                                account.NeedToRecalcPL = !(!account.NeedToRecalcPL && 
                                    det == null) || avg != null;
                                if (det != null)
                                    foreach (Position pos in det)
                                    {
                                        pos.PreCalculateAverage(true);
                                        _client.FireOnDetailedPositionChanged(account, pos);
                                    }
                                if (avg != null)
                                {
                                    avg.PreCalculateAverage(true);
                                    _client.FireOnAvgPositionChanged(account, avg);
                                }
                                if (avg != null || det != null)
                                {
                                    _client.FireOnPositionSummaryChanged(account, c.Currency);
                                    _client.FireOnBalanceChanged(account, c.Currency);
                                }
                            }
                        }
                    });
                    _client.FireOnContractsChanged(baseContract);
                    FireOnPositionSummaryChanged(currencyAccountCheckList, deferredEvents);
                }
            }
            if (response.SymbolLookup != null)
                SymbolLookupProcessor.ProcessResponse(response.SymbolLookup);
            if (response.Info != null)
                ProcessContractInfo(response.Info);
            if (response.CreateContract != null)
                ProcessCreatedContract(response.CreateContract);
        }


        /// <summary>
        /// Each contract margin is applied to both the non-pit and the pit contract with that ID;
        /// positions in every account are then recalculated.
        /// </summary>
        private void ProcessContractMargin(List<ContractMargin> margins, DeferredEvents deferredEvents)
        {
            Tools.ForEachOrNull(margins, margin =>
            {
                SetMargin(margin, false);
                SetMargin(margin, true);
            });
            AfterMarginChanged(new List<Account>(Accounts), deferredEvents);
        }

        /// <summary>
        /// Base-contract margins apply to every account, so all are recalculated.
        /// </summary>
        private void ProcessMargin(List<Margin> marginResponse, DeferredEvents deferredEvents)
        {
            Tools.ForEachOrNull(marginResponse, SetMargin);
            AfterMarginChanged(new List<Account>(Accounts), deferredEvents);
        }

        /// <summary>
        /// Averages are recalculated immediately; the events are queued, raising an
        /// average-position event for each position and a summary event for each currency the
        /// account holds a balance in.
        /// </summary>
        private void AfterMarginChanged(IList<Account> accounts, DeferredEvents deferredEvents)
        {
            foreach (var account in accounts)
                foreach (var avg in account.AvgPositions)
                {
                    if (avg == null) continue;
                    account.NeedToRecalcPL = true;
                    avg.PreCalculateAverage(false);
                }

            deferredEvents.CallEvent(() =>
            {
                foreach (var account in accounts)
                {
                    foreach (Position avg in account.AvgPositions)
                    {
                        if (avg != null)
                            _client.FireOnAvgPositionChanged(account, avg);
                    }
                    foreach (Balance balance in account.Balances)
                    {
                        _client.FireOnPositionSummaryChanged(account, balance.Currency);
                    }
                }
            });
        }

        /// <summary>
        /// The margin is stored on the base contract with this ID and on the one keyed by the
        /// negated ID; when both exist, they share the same Margin object.
        /// </summary>
        private void SetMargin(Margin margin)
        {
            var bc = BaseContracts[margin.BaseContractID];
            if (bc != null)
                bc.Margin = margin;
            bc = BaseContracts[-margin.BaseContractID];
            if (bc != null)
                bc.Margin = margin;
        }

        private void SetMargin(ContractMargin margin, bool pit)
        {
            var contract = Contracts[new Contract.ContractKey(margin.ContractID, pit)];
            if (contract != null)
            {
                contract.InitialMargin = margin.Initial;
                contract.MaintenanceMargin = margin.Maintenance;
            }
        }

        private void ProcessAllocationBlock(TORLAFEN.Data.AllocationBlock ab)
        {
            AssignAllocationBlock(ab);
        }

        /// <summary>
        /// A root order and a non-null map are required. When the number of resolved items differs
        /// from the map size, the difference is logged as accounts not found: a map of 5 with 3
        /// resolved logs 2.
        /// </summary>
        private void AssignAllocationBlock(TORLAFEN.Data.AllocationBlock allocationBlock)
        {
            var rootOrder = Orders[allocationBlock.OrderID];
            if (rootOrder == null)
            {
                WriteLog("Order {0} for allocation block {1} not found", allocationBlock.OrderID, allocationBlock.Name);
                return;
            }

            if (allocationBlock.AllocationMap == null)
            {
                WriteLog("Order {0} allocation block {1} - map is empty", allocationBlock.OrderID, allocationBlock.Name);
                return;
            }

            rootOrder.AllocationBlock = new TORLAFEN.API.AllocationBlock(allocationBlock, _client);
            if (rootOrder.AllocationBlock.Items.Count != allocationBlock.AllocationMap.Count)
            {
                WriteLog("{0} account(s) of allocation block (ord: {1}) is not found",
                         allocationBlock.AllocationMap.Count - rootOrder.AllocationBlock.Items.Count,
                         allocationBlock.OrderID);
            }
            AssignABOrderLinks(allocationBlock, rootOrder);
        }

        /// <summary>
        /// Child orders become read-only and point to the root; ContainsKey keeps a child from
        /// being listed twice under the same root.
        /// </summary>
        private void AssignABOrderLinks(TORLAFEN.Data.AllocationBlock allocationBlock, Order rootOrder)
        {
            foreach (AllocationPair allocationPair in allocationBlock.AllocationMap)
            {
                var order = Orders[allocationPair.ChildOrderID];
                if (order == null)
                {
                    WriteLog("Child Order {0} for allocation block {1} (ord: {2}) not found", allocationPair.ChildOrderID, allocationBlock.Name, allocationBlock.OrderID);
                    continue;
                }
                order.ReadOnly = true;
                if (!rootOrder.ABChildren.ContainsKey(order.ID))
                    rootOrder.ABChildren.Add(order);
                order.ABParent = rootOrder;
            }
        }


        /// <summary>
        /// Applies a login response. A full login discards and rebuilds the whole model in
        /// dependency order. A light login, a restored session, only adds contracts. Both then mark
        /// the core fully connected and replay responses held during the load. Any exception aborts
        /// the login and disconnects.
        /// </summary>
        internal void LoadClient(APIData initdata)
        {
            WriteLog("Loading");
            var loadStart = DateTime.Now;

            try
            {
                // Restraints are registered before anything can subscribe through Subscribe.
                _priceRestraints.Register(initdata.PriceRestraints);
                // Held responses are snapshotted and the queue cleared; anything arriving during
                // the load still queues because CompleteConnected is false.
                var pending = new List<ClientResponse>(_heldClientResponses);
                _heldClientResponses.Clear();

                bool light = initdata.RestoredSessionID != null;
                // The order login counts as light only if the client has not already been told it
                // disconnected.
                _subsSync.OnOrderLogin(light && !_onDisconnectedFired);

                if (!light)
                {
                    // A full login after a reconnect means the old session's data is lost, so the
                    // client is told now; when LightReconnectFailed, VerifyConnection already told
                    // it.
                    if (_waitingAutoReconnect && !LightReconnectFailed)
                        FireOnDisconnect();

                    ExpirationPasswordDate = initdata.ExpirationPasswordDate;

                    OpenPositions.Clear();
                    _priceEvents.Clear();
                    StopContinuousSubscriptionsTasks();
                    _continuousSubscriptionMachine.Reset();
                    Subscriptions.Clear();

                    // Build order follows lookups: currencies and clearing houses before accounts,
                    // categories before traders, groups before base contracts, base contracts
                    // before contracts, contracts and accounts before orders, and orders before
                    // commands, versions, states and fills.
                    Exchanges.Clear();
                    Tools.ForEachOrNull(initdata.Exchanges, exchange => Exchanges.Add(new Exchange(exchange)));

                    Currencies.Clear();
                    Tools.ForEachOrNull(initdata.Currencies, currency => Currencies.Add(new Currency(currency)));
                    // Rates and interest rates are loaded without events, so the null
                    // deferredEvents is never used.
                    Tools.ForEachOrNull(initdata.CurrencyRates, rate => ProcessCurrencyRate(rate, false, true, null));

                    InterestRates.Clear();
                    Tools.ForEachOrNull(initdata.InterestRates, rate => ProcessInterestRate(rate, false, null));

                    ClearingHouses.Clear();
                    Tools.ForEachOrNull(initdata.ClearingHouses, ch => ClearingHouses.Add(new ClearingHouse(ch)));

                    Accounts.Clear();
                    WashAccounts.Clear();
                    Tools.ForEachOrNull(initdata.Accounts, AddAccount);
                    // Linking runs after every account exists, so parents can be found.
                    LinkAccounts(initdata.Accounts.NotNull());

                    Categories.Clear();
                    Tools.ForEachOrNull(initdata.UserCategories, cat => Categories.Add(new TraderCategory(cat)));

                    Traders.Clear();
                    ProcessTraders(initdata.Traders, false);
                    ProcessPitGroups(initdata.PitGroups, false);
                    ProcessRoutes(initdata.Routes, false);

                    ContractGroups.Clear();
                    Tools.ForEachOrNull(initdata.ContractGroups, cg => ContractGroups.Add(new ContractGroup(cg.ID, cg.Name)));

                    // Contract responses held during login are merged into the init data before
                    // contracts are rebuilt, so they are not lost when the lists are cleared.
                    ProcessPendingContracts(initdata, pending);

                    BaseContracts.Clear();
                    Contracts.Clear();
                    TASBaseContractSymbols.Clear();
                    ProcessInitContracts(initdata);

                    Tools.ForEachOrNull(initdata.Commissions, comm =>
                    {
                        var baseContract = BaseContracts[comm.BaseContractID];
                        if (baseContract != null)
                            baseContract.Commissions.Add(new Commission(comm.Commissions, comm.Type));
                        else
                            WriteLog("BaseContract {0} not found for commission {1}", comm.BaseContractID, comm.Commissions);
                    });

                    Orders.Clear();
                    if (initdata.Orders != null)
                        Orders.Capacity = initdata.Orders.Count;
                    // Orders whose contract or account cannot be resolved are logged and skipped;
                    // later lookups by their IDs return null.
                    Tools.ForEachOrNull(initdata.Orders, orderdata => AddOrder(orderdata));
                    UpdateOrdersLinks(initdata.OrderLinks, initdata.OCOOrderLinks);
                    // Parent links are set in a second pass, after every order exists, so a child
                    // listed before its parent still finds it.
                    if (initdata.Orders != null)
                        Tools.ForEachOrNull(initdata.Orders.Select(o => o.RefOrderID > 0, o => o),
                            o => UpdateParentOrder(Orders[o.ID], o.RefOrderID));
                    Tools.ForEachOrNull(initdata.Commands, command =>
                    {
                        var commandOrder = Orders[command.OrderID];
                        if (commandOrder != null)
                            commandOrder.Commands.Update(new Command(command, commandOrder));
                    });

                    // A version is linked to the command with the same ID; versions without that
                    // command are logged and skipped.
                    foreach (var version in initdata.Versions.NotNull())
                    {
                        var order = Orders[version.OrderID];
                        if (order == null)
                            continue;
                        var command = order.Commands[version.ID];
                        if (command == null)
                        {
                            WriteLog("Order {0} Version {1} - command not found", order.ID, version.ID);
                            continue;
                        }
                        order.Versions.Update(command.Version = new Version(order, version, command));
                    }

                    Tools.ForEachOrNull(initdata.States, state => AddOrderState(state, false));

                    ServerStrategyManager.LoadData(initdata);

                    // Margins go in before positions, so average positions are computed with them;
                    // previous-day positions with zero net are ignored.
                    Tools.ForEachOrNull(initdata.Margins, SetMargin);
                    Tools.ForEachOrNull(initdata.Positions, pos => StorePosition(pos, false));
                    Tools.ForEachOrNull(initdata.CashHistory, cash => UpdateBalance(cash, false));
                    Tools.ForEachOrNull(initdata.PortfolioMargins, margin => UpdatePortfolioMargin(margin, false));
                    Tools.ForEachOrNull(initdata.PrevPositions, pos => { if (pos.NetPosition != 0) StorePrevPosition(pos); });
                    Tools.ForEachOrNull(initdata.CompoundPositionGroups, g => StoreCompoundPositionGroup(g, true));

                    // Fills are created and attached to orders first; only active ones build
                    // positions. Fill extended data then follows without events.
                    var fillsWithoutExtData =
                        new List<Fill>(initdata.Fills.NotNull().Convert(CreateOrderFill).Filter(
                            fill => fill != null && fill.Active));
                    FillPositions(fillsWithoutExtData);
                    Tools.ForEachOrNull(initdata.AllocBlocks, AssignAllocationBlock);
                    Tools.ForEachOrNull(initdata.OrderExtData, ProcessOrderExtendedData);
                    Tools.ForEachOrNull(initdata.FillExtData, fed => ProcessFillExtendedData(fed, false, null));
                    Tools.ForEachOrNull(initdata.PostAllocationInstructions, StorePostAllocation);

                    // ProcessRelations clears Users and refills it, so traders are added
                    // afterwards, and only where no user with that ID exists yet.
                    ProcessRelations(initdata.Relations, false);
                    AddUserTraders(initdata.Traders);

                    Channels.Clear();
                    Tools.ForEachOrNull(initdata.ReadChannels, ch => Channels.Add(new Channel(ch)));
                    Tools.ForEachOrNull(initdata.WriteChannels, ch => Channels.Update(new Channel(ch)));
                    Props.Clear();
                    Tools.ForEachOrNull(initdata.UserProperties, prop => Props.Add(prop.Name, prop.Value));
                    News.Clear();
                    foreach (var nm in initdata.NewsMessages.NotNull())
                        News.Add(new NewsMessage(nm, Channels[nm.ChannelID]));
                    News.Sort();
                    Chat.Clear();
                    foreach (var cm in initdata.ChatMessages.NotNull())
                        Chat.Add(new ChatMessage(Users.ContainsKey(cm.FromUserID) ? Users[cm.FromUserID] : Users[cm.ToUserID], cm));
                    Chat.Sort();

                    // Risk limits are loaded in their own event scope with raiseevent false, which
                    // replaces RiskLimits instead of merging.
                    using (var defferdEvents = DeferredEventsPool.Instance.Get(this, null))
                    {
                        if (initdata.RiskLimits != null)
                            ProcessRisks(initdata.RiskLimits, false, defferdEvents);
                    }

                    FillAllocationBlockDescriptions(initdata.AllocationBlocks);
                    FillContinuousContractRules(initdata.UserContinuousContractRules);

                    _client.DataFeedEntitlements.Clear();
                    Tools.ForEachOrNull(initdata.DataFeedEntitlements, AddDataFeedEntitlement);

                    SymbolLookupProcessor.Clear();
                }
                else
                {
                    // A light login keeps existing data and only adds held and newly sent
                    // contracts.
                    ProcessPendingContracts(initdata, pending);
                    ProcessInitContracts(initdata);
                }

                ProcessLoggedUserClients(initdata.LoggedUserClients);

                // Set before replaying held responses, so they are applied rather than queued
                // again.
                CompleteConnected = true;

                DateTime afterLogin = DateTime.Now;
                double loginDuration = (afterLogin - loadStart).TotalMilliseconds;

                // The login-complete event is raised for a full login, or for a light one after
                // the client was told it disconnected; a quiet light reconnect raises nothing.
                if (!light || _onDisconnectedFired)
                {
                    _onDisconnectedFired = false;
                    _client.FireOnLoginComplete();

                    if (IsGreekCalculationEnabled)
                        _greekCalculator.Start();
                }
                _reconnectAttempt = 0;
                DateTime afterLoginComplete = DateTime.Now;
                double loginCompleteDuration = (afterLoginComplete - afterLogin).TotalMilliseconds;
                WriteLog("Loaded, API: {0}ms, Client: {1}ms", loginDuration, loginCompleteDuration);
                // Replays held responses in arrival order through the normal dispatcher.
                foreach (var clientResponse in pending)
                    DispatchClientResponse(clientResponse);
            }
            catch (Exception ex)
            {
                // Any failure while loading reports the error to the server and the client, closes
                // the session and raises login failed with InputError.
                SendSysMessage(ex, "Fatal error on login: {0}", ex);
                Closed = true;
                CompleteConnected = false;
                Disconnect();
                _client.FireOnError(ex);
                _client.FireOnLoginFailed(FailReason.InputError);
            }
        }

        /// <summary>
        /// A parent ID of zero or less, or an unknown parent, leaves the child unlinked.
        /// </summary>
        private void UpdateParentOrder(Order childOrder, int parentOrderID)
        {
            if (parentOrderID <= 0)
                return;
            var parent = Orders[parentOrderID];
            if (parent == null)
                return;
            childOrder.ParentOrder = parent;
            parent.SubOrders.Add(childOrder);
        }

        private void AddDataFeedEntitlement(TORLAFEN.Data.DataFeedEntitlement dataFeedEntitlement)
        {
            _client.DataFeedEntitlements.Add(new TORLAFEN.API.DataFeedEntitlement(_client, dataFeedEntitlement));
        }

        /// <summary>
        /// AddContract needs a contract's parent and legs to exist already, so the order of
        /// initdata.Contracts matters; ProcessPendingContracts relies on this.
        /// </summary>
        private void ProcessInitContracts(APIData initdata)
        {
            Tools.ForEachOrNull(initdata.BaseContracts, tbc => AddBaseContract(tbc));
            if (initdata.Contracts != null)
                Contracts.Capacity = initdata.Contracts.Count;
            Tools.ForEachOrNull(initdata.Contracts, contract => AddContract(contract));
        }

        [Conditional("DEBUG")]
        private void TestPendingFutures(APIData initdata, List<ClientResponse> pending)
        {
            if (initdata.Contracts == null) 
                return;
            var test = initdata.Contracts.Extract(
                c => c.BaseContractID == 87 /*ES*/);
            pending.AddRange(
                test.Convert(
                    x =>
                    new ClientResponse
                    {
                        Contracts = new ContractResponse {Contracts = new List<TORLAFEN.Data.Contract> {x}, BaseContractID = x.BaseContractID}
                    }));
        }

        /// <summary>
        /// Merges held contract responses into the init data. Each base contract is added once by
        /// ID; when the response sends only its ID, the base is looked up in the init data. Each
        /// new contract is inserted before the first contract that names it as parent or leg.
        /// Example: [A, C with parent B] plus pending B gives [A, B, C]. Duplicates are logged.
        /// </summary>
        private void ProcessPendingContracts(APIData initdata, List<ClientResponse> pending)
        {
            var contractRequests = pending.Extract(
                x => x.Contracts != null && x.Contracts.Contracts != null && (x.Contracts.BaseContract != null || x.Contracts.BaseContractID != 0));
            if (contractRequests.Count > 0)
            {
                if (initdata.BaseContracts == null)
                    initdata.BaseContracts = new List<TORLAFEN.Data.BaseContract>();
                if (initdata.Contracts == null)
                    initdata.Contracts = new List<TORLAFEN.Data.Contract>();
                foreach (var request in contractRequests)
                {
                    var response = request.Contracts;
                    var bc = response.BaseContract;
                    if (bc != null)
                    {
                        if (initdata.BaseContracts.Find(x => x.ID == bc.ID) == null)
                            initdata.BaseContracts.Add(bc);
                    }
                    else
                    {
                        bc = initdata.BaseContracts.Find(x => x.ID == response.BaseContractID);
                    }
                    if (response.Contracts != null && bc != null)
                    {
                        foreach (var contract in response.Contracts)
                        {
                            if (initdata.Contracts.Find(x => x.ID == contract.ID) == null)
                            {
                                //try to insert pending contract before its parent.
                                //if it fails to find a contract then the pending contract will be added last. It will work wrong, but without a crash.
                                int pos = initdata.Contracts.FindIndex(
                                    x =>
                                        x.ParentID == contract.ID ||
                                            x.Compound != null && x.Compound.Legs != null && 
                                            x.Compound.Legs.Find(
                                                l => l.ContractID == contract.ID) != null);
                                if (pos > -1)                                
                                    initdata.Contracts.Insert(pos, contract);
                                else 
                                    initdata.Contracts.Add(contract);
                            }
                            else
                               _client.LogCore("Double contract: {0}: {1}", contract.ID, bc.Symbol);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A null list clears the sessions and leaves the list empty.
        /// </summary>
        private void FillLoggedUserSessions(List<LoggedUserSession> initdata)
        {
            LoggedUserClients.Clear();
            foreach (var userSession in initdata ?? new List<LoggedUserSession>())
                LoggedUserClients.Add(new LoggedUserClient(userSession));
        }

        private void ProcessLoggedUserClients(List<LoggedUserSession> list)
        {
            FillLoggedUserSessions(list);
            _client.FireOnLoggedUserClientsChanged();
        }


        /// <summary>
        /// Live update of a known group applies the change; a group that becomes Broken is removed,
        /// and the change event fires either way. Otherwise a new group is built, and if any leg's
        /// contract is unknown, each such leg is logged and the group is not added.
        /// </summary>
        private void StoreCompoundPositionGroup(TORLAFEN.Data.CompoundPositionGroup dataGroup, bool initialLoading)
        {
            var account = Accounts[dataGroup.AccountID];
            if (account == null)
            {
                SendSysMessage(null, "Account {0} not found for compound group {1}", dataGroup.AccountID, dataGroup.ID);
                return;
            }
            CompoundPositionGroup apiGroup;
            if (!initialLoading)
            {
                apiGroup = account.CompoundPositionGroups[dataGroup.ID];
                if (apiGroup != null)
                {
                    using (Data.Log.ThreadContext.Stacks[LoggingProperties.LogSourceClientPropertyName].Push(_client))
                        apiGroup.Update(dataGroup);
                    if (apiGroup.Broken)
                        account.CompoundPositionGroups.Remove(dataGroup.ID);
                    _client.FireOnCompoundPositionGroupChanged(apiGroup, null);
                    return;
                }
            }

            apiGroup = new CompoundPositionGroup(account, Contracts, dataGroup);
            bool accepted = false;
            foreach (var item in apiGroup.Positions.Filter(x => x.Contract == null))
            {
                accepted = true;
                SendSysMessage(null, "Unknown contract in compound position group {0}, leg no {1}", dataGroup.ID, item.LegNo);
            }

            if (!accepted)
            {
                account.CompoundPositionGroups.Add(apiGroup);
                if (!initialLoading)
                    _client.FireOnCompoundPositionGroupChanged(apiGroup, null);
            }
        }


        /// <summary>
        /// Adds a user for each trader whose ID is not already a known user.
        /// </summary>
        private void AddUserTraders(List<TORLAFEN.Data.Trader> traders)
        {
            foreach (var trader in traders.NotNull())
            {
                if (Users.ContainsKey(trader.ID)) continue;
                Users.Add(new User(trader));
            }
        }


        /// <summary>
        /// Builds a contract only when its dependencies exist: parent (if ParentID is non-zero),
        /// every compound leg, and the base contract; an option base also needs a parent. Otherwise
        /// it logs and returns null. The new contract is registered in Contracts, its base contract
        /// and its parent's option list.
        /// </summary>
        private Contract AddContract(TORLAFEN.Data.Contract contract)
        {
            var pc = Contracts.GetContract(contract.ParentID);
            if (pc == null && contract.ParentID != 0)
            {
                WriteLog("Unknown parent {0} for option {1}", contract.ParentID, contract.ID);
                return null;
            }
            var legInfo = new List<Leg>();
            if (contract.Compound != null && contract.Compound.Legs != null)
            {
                foreach (var leg in contract.Compound.Legs)
                {
                    var contr = Contracts.GetContract(leg.ContractID);
                    if (contr == null)
                    {
                        WriteLog("Unknown leg {0} for compound {1}", leg.ContractID, contract.ID);
                        return null;
                    }
                    legInfo.Add(new Leg(contr, leg.Quantity, leg.Weight));
                }
            }
            var bc = BaseContracts[contract.BaseContractID];
            if (bc == null)
            {
                WriteLog("BaseContract {0} not found for {1}", contract.BaseContractID, contract.ID);
                return null;
            }
            if (bc.ContractKind == ContractKind.Option && contract.ParentID == 0)
            {
                WriteLog("Undefined parent for equity option {0}", contract.ID);
                return null;
            }
            var ac = _createContract.Create(this, contract, pc, legInfo, bc);
            Contracts.Add(ac);
            bc.Add(ac);
            if (pc != null) pc.Options.Add(ac);

            // Some contracts (ex., .F.US.JPY) are delivered without subscription, 
            // because at the last initialization stage some of the subscriptions are already initialized.
            // So let's to process the contract again in this case.
            _continuousSubscriptionMachine.ProcessContract(ac);
            return ac;
        }

        /// <summary>
        /// Wash accounts go to their own list. An unknown base currency falls back to
        /// Currency.Default.
        /// </summary>
        private void AddAccount(TORLAFEN.Data.Account account)
        {
            var a = new Account(account, null, ClearingHouses[account.ClearingID], Currencies[account.BaseCurrencyID] ?? Currency.Default);
            if (account.Type == AccountType.Wash) WashAccounts.Add(a); else Accounts.Add(a);
        }


        /// <summary>
        /// Base contracts without a symbol or with an unknown contract group are logged and
        /// rejected with null. A TASPair property is recorded once.
        /// </summary>
        private BaseContract AddBaseContract(TORLAFEN.Data.BaseContract dataBaseContract)
        {
            if (string.IsNullOrEmpty(dataBaseContract.Symbol))
            {
                WriteLog("Symbol is null for {0} {1}", dataBaseContract.ID, dataBaseContract.Type);
                return null;
            }
            var cg = ContractGroups[dataBaseContract.GroupID];
            if (cg == null)
            {
                WriteLog("ContractGroup {0} not found for {1}", dataBaseContract.GroupID, dataBaseContract.Symbol);
                return null;
            }
            var bc = new BaseContract(dataBaseContract, cg, Currencies[dataBaseContract.CurrencyID], Exchanges[dataBaseContract.ExchangeID]);
            var taspair = bc.Properties["TASPair"];
            if (!string.IsNullOrEmpty(taspair) && !TASBaseContractSymbols.Contains(taspair)) TASBaseContractSymbols.Add(taspair);
            bc.SetContinuousContractRule(dataBaseContract.ContinuousContractRule);
            cg.BaseContracts.Add(bc);
            BaseContracts.Add(bc);
            return bc;
        }


        /// <summary>
        /// Runs at most once per EventsTimeOut. The coalesced price changes are taken out in one go
        /// and processed in a single deferred-event scope, so summary events are raised once per
        /// currency and account rather than once per quote.
        /// </summary>
        private void CheckEvents()
        {
            if (_nextEvents >= DateTime.Now)
                return;
            if (_priceEvents.Count > 0)
            {
                var events = _priceEvents.ClearDictionary();
                using (var deferredEvents = DeferredEventsPool.Instance.Get(this, null))
                {
                    CurrencyAccountCheckList currencyAccountChecklist = new CurrencyAccountCheckList();
                    foreach (var pair in events)
                    {
                        var contract = pair.Key;
                        var prices = pair.Value;
                        ProcessPrice(contract, prices.NewPrice, prices.OldPrice, currencyAccountChecklist, deferredEvents);
                    }
                    FireOnPositionSummaryChanged(currencyAccountChecklist, deferredEvents);
                }
            }
            _nextEvents = DateTime.Now.AddMilliseconds(EventsTimeOut);
        }

        /// <summary>
        /// Queues one summary event per currency and account pair collected during price
        /// processing.
        /// </summary>
        private void FireOnPositionSummaryChanged(CurrencyAccountCheckList curs, DeferredEvents deferredEvents)
        {
            deferredEvents.CallEvent(() =>
            {
                foreach (var cur in curs.Keys)
                    foreach (var acc in curs[cur].Keys)
                    {
                        _client.FireOnPositionSummaryChanged(acc, cur);
                    }
            });
        }



        /// <summary>
        /// Coalesces price changes: the first change keeps its old price and later ones only
        /// replace the new price. Example: 10→11 then 11→12 in one window leaves (old 10, new 12),
        /// so CheckEvents sees one move from 10 to 12.
        /// </summary>
        private void AddPriceEvent(Contract contract, Price newprice, Price oldprice)
        {
            PricePair value;
            if (_priceEvents.TryGetValue(contract, out value))
                value.NewPrice = newprice;
            else
                _priceEvents.Add(contract, new PricePair(newprice, oldprice));
        }

        /// <summary>
        /// Replaces the whole user list with the relation list; the change event is raised only for
        /// live updates.
        /// </summary>
        private void ProcessRelations(List<UserStatus> relations, bool callevent)
        {
            Users.Clear();
            foreach (var relation in relations.NotNull())
                Users.Add(new User(relation));
            if (callevent)
                _client.FireOnRelationsChanged();
        }


        /// <summary>
        /// Adds unknown traders or updates known ones, then adds or updates each trader's accounts
        /// and links them. Pending links are retried first, since the accounts just added may be
        /// their parents. For live updates, every order's trader is resolved again and the change
        /// event is raised.
        /// </summary>
        private void ProcessTraders(List<TORLAFEN.Data.Trader> traders, bool update)
        {
            foreach (var dataTrader in traders.NotNull())
            {
                Trader apiTrader;
                if (Traders[dataTrader.ID] == null)
                {
                    try
                    {
                        Traders.Add(apiTrader = new Trader(dataTrader, Categories[dataTrader.CategoryID]));

                    }
                    catch (ArgumentNullException ex)
                    {
                        // Rethrows with the trader's name and ID in the message; the original
                        // exception is kept as the inner one.
                        throw new ArgumentNullException($"Trader: {dataTrader.Name ?? "null"}, Trader ID: {dataTrader.ID}", ex);
                    }

                }
                else
                {
                    apiTrader = Traders[dataTrader.ID];
                    apiTrader.Update(dataTrader.Name, Categories[dataTrader.CategoryID]);
                    Traders.Update(apiTrader);
                }
                foreach (var dataAccount in dataTrader.Accounts.NotNull())
                {
                    if (Accounts.ContainsKey(dataAccount.ID))
                    {
                        var acc = Accounts[dataAccount.ID];

                        acc.Update(dataAccount, apiTrader, ClearingHouses[dataAccount.ClearingID]);
                        Accounts.Update(acc);
                        apiTrader.Accounts.Update(acc);
                        acc.Root = null; // acc.ParentAccount will be updated in LinkAccounts
                    }
                    else
                    {
                        try
                        {
                            var acc = new Account(dataAccount, apiTrader, ClearingHouses[dataAccount.ClearingID], Currencies[dataAccount.BaseCurrencyID] ?? Currency.Default);
                            Accounts.Add(acc);
                            apiTrader.Accounts.Add(acc);
                        }
                        catch (ArgumentNullException ex)
                        {
                            throw new ArgumentNullException($"Trader: {dataTrader.Name}, Trader ID: {dataTrader.ID}, Account: {dataAccount.Spec ?? "null"}, Account ID: {dataAccount.ID}", ex);
                        }
                    }
                }
                LinkAccounts(_PendingLinkAccounts);
                LinkAccounts(dataTrader.Accounts.NotNull());
            }
            if (update)
            {
                foreach (var order in Orders)
                    order.Trader = Traders[order.UserID];
                _client.FireOnTradersChanged();
            }
        }

        /// <summary>
        /// Accounts without a parent sort first, because false sorts before true, so top-level
        /// accounts are settled before their children. A child whose parent is unknown waits in
        /// _PendingLinkAccounts. A child is attached only when its parent's Root is null, and it
        /// leaves the pending list once attached.
        /// </summary>
        private void LinkAccounts(IEnumerable<TORLAFEN.Data.Account> accounts)
        {
            var sortedLinks = new List<TORLAFEN.Data.Account>(accounts);
            sortedLinks.Sort((x, y) => (x.ParentAccount != null).CompareTo(y.ParentAccount != null));
            foreach (var acc in sortedLinks)
            {
                var a = Accounts[acc.ID];
                if (a != null)
                {
                    if (acc.ParentAccount != null)
                    {
                        var parent = Accounts[acc.ParentAccount];
                        bool pending = _PendingLinkAccounts.Contains(acc);
                        if (parent == null)
                        {
                            if (!pending)
                                _PendingLinkAccounts.Add(acc);
                            continue;
                        }
                        if (parent.Root == null)
                        {
                            if (pending)
                                _PendingLinkAccounts.Remove(acc);
                            parent.AddSubaccount(a);
                        }
                    }
                    else
                    {
                        a.Root = null;
                    }
                }
            }
        }


        /// <summary>
        /// Pit groups with a null name are logged and skipped. Group 0, when present, is replaced
        /// by one named "None". Live updates re-resolve each order's group.
        /// </summary>
        private void ProcessPitGroups(List<TORLAFEN.Data.PitGroup> pitGroups, bool update)
        {
            PitGroups.Clear();
            foreach (var dataPitGroup in pitGroups.NotNull())
            {
                if (dataPitGroup.Name == null)
                    Data.Log.WriteLine(Data.Severity.Warning, $"PitGroup with null Name: {dataPitGroup}");
                else
                    PitGroups.Add(new PitGroup(dataPitGroup));
            }
            if (PitGroups.ContainsKey(0))
                PitGroups.Update(0, new PitGroup(0, "None")); // client's name for default pit group
            if (update)
            {
                foreach (var order in Orders)
                    order.Group = PitGroups[order.PitGroupID];
                _client.FireOnPitGroupsChanged();
            }
        }

        /// <summary>
        /// The default route is always present. Orders on the default route keep their Route during
        /// live updates; the others are re-resolved.
        /// </summary>
        private void ProcessRoutes(List<TORLAFEN.Data.Route> routes, bool update)
        {
            Routes.Clear();
            foreach (var dataRoute in routes.NotNull())
                Routes.Add(new TORLAFEN.API.Route(dataRoute));
            if (!Routes.ContainsKey(TORLAFEN.API.Route.Default.ID))
                Routes.Add(TORLAFEN.API.Route.Default);
            if (update)
            {
                foreach (var order in Orders)
                {
                    if (order.RouteID == TORLAFEN.API.Route.Default.ID) continue;
                    order.Route = Routes[order.RouteID];
                }
            }
        }

        /// <summary>
        /// A short order's side is recorded as BuyToCover for a buy and SellShort for anything
        /// else. The contract is looked up with the order's pit flag, then the other one; the
        /// account in regular accounts, then wash accounts. Orders that resolve neither are logged
        /// and dropped with null.
        /// </summary>
        private Order AddOrder(TORLAFEN.Data.Order orderdata)
        {
            var order = new Order(orderdata.ID);
            order.Side = orderdata.Short ? (orderdata.Side == OrderSide.Buy ? OrderSide.BuyToCover : OrderSide.SellShort) : orderdata.Side;
            order.Timestamp = orderdata.Timestamp;
            order.Contract = Contracts.GetContract(orderdata.ContractID, orderdata.Pit) ?? Contracts.GetContract(orderdata.ContractID, !orderdata.Pit);
            if (order.Contract == null)
            {
                WriteLog("Order {0} contract {1} not found", order.ID, orderdata.ContractID);
                return null;
            }
            order.AccountID = orderdata.AccountID;
            order.Account = Accounts[order.AccountID] ?? WashAccounts[order.AccountID];
            if (order.Account == null)
            {
                WriteLog("Order {0} account {1} not found", order.ID, orderdata.AccountID);
                return null;
            }
            order.Comments = orderdata.Comments ?? string.Empty;
            order.UserID = orderdata.UserID;
            order.Trader = Traders[order.UserID];
            order.PitGroupID = orderdata.PitGroupID;
            order.Group = PitGroups[order.PitGroupID];
            order.RouteID = orderdata.RouteID;
            if (order.RouteID != TORLAFEN.API.Route.Default.ID)
                order.Route = Routes[order.RouteID];

            if (orderdata.DealQuote != null)
                order.DealQuote = new DealQuote(null, orderdata.DealQuote);

            Orders.Add(order);
            if (order.Trader != null)
                order.Trader.Orders.Add(order);
            return order;
        }

        /// <summary>
        /// States are identified by ID; a state already on the order is ignored, so a repeated
        /// message does not raise a second event.
        /// </summary>
        private void AddOrderState(TORLAFEN.Data.State datastate, bool callevent)
        {
            var order = Orders[datastate.OrderID];
            if (order == null)
            {
                WriteLog("Order {0} for state {1} not found", datastate.OrderID, datastate.ID);
                return;
            }
            if (order.States[datastate.ID] != null) return;
            AddOrderState(order, new State(datastate, order), callevent);
        }

        /// <summary>
        /// The previous state is read before the new one is added, so the event reports the
        /// transition; without an event it is not needed.
        /// </summary>
        internal void AddOrderState(Order order, State newState, bool callevent)
        {
            OrderState lastState = callevent ? order.CurrentState : OrderState.None;
            order.States.Add(newState);

            if (callevent)
                _client.FireOnOrderStateChanged(order, lastState);
        }

        /// <summary>
        /// The fill's own contract is used when it is set and known in either pit variant,
        /// otherwise the order's. An unknown commission currency falls back to the account's base
        /// currency. Returns null when the order's fill list rejects the fill.
        /// </summary>
        private Fill CreateOrderFill(TORLAFEN.Data.Fill datafill)
        {
            var order = Orders[datafill.OrderID];
            if (order == null)
            {
                WriteLog("Order {0} for fill {1} not found", datafill.OrderID, datafill.ID);
                return null;
            }

            Contract contract = null;
            if (datafill.ContractID != 0)
            {
                contract = Contracts.GetContract(datafill.ContractID, order.Contract.Pit) ?? Contracts.GetContract(datafill.ContractID, !order.Contract.Pit);
            }

            if (contract == null)
            {
                contract = order.Contract;
            }

            Fill fill = new Fill(order, datafill, contract, Currencies[datafill.CommissionCurrencyID] ?? order.Account.BaseCurrency);
            return !order.Fills.Add(fill) ? null : fill;
        }

        /// <summary>
        /// An active fill updates positions incrementally. An inactive fill triggers
        /// RefreshPositions, which rebuilds the account's position in that contract from its active
        /// fills. OSM root orders raise no filled event.
        /// </summary>
        private void AddOrderFill(TORLAFEN.Data.Fill datafill, bool callEvent = true, DeferredEvents deferredEvents = null)
        {
            Fill fill = CreateOrderFill(datafill);

            if (fill != null)
            {
                if (fill.Active)
                {
                    AddPositionFill(fill.Order.Account, fill.Contract, Tools.Single(fill), true, true, deferredEvents);
                }
                else
                {
                    RefreshPositions(fill.Order.Account, fill.Contract.PositionContract, deferredEvents);
                }
                if (!fill.Order.IsOsmRoot & callEvent)
                    deferredEvents.CallEvent(() => _client.FireOnOrderFilled(fill.Order, fill));
            }
        }

        /// <summary>
        /// Keyed by the position contract, so related contracts share one entry; an empty entry is
        /// created on first request.
        /// </summary>
        private SortedList<Account, Position> _GetOpenPositions(Contract contract)
        {
            contract = contract.PositionContract;
            if (!OpenPositions.ContainsKey(contract)) OpenPositions[contract] = new SortedList<Account, Position>();
            return OpenPositions[contract];
        }

        /// <summary>
        /// Keeps OpenPositions in step with the account's detailed positions: adds the account when
        /// an open position exists, removes it when not.
        /// </summary>
        private void _CheckOpenPosition(Contract c, Account a)
        {
            var opos = _GetOpenPositions(c);
            var dp = a.DetailedPositions.GetOpenPosition(c);
            if (dp != null) opos[a] = dp; else opos.Remove(a);
        }

        /// <summary>
        /// Rebuilds one account's position from scratch. Fills and detailed positions are cleared,
        /// and the previous-day position is put back. Then every active fill of the account's
        /// orders in the same position contract is sorted and replayed without events; the events
        /// are queued at the end.
        /// </summary>
        private void RefreshPositions(Account account, Contract contract, DeferredEvents deferredEvents)
        {
            var sourcePosition = account.AvgPositions[contract];
            if (sourcePosition != null)
            {
                sourcePosition.ClearFills();
                account.DetailedPositions.ClearContract(contract);
                if (sourcePosition.Prev != null)
                {
                    account.DetailedPositions.AddPrevPosition(contract, sourcePosition.Prev, sourcePosition.OpenTrades);
                }
                _CheckOpenPosition(contract, account);
            }
            var fills = new List<Fill>(Orders
                                           .Filter(order => order.Account == account && order.Contract.PositionContract == contract.PositionContract)
                                           .SelectMany(order => order.Fills.Filter(fill => fill.Active)));

            fills.Sort();

            AddPositionFill(account,
                            contract.PositionContract,
                            fills,
                            false,
                            true,
                            null
                );

            deferredEvents.CallEvent(() => _client.FireOnDetailedPositionChanged(account, null));
            Position averagePosition = account.AvgPositions[contract];
            if (averagePosition != null)
                deferredEvents.CallEvent(() =>
                    {
                        _client.FireOnAvgPositionChanged(averagePosition.Account, averagePosition);
                        _client.FireOnPositionSummaryChanged(averagePosition.Account, averagePosition.Contract.Currency);
                    }
                    );
        }

        /// <summary>
        /// Subscriptions are adjusted against the old average position before the new net position
        /// replaces it.
        /// </summary>
        private void StorePosition(TORLAFEN.Data.Position position, bool raiseevent, DeferredEvents deferredEvents = null)
        {
            Position averagePosition;
            var account = Accounts[position.AccountID];
            if (account == null)
            {
                WriteLog("Account not found, position {0}, {1}", position.AccountID, position.ContractID);
                return;
            }
            var contract = Contracts.GetContract(position.ContractID);
            if (contract == null)
            {
                WriteLog("Contract not found, position {0}, {1}", position.AccountID, position.ContractID);
                return;
            }
            var oldavgpos = account.AvgPositions[contract];
            ModifySubscriptionWithPosition(contract, position, oldavgpos);

            averagePosition = account.AvgPositions.SetNetPosition(contract, position);
            if (raiseevent && averagePosition != null)
                deferredEvents.CallEvent(() =>
                {
                    _client.FireOnAvgPositionChanged(account, averagePosition);
                    _client.FireOnPositionSummaryChanged(averagePosition.Account, averagePosition.Contract.Currency);
                }
                );
        }

        /// <summary>
        /// Adds a previous-day position to both detailed and average positions; subscriptions
        /// follow the same flat and non-flat rules as StorePosition.
        /// </summary>
        private void StorePrevPosition(TORLAFEN.Data.Position position)
        {
            var account = Accounts[position.AccountID];
            if (account == null)
            {
                WriteLog("Account not found, position {0}, {1}", position.AccountID, position.ContractID);
                return;
            }
            var contract = Contracts.GetContract(position.ContractID);
            if (contract == null)
            {
                WriteLog("Contract not found, position {0}, {1}", position.AccountID, position.ContractID);
                return;
            }
            var oldpos = account.AvgPositions[contract];
            ModifySubscriptionWithPosition(contract, position, oldpos);
            account.DetailedPositions.AddPrevPosition(contract, position);

            _CheckOpenPosition(contract, account);
            account.AvgPositions.AddPrevPosition(contract, position);
        }

        /// <summary>
        /// When a position opens (no old position, or flat to non-zero), related contracts are
        /// subscribed permanently: the USD rate, non-pit, pit and parent contracts. When one closes
        /// (non-flat to zero), they are unlocked and released. Null contracts are ignored by
        /// DoSubscription.
        /// </summary>
        private void ModifySubscriptionWithPosition(Contract contract, TORLAFEN.Data.Position newPosition, Position oldPosition)
        {
            if (oldPosition == null || oldPosition.IsFlat && !newPosition.IsZero)
            {
                DoSubscription(true, contract.UsdRateContract, true);
                DoSubscription(true, contract.ElectronicContract, true);
                DoSubscription(true, contract.PitContract, true);
                DoSubscription(true, contract.ParentContract, true);
            }
            else if (oldPosition != null && !oldPosition.IsFlat && newPosition.IsZero)
            {
                UnlockContractSubscription(contract.UsdRateContract);
                UnlockContractSubscription(contract.ElectronicContract);
                UnlockContractSubscription(contract.PitContract);
                UnlockContractSubscription(contract.ParentContract);
                DoSubscription(false, contract.UsdRateContract, false);
                DoSubscription(false, contract.ElectronicContract, false);
                DoSubscription(false, contract.PitContract, false);
                DoSubscription(false, contract.ParentContract, false);
            }
        }

        /// <summary>
        /// Hypothetic, Customer and Performance accounts subscribe to the plain FX pair for the
        /// balance currency. ACM accounts with a "*" currency subscribe to the " SP" pairs for it,
        /// and for their base currency unless that is USD. The event fires only when the account
        /// reports a change.
        /// </summary>
        private void UpdateBalance(TORLAFEN.Data.Balance cash, bool raiseevent, DeferredEvents deferredEvents = null)
        {
            var account = Accounts[cash.AccountID];
            if (account == null)
            {
                WriteLog("Account not found, balance {0}, {1}", cash.AccountID, cash.CurrencyID);
                return;
            }
            var currency = Currencies[cash.CurrencyID];
            if (currency == null)
            {
                WriteLog("Currency not found, balance {0}, {1}", cash.AccountID, cash.CurrencyID);
                return;
            }
            if (!(account.Type != AccountType.Hypothetic && account.Type != AccountType.Customer) ||
                account.Type == AccountType.Performance)
                DoCurrencySubscription(currency, false);
            else if (account.Type == AccountType.ACM
                && currency.Name.StartsWith("*"))
            {
                DoCurrencySubscription(currency, true);
                if (account.BaseCurrency.Name != "USD")
                    DoCurrencySubscription(account.BaseCurrency, true);
            }
            var b = account.UpdateBalance(currency, cash, cash.Date);
            if (raiseevent && b)
                deferredEvents.CallEvent(() => _client.FireOnBalanceChanged(account, currency));
        }


        /// <summary>
        /// An unknown account is logged and ignored; otherwise the account's portfolio margin is
        /// replaced and an event is queued for live updates.
        /// </summary>
        private void UpdatePortfolioMargin(TORLAFEN.Data.PortfolioMargin margin, bool raiseevent, DeferredEvents deferredEvents = null)
        {
            var account = Accounts[margin.AccountID];
            if (account == null)
            {
                WriteLog("Account not found, portfolio margin {0}", margin.ToString());
                return;
            }
            account.UpdatePortfolioMargin(margin);
            if (raiseevent)
                deferredEvents.CallEvent(() => _client.FireOnPortfolioMarginChanged(account));
        }

        private void RaiseMarginCalculatorResponse(TORLAFEN.Data.MarginCalculator response)
        {
            _client.FireOnMarginCalculationCompleted(new MarginCalculatorResponse(response));
        }

        /// <summary>
        /// Fills are grouped by account and contract and added without recalculation. Each
        /// account's averages are then computed once after all its fills are in, and its
        /// open-position entries synced.
        /// </summary>
        private void FillPositions(List<Fill> fills)
        {
            foreach (var x in fills.Filter(x => x.Active).GroupBy(x => x.Order.Account))
            {
                var account = x.Left;
                foreach (var y in x.Right.GroupBy(x => x.Contract))
                {
                    var contract = y.Left;
                    AddPositionFill(account, contract, y.Right, false, false);
                }
                foreach (var position in account.AvgPositions)
                {
                    _CheckOpenPosition(position.Contract, account);
                    position.PreCalculateAverage(true);
                }
            }
        }


        /// <summary>
        /// Adds fills to detailed and average positions. When detailed positions come back null,
        /// the detailed event is raised with a null position, meaning the whole account.
        /// </summary>
        private void AddPositionFill(Account account, Contract contract, IEnumerable<Fill> fills, bool callevent,
                                     bool recalculateAveragePosition, DeferredEvents deferredEvents = null)
        {
            var detailedPositions = account.DetailedPositions.AddFills(contract, fills);
            if (recalculateAveragePosition)
            {
                _CheckOpenPosition(contract, account);
            }
            var averagePosition = account.AvgPositions.AddFills(contract, fills, recalculateAveragePosition);
            if (callevent)
            {
                deferredEvents.CallEvent(() =>
                    {
                        if (detailedPositions != null)
                        {
                            foreach (Position p in detailedPositions)
                            {
                                _client.FireOnDetailedPositionChanged(p.Account, p);
                            }
                        }
                        else
                            _client.FireOnDetailedPositionChanged(averagePosition.Account, null);
                        _client.FireOnAvgPositionChanged(averagePosition.Account, averagePosition);
                        _client.FireOnPositionSummaryChanged(averagePosition.Account, averagePosition.Contract.Currency);
                    }
                    );
            }
        }


        /// <summary>
        /// The quote also feeds the parent continuous contract, shifted by the base contract's
        /// FinalOffset.
        /// </summary>
        private void StorePrice(TORLAFEN.Data.Quote response)
        {
            Contract contract = Contracts.GetContract(response.ContractID, response.Pit) ?? Contracts.GetContract(response.ContractID, !response.Pit);
            if (contract == null)
                return;
            StoreContractPrice(contract, response);
            StoreContractPrice(contract.ParentPriceContinuousContract, response, contract.BaseContract.FinalOffset);
        }

        /// <summary>
        /// The old price is cloned before SetPrice overwrites it, so CheckEvents can compare old
        /// and new. A tick event needs a last price in the quote and an earlier price, so the first
        /// quote for a contract never raises one.
        /// </summary>
        private void StoreContractPrice(Contract contract, TORLAFEN.Data.Quote response, float delta = 0f)
        {
            if (contract == null)
                return;
            Price oldPrice = null;
            if (contract.InternalCurrentPrice != null)
                oldPrice = contract.InternalCurrentPrice.Clone(0);
            contract.SetPrice(response, delta);
            _greekCalculator.ContractPriceUpdate(contract);
            AddPriceEvent(contract, contract.InternalCurrentPrice, oldPrice);
            if (response.LastPrice != null && oldPrice != null)
            {
                _client.FireOnPriceTick(contract, contract.CurrentPrice);
            }
        }

        /// <summary>
        /// Same flow for a Price object: a tick event fires only when any last-price flag is set
        /// and an earlier price existed. This overload does not notify the Greek calculator.
        /// </summary>
        internal void StoreContractPrice(Contract contract, Price price, float delta = 0f)
        {
            if (contract == null)
                return;
            Price oldPrice = null;
            if (contract.InternalCurrentPrice != null)
                oldPrice = contract.InternalCurrentPrice.Clone(0);
            contract.SetPrice(price, delta);
            AddPriceEvent(contract, contract.InternalCurrentPrice, oldPrice);
            if ((price.Fields & PriceFieldFlags.LastAll) != 0 && oldPrice != null)
            {
                _client.FireOnPriceTick(contract, contract.CurrentPrice);
            }
        }


        /// <summary>
        /// Used when a P&amp;L setting changes: refreshes totals, marks accounts with positions for
        /// recalculation, and raises events for every position and every balance currency.
        /// </summary>
        private void RecalculatePositions()
        {
            foreach (var account in Accounts)
            {
                account.RefreshTotalBalance();

                if(account.AvgPositions.Count > 0)
                    account.NeedToRecalcPL = true;
            }
            foreach (var account in Accounts)
            {
                foreach (Contract contract in account.DetailedPositions.Keys)
                {
                    PositionList list = account.DetailedPositions[contract];
                    foreach (Position pos in list)
                        _client.FireOnDetailedPositionChanged(account, pos);
                }
                foreach (Position avg in account.AvgPositions)
                {
                    if (avg != null)
                    {
                        _client.FireOnAvgPositionChanged(account, avg);
                    }
                }
                foreach (Balance balance in account.Balances)
                    _client.FireOnPositionSummaryChanged(account, balance.Currency);
            }
        }


        /// <summary>
        /// Recalculates only accounts whose base currency is cy or that hold a cy balance.
        /// Base-currency accounts are always marked; others only when a position is in cy. The
        /// queued events are limited the same way.
        /// </summary>
        private void RecalculatePositions(Currency cy, DeferredEvents deferredEvents)
        {
            foreach (var account in Accounts)
            {
                if (account.BaseCurrency != cy && !account.ContainsBalance(cy))
                    continue;
                account.RefreshTotalBalance();

                if (account.BaseCurrency == cy)
                    account.NeedToRecalcPL = true;
                else
                {
                    foreach (Position avg in account.AvgPositions)
                    {
                        if (avg == null || avg.Contract.Currency != cy)
                            continue;
                        account.NeedToRecalcPL = true;
                        break;
                    }
                }

            }
            deferredEvents.CallEvent(() =>
            {
                foreach (var account in Accounts)
                {
                    bool isBase = account.BaseCurrency == cy;
                    if (!isBase && !account.ContainsBalance(cy))
                        continue;
                    foreach (Contract contract in account.DetailedPositions.Keys)
                    {
                        PositionList list = account.DetailedPositions[contract];
                        if (!isBase && contract.Currency != cy)
                            continue;
                        foreach (Position pos in list)
                        {
                            _client.FireOnDetailedPositionChanged(account, pos);
                        }
                    }
                    foreach (Position avg in account.AvgPositions)
                    {
                        if (avg != null && (isBase || avg.Contract.Currency == cy))
                        {
                            _client.FireOnAvgPositionChanged(account, avg);
                        }
                    }
                    _client.FireOnPositionSummaryChanged(account, cy);
                }
            });
        }


        /// <summary>
        /// Compares old and new prices to skip position work when nothing P&amp;L-relevant moved.
        /// Otherwise it updates currency rates for FX and cross contracts, marks every account with
        /// an open position in the position contract, and queues position, compound-leg and price
        /// events.
        /// </summary>
        private void ProcessPrice(Contract contract, Price newprice, Price oldprice, CurrencyAccountCheckList currencyAccountCheckList, DeferredEvents deferredEvents)
        {
            // bypassing position processing in case nothing relevant changed in prices
            if (oldprice != null
                && Math.Abs(newprice.LastPrice - oldprice.LastPrice) <= float.Epsilon
                && Math.Abs(newprice.Settlement - oldprice.Settlement) <= float.Epsilon
                && Math.Abs(newprice.PendingSettlement - oldprice.PendingSettlement) <= float.Epsilon
                && (!(contract.IsEquityAsset || UseHypoPnL || contract.IsOption || contract.IsForex)
                    || Math.Abs(newprice.BidPrice - oldprice.BidPrice) <= float.Epsilon
                    && Math.Abs(newprice.AskPrice - oldprice.AskPrice) <= float.Epsilon))
            {
                deferredEvents.CallEvent(() => _client.FireOnPriceChanged(contract, newprice));
                return;
            }

            // Prices for related contracts affect one shared position contract, so positions are
            // looked up through it.
            Contract positionContract = contract.PositionContract;
            var accountsOfContract = _GetOpenPositions(positionContract).Keys.AsList();

            var changedPositions = new List<Position>();

            bool isForex = contract.BaseContract.ContractKind == ContractKind.Forex;
            if (contract.ContractKind == ContractKind.Cross || contract.ContractKind == ContractKind.Forex)
                UpdateCurrency(contract, deferredEvents);
            foreach (var account in accountsOfContract)
            {
                var position = account.DetailedPositions.GetOpenPosition(positionContract);
                if (position != null)
                {
                    Position avg = account.AvgPositions[positionContract];
                    if (avg != null)
                    {
                        // For forex base contracts the average is recalculated right away rather
                        // than just flagged.
                        if (isForex)
                            avg.PreCalculateAverage(false);
                        account.NeedToRecalcPL = true;

                        if (!currencyAccountCheckList.ContainsKey(avg.Contract.Currency))
                            currencyAccountCheckList[avg.Contract.Currency] = new SortedList<Account, bool>();
                        currencyAccountCheckList[avg.Contract.Currency][account] = true;
                    }
                    changedPositions.Add(position);
                }
            }     

            if (changedPositions.Any())
            {
                deferredEvents.CallEvent(() =>
                                         {
                                             foreach (var pos in changedPositions)
                                             {
                                                 Account account = pos.Account;
                                                 _client.FireOnDetailedPositionChanged(account, pos);
                                                 Position avg = account.AvgPositions[positionContract];
                                                 if (avg != null)
                                                     _client.FireOnAvgPositionChanged(account, avg);
                                                 foreach (CompoundPositionGroup group in account.CompoundPositionGroups)
                                                 {
                                                     CompoundLegPosition leg = group.Positions[contract];
                                                     if (leg != null)
                                                         _client.FireOnCompoundPositionGroupChanged(group, leg);
                                                 }
                                             }
                                         }
                    );
            }
            deferredEvents.CallEvent(() => _client.FireOnPriceChanged(contract, newprice));
        }

        /// <summary>
        /// Turns an FX contract price into a rate for a "*"-prefixed currency. For "EUR/USD SP" the
        /// symbols are EUR and USD, and the mid price updates "*EUR". For "USD/JPY" at mid 150 the
        /// rate becomes 1/150 ≈ 0.006667 for "*JPY". The mid is rounded to 4 decimals before
        /// inversion; a zero mid or a pair without USD changes nothing.
        /// </summary>
        private void UpdateCurrency(Contract fxContract, DeferredEvents deferredEvents)
        {
            string[] symbols = fxContract.Symbol.Split(' ')[0].Split('/');
            double rate = fxContract.CurrentPrice.MidPrice;
            if (Tools.EqualDouble(rate, 0))
                return;
            rate = Math.Round(rate, 4);
            Currency currency = null;
            if (symbols[0] == "USD")
            {
                rate = 1 / rate;
                currency = Currencies["*" + symbols[1]];
            }
            else if (symbols[1] == "USD")
                currency = Currencies["*" + symbols[0]];
            if (currency == null)
                return;
            ProcessCurrencyRate(new CurrencyRate() { Rate = rate, CurrencyID = currency.ID, Date = fxContract.CurrentPrice.LastDateTime }, true, false, deferredEvents);
        }


        /// <summary>
        /// Exchange names are filled in for both sides before the book is updated. A quarter of the
        /// contract's tick size is passed to the update. The parent continuous contract's book is
        /// updated with its FinalOffset.
        /// </summary>
        private void StoreDOM(TORLAFEN.Data.DOM response)
        {
            var contract = Contracts.GetContract(response.ContractID);
            if (contract == null)
            {
                WriteLog("Contract not found, DOM {0}", response.ContractID);
                return;
            }

            UpdatePriceLevelExchange(response.Asks);
            UpdatePriceLevelExchange(response.Bids);
            Contract parentDomContinuous = contract.ParentDOMContinuousContract;
            using (Data.Log.ThreadContext.Stacks[LoggingProperties.LogSourceClientPropertyName].Push(_client))
            {
                contract.DOM.Update(response, contract.TickSize/4);
                if (parentDomContinuous != null)
                    parentDomContinuous.DOM.Update(response, parentDomContinuous.BaseContract.FinalOffset, contract.TickSize/4);
            }
            _client.FireOnDOMChanged(contract);
            if (parentDomContinuous != null)
                _client.FireOnDOMChanged(parentDomContinuous);
        }

        /// <summary>
        /// Only levels without an exchange name and with a positive exchange ID are looked up.
        /// </summary>
        private void UpdatePriceLevelExchange(List<PriceLevel> list)
        {
            foreach (var pl in list)
            {
                if (pl.Exchange != null || pl.ExchangeID <= 0)
                {
                    continue;
                }
                var exc = Exchanges[pl.ExchangeID];
                if (exc != null)
                    pl.Exchange = exc.Name;
            }
        }

        /// <summary>
        /// Unknown users are logged and ignored; otherwise the online flag is set and the status
        /// event raised.
        /// </summary>
        private void UpdateUserStatus(UserStatus response)
        {
            var user = Users[response.UserID];
            if (user == null)
            {
                WriteLog("User not found, Status {0}, {1}", response.UserID, response.Online);
                return;
            }
            user.Online = response.Online;
            _client.FireOnUserStatusChanged(user);
        }


        /// <summary>
        /// Sender ID -1 is accepted with a null user; any other unknown sender is logged and
        /// dropped.
        /// </summary>
        private void ProcessUserMessage(TORLAFEN.Data.ChatMessage response)
        {
            var user = Users[response.FromUserID];
            if (user == null && response.FromUserID != -1)
            {
                WriteLog("User not found, Message {0}, {1}", response.FromUserID, response.Message);
                return;
            }
            Chat.Add(new ChatMessage(user, response));
            _client.FireOnUserMessage(user, response.Message);
        }


        /// <summary>
        /// Channel -1 is reported as "SYSTEM" but not stored in News; other unknown channels are
        /// logged and dropped.
        /// </summary>
        private void ProcessNewsMessage(TORLAFEN.Data.NewsMessage response)
        {
            string name;
            var channel = Channels[response.ChannelID];
            if (channel == null)
                if (response.ChannelID == -1)
                    name = "SYSTEM";
                else
                {
                    WriteLog("Channel not found, Message {0}, {1}", response.ChannelID, response.Message);
                    return;
                }
            else
            {
                name = channel.Name;
                News.Add(new NewsMessage(response, channel));
            }
            _client.FireOnNewsMessage(name, response.Message);
        }


        /// <summary>
        /// Stores the new board and raises the dashboard event through the Administrator.
        /// </summary>
        private void ProcessDashboard(Dashboard dashboard)
        {
            DashboardMessages.AddNewBoard(dashboard);
            _client.Administrator.FireOnDashboardChangedEvent();
        }

        /// <summary>
        /// The error is tagged with the sending trader, or with null when the user ID is unknown.
        /// </summary>
        private void ProcessError(Error response)
        {
            var trader = Traders[response.UserID];
            _client.FireOnError(new TORLAFENError(trader, response.Message));
        }


        /// <summary>
        /// LastUpdate becomes the last tick's timestamp. A non-updatable subscription that receives
        /// no ticks is removed. Batches of more than 10 ticks are logged.
        /// </summary>
        private void ProcessTicks(PriceResponse response)
        {
            var sub = Subscriptions[response.SubscriptionID];
            if (sub == null)
            {
                _client.LogCore("Subscription {0} not found", response.SubscriptionID);
                return;
            }
            var apiTicks = new Ticks(response.Ticks.Items);
            if (apiTicks.Timestamps.Length > 0)
                sub.LastUpdate = apiTicks.Timestamps[apiTicks.Timestamps.Length - 1];

            if (apiTicks.Timestamps.Length > 10)
                _client.LogCore("{2} {0}: {1} Ticks", sub.Contract, apiTicks.Timestamps.Length, response.SubscriptionID);
            RemoveUnupdatableSubscription(sub, apiTicks.Timestamps.Length);

            _client.FireOnTicksReceived(sub, apiTicks);
        }

        /// <summary>
        /// An empty answer to a one-shot request ends it; updatable subscriptions stay even with no
        /// data.
        /// </summary>
        private void RemoveUnupdatableSubscription(Subscription s, int dataReceived)
        {
            if (!s.Updatable && dataReceived == 0)
                Subscriptions.Remove(s.ID);
        }

        private void ProcessTick(PriceResponse response)
        {
            var sub = Subscriptions[response.SubscriptionID];
            if (sub == null)
            {
                WriteLog("Subscription {0} not found", response.SubscriptionID);
                return;
            }
            var apiTicks = new Ticks(new List<TORLAFEN.Data.Tick> { response.Tick });
            sub.LastUpdate = response.Tick.Timestamp;
            _client.FireOnTicksReceived(sub, apiTicks);
        }

        /// <summary>
        /// Bars may be empty, in which case LastUpdate is left alone. History subscriptions with a
        /// one-day interval (1440 minutes) also raise the history events.
        /// </summary>
        private void ProcessBars(PriceResponse response)
        {
            var sub = Subscriptions[response.SubscriptionID];
            if (sub == null)
            {
                _client.LogCore("Subscription {0} not found", response.SubscriptionID);
                return;
            }

            var items = new List<Bar>(response.Bars.Items.NotNull().Convert(x => new Bar(x)));
            var bars = items.ToArray();
            var col = new Bars(bars);

            if (bars.Length > 0) // may be empty bars!
                sub.LastUpdate = bars[bars.Length - 1].Timestamp;

            if (bars.Length > 1 || !sub.Updatable)
                _client.LogCore("{2} {0}: {1} Bars {3}", sub.Contract, bars.Length, response.SubscriptionID, response.Bars.DumpFields());
            RemoveUnupdatableSubscription(sub, bars.Length);

            _client.FireOnBarsReceived(sub, bars);
            _client.FireOnBarCollectionReceived(sub, col);

            bool oneDayInterval = Math.Abs(sub.IntInterval - TimeSpan.FromDays(1).TotalMinutes) < 0.001;
            bool historySub = (sub.Type == SubscriptionType.History);
            if (oneDayInterval & historySub)
            {
                _client.FireOnHistoryReceived(sub, bars);
                _client.FireOnHistoryCollectionReceived(sub, col);
            }
        }

        /// <summary>
        /// The histogram is also applied to the parent subscription's contract, shifted by that
        /// base contract's FinalOffset.
        /// </summary>
        private void ProcessHistogram(PriceResponse response)
        {
            var sub = Subscriptions[response.SubscriptionID];
            if (sub == null)
            {
                _client.LogCore("Subscription {0} not found", response.SubscriptionID);
                return;
            }
            var parentSub = sub.ParentHistorgramSubscription;
            sub.Contract.UpdateHistogram(response.Histogram);
            if (parentSub != null)
                parentSub.Contract.UpdateHistogram(response.Histogram, parentSub.Contract.BaseContract.FinalOffset);

            _client.FireOnHistogramReceived(sub, sub.Contract.Histogram);
            if (parentSub != null)
                _client.FireOnHistogramReceived(parentSub, parentSub.Contract.Histogram);
        }

        /// <summary>
        /// An unknown order is added together with its links. A known order only has its trader and
        /// pit group refreshed, raises a state event with the current state, and gets its
        /// allocation-block link updated.
        /// </summary>
        private void ProcessOrderCreated(OrderRequest response)
        {
            // for confirmation there will be no such order
            var apiOrder = Orders[response.Order.ID];
            if (apiOrder == null)
            {
                var order = AddOrder(response.Order);
                if (order != null)
                {
                    UpdateOrderLinks(order, response.OrderLink, response.OCOOrderLink);
                    UpdateABOrderLinks(order, response.ChildABOrder);
                    UpdateParentOrder(order, response.Order.RefOrderID);
                }
            }
            else
            {
                apiOrder.UserID = response.Order.UserID;
                apiOrder.Trader = Traders[apiOrder.UserID];
                apiOrder.PitGroupID = response.Order.PitGroupID;
                apiOrder.Group = PitGroups[apiOrder.PitGroupID];
                _client.FireOnOrderStateChanged(apiOrder, apiOrder.CurrentState);

                UpdateABOrderLinks(apiOrder, response.ChildABOrder);
            }
        }

        /// <summary>
        /// A root order whose ABChildren is null cannot hold children; this is logged. Otherwise
        /// the order is added once and pointed at the root.
        /// </summary>
        private void UpdateABOrderLinks(Order apiOrder, ChildABOrder childABOrder)
        {
            if (childABOrder == null)
                return;
            Order rootABOrder = Orders[childABOrder.RootABOrderID];
            if (rootABOrder != null)
            {
                if (rootABOrder.ABChildren == null)
                {
                    WriteLog("Root order {0} account incompatible with AB orders", rootABOrder.ID);
                    return;
                }

                if (!rootABOrder.ABChildren.ContainsKey(apiOrder.ID)) rootABOrder.ABChildren.Add(apiOrder);
                apiOrder.ABParent = rootABOrder;
            }
            else
                WriteLog("Root order {0} not found for {1}", childABOrder.RootABOrderID, apiOrder.ID);
        }

        /// <summary>
        /// A version with a known ID is updated in place; otherwise a new one is created and linked
        /// to the command with the same ID.
        /// </summary>
        private void ProcessOrderVersion(OrderRequest response)
        {
            var order = Orders[response.Version.OrderID];
            if (order == null)
            {
                WriteLog("Order {0} for version {1} not found", response.Version.OrderID, response.Version.ID);
                return;
            }

            var oldVersion = order.Versions[response.Version.ID];
            if (oldVersion != null)
            {//update existing version
                oldVersion.Update(response.Version);
            }
            else
            {
                var version = new TORLAFEN.API.Version(order, response.Version, order.Commands[response.Version.ID]);
                order.Versions.Add(version);
            }
        }

        /// <summary>
        /// Moves a locally created order, its first command and version from the local ID to the
        /// server ID. The state with ID 0 gets the server state ID. A custom compound contract is
        /// swapped for the server's contract. If another command was queued while confirmation was
        /// pending, the first command is now sent as a cancel or modify under the real ID.
        /// </summary>
        private void ConfirmOrder(OrderRequest response)
        {
            var order = Orders.UpdateID(response.ReplaceLocalID, response.Order.ID);
            if (order == null)
            {
                WriteLog("Order {0} for confirmation {1} not found", response.ReplaceLocalID, response.Order.ID);
                return;
            }
            order.Timestamp = response.Order.Timestamp;
            var command = order.Commands.UpdateID(response.ReplaceLocalID, response.Order.ID);
            if (command == null)
            {
                WriteLog("Order {0} Command {1} not found", response.Order.ID, response.ReplaceLocalID);
                return;
            }
            command.Timestamp = response.Order.Timestamp;
            command.ResultTimestamp = response.Order.Timestamp;
            var version = order.Versions.UpdateID(response.ReplaceLocalID, response.Order.ID);
            if (version == null)
            {
                WriteLog("Order {0} Version {1} not found", response.Order.ID, response.ReplaceLocalID);
                return;
            }
            var state = order.States.UpdateID(0, response.State.ID);
            if (state == null)
            {
                WriteLog("Order {0} State {1} not found", response.Order.ID, response.State.ID);
                return;
            }
            state.Timestamp = response.Order.Timestamp;
            if (order.CustomCompound != null)
            {
                var contractKey = new Contract.ContractKey(response.Order.ContractID, order.Contract.Pit);
                var contract = Contracts[contractKey];
                if (contract == null)
                {
                    WriteLog(string.Format("Cannot find contract {0} for order {1}", contractKey, response.Order.ID));
                    return;
                }
                order.Contract = contract;
                order.CustomCompound = null;
            }

            UpdateOrderLinks(order, response.OrderLink, response.OCOOrderLink);

            _client.FireOnOrderConfirmed(order, response.ReplaceLocalID);

            if (order.Commands.Count > 1) //this is pending command
            {
                var pending = order.Commands.First;
                if (pending.Type == CommandType.Cancel)
                    _client.SendCancelRequest(order.ID, pending);
                if (pending.Type == CommandType.Modify)
                    _client.SendModifyRequest(order.ID, pending, pending.Version);
            }
        }

        /// <summary>
        /// Bulk version used at login: links are set only when both orders of a pair exist.
        /// </summary>
        private void UpdateOrdersLinks(
            List<OrderLink> orderLinks,
            List<OCOOrderLink> ocoLinks)
        {
            if (orderLinks != null)
            {
                foreach (OrderLink orderLink in orderLinks)
                {
                    var parentOrder = Orders[orderLink.ParentID];
                    var childOrder = Orders[orderLink.ChildID];
                    if (parentOrder != null && childOrder != null)
                        UpdateParentOrderLink(childOrder, parentOrder);
                }
            }
            if (ocoLinks != null)
            {
                foreach (OCOOrderLink ocoLink in ocoLinks)
                {
                    var order1 = Orders[ocoLink.FirstOrderID];
                    var order2 = Orders[ocoLink.SecondOrderID];
                    if (order1 != null && order2 != null)
                        UpdateOCOOrderLink(order1, order2);
                }
            }
        }

        /// <summary>
        /// Live version: links the new order to its parent or OCO partner, and logs when the other
        /// order is unknown.
        /// </summary>
        private void UpdateOrderLinks(Order order, OrderLink orderLink, OCOOrderLink ocoLink)
        {
            if (orderLink != null)
            {
                var parentOrder = Orders[orderLink.ParentID];
                if (parentOrder != null)
                    UpdateParentOrderLink(order, parentOrder);
                else
                    WriteLog("Parent order {0} not found for leg {1}", orderLink.ParentID, order.ID);
            }
            if (ocoLink != null)
            {
                var ordi = Orders[ocoLink.FirstOrderID];
                if (ordi != null)
                    UpdateOCOOrderLink(ordi, order);
                else WriteLog("OCO pair {0} not found for order {1}", ocoLink.FirstOrderID, order.ID);
            }

        }

        /// <summary>
        /// OCO links point both ways, and the partners share a parent: whichever side has one
        /// passes it to the other.
        /// </summary>
        private static void UpdateOCOOrderLink(Order first, Order second)
        {
            second.OCO = first;
            first.OCO = second;
            if (first.Parent != null) second.Parent = first.Parent;
            if (second.Parent != null) first.Parent = second.Parent;
        }

        /// <summary>
        /// A child's OCO partner is re-pointed at the child and given the same parent, so both legs
        /// of the pair share it.
        /// </summary>
        private static void UpdateParentOrderLink(Order child, Order parent)
        {
            parent.Linked = child;
            child.Parent = parent;

            // Fix for broken OCO children
            if (child.OCO != null)
            {
                child.OCO.OCO = child;
                child.OCO.Parent = parent;
            }
        }

        /// <summary>
        /// Moves the command from its local ID to the server ID, and the matching version too when
        /// the command has one.
        /// </summary>
        private void ConfirmCommand(OrderRequest response)
        {
            var order = Orders[response.Command.OrderID];
            if (order == null)
            {
                WriteLog("Order {0} for Command {1} not found", response.Command.OrderID, response.Command.ID);
                return;
            }
            var command = order.Commands.UpdateID(response.ReplaceLocalID, response.Command.ID);
            if (command == null)
            {
                WriteLog("Order {0} Command {1} not found", response.Command.OrderID, response.Command.ID);
                return;
            }
            command.Timestamp = response.Command.Timestamp;
            if (command.Version != null)
                order.Versions.UpdateID(response.ReplaceLocalID, response.Command.ID);

            _client.FireOnCommandUpdated(order, command);
        }

        /// <summary>
        /// A repeated message with an unchanged state is ignored unless the command is of type New.
        /// Unknown commands are added with the version of the same ID. The current version is
        /// reloaded, and attached extended data is tagged with this order's ID.
        /// </summary>
        private void UpdateCommand(OrderRequest response)
        {
            var order = Orders[response.Command.OrderID];
            if (order == null)
            {
                WriteLog("Order {0} for Command {1} not found", response.Command.OrderID, response.Command.ID);
                return;
            }
            var command = order.Commands[response.Command.ID];
            if (command != null)
            {
                if (command.State == response.Command.State && command.Type != CommandType.New)
                    return;
                command.Update(response.Command);
            }
            else
                order.Commands.Add(command = new Command(response.Command, order.Versions[response.Command.ID], order));
            order.Versions.ReloadCurrent();
            if (response.OrderExtData != null)
            {
                response.OrderExtData.OrderID = order.ID;
                ProcessOrderExtendedData(response.OrderExtData);
            }
            _client.FireOnCommandUpdated(order, command);
        }

        /// <summary>
        /// Clears the lock so the next release in DoSubscription can really unsubscribe.
        /// </summary>
        private void UnlockContractSubscription(Contract contract)
        {
            if (contract == null)
                return;
            contract.LockSubscription = false;
        }

        /// <summary>
        /// Reference-counted price subscription: only the first subscribe creates it and only the
        /// last release removes it. A permanent subscribe locks it, and a release that reaches zero
        /// while locked puts the count back to 1. Example: permanent (1), user (2), user release
        /// (1), another release (0, locked, back to 1).
        /// </summary>
        internal void DoSubscription(bool subscribe, Contract contract, bool permanent)
        {
            if (contract == null)
                return;
            if (permanent)
            {
                contract.LockSubscription = true;
            }

            // Non-permanent requests, and any request on an option, also register the contract
            // with the Greek calculator.
            var ignoreConnection = !permanent || contract.IsOption;

            if (subscribe)
            {
                if(ignoreConnection)
                    _greekCalculator.Subscribe(contract);

                if (++contract.PriceSubscriptionCounter > 1)
                    return;
                if (contract.IsContinuous)
                {
                    var sub = new PriceContinuousSubscription(this, contract);
                    contract.PriceSubscription = sub;
                    AddSubscription(sub);
                    _continuousSubscriptionMachine.Subscribe(sub, permanent);
                }
                else
                {
                    contract.PriceSubscription = new Subscription(contract);
                    Subscribe(contract.PriceSubscription);
                }
            }
            else
            {
                if (ignoreConnection)
                    _greekCalculator.Unsubscribe(contract);

                if (contract.PriceSubscriptionCounter == 0)
                    return;
                if (--contract.PriceSubscriptionCounter > 0)
                    return;
                if (contract.LockSubscription)
                {
                    contract.PriceSubscriptionCounter++;
                    return;
                }
                Unsubscribe(contract.PriceSubscription);
                contract.PriceSubscription = null;
            }
        }

        /// <summary>
        /// Strips "*" and upper-cases the name, then subscribes permanently to the pair with the
        /// default currency in either order. Example with default D: "*eur" tries "EUR/D", then
        /// "D/EUR", with " SP" appended when forwardSpot. The default currency itself needs no
        /// pair; an unknown pair is ignored.
        /// </summary>
        private void DoCurrencySubscription(Currency currency, bool forwardSpot)
        {
            string dyCurrency = Currency.Default.Name;
            string rgName = currency.Name.ToUpper().Trim('*');
            if (rgName == dyCurrency)
                return;
            string fxContractName = rgName + "/" + dyCurrency;
            string fxContractNameR = dyCurrency + "/" + rgName;
            if (forwardSpot)
            {
                fxContractName += " SP";
                fxContractNameR += " SP";
            }
            var contract = Contracts[fxContractName] ?? Contracts[fxContractNameR];
            DoSubscription(true, contract, true);
        }

        /// <summary>
        /// Reference-counted like price subscriptions but without locking; releasing at zero is
        /// ignored.
        /// </summary>
        internal void DoDOMSubscription(Contract contract, bool subscribe)
        {
            if (subscribe)
            {
                if (++contract.DOMSubscriptionCounter > 1)
                    return;
                if (contract.IsContinuous)
                {
                    var contractSub = new DOMContinuousSubscription(this, contract);
                    contract.DOMSubscription = contractSub;
                    AddSubscription(contractSub);
                    _continuousSubscriptionMachine.Subscribe(contractSub, false);
                }
                else
                {
                    contract.DOMSubscription = new Subscription(contract, SubscriptionType.DOM);
                    Subscribe(contract.DOMSubscription);
                }
            }
            else
            {
                if (contract.DOMSubscriptionCounter <= 0)
                    return;
                if (--contract.DOMSubscriptionCounter > 0)
                    return;
                Unsubscribe(contract.DOMSubscription);
                contract.DOMSubscription = null;
            }
        }

        /// <summary>
        /// Reference-counted; the histogram is cleared before the first subscription, so old data
        /// is not merged with new.
        /// </summary>
        internal void DoHistogramSubscription(Contract contract, bool subscribe)
        {
            if (subscribe)
            {
                if (++contract.HistogramSubscriptionCounter > 1)
                    return;
                contract.ClearHistogram();
                if (contract.IsContinuous)
                {
                    var contractSub = new HistogramContinuousSubscription(this, contract);
                    contract.HistogramSubscription = contractSub;
                    AddSubscription(contractSub);
                    _continuousSubscriptionMachine.Subscribe(contractSub, false);
                }
                else
                {
                    contract.HistogramSubscription = new Subscription(contract, SubscriptionType.Histogram);
                    Subscribe(contract.HistogramSubscription);
                }
            }
            else
            {
                if (contract.HistogramSubscriptionCounter <= 0)
                    return;
                if (--contract.HistogramSubscriptionCounter > 0)
                    return;
                Unsubscribe(contract.HistogramSubscription);
                contract.HistogramSubscription = null;
            }
        }


        /// <summary>
        /// Requests the price restraints reject are not sent. Instead, the request's final packet
        /// is posted back through DispatchClientResponse, so the subscriber still gets a normal
        /// closing response.
        /// </summary>
        internal void Subscribe(Subscription sub)
        {
            AddSubscription(sub);
            var preq = sub.ToSubscribeReq();
            if (_priceRestraints.Validate(preq))
            {
                Write(new ClientRequest { Price = preq });
            }
            else
            {
                this.ThreadingPolicy.Post(() => DispatchClientResponse(new ClientResponse { Price = preq.GetFinalPacket() }));
            }
        }

        /// <summary>
        /// Rejects invalid subscriptions and duplicate IDs by throwing, before anything is sent.
        /// </summary>
        private void AddSubscription(Subscription subscription)
        {
            if (!subscription.Valid || Subscriptions.ContainsKey(subscription.ID))
                throw new Exception("Invalid subscription");
            Subscriptions.Add(subscription);
        }

        /// <summary>
        /// Continuous subscriptions are handed to their machine and removed. Other subscriptions
        /// send an unsubscribe only if they are registered and updatable; one-shot requests are not
        /// sent.
        /// </summary>
        internal void Unsubscribe(Subscription sub)
        {
            if (sub == null)
                return;
            var contSub = sub as ContinuousSubscription;
            if (contSub != null)
            {
                _continuousSubscriptionMachine.Unsubscribe(contSub);
                if (Subscriptions.ContainsKey(contSub.ID))
                    Subscriptions.Remove(contSub.ID);
                return;
            }
            if (!Subscriptions.ContainsKey(sub.ID) || !sub.Updatable) return;
            sub.ParentHistorgramSubscription = null;
            Subscriptions.Remove(sub.ID);
            Write(new ClientRequest { Price = sub.ToUnsubscribeReq() });
        }

        /// <summary>
        /// Post-decrement: returns -1 first, then -2, and so on.
        /// </summary>
        internal int GetNextLocalOrderID()
        {
            return _localOrderID--;
        }

        /// <summary>
        /// Logs the message and sends it as a chat message to user 0, with the exception text when
        /// given; a failure to send is only logged.
        /// </summary>
        internal void SendSysMessage(Exception ex, string format, params object[] args)
        {
            try
            {
                WriteLog(format, args);
                var message = new TORLAFEN.Data.ChatMessage { ToUserID = 0, Message = String.Format(format, args) };
                if (ex != null)
                {
                    message.Exception = ex.ToString();
                }
                Write(new ClientRequest { Message = new MessageRequest { ChatMessage = message } });
            }
            catch (Exception exception)
            {
                WriteLog("SysMessage: {0}", exception);
            }
        }

        /// <summary>
        /// Prefixes the user name from Connect's credentials.
        /// </summary>
        internal void WriteLog(string format, params object[] args)
        {
            _client.LogCore("{0} : {1}", _credentials.UserName, string.Format(format, args));
        }


        public void Dispose()
        {
            _scheduler.Stop();
            _connection.Close("Disposing");
            FrontLayer.Dispose();
        }

        /// <summary>
        /// Keeps a UUID already set on the request; only empty ones are filled in.
        /// </summary>
        private void SetUUID(ClientRequest req)
        {
            if (string.IsNullOrEmpty(req.UUID))
                req.UUID = SelectUUID();
        }

        internal void Write(ClientRequest req)
        {
            SetUUID(req);
            FrontLayer.ExecuteRequest(req);
        }

        /// <summary>
        /// The UUID is chosen on the calling thread before posting, so it reflects the caller's
        /// identifier stack and permissions, not the context of the thread that sends.
        /// </summary>
        internal void WriteAsync(ClientRequest req)
        {
            SetUUID(req);
            this.ThreadingPolicy.Post(() => Write(req));
        }

        /// <summary>
        /// Quote details and index components need a known contract; product calendars need a known
        /// base contract and also update continuous subscriptions.
        /// </summary>
        private void ProcessContractInfo(InfoResponse info)
        {
            var apiContract = _client.Contracts.GetContract(info.Request.ContractID);
            switch (info.Request.Type)
            {
                case InfoRequestType.QuoteDetails:
                    if (apiContract == null) break;
                    apiContract.QuoteDetails = new QuoteDetails(info.QuoteDetails);
                    _client.FireOnQuoteDetailsChanged(apiContract);
                    break;
                case InfoRequestType.IndexComponents:
                    if (apiContract == null) break;

                    // StoreContracts adds the index's contracts while this loop enumerates it.
                    ContractList indexComponents = new ContractList();

                    // Add BaseContracts to indexComponents list
                    foreach (Contract baseContracts in StoreContracts(info.IndexInfo.BaseContracts, info.IndexInfo.Contracts))
                        indexComponents.Add(baseContracts);

                    // Add Contracts to indexComponents list
                    if (info.IndexInfo.ContractIDs != null)
                    {
                        foreach (int contractId in info.IndexInfo.ContractIDs)
                        {
                            Contract contract = _client.Contracts.GetContract(contractId);
                            if (contract != null) indexComponents.Add(contract);
                        }
                    }

                    apiContract.IndexComponents = indexComponents;

                    _client.FireOnIndexComponentsReceived(apiContract);
                    break;
                case InfoRequestType.ProductCalendar:
                    var productCalendarInfo = info.ProductCalendarInfo;
                    var apiBaseContract = _client.BaseContracts[productCalendarInfo.BaseContractID];
                    if (apiBaseContract != null)
                    {
                        apiBaseContract.Add(productCalendarInfo.ProductCalendar);

                        _continuousSubscriptionMachine.ProcessProductCalendar(productCalendarInfo, apiBaseContract);
                        _client.FireOnProductCalendarUpdated(apiBaseContract);
                    }
                    else
                        Data.Log.WriteLine(Data.Severity.Warning, "Can not find base contract. ID: {0}", productCalendarInfo.BaseContractID);
                    break;
            }
        }

        internal void RequestContractInfo(TORLAFEN.Protocol.InfoRequestType infoRequestType, int contractID)
        {
            var infoRequest = new InfoRequest { ContractID = contractID, Type = infoRequestType };
            var clientRequest = new ClientRequest { Contracts = new ContractRequest { Info = infoRequest } };
            Write(clientRequest);
        }

        internal void RequestMarginCalculation(TORLAFEN.Data.MarginCalculator request)
        {
            var accountRequest = new AccountRequest { MarginCalculator = request };
            var clientRequest = new ClientRequest { Account = accountRequest };
            Write(clientRequest);
        }

        /// <summary>
        /// Post-increment: request IDs start at 1.
        /// </summary>
        private int GetNextContractRequestID()
        {
            return _contractRequestID++;
        }

        /// <summary>
        /// Returns the request ID, which the created-contract event reports back with the result.
        /// </summary>
        internal int RequestCreateContract(Contract newContract)
        {
            int requestID = GetNextContractRequestID();
            Write(new ClientRequest
                      {
                          Contracts = new ContractRequest
                                          {
                                              CreateContract = new CreateContractRequest
                                                                   {
                                                                       Contract = newContract.Serialize(),
                                                                       RequestID = requestID
                                                                   }
                                          }
                      });
            return requestID;
        }

        /// <summary>
        /// Enumerating StoreContracts here is what adds the contract; the event fires for it only
        /// when it could be built.
        /// </summary>
        private void ProcessCreatedContract(CreateContractResponse createContractResponse)
        {
            if (createContractResponse.Contract == null)
                return;
            foreach (Contract contract in StoreContracts(Tools.Empty<TORLAFEN.Data.BaseContract>(), Tools.Single(createContractResponse.Contract)))
                _client.FireOnContractCreated(createContractResponse.RequestID, contract);
        }

        /// <summary>
        /// Responses for IDs that are not deal-quote subscriptions are treated as not found.
        /// </summary>
        private void ProcessDealQuotes(PriceResponse response)
        {
            var sub = Subscriptions[response.SubscriptionID] as DealQuoteSubscription;
            if (sub == null)
            {
                _client.LogCore("Subscription {0} not found", response.SubscriptionID);
                return;
            }
            _client.FireOnDealQuoteUpdated(new DealQuote(sub, response.DealQuote));
        }



        /// <summary>
        /// Decides, after a reconnect, whether server-side price subscriptions must be cleared or
        /// re-sent. "Light" means the session was restored and still has its subscriptions. Start
        /// arms it when the order connection drops. When both logins are in, a light price with a
        /// full order login unsubscribes all, because the full load cleared Subscriptions. A full
        /// price login with a light order login resubscribes everything kept.
        /// </summary>
        private class SubsSync
        {
            private readonly object _syncRoot = new object();

            private bool _started;
            private bool _isOrderLogin;
            private bool _isPriceLogin;
            private bool _orderLight;
            private bool _priceLight;

            private readonly APIAction _reSubscribeAll;
            private readonly APIAction _unSubscribeAll;

            public SubsSync(APIAction reSubscribeAll, APIAction unSubscribeAll)
            {
                _unSubscribeAll = unSubscribeAll;
                _reSubscribeAll = reSubscribeAll;
            }

            /// <summary>
            /// Records the order login. Only when armed and the price login has already happened
            /// does it reconcile and disarm.
            /// </summary>
            public void OnOrderLogin(bool light)
            {
                lock (_syncRoot)
                {
                    _isOrderLogin = true;
                    _orderLight = light;
                    if (!_started)
                        return;
                    if (_isPriceLogin)
                    {
                        if (_priceLight)
                        {
                            if (!light)
                            {
                                _unSubscribeAll();
                            }
                        }
                        else if (light)
                        {
                            _reSubscribeAll();
                        }
                        Stop();
                    }
                }
            }

            /// <summary>
            /// Records the price login and acts once the order login is in. A full price session is
            /// always resubscribed and then treated as light. A light one, while armed after a full
            /// order login, is cleared and resubscribed. Arming ends here.
            /// </summary>
            public void OnPriceLogin(bool light)
            {
                lock (_syncRoot)
                {
                    _isPriceLogin = true;
                    _priceLight = light;
                    if (_isOrderLogin)
                    {
                        if (light)
                        {
                            if (_started && !_orderLight)
                            {
                                _unSubscribeAll();
                                _reSubscribeAll();
                            }
                        }
                        else
                        {
                            _reSubscribeAll();
                            _priceLight = true;
                        }
                        if (_started)
                            Stop();
                    }
                }
            }

            /// <summary>
            /// Arms reconciliation for the next logins. The order login is reset; the price login
            /// only if the price connection also dropped.
            /// </summary>
            public void Start(bool priceClosed)
            {
                lock (_syncRoot)
                {
                    _isOrderLogin = false;
                    if (priceClosed)
                        _isPriceLogin = false;
                    _started = true;
                }
            }

            /// <summary>
            /// A later price login will then be treated as the first after a drop.
            /// </summary>
            public void OnPriceDisconect()
            {
                lock (_syncRoot)
                    _isPriceLogin = false;
            }

            /// <summary>
            /// Called only while _syncRoot is held by the public methods.
            /// </summary>
            private void Stop()
            {
                _started = false;
            }

            /// <summary>
            /// Used for requested disconnects: clears both logins and disarms.
            /// </summary>
            public void Disconnect()
            {
                lock (_syncRoot)
                {
                    _isOrderLogin = _isPriceLogin = false;
                    Stop();
                }
            }
        }

        /// <summary>
        /// Only a fully connected session can be restarted. The work is posted to the threading
        /// policy. A complete reconnect resets sessions and clears subscriptions, so the next login
        /// is full. The retry is due almost at once (100 ticks), so the next VerifyConnection
        /// reconnects.
        /// </summary>
        internal void Reconnect(bool complete)
        {
            if (!CompleteConnected)
                return;
            this.ThreadingPolicy.Post(() =>
                              {
                                  Disconnect();
                                  if (complete)
                                  {
                                      _connection.ResetSessions();
                                      Subscriptions.Clear();
                                  }
                                  _waitingAutoReconnect = true;
                                  _nextReconnectTime = DateTime.Now.AddTicks(100);
                              });
        }

        /// <summary>
        /// True when the user list contains an entry with ID -1.
        /// </summary>
        public bool IsAdministrator
        {
            get
            {
                foreach (var user in Users)
                    if (user.ID == -1)
                        return true;
                return false;
            }
        }

        internal void SetClientInfo(ClientInfo clientInfo)
        {
            _connection.SetClientInfo(clientInfo);
        }

        /// <summary>
        /// Only limit values and margin levels are sent, split by runtime type; other limit kinds
        /// in the input are left out.
        /// </summary>
        internal void RiskLimitDetailsRequest(IEnumerable<RiskLimit> details, RiskDetailRequestType type, string comment)
        {
            var riskLimits = details.AsList();
            Write(new ClientRequest
                {
                    Risk = new RiskRequest
                                   {
                                       DetailsRequest = new DetailRequest
                                                            {
                                                                Type = type,
                                                                Values = riskLimits.OfType<Protocol.RiskLimitValue>().ToList(),
                                                                MarginLevels = riskLimits.OfType<Protocol.RiskLimitMarginLevel>().ToList(),
                                                                Comment = comment,
                                                            }
                                   }
                });
        }

        internal void RiskLimitAdminRequest(IEnumerable<RiskLimitOwner> owners, bool isLiq, bool isLock, bool compliance, bool isFinal, string comment)
        {
            Write(new ClientRequest
                {
                    Risk = new RiskRequest
                                  {
                                      AdminRequest = new AdminRequest
                                                         {
                                                             IsLock = isLock,
                                                             IsLiq = isLiq,
                                                             IsFinal = isFinal,
                                                             RiskOwners = new List<RiskLimitOwner>(owners),
                                                             Comment = comment,
                                                             Compliance = compliance
                                                         }
                                  }
                });
        }

        internal void MonitoringRequest(TORLAFEN.Protocol.RiskMessage.MonitoringData monitoringData)
        {
            Write(new ClientRequest
            {
                Risk = new RiskRequest { MonitoringData = monitoringData }
            });
        }


        /// <summary>
        /// Rebuilds the allocation block list. Account IDs with no stored account are skipped and
        /// listed in the block's Warning: IDs 4 and 9 unknown give "Accounts not found: 4,9".
        /// </summary>
        private void FillAllocationBlockDescriptions(TORLAFEN.Data.UserAllocationBlockList allocationBlocksData)
        {
            AllocationBlocks.Clear();
            if (allocationBlocksData != null && allocationBlocksData.Items != null)
            {
                foreach (var dataAllocationBlock in allocationBlocksData.Items)
                {
                    var apiAllocationBlock = new AllocationBlock(dataAllocationBlock.Name, dataAllocationBlock.AllocationRule);
                    var skippedAccountsIds = new List<string>();
                    foreach (var abItem in dataAllocationBlock.AllocationMap)
                    {
                        var account = Accounts[abItem.AccountId];
                        if (account != null)
                            apiAllocationBlock.Add(Accounts[abItem.AccountId], abItem.Weight);
                        else
                            skippedAccountsIds.Add(abItem.AccountId.ToString());
                    }
                    if (skippedAccountsIds.Count > 0)
                        apiAllocationBlock.Warning = string.Format("Accounts not found: {0}", string.Join(",", skippedAccountsIds.ToArray()));
                    AllocationBlocks.Add(apiAllocationBlock);
                }
            }
        }

        private void FillContinuousContractRules(List<TORLAFEN.Data.ContinuousContractRule> source)
        {
            Tools.ForEachOrNull(source, rule => AddBaseContractRule(rule));
        }

        /// <summary>
        /// A rule that fails to apply is logged, and loading continues with the other rules.
        /// </summary>
        private void AddBaseContractRule(TORLAFEN.Data.ContinuousContractRule rule)
        {
            try
            {
                var baseContract = BaseContracts[rule.ID];

                if (baseContract != null)
                    baseContract.SetUserContinuousContractRule(rule);
            }
            catch (Exception e)
            {
                WriteLog("Can not create ContinuousContractRule ID={0}. Rule: {1}\nException: {2}", rule.ID, rule.Rule, e);
            }
        }

        /// <summary>
        /// Pre-increment: the first request ID is 1.
        /// </summary>
        private int _continuousContractRuleRequestID = 0;
        internal int GetNextContinuousContractRuleRequestID()
        {
            return ++_continuousContractRuleRequestID;
        }

        /// <summary>
        /// A request without a rule is answered locally by posting an empty response with the same
        /// ID; otherwise it goes to the server under the rule's base contract.
        /// </summary>
        internal int SubmitContinuousContractRule(UpdateContinuousContractRuleRequest request)
        {
            request.RequestID = GetNextContinuousContractRuleRequestID();

            if (request.Rule == null)
                this.ThreadingPolicy.Post(() =>
                              DispatchClientResponse(new ClientResponse
                              {
                                  UpdateContinuousContractRule = new UpdateContinuousContractRuleResponse { RequestID = request.RequestID }
                              }));
            else
                Write(new ClientRequest
                        {
                            Contracts = new ContractRequest
                            {
                                BaseContractID = request.Rule.ID,
                                ContinuousContractRuleRequest = request
                            }
                        });

            return request.RequestID;
        }

        /// <summary>
        /// A null rule reports null for the request. An empty rule text clears the user rule.
        /// Continuous subscriptions on that base contract are then rebuilt with their permanent
        /// flag kept.
        /// </summary>
        private void ProcessContinuousContractRuleUpdate(UpdateContinuousContractRuleResponse response)
        {
            var rule = response.Rule;
            if (rule == null)
            {
                _client.FireOnContinuousContractRuleChanged(response.RequestID, null);
                return;
            }
            var baseContract = BaseContracts[rule.ID];
            if (baseContract == null)
            {
                WriteLog("Can not update ContinuousContractRule. Unknown BaseContract; RuleID={0}. Rule: {1}", rule.ID, rule.Rule);
                return;
            }

            baseContract.SetUserContinuousContractRule(string.IsNullOrEmpty(rule.Rule) ? null : rule);


            foreach (var continuousSubscription in GetContinuousSubscriptions())
            {
                if(continuousSubscription.Contract.BaseContract.ID == response.Rule.ID)
                    _continuousSubscriptionMachine.UpdateSubscription(continuousSubscription, continuousSubscription.IsPermanent);
            }
            _client.FireOnContinuousContractRuleChanged(response.RequestID, baseContract.ContinuousContractRule);
        }

        /// <summary>
        /// Only continuous contracts are accepted; the offsets request is sent asynchronously as a
        /// history-type price request.
        /// </summary>
        internal void RequestContinuousContractOffsets(Contract contract)
        {
            if (contract == null || !contract.IsContinuous)
                throw new ArgumentException("The request support only continuous contarcts", "contract");

            WriteAsync(
                new ClientRequest
                {
                    Price =
                        new PriceRequest
                        {
                            Type = SubscriptionType.History,
                            ContinuousContractRule = ContinuousContractRule.ToContinuousContractRule(contract.BaseContract.ContinuousContractRule),
                            ContractID = contract.ID,
                            Subscribe = SubscribeType.ContractOffsetsRequest
                        }
                }
                );
        }

        /// <summary>
        /// Offsets are stored on the base contract, then the continuous machine applies them to its
        /// subscriptions.
        /// </summary>
        private void ProcessContinuousContractOffsets(PriceResponse price)
        {
            Contract contract = Contracts.GetContract(price.ContractID);
            if (contract == null)
                return;
            contract.BaseContract.ContinuousOffsets = price.ContinuousContractOffsets;
            _continuousSubscriptionMachine.ProcessOffsets(contract);
        }

        private void StopContinuousSubscriptionsTasks()
        {
            foreach(var continuousSubscription in GetContinuousSubscriptions())
                continuousSubscription.StopTask();
        }

        /// <summary>
        /// Live variant: rebuilds the list and raises the changed event.
        /// </summary>
        private void ProcessAllocationBlockDescriptions(TORLAFEN.Data.UserAllocationBlockList allocationBlocksData)
        {
            FillAllocationBlockDescriptions(allocationBlocksData);
            _client.FireOnAllocationBlocksChanged(AllocationBlocks);
        }

        /// <summary>
        /// Converts each block to its wire form: account ID, lots as weight and index per item.
        /// </summary>
        internal void SubmitAllocationBlocks(AllocationBlockList allocationBlocks)
        {
            var allocationBlocksData = new List<TORLAFEN.Data.AllocationBlockDesc>();
            foreach (var ab in allocationBlocks)
            {
                var abDesc = new TORLAFEN.Data.AllocationBlockDesc { AllocationRule = ab.Rule, Name = ab.Name };
                foreach (var item in ab.Items)
                    abDesc.AllocationMap.Add(new TORLAFEN.Data.AllocationBlockItemDesc { AccountId = item.Account.ID, Weight = item.Lots, Index = item.Index });
                allocationBlocksData.Add(abDesc);
            }
            Write(new ClientRequest
                        {
                            AllocationBlocks = new TORLAFEN.Data.UserAllocationBlockList { Items = allocationBlocksData }
                        });
        }

        internal void DisconnectClient(LoggedUserSession loggedUserClient)
        {
            Write(new ClientRequest
                        {
                            LoggedUserSessionCommand =
                                new LoggedUserSessionCommand
                                {
                                    CommandType = LoggedUserSessionCommandType.Disconnect,
                                    LoggedUserSession = loggedUserClient
                                }
                        });
        }

        internal void SetLoggingConfig(LoggingConfiguration config)
        {
            _connection.SetLoggingConfig(config);
        }

        /// <summary>
        /// The setter replaces the simulation each time with a 1-second timeout; the getter treats
        /// a missing simulation as disabled.
        /// </summary>
        public bool ReducedDataFeed
        {
            get
            {
                return _connection.SlowConnectionSimulation != null && _connection.SlowConnectionSimulation.Enabled;
            }
            set
            {
                _connection.SlowConnectionSimulation = new SlowConnectionSimulation
                {
                    Enabled = value,
                    Timeout = TimeSpan.FromMilliseconds(1000)
                };
            }
        }

        /// <summary>
        /// Inside an app that shares this assembly's key, the caller must hold unrestricted API
        /// access. If not, the top identifier pushed on AppIdentifiers is used, and the reserved or
        /// empty UUID is refused. Otherwise the remoting UUID is used in remoting mode, the
        /// connection UUID when not.
        /// </summary>
        internal string SelectUUID()
        {
            if (IsTORLAFENExecuting)
            {
                try
                {
                    new APIAccessPermission(PermissionState.Unrestricted).Demand();
                }
                catch (SecurityException e)
                {
                    string appUUID = AppIdentifiers.Count > 0 ? AppIdentifiers.Peek() : string.Empty;
                    if (IsTorlafenUUID(appUUID) || string.IsNullOrEmpty(appUUID))
                        throw new SecurityException("Your code can not use Trader's UUID or empty UUID. Please call torlafenClient.UsingUUID() with your registered UUID.", e);
                    return appUUID;
                }
            }

            return _client.InRemoting ? RemotingUUID : UUID;
        }

        /// <summary>
        /// Case-insensitive comparison, so a differently cased reserved UUID is still refused.
        /// </summary>
        private bool IsTorlafenUUID(string value)
        {
            return string.Compare(value, Connection.UUIDTorlafen, StringComparison.OrdinalIgnoreCase) == 0;
        }

        /// <summary>
        /// The error goes to the client first. A system message is sent when the client did not
        /// handle it and tracking is on, or when the stack trace passes IsTorlafenStackTrace.
        /// </summary>
        internal void HandleCaughtException(ClientResponse response, Exception ex)
        {
            var softwareErrorException = new SoftwareErrorException(ex);
            var handled = _client.FireOnError(softwareErrorException);
            if ((!handled && _client.TrackUnhandledExceptions) || IsTorlafenStackTrace(ex))
                SendSysMessage(ex, "Error {0} processing {1}", ex, response);
        }

        /// <summary>
        /// Walks the exception's frames, skipping those without a method or in "System" or unnamed
        /// namespaces. Any remaining frame from an unsigned assembly gives false; otherwise, and
        /// also when inspecting the trace fails, the result is true.
        /// </summary>
        private bool IsTorlafenStackTrace(Exception ex)
        {
            try
            {
                StackTrace trace = new StackTrace(ex, false); //We don't need the source
                for (int i = 0; i < trace.FrameCount; i++)
                {
                    StackFrame frame = trace.GetFrame(i);
                    MethodBase method = frame.GetMethod();
                    if (method == null)
                        continue;
                    Type type = method.ReflectedType;
                    if (type.Namespace == null || type.Namespace.StartsWith("System"))
                        continue;
                    if (!Loader.IsAssemblySigned(type.Assembly))
                        return false;
                }
            }
            catch
            {
                return true;
            }
            return true;
        }

        /// <summary>
        /// Contract IDs are sent only when subscribing; an unsubscribe request carries none.
        /// </summary>
        internal void DoVolatilitySubscription(bool isSubscribe, IEnumerable<Contract> contracts)
        {
            Write(new ClientRequest
                        {
                            Volatility = new VolatilityRequest
                                             {
                                                 IsSubscribe = isSubscribe,
                                                 Contracts = isSubscribe && contracts != null ? new List<int>(contracts.Select(c => c.ID)) : null
                                             }
                        });
        }

        /// <summary>
        /// Stores volatility only for contracts known as non-pit. A full update (or an unsubscribe)
        /// sets IsVolatilitySubscribed, resets every contract not in the update, and raises one
        /// subscription event. A partial update raises one event per changed contract.
        /// </summary>
        private void ProcessVolatility(VolatilityResponse response)
        {
            var isFullUpdate = response.IsFullUpdate || !response.IsSubscribed;
            var isSubscribed = response.IsSubscribed;
            var updated = response.ContractsVolatility.NotNull()
                .Select(v => new { Contract = Contracts.GetContract(v.ContractID, false), Volatility = v })
                .Where(t => t.Contract != null)
                .Select(t => ContractsVolatility.AddOrUpdate(new ContractVolatility(t.Contract, t.Volatility)))
                .ToDictionary(v => v.ID);

            if (isFullUpdate)
            {
                IsVolatilitySubscribed = isSubscribed;
                foreach (var v in ContractsVolatility.Where(v => !updated.ContainsKey(v.ID)))
                    v.ResetValues();
                _client.FireOnVolatilitySubscriptionChanged(isSubscribed, updated.Values);
            }
            else
            {
                foreach (var v in updated.Values)
                    _client.FireOnContractVolatilityChanged(v.Contract, v);
            }
        }

    }

}
