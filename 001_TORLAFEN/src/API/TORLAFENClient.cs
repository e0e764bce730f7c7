/*
 * A trading client that gathers the engine's collections, requests and events behind one object
 * and forwards nearly all of its work to a Core it creates for itself. Orders start as drafts:
 * placing or changing one gives the order, its version and its command one local ID from Core and
 * records them on the order before a ClientRequest is written. Requests to a server order ID only
 * go out once the order has an ID above zero. Connect starts a Windows Forms timer that calls
 * Core.VerifyConnection until Dispose, and every Fire method posts its event through the
 * ThreadingPolicy instead of calling handlers directly. The client can also be shared with other
 * processes over IPC through RemoteHostT.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Net;
using System.Reflection;
using System.Windows.Forms;
using TORLAFEN.API.MarginCalculator;
using TORLAFEN.API.Objects;
using TORLAFEN.API.OSM.Info;
using TORLAFEN.API.Remoting;
using TORLAFEN.Data;
using TORLAFEN.HashTools;
using TORLAFEN.Protocol;
using TORLAFEN.Protocol.ContractMessage;

namespace TORLAFEN.API
{
    /// <summary>
    /// The client: connects to the trading server, holds what the login loaded and raises the
    /// events of the engine. Global is the first client created, then the one that last connected.
    /// </summary>
    public class TORLAFENClient : MarshalByRefObject, IDisposable
    {
        /// <summary>
        /// How often the connection is checked, price events are flushed and the layers pumped.
        /// </summary>
        private const int VerifyInterval = 50;
        /// <summary>
        /// Built in the constructor with this client, and every collection, setting and request
        /// below reads or writes through it; nothing in this class replaces it.
        /// </summary>
        private readonly Core _core;
        /// <summary>
        /// A Windows Forms timer, so its Tick comes through the message loop of the thread that
        /// created the client; a thread without a message loop never gets a tick. It is started
        /// only by Connect and stopped only by Dispose.
        /// </summary>
        private readonly Timer _timer;
        /// <summary>
        /// Null until StartRemoteHost; InRemoting and Dispose both treat null as not hosting.
        /// </summary>
        private RemoteHostT<TORLAFENClient> _remoteHost;
        /// <summary>
        /// The host of the last ConnectRemote, kept for the session. Its finalizer stays off: at
        /// exit it would call the proxy, which throws once the runtime shuts down.
        /// </summary>
        private static RemoteHostT<TORLAFENClient> _remoteConnection;
        /// <summary>
        /// One per process: the hasher computes the module hash once and keeps it.
        /// </summary>
        private static readonly Lazy<ProcessHasher> Hasher = new Lazy<ProcessHasher>(() => new ProcessHasher(Process.GetCurrentProcess()));

        public TORLAFENClient()
        {
            // Only the first client created takes Global here; a second one takes it only when it
            // calls Connect, and Dispose gives it up only if it still holds it.
            if (Global == null) Global = this;
            // Raise reads ThreadingPolicy for every event; in this class it is set only here, so
            // it is never null after construction.
            ThreadingPolicy = new ThreadingPolicy();
            _core = new Core(this);
            Administrator = new AdministratorExtenstion(this, _core);
            // Every client starts with a default LoggingConfiguration; SetLoggingConfig swaps it
            // later.
            _core.SetLoggingConfig(new LoggingConfiguration());
            // Core.VerifyConnection runs on the thread that created the client, from its message loop.
            _timer = new Timer { Interval = VerifyInterval };
            // The handler is attached once here; the timer does nothing until Connect starts it.
            _timer.Tick += (sender, e) => _core.VerifyConnection();
        }

        public static TORLAFENClient Global { get; private set; }

        #region Collections

        public AccountList Accounts => _core.Accounts;
        public AccountList WashAccounts => _core.WashAccounts;
        public OrderList Orders => _core.Orders;
        public ContractList Contracts => _core.Contracts;
        public BaseContractList BaseContracts => _core.BaseContracts;
        public ContractGroupList ContractGroups => _core.ContractGroups;
        public CurrencyList Currencies => _core.Currencies;
        public ExchangeList Exchanges => _core.Exchanges;
        public ClearingHouseList ClearingHouses => _core.ClearingHouses;
        public TraderList Traders => _core.Traders;
        public UserList Users => _core.Users;
        public PropertyList Properties => _core.Props;
        public LoggedUserClientList LoggedUserClients => _core.LoggedUserClients;
        /// <summary>
        /// Unlike the collections above, this list is held by the client itself rather than read
        /// from Core; the field is fixed but its contents are not.
        /// </summary>
        public readonly List<DataFeedEntitlement> DataFeedEntitlements = new List<DataFeedEntitlement>();

        /// <summary>
        /// Made in the constructor with this client and its Core.
        /// </summary>
        public AdministratorExtenstion Administrator { get; private set; }
        /// <summary>
        /// Starts, stops and follows the server-side strategies.
        /// </summary>
        public Strategies.ServerStrategyManager ServerStrategyManager => _core.ServerStrategyManager;
        /// <summary>
        /// Its private setter is used only by the constructor.
        /// </summary>
        public ThreadingPolicy ThreadingPolicy { get; private set; }
        public bool TrackUnhandledExceptions { get; set; }

        /// <summary>
        /// Only forwards to Core; the client keeps no copy of the mode, nor of the two flags below.
        /// </summary>
        public OptionsPLCalculationMode OptionsPLCalculationMode
        {
            get { return _core.OptionsPLCalculationMode; }
            set { _core.OptionsPLCalculationMode = value; }
        }

        public bool UseHypoPnL
        {
            get { return _core.UseHypoPnL; }
            set { _core.UseHypoPnL = value; }
        }

        public bool IsGreekCalculationEnabled
        {
            get { return _core.IsGreekCalculationEnabled; }
            set { _core.IsGreekCalculationEnabled = value; }
        }

        #endregion

        #region Connection

        /// <summary>
        /// Connects to the order port of server and the price port above it, and logs in; the
        /// result arrives as OnLoginComplete or OnLoginFailed.
        /// </summary>
        public void Connect(string server, int port, string login, string password, bool autoReconnect)
        {
            // Whatever the order of construction, the client that connected last becomes Global.
            Global = this;
            // Of the connection features only auto-reconnect is set from here.
            var features = new ConnectionFeatures.Builder().SetAutoReconnect(autoReconnect).Build();
            // Hasher.Value is computed on the first Connect in the process and then shared by
            // every client, so each login sends the same certificate.
            _core.Connect(new ServerInfo(server, port), new NetworkCredential(login, password), features,
                Hasher.Value.Certificate);
            // The timer starts after Core.Connect returns; starting a Windows Forms timer that
            // already runs has no effect, so connecting again is harmless for it.
            _timer.Start();
        }

        public void Disconnect()
        {
            // The timer keeps running after Disconnect, so VerifyConnection is still called every
            // 50 ms until Dispose.
            _core.Disconnect();
        }

        /// <summary>
        /// Loads the execution layers of a signed assembly in front of the connection.
        /// </summary>
        public void AddLayer(Assembly assembly)
        {
            _core.AddLayer(assembly);
        }

        public void SetClientInfo(ClientInfo clientInfo)
        {
            _core.SetClientInfo(clientInfo);
        }

        public void SetLoggingConfig(LoggingConfiguration config)
        {
            _core.SetLoggingConfig(config);
        }

        public void DisconnectClient(LoggedUserClient client)
        {
            // Only the client's Session reaches Core; client must not be null.
            _core.DisconnectClient(client.Session);
        }

        /// <summary>
        /// Offers this client to other processes over IPC under portName.
        /// </summary>
        public bool StartRemoteHost(string portName)
        {
            // The field is set before Start is tried, so even when Start fails Dispose still
            // disposes this host and InRemoting asks it.
            _remoteHost = new RemoteHostT<TORLAFENClient>(portName);
            if (!_remoteHost.Start()) return false;
            // The client becomes the hosted object only after the host has started.
            _remoteHost.HostObject = this;
            return true;
        }

        /// <summary>
        /// The client another process hosts under portName, or null.
        /// </summary>
        public static TORLAFENClient ConnectRemote(string portName)
        {
            // The local end takes a name of its own: portName, a dot, then this process's ID, so
            // processes that connect to the same host do not share it. With portName "Desk" in
            // process 4120 it is "Desk.4120".
            _remoteConnection = new RemoteHostT<TORLAFENClient>(portName + "." + Process.GetCurrentProcess().Id);
            GC.SuppressFinalize(_remoteConnection);
            // On a failed Connect the method returns null, while _remoteConnection still holds the
            // host it tried.
            return _remoteConnection.Connect(portName) ? _remoteConnection.HostObject : null;
        }

        /// <summary>
        /// False when this client does not host itself; the host decides the rest.
        /// </summary>
        internal bool InRemoting => _remoteHost != null && _remoteHost.InRemoting;

        public string RemotingUUID
        {
            get { return _core.RemotingUUID; }
            set { _core.RemotingUUID = value; }
        }

        public void Dispose()
        {
            // The timer goes first so no VerifyConnection tick arrives after Core is disposed; the
            // remote host, if any, is disposed last.
            _timer.Dispose();
            _core.Dispose();
            _remoteHost?.Dispose();
            if (Global == this) Global = null;
        }

        #endregion

        #region Prices and contracts

        /// <summary>
        /// A user subscription, not a permanent one (those are the position-driven ones that lock
        /// the contract), so Unsubscribe can end it.
        /// </summary>
        public void Subscribe(Contract contract)
        {
            _core.DoSubscription(true, contract, false);
        }

        public void Unsubscribe(Contract contract)
        {
            _core.DoSubscription(false, contract, false);
        }

        public void SubscribeDOM(Contract contract)
        {
            _core.DoDOMSubscription(contract, true);
        }

        public void UnsubscribeDOM(Contract contract)
        {
            _core.DoDOMSubscription(contract, false);
        }

        public void SubscribeHistogram(Contract contract)
        {
            _core.DoHistogramSubscription(contract, true);
        }

        public void UnsubscribeHistogram(Contract contract)
        {
            _core.DoHistogramSubscription(contract, false);
        }

        public void SubscribeVolatility(IEnumerable<Contract> contracts)
        {
            _core.DoVolatilitySubscription(true, contracts);
        }

        public void UnsubscribeVolatility()
        {
            // No contracts are given when unsubscribing.
            _core.DoVolatilitySubscription(false, null);
        }

        /// <summary>
        /// Ticks from start on, then every new tick.
        /// </summary>
        public Subscription SubscribeTicks(Contract contract, DateTime start)
        {
            // Ticks use an interval of 0; the end of DateTime.MaxValue and the true flag keep the
            // stream open, while RequestTicks gives an end and false.
            return Request(new Subscription(contract, start, DateTime.MaxValue, 0, true, SubscriptionType.tick));
        }

        public Subscription RequestTicks(Contract contract, DateTime start, DateTime end)
        {
            return Request(new Subscription(contract, start, end, 0, false, SubscriptionType.tick));
        }

        public Subscription RequestBars(Contract contract, DateTime start, DateTime end, TimeSpan interval)
        {
            // The interval is cut to whole minutes: 90 seconds gives 1.5 and then 1, and anything
            // under a minute gives 0.
            return Request(new Subscription(contract, start, end, (int)interval.TotalMinutes, false, SubscriptionType.bar));
        }

        /// <summary>
        /// Daily bars, raised as OnHistoryReceived.
        /// </summary>
        public Subscription RequestHistory(Contract contract, DateTime start, DateTime end)
        {
            // One day is 1440 minutes.
            return Request(new Subscription(contract, start, end, (int)TimeSpan.FromDays(1).TotalMinutes, false, SubscriptionType.History));
        }

        public Subscription Subscribe(Contract contract, Duration duration, BarDescription description)
        {
            return Request(new Subscription(contract, duration, description));
        }

        private Subscription Request(Subscription subscription)
        {
            // Request hands the subscription to Core and returns the same object, which the caller
            // later passes to CancelSubscription.
            _core.Subscribe(subscription);
            return subscription;
        }

        public void CancelSubscription(Subscription subscription)
        {
            _core.Unsubscribe(subscription);
        }

        /// <summary>
        /// Dealer quotes for a forex deal (a swap when swapToContract is set), raised as
        /// OnDealQuoteUpdated until CancelSubscription.
        /// </summary>
        public DealQuoteSubscription RequestDealQuote(Contract contract, Contract swapToContract, int quantity, int quantity2, Currency currency, OrderSide side, DateTime endDate)
        {
            // Request returns the object it was given, so the cast gives back the
            // DealQuoteSubscription just created.
            return (DealQuoteSubscription)Request(new DealQuoteSubscription(contract, swapToContract, quantity, quantity2, currency, side, endDate));
        }

        /// <summary>
        /// Asks for the contracts of a base contract; they arrive with OnContractsChanged.
        /// </summary>
        public void RequestContracts(BaseContract baseContract)
        {
            // Written straight to Core as a ClientRequest carrying only the base contract's ID.
            _core.Write(new ClientRequest { Contracts = new ContractRequest { BaseContractID = baseContract.ID } });
        }

        public void RequestProductCalendar(BaseContract baseContract)
        {
            _core.RequestContractInfo(InfoRequestType.ProductCalendar, baseContract.ID);
        }

        public void RequestContractInfo(InfoRequestType type, Contract contract)
        {
            _core.RequestContractInfo(type, contract.ID);
        }

        public void SymbolLookup(SymbolLookupCriteria criteria)
        {
            _core.SymbolLookupProcessor.Execute(criteria);
        }

        /// <summary>
        /// Looks up the one contract named symbol.
        /// </summary>
        internal void SymbolLookup(string symbol)
        {
            // The criteria carry only the symbol.
            SymbolLookup(new SymbolLookupCriteria(symbol));
        }

        public int RequestCreateContract(Contract contract)
        {
            return _core.RequestCreateContract(contract);
        }

        /// <summary>
        /// An empty compound: add its legs, then ToContract gives the contract to create or trade.
        /// </summary>
        public CustomCompound CreateCustomCompound(CompoundType compoundType)
        {
            // The compound gets this client's Core, not the client.
            return new CustomCompound(_core, compoundType);
        }

        public int SubmitContinuousContractRule(ContinuousContractRule rule)
        {
            // The rule is converted to its protocol form before Core sees it.
            return _core.SubmitContinuousContractRule(new UpdateContinuousContractRuleRequest { Rule = ContinuousContractRule.ToContinuousContractRule(rule) });
        }

        #endregion

        #region Orders

        /// <summary>
        /// A blank draft of a new order: fill it in and place it with PlaceOrderFromDraft.
        /// </summary>
        public OrderDraft CreateOrderDraft()
        {
            // A new order with ID 0 and no current version, so Draft gives it a fresh Version for
            // ID 0.
            return new Draft(this, new Order(0), null);
        }

        /// <summary>
        /// A draft that starts from the current version of order: change it and send it with
        /// ModifyOrder.
        /// </summary>
        public OrderDraft CreateOrderDraft(Order order)
        {
            // Draft clones the order's current version under that version's own ID, so the draft's
            // changes go into the clone.
            return new Draft(this, order, order.Versions.Current);
        }

        public Order PlaceOrder(Account account, Contract contract, OrderSide side, int quantity, OrderType type, double price, double price2)
        {
            // PlaceOrder only fills a blank draft, so it goes through the same checks and local
            // IDs as PlaceOrderFromDraft.
            var draft = CreateOrderDraft();
            draft.Account = account;
            draft.Contract = contract;
            draft.Side = side;
            draft.Quantity = quantity;
            draft.Type = type;
            draft.Price = price;
            draft.Price2 = price2;
            return PlaceOrderFromDraft(draft);
        }

        /// <summary>
        /// Checks the draft, adds the new order under a local ID and sends it; the server's ID
        /// replaces the local one with OnOrderConfirmed.
        /// </summary>
        public Order PlaceOrderFromDraft(OrderDraft draft)
        {
            // Throws TORLAFENException before a local ID is taken or anything is added or written,
            // so a bad draft leaves Orders untouched.
            CheckInvalidOrderParts(draft);
            // register is true, so the order is in Orders before its request is written.
            var order = CreateOrder(draft, true);
            // GetCreateRequest reads Versions.Current, which CreateOrder has just made the draft's
            // version.
            _core.Write(new ClientRequest { Order = GetCreateRequest(order, draft) });
            return order;
        }

        /// <summary>
        /// Sends a new version of the draft's order. Before the order is confirmed, the
        /// modification waits and is sent with the confirmation.
        /// </summary>
        public void ModifyOrder(OrderDraft draft)
        {
            CheckInvalidOrderParts(draft);
            var order = draft.Order;
            // A modification takes its own local ID from the same counter as new orders; the
            // version and the command both carry it.
            int id = _core.GetNextLocalOrderID();
            var version = draft.Version.Clone(id, order);
            var command = NewCommand(id, CommandType.Modify, order, version, draft);
            // The version is added after NewCommand linked it to the command, so the recorded
            // version always has its command.
            order.Versions.Add(version);
            // ID above zero is the test this class uses for a server ID; otherwise the command and
            // version stay recorded on the order and nothing is written here.
            if (order.ID > 0) SendModifyRequest(order.ID, command, version);
        }

        public void CancelOrder(Order order)
        {
            // A cancel carries no version, manual flag or sender location, only a local ID and the
            // Sent state.
            var command = new Command(_core.GetNextLocalOrderID(), DateTime.UtcNow, CommandType.Cancel, CommandState.Sent, order, null, null);
            order.Commands.Add(command);
            // Same server-ID test as ModifyOrder: an unconfirmed order keeps the cancel command
            // without sending it.
            if (order.ID > 0) SendCancelRequest(order.ID, command);
        }

        internal void CheckInvalidOrderParts(OrderDraft draft)
        {
            var invalid = draft.GetInvalidParts();
            // Any set flag fails; the message names every invalid part at once.
            if (invalid != OrderParts.None)
                throw new TORLAFENException("Invalid order parts: {0}", invalid);
        }

        /// <summary>
        /// The order of the draft under a new local ID, with its first version, its create command
        /// and the sent state; register adds it to Orders.
        /// </summary>
        internal Order CreateOrder(OrderDraft draft, bool register)
        {
            // The order that is placed is draft.Order.Clone(), and only that order gets the local
            // ID below.
            var order = draft.Order.Clone();
            order.ID = _core.GetNextLocalOrderID();
            order.Timestamp = DateTime.UtcNow;
            // The order, its first version and its create command all share one local ID; if
            // GetNextLocalOrderID gives 7, order.ID, the version's ID and the command's ID are all
            // 7.
            var version = draft.Version.Clone(order.ID, order);
            // The returned command is not needed here: NewCommand has already added it to
            // order.Commands and linked it to the version.
            NewCommand(order.ID, CommandType.Create, order, version, draft);
            order.Versions.Add(version);
            order.States.Add(new State(OrderState.SENT, order));
            // With register false the order is built the same way but stays out of Orders.
            if (register) _core.Orders.Add(order);
            return order;
        }

        private static Command NewCommand(int id, CommandType type, Order order, Version version, OrderDraft draft)
        {
            // The command starts in the Sent state and takes its manual flag and sender location
            // from the draft.
            var command = new Command(id, DateTime.UtcNow, type, CommandState.Sent, order, draft.IsManual, draft.SenderLocation) { Version = version };
            // The link goes both ways; GetCreateRequest reaches the command through
            // version.Command.
            version.Command = command;
            order.Commands.Add(command);
            return command;
        }

        internal OrderRequest GetCreateRequest(Order order, OrderDraft draft)
        {
            // The request is built from the current version, so CreateOrder must have added it
            // first.
            var version = order.Versions.Current;
            return new OrderRequest
            {
                Order = order.Serialize(),
                Command = version.Command.Serialize(),
                Version = version.Serialize(),
                OrderExtData = ExtData(order, version),
                AllocBlock = order.AllocationBlock?.Serialize(),
            };
        }

        internal void SendModifyRequest(int orderID, Command command, Version version)
        {
            // ExtData stamps the extended data with command.Order.ID, not with orderID.
            var request = new OrderRequest { Command = command.Serialize(), Version = version.Serialize(), OrderExtData = ExtData(command.Order, version) };
            // The command and version were serialized with local IDs; both are overwritten with
            // the server order ID before writing.
            request.Command.OrderID = request.Version.OrderID = orderID;
            _core.Write(new ClientRequest { Order = request });
        }

        internal void SendCancelRequest(int orderID, Command command)
        {
            var request = new OrderRequest { Command = command.Serialize() };
            // Only the command is sent for a cancel, with its order ID set to the server's.
            request.Command.OrderID = orderID;
            _core.Write(new ClientRequest { Order = request });
        }

        private static OrderExtendedData ExtData(Order order, Version version)
        {
            // No extended data on the version gives a request without it.
            var data = version.ExtData?.Serialize();
            if (data != null) data.OrderID = order.ID;
            return data;
        }

        /// <summary>
        /// The draft the client hands out: a new order, or the next version of an existing one.
        /// </summary>
        private sealed class Draft : OrderDraft
        {
            internal Draft(TORLAFENClient client, Order order, Version current) : base(client)
            {
                Order = order;
                // An existing version is cloned under its own ID; with none, a new Version takes
                // the order's ID, which is 0 for a blank draft.
                Version = current != null ? current.Clone(current.ID, order) : new Version(order.ID, order);
            }
        }

        #endregion

        #region Accounts, risk and administration

        /// <summary>
        /// A request with nothing left to calculate (ToProtocol gives null) is not sent.
        /// </summary>
        public void RequestMarginCalculation(MarginCalculatorRequest request)
        {
            var data = request.ToProtocol();
            if (data != null) _core.RequestMarginCalculation(data);
        }

        public void SubmitAllocationBlocks(AllocationBlockList allocationBlocks)
        {
            _core.SubmitAllocationBlocks(allocationBlocks);
        }

        internal void SubmitRiskLimitDetails(IEnumerable<RiskLimitData> data, bool approve, string comment)
        {
            // approve picks both how each limit is serialized and whether the request is an
            // approval or a submission.
            _core.RiskLimitDetailsRequest(RiskLimits(data, approve), approve ? RiskDetailRequestType.Approve : RiskDetailRequestType.Submit, comment);
        }

        private static IEnumerable<RiskLimit> RiskLimits(IEnumerable<RiskLimitData> data, bool approve)
        {
            // A lazy iterator: nothing is serialized until Core enumerates it, and each
            // RiskLimitData can yield several limits, kept in order.
            foreach (var item in data)
                foreach (var limit in item.Serialize(approve))
                    yield return limit;
        }

        internal void SendRiskRequest(IEnumerable<Account> accounts, bool isLiq, bool isLock, bool isFinal, string comment, bool compliance)
        {
            // Each account becomes an owner with only its AccountId set; note that Core takes
            // compliance before isFinal, unlike this method's parameters.
            _core.RiskLimitAdminRequest(Tools.Convert(accounts, a => new RiskLimitOwner { AccountId = a.ID }), isLiq, isLock, compliance, isFinal, comment);
        }

        internal void SendRiskRequest(IEnumerable<Contract> contracts, bool isLiq, bool isLock, bool isFinal, string comment, bool compliance)
        {
            // Same as the account overload, with only ContractId set on each owner.
            _core.RiskLimitAdminRequest(Tools.Convert(contracts, c => new RiskLimitOwner { ContractId = c.ID }), isLiq, isLock, compliance, isFinal, comment);
        }

        internal void RequestCashAdjustment(Account account, Currency currency, double amount, CashChangeReason reason, string comment, DateTime? revertDateTime)
        {
            // The adjustment goes out as an account request; a null revertDateTime sends none.
            _core.Write(new ClientRequest
            {
                Account = new AccountRequest
                {
                    Operation = AccountOperation.CashAdjustment,
                    Balance = new Data.Balance { AccountID = account.ID, CurrencyID = currency.ID, Amount = amount, Reason = reason, Comment = comment },
                    CashAdjustmentRevertTime = revertDateTime
                }
            });
        }

        internal void SubmitDashboard(DashboardMessages messages)
        {
            // The messages are serialized into a dashboard message request.
            _core.Write(new ClientRequest { Message = new MessageRequest { Dashboard = messages.Serialize() } });
        }

        #endregion

        #region Logging

        internal void WriteLog(LogLevel level, string format, params object[] args)
        {
            // With no args the format is written as it is, so braces in it are not parsed;
            // otherwise it is formatted with the invariant culture. WriteLog(LogLevel.Core, "{0}
            // ms", 5) writes "5 ms" under the category "Core".
            Trace.WriteLine(args == null || args.Length == 0 ? format : string.Format(CultureInfo.InvariantCulture, format, args), level.ToString());
        }

        internal void LogCore(string format, params object[] args)
        {
            WriteLog(LogLevel.Core, format, args);
        }

        internal void LogApp(string format, params object[] args)
        {
            WriteLog(LogLevel.Application, format, args);
        }

        #endregion

        #region Events

        /// <summary>
        /// Every event is raised through the threading policy.
        /// </summary>
        private void Raise(Action raise)
        {
            // The handler list is read when the posted action runs, not when the Fire method is
            // called, so a handler added or removed in between counts.
            ThreadingPolicy.Post(raise);
        }

        public event OnLoginCompleteEvent OnLoginComplete;
        public event OnLoginFailedEvent OnLoginFailed;
        public event OnDisconnectedEvent OnDisconnected;
        public event OnForciblyDisconnectedEvent OnForciblyDisconnected;
        public event OnErrorEvent OnError;
        public event OnLoggedUserClientsChangedEvent OnLoggedUserClientsChanged;
        /// <summary>
        /// These three events share one delegate type and have a Fire method each.
        /// </summary>
        public event OnConfigChangedEvent OnRelationsChanged;
        public event OnConfigChangedEvent OnTradersChanged;
        public event OnConfigChangedEvent OnPitGroupsChanged;
        public event OnUserStatusChangedEvent OnUserStatusChanged;
        public event OnUserMessageEvent OnUserMessage;
        public event OnNewsMessageEvent OnNewsMessage;
        public event OnContractsChangedEvent OnContractsChanged;
        public event OnContractChangedEvent OnContractChanged;
        public event OnContractCreatedEvent OnContractCreated;
        public event OnContractRiskLimitChangedEvent OnContractRiskLimitChanged;
        public event OnAccountRiskLimitChangedEvent OnAccountRiskLimitChanged;
        public event OnRiskLimitDetailsReceivedEvent OnRiskLimitDetailsReceived;
        public event OnContinuousContractRuleChangedEvent OnContinuousContractRuleChanged;
        public event OnProductCalendarUpdatedEvent OnProductCalendarUpdated;
        public event OnQuoteDetailsChangedEvent OnQuoteDetailsChanged;
        public event OnIndexComponentsReceivedEvent OnIndexComponentsReceived;
        public event OnContractVolatilityChangedEvent OnContractVolatilityChanged;
        public event OnVolatilitySubscriptionChangedEvent OnVolatilitySubscriptionChanged;
        public event OnCurrencyPriceChangedEvent OnCurrencyPriceChanged;
        public event OnInterestRateChangedEvent OnInterestRateChanged;
        public event OnPriceChangedEvent OnPriceChanged;
        /// <summary>
        /// Same delegate as OnPriceChanged but raised by its own Fire method, so handlers can tell
        /// ticks from other price changes.
        /// </summary>
        public event OnPriceChangedEvent OnPriceTick;
        public event OnDOMChangedEvent OnDOMChanged;
        public event OnTicksReceivedEvent OnTicksReceived;
        public event OnBarsReceivedEvent OnBarsReceived;
        public event OnBarCollectionReceivedEvent OnBarCollectionReceived;
        public event OnHistoryReceivedEvent OnHistoryReceived;
        public event OnHistoryCollectionReceivedEvent OnHistoryCollectionReceived;
        public event OnHistogramReceivedEvent OnHistogramReceived;
        public event OnDealQuoteUpdatedEvent OnDealQuoteUpdated;
        public event OnSymbolLookupEvent OnSymbolLookup;
        public event OnOrderConfirmedEvent OnOrderConfirmed;
        public event OnOrderStateChangedEvent OnOrderStateChanged;
        public event OnOrderFilledEvent OnOrderFilled;
        public event OnCommandUpdatedEvent OnCommandUpdated;
        public event OnPostAllocationEvent OnPostAllocation;
        public event OnAllocationBlocksChangedEvent OnAllocationBlocksChanged;
        public event OnBalanceChangedEvent OnBalanceChanged;
        public event OnAccountSummaryChangedEvent OnAccountSummaryChanged;
        /// <summary>
        /// Average and detailed position changes share a delegate type but are separate events.
        /// </summary>
        public event OnPositionChangedEvent OnAvgPositionChanged;
        public event OnPositionChangedEvent OnDetailedPositionChanged;
        public event OnCompoundPositionGroupChangedEvent OnCompoundPositionGroupChanged;
        public event OnPortfolioMarginChangedEvent OnPortfolioMarginChanged;
        public event OnMarginCalculationCompletedEvent OnMarginCalculationCompleted;
        public event OnOsmAlgoListLoadedEvent OnOsmAlgoListLoaded;

        internal void FireOnLoginComplete() { Raise(() => OnLoginComplete?.Invoke()); }
        internal void FireOnLoginFailed(FailReason reason) { Raise(() => OnLoginFailed?.Invoke(reason)); }
        internal void FireOnDisconnected(bool unexpected) { Raise(() => OnDisconnected?.Invoke(unexpected)); }
        internal void FireOnForciblyDisconnected(string message) { Raise(() => OnForciblyDisconnected?.Invoke(message)); }
        internal void FireOnError(Exception ex) { Raise(() => OnError?.Invoke(ex)); }

        /// <summary>
        /// True when a handler takes the error.
        /// </summary>
        internal bool FireOnError(SoftwareErrorException ex)
        {
            // The error is posted like any other event, so it may not have reached a handler yet
            // when this returns.
            FireOnError((Exception)ex);
            // Reports whether a handler was attached at the moment of the call, not whether one
            // ran.
            return OnError != null;
        }
        /// <summary>
        /// The handler gets LoggedUserClients as read when the posted action runs.
        /// </summary>
        internal void FireOnLoggedUserClientsChanged() { Raise(() => OnLoggedUserClientsChanged?.Invoke(LoggedUserClients)); }
        internal void FireOnRelationsChanged() { Raise(() => OnRelationsChanged?.Invoke()); }
        internal void FireOnTradersChanged() { Raise(() => OnTradersChanged?.Invoke()); }
        internal void FireOnPitGroupsChanged() { Raise(() => OnPitGroupsChanged?.Invoke()); }
        internal void FireOnUserStatusChanged(User user) { Raise(() => OnUserStatusChanged?.Invoke(user)); }
        internal void FireOnUserMessage(User user, string message) { Raise(() => OnUserMessage?.Invoke(user, message)); }
        internal void FireOnNewsMessage(string channel, string message) { Raise(() => OnNewsMessage?.Invoke(channel, message)); }
        internal void FireOnContractsChanged(BaseContract baseContract) { Raise(() => OnContractsChanged?.Invoke(baseContract)); }
        internal void FireOnContractChanged(Contract contract) { Raise(() => OnContractChanged?.Invoke(contract)); }
        internal void FireOnContractCreated(int requestID, Contract contract) { Raise(() => OnContractCreated?.Invoke(requestID, contract)); }
        internal void FireOnContractRiskLimitChanged(Contract contract) { Raise(() => OnContractRiskLimitChanged?.Invoke(contract)); }
        internal void FireOnAccountRiskLimitChanged(Account account) { Raise(() => OnAccountRiskLimitChanged?.Invoke(account)); }
        internal void FireOnRiskLimitDetailsReceivedEvent(RiskLimitDataList list) { Raise(() => OnRiskLimitDetailsReceived?.Invoke(list)); }
        internal void FireOnContinuousContractRuleChanged(int requestID, ContinuousContractRule rule) { Raise(() => OnContinuousContractRuleChanged?.Invoke(requestID, rule)); }
        internal void FireOnProductCalendarUpdated(BaseContract baseContract) { Raise(() => OnProductCalendarUpdated?.Invoke(baseContract)); }
        internal void FireOnQuoteDetailsChanged(Contract contract) { Raise(() => OnQuoteDetailsChanged?.Invoke(contract)); }
        internal void FireOnIndexComponentsReceived(Contract contract) { Raise(() => OnIndexComponentsReceived?.Invoke(contract)); }
        internal void FireOnContractVolatilityChanged(Contract contract, ContractVolatility volatility) { Raise(() => OnContractVolatilityChanged?.Invoke(contract, volatility)); }
        internal void FireOnVolatilitySubscriptionChanged(bool subscribed, ICollection<ContractVolatility> volatility) { Raise(() => OnVolatilitySubscriptionChanged?.Invoke(subscribed, volatility)); }
        internal void FireOnCurrencyPriceChanged(Currency currency, Price price) { Raise(() => OnCurrencyPriceChanged?.Invoke(currency, price)); }
        internal void FireOnInterestRateChanged(Currency currency, InterestRate rate) { Raise(() => OnInterestRateChanged?.Invoke(currency, rate)); }
        internal void FireOnPriceChanged(Contract contract, Price price) { Raise(() => OnPriceChanged?.Invoke(contract, price)); }
        internal void FireOnPriceTick(Contract contract, Price price) { Raise(() => OnPriceTick?.Invoke(contract, price)); }
        internal void FireOnDOMChanged(Contract contract) { Raise(() => OnDOMChanged?.Invoke(contract)); }
        internal void FireOnTicksReceived(Subscription subscription, Ticks ticks) { Raise(() => OnTicksReceived?.Invoke(subscription, ticks)); }
        internal void FireOnBarsReceived(Subscription subscription, Bar[] bars) { Raise(() => OnBarsReceived?.Invoke(subscription, bars)); }
        internal void FireOnBarCollectionReceived(Subscription subscription, Bars bars) { Raise(() => OnBarCollectionReceived?.Invoke(subscription, bars)); }
        internal void FireOnHistoryReceived(Subscription subscription, Bar[] bars) { Raise(() => OnHistoryReceived?.Invoke(subscription, bars)); }
        internal void FireOnHistoryCollectionReceived(Subscription subscription, Bars bars) { Raise(() => OnHistoryCollectionReceived?.Invoke(subscription, bars)); }
        internal void FireOnHistogramReceived(Subscription subscription, Histogram histogram) { Raise(() => OnHistogramReceived?.Invoke(subscription, histogram)); }
        internal void FireOnDealQuoteUpdated(DealQuote dealQuote) { Raise(() => OnDealQuoteUpdated?.Invoke(dealQuote)); }
        internal void FireOnSymbolLookup(SymbolLookupCriteria criteria, ContractList contracts) { Raise(() => OnSymbolLookup?.Invoke(criteria, contracts)); }
        /// <summary>
        /// oldOrderID is the local ID the server's ID replaced on the order.
        /// </summary>
        internal void FireOnOrderConfirmed(Order order, int oldOrderID) { Raise(() => OnOrderConfirmed?.Invoke(order, oldOrderID)); }
        internal void FireOnOrderStateChanged(Order order, OrderState oldState) { Raise(() => OnOrderStateChanged?.Invoke(order, oldState)); }
        internal void FireOnOrderFilled(Order order, Fill fill) { Raise(() => OnOrderFilled?.Invoke(order, fill)); }
        internal void FireOnCommandUpdated(Order order, Command command) { Raise(() => OnCommandUpdated?.Invoke(order, command)); }
        internal void FireOnPostAllocation(Order order, Contract contract, PostAllocationBlock block, PostAllocationCheckResult result) { Raise(() => OnPostAllocation?.Invoke(order, contract, block, result)); }
        internal void FireOnAllocationBlocksChanged(AllocationBlockList blocks) { Raise(() => OnAllocationBlocksChanged?.Invoke(blocks)); }
        internal void FireOnBalanceChanged(Account account, Currency currency) { Raise(() => OnBalanceChanged?.Invoke(account, currency)); }
        /// <summary>
        /// This method raises OnAccountSummaryChanged, despite its name.
        /// </summary>
        internal void FireOnPositionSummaryChanged(Account account, Currency currency) { Raise(() => OnAccountSummaryChanged?.Invoke(account, currency)); }
        internal void FireOnAvgPositionChanged(Account account, Position position) { Raise(() => OnAvgPositionChanged?.Invoke(account, position)); }
        internal void FireOnDetailedPositionChanged(Account account, Position position) { Raise(() => OnDetailedPositionChanged?.Invoke(account, position)); }
        internal void FireOnCompoundPositionGroupChanged(CompoundPositionGroup group, CompoundLegPosition leg) { Raise(() => OnCompoundPositionGroupChanged?.Invoke(group, leg)); }
        internal void FireOnPortfolioMarginChanged(Account account) { Raise(() => OnPortfolioMarginChanged?.Invoke(account)); }
        internal void FireOnMarginCalculationCompleted(MarginCalculatorResponse response) { Raise(() => OnMarginCalculationCompleted?.Invoke(response)); }
        internal void FireOnOsmAlgoListLoaded(AlgoList algoList) { Raise(() => OnOsmAlgoListLoaded?.Invoke(algoList)); }

        #endregion
    }
}
