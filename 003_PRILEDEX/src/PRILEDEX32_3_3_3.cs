/*
 * Exposes a market-data client library to COM callers as one class that connects, looks up
 * contracts by name, subscribes to live prices and ticks, and requests historical ticks, minute
 * bars and daily bars. Calls on PRILEDEXClass return an int status or subscription ID at once.
 * Results arrive later through library events, which the class raises again as its own events, and
 * COM clients receive these through the PRILEDEXEvents2 source interface. Contracts reported by
 * the library are cached in three hashtables by kind, and every lookup by name reads those tables.
 * TORLAFENConnect must have run, and the contract lists that a login triggers must have arrived,
 * before subscriptions or history requests can find a contract.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections;
using TORLAFEN.API;
using TORLAFEN.Data;
using Contract = TORLAFEN.API.Contract;


namespace PRILEDEX
{
    /// <summary>
    /// Declares the same calls as IPRILEDEXInterface plus IsContractReady. PRILEDEXClass lists only
    /// IPRILEDEX3Interface among its implemented types, and that interface declares these members
    /// as well.
    /// </summary>
    [Guid("02DD9F81-66EB-4e09-A33C-147B2839E284")]
    public interface IPRILEDEX2Interface
    {
        /// <summary>
        /// In PRILEDEXClass, 0 means nothing was done or the contract was not found. Subscription
        /// and history calls return the library's subscription ID on success, and other calls
        /// return 1.
        /// </summary>
        int TORLAFENConnect(string strServer, int numPort, string strLogin, string strPassword);
        int TORLAFENDisconnect();
        int TORLAFENSubscribe(string strContract);
        int TORLAFENUnsubscribe(string strContract);
        int RequestSymbolList();
        int RequestTicks(string strContract, DateTime StartTime, DateTime FinishTime);
        int RequestMinutes(string strContract, DateTime StartTime, DateTime FinishTime);
        int RequestDays(string strContract, DateTime StartTime, DateTime FinishTime);
        int CheckCompleteRequest(string strContract);
        int OnDestroy();
        int IsContractReady(string strContract);

    }

    /// <summary>
    /// Extends the IPRILEDEX2Interface calls with per-kind contract list requests. This is the only
    /// interface PRILEDEXClass implements, and with ClassInterfaceType.None it is the call surface
    /// COM clients get.
    /// </summary>
    [Guid("91D76829-BFEF-4289-8F1A-2103B2274779")]
    public interface IPRILEDEX3Interface
    {
        int TORLAFENConnect(string strServer, int numPort, string strLogin, string strPassword);
        int TORLAFENDisconnect();
        int TORLAFENSubscribe(string strContract);
        int TORLAFENUnsubscribe(string strContract);
        int RequestSymbolList();
        int RequestTicks(string strContract, DateTime StartTime, DateTime FinishTime);
        int RequestMinutes(string strContract, DateTime StartTime, DateTime FinishTime);
        int RequestDays(string strContract, DateTime StartTime, DateTime FinishTime);
        int CheckCompleteRequest(string strContract);
        int OnDestroy();
        int IsContractReady(string strContract);
        /// <summary>
        /// The symbol only changes the order in which base contracts are requested, as
        /// RequestContracts shows; every base contract of the kind is requested whatever it is.
        /// </summary>
        int RequestFutureSymbolList(string strSymbol);
        int RequestOptionSymbolList(string strSymbol);
        int RequestForexSymbolList(string strSymbol);
    }

    /// <summary>
    /// Base call set, without IsContractReady and without the per-kind list requests.
    /// </summary>
    [Guid("BD8CA762-B2B9-4ac4-A37C-10F6046F6DCA")]
    public interface IPRILEDEXInterface
    {
        int TORLAFENConnect(string strServer, int numPort, string strLogin, string strPassword);
        int TORLAFENDisconnect();
        int TORLAFENSubscribe(string strContract);
        int TORLAFENUnsubscribe(string strContract);
        int RequestSymbolList();
        int RequestTicks(string strContract, DateTime StartTime, DateTime FinishTime);
        int RequestMinutes(string strContract, DateTime StartTime, DateTime FinishTime);
        int RequestDays(string strContract, DateTime StartTime, DateTime FinishTime);
        int CheckCompleteRequest(string strContract);
        int OnDestroy();
    }

    /// <summary>
    /// PRILEDEXClass raises this once per contract, the first time the contract is added to its
    /// kind's table, whatever the kind.
    /// </summary>
    public delegate void OnContractDataDelegate(string strSymbol, string strBaseSymbol, string strDescription, DateTime ExpDate, string strExchange, int PriceScale);
    /// <summary>
    /// Bars arrive as parallel arrays, with index i of each array describing one bar. The last
    /// argument, named Updatable, receives the subscription ID that RequestDays returned, so a
    /// caller can match bars to a request.
    /// </summary>
    public delegate void OnDaysReceivedDelegate(string strSymbol, DateTime[] DayTime, double[] Open, double[] High, double[] Low, double[] Close, int[] Volume,
                                             DateTime StartRange, DateTime EndRange, int Updatable);
    public delegate void OnDisconnectedDelegate(bool Unexpected);
    public delegate void OnErrorDelegate(string strMessage);
    public delegate void OnForexContractDataDelegate(string strSymbol, string strBaseSymbol, string strDescription, DateTime ExpDate, string strExchange, int PriceScale);
    /// <summary>
    /// Raised for every futures contract in each contract-list response, and again when
    /// RequestFutureSymbolList replays the cached table, so one contract can be reported several
    /// times.
    /// </summary>
    public delegate void OnFutureContractDataDelegate(string strSymbol, string strBaseSymbol, string strDescription, DateTime ExpDate, string strExchange, int PriceScale, double TickSize, double ContrSize);
    public delegate void OnLoginCompleteDelegate();
    public delegate void OnLoginFailedDelegate(string strReason);
    /// <summary>
    /// Same layout as OnDaysReceivedDelegate, used for sub-day bars; RequestMinutes asks for
    /// 1-minute bars.
    /// </summary>
    public delegate void OnMinutesReceivedDelegate(string strSymbol, DateTime[] MinuteTime, double[] Open, double[] High, double[] Low, double[] Close, int[] Volume,
                                             DateTime StartRange, DateTime EndRange, int Updatable);
    public delegate void OnOptionContractDataDelegate(string strSymbol, string strBaseSymbol, string strDescription, DateTime ExpDate, string strExchange, int PriceScale, float Strike, bool Put);

    /// <summary>
    /// Event interface without the per-kind contract events. PRILEDEXClass names only
    /// PRILEDEXEvents2 in ComSourceInterfaces, so this interface is not connected to the class.
    /// </summary>
    [ComVisible(true), Guid("57541069-6A96-4433-B036-B22D5CEC2936"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface PRILEDEXEvents : IDisposable
    {
        void OnLoginComplete();
        void OnLoginFailed(string strReason);
        void OnDisconnected(bool Unexpected);
        void OnPriceChanged(string strContract, double Last, int LastVol, double Ask, int AskVol, double Bid, int BidVol, double Open, double High, double Low, double Prev, int TotalVol, DateTime LastTime);
        void OnContractData(string strSymbol, string strBaseSymbol, string strDescription, DateTime ExpDate, string strExchange, int PriceScale);
        void OnTicksReceived(string strSymbol, DateTime[] TickTime, float[] TickPrice, ushort[] TickSize, DateTime StartRange, DateTime EndRange, int Updatable);
        void OnMinutesReceived(string strSymbol, DateTime[] MinuteTime, double[] Open, double[] High, double[] Low, double[] Close, int[] Volume,
                                     DateTime StartRange, DateTime EndRange, int Updatable);
        void OnDaysReceived(string strSymbol, DateTime[] DayTime, double[] Open, double[] High, double[] Low, double[] Close, int[] Volume,
                                 DateTime StartRange, DateTime EndRange, int Updatable);
        void OnError(string strMessage);
        
    }

    /// <summary>
    /// COM source interface of PRILEDEXClass. COM interop ties each method here to the class event
    /// of the same name, so names and argument lists must stay in step on both sides.
    /// </summary>
    [ComVisible(true), Guid("D1066A4C-6027-4010-BD8A-61C43C54FF0C"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface PRILEDEXEvents2 : IDisposable
    {
        void OnLoginComplete();
        void OnLoginFailed(string strReason);
        void OnDisconnected(bool Unexpected);
        void OnPriceChanged(string strContract, double Last, int LastVol, double Ask, int AskVol, double Bid, int BidVol, double Open, double High, double Low, double Prev, int TotalVol, DateTime LastTime);
        void OnContractData(string strSymbol, string strBaseSymbol, string strDescription, DateTime ExpDate, string strExchange, int PriceScale);
        void OnTicksReceived(string strSymbol, DateTime[] TickTime, float[] TickPrice, ushort[] TickSize, DateTime StartRange, DateTime EndRange, int Updatable);
        void OnMinutesReceived(string strSymbol, DateTime[] MinuteTime, double[] Open, double[] High, double[] Low, double[] Close, int[] Volume,
                                     DateTime StartRange, DateTime EndRange, int Updatable);
        void OnDaysReceived(string strSymbol, DateTime[] DayTime, double[] Open, double[] High, double[] Low, double[] Close, int[] Volume,
                                 DateTime StartRange, DateTime EndRange, int Updatable);
        void OnError(string strMessage);
        void OnFutureContractData(string strSymbol, string strBaseSymbol, string strDescription, DateTime ExpDate, string strExchange, int PriceScale, double TickSize, double ContrSize);
        void OnOptionContractData(string strSymbol, string strBaseSymbol, string strDescription, DateTime ExpDate, string strExchange, int PriceScale, float Strike, bool Put);
        void OnForexContractData(string strSymbol, string strBaseSymbol, string strDescription, DateTime ExpDate, string strExchange, int PriceScale);
    }


    /// <summary>
    /// Holds one library client and the contract caches of its session. The expected order is:
    /// connect, wait for OnLoginComplete and the contract events that follow it, then subscribe or
    /// request data by contract name.
    /// </summary>
    [ComVisible(true), Guid("32670EAD-F06B-4409-A668-240C2BB2C7C6"), ClassInterface(ClassInterfaceType.None), ComSourceInterfaces(typeof(PRILEDEXEvents2))]
    public class PRILEDEXClass : IPRILEDEX3Interface
    {
        /// <summary>
        /// Each event is raised only when it has a handler, because every raise site in the class
        /// tests it for null first.
        /// </summary>
        public event OnLoginCompleteDelegate OnLoginComplete;
        public event OnLoginFailedDelegate OnLoginFailed;
        public event OnDisconnectedDelegate OnDisconnected;
        public event OnPriceChangedDelegate OnPriceChanged;
        public event OnContractDataDelegate OnContractData;
        public event OnTicksReceivedDelegate OnTicksReceived;
        public event OnMinutesReceivedDelegate OnMinutesReceived;
        public event OnDaysReceivedDelegate OnDaysReceived;
        public event OnErrorDelegate OnError;
        public event OnFutureContractDataDelegate OnFutureContractData;
        public event OnOptionContractDataDelegate OnOptionContractData;
        public event OnForexContractDataDelegate OnForexContractData;

        /// <summary>
        /// Only the client and the option flag are set here; the hashtables stay null until the
        /// first TORLAFENConnect.
        /// </summary>
        public PRILEDEXClass()
        {
            torlafenClient1 = null;
            bOptListRequested = false;

        }
        /// <summary>
        /// Creates the caches and the client when they are absent, attaches the library handlers
        /// and starts the connection. Returns 1 when Connect did not throw; whether the login
        /// succeeded is reported later through OnLoginComplete or OnLoginFailed.
        /// </summary>
        public int TORLAFENConnect(string strServer, int numPort, string strLogin, string strPassword)
        {
            int iRet = 0;
            // Created only when null, so contracts cached in an earlier session survive a
            // disconnect and reconnect; only the futures table is cleared, at each login.
            if (torlafenFutureContractList == null) torlafenFutureContractList = new Hashtable();
            if (torlafenOptionContractList == null) torlafenOptionContractList = new Hashtable();
            if (torlafenForexContractList == null) torlafenForexContractList = new Hashtable();
            if (RTSubscriptions == null) RTSubscriptions = new Hashtable();

            // TORLAFENDisconnect sets this field to null, so after a disconnect a new client is
            // built here.
            if (torlafenClient1 == null) torlafenClient1 = new TORLAFENClient();

            if(torlafenClient1 == null) return 0;
            // Handlers are attached on every call. Calling this twice without TORLAFENDisconnect in
            // between attaches them twice, and each library event is then raised twice.
            torlafenClient1.OnLoginComplete += new OnLoginCompleteEvent(torlafenClient1_OnLoginComplete);
            torlafenClient1.OnDisconnected += new OnDisconnectedEvent(torlafenClient1_OnDisconnected);
            torlafenClient1.OnLoginFailed += new OnLoginFailedEvent(torlafenClient1_OnLoginFailed);
            torlafenClient1.OnPriceChanged += new OnPriceChangedEvent(torlafenClient1_OnPriceChanged);
            torlafenClient1.OnTicksReceived += new OnTicksReceivedEvent(torlafenClient1_OnTicksReceived);
            torlafenClient1.OnBarsReceived += new OnBarsReceivedEvent(torlafenClient1_OnBarsReceived);
            torlafenClient1.OnHistoryReceived += new OnHistoryReceivedEvent(torlafenClient1_OnHistoryReceived);
            torlafenClient1.OnError += new OnErrorEvent(torlafenClient1_OnError);
            torlafenClient1.OnContractsChanged += new OnContractsChangedEvent(torlafenClient1_OnContractsChanged);
            try
            {
                // An exception from Connect is caught, reported through OnError and leaves the
                // return value at 0, while the handlers attached above stay attached.
                torlafenClient1.Connect(strServer, numPort, strLogin, strPassword, false);
                iRet = 1;

            }
            catch (Exception e)
            {
                if (OnError != null) OnError("Connect failed: " + e.Message);
            }

            return iRet;
        }

        /// <summary>
        /// Detaches the same handlers TORLAFENConnect attached. Removing works with new delegate
        /// instances because delegate equality compares target and method. The client is dropped
        /// even when Disconnect throws, so the next TORLAFENConnect builds a fresh one.
        /// </summary>
        public int TORLAFENDisconnect()
        {
            if (torlafenClient1 == null) return 0;

            torlafenClient1.OnLoginComplete -= new OnLoginCompleteEvent(torlafenClient1_OnLoginComplete);
            torlafenClient1.OnDisconnected -= new OnDisconnectedEvent(torlafenClient1_OnDisconnected);
            torlafenClient1.OnLoginFailed -= new OnLoginFailedEvent(torlafenClient1_OnLoginFailed);
            torlafenClient1.OnPriceChanged -= new OnPriceChangedEvent(torlafenClient1_OnPriceChanged);
            torlafenClient1.OnTicksReceived -= new OnTicksReceivedEvent(torlafenClient1_OnTicksReceived);
            torlafenClient1.OnBarsReceived -= new OnBarsReceivedEvent(torlafenClient1_OnBarsReceived);
            torlafenClient1.OnHistoryReceived -= new OnHistoryReceivedEvent(torlafenClient1_OnHistoryReceived);
            torlafenClient1.OnError -= new OnErrorEvent(torlafenClient1_OnError);
            torlafenClient1.OnContractsChanged -= new OnContractsChangedEvent(torlafenClient1_OnContractsChanged);
            
            try
            {

                torlafenClient1.Disconnect();
            }
            catch(Exception e)
            {
                if (OnError != null) OnError("Disconnect failed: " + e.Message);
            }
            torlafenClient1 = null;
            // Forces a full collection and waits for pending finalizers before returning, so the
            // dropped client can be finalized if nothing else still references it.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            return 1;
        }
        /// <summary>
        /// Looks in futures, then forex, then options, and returns the first match. If a name
        /// exists in two tables, the earlier one wins. Returns 0 with no client or no match. The
        /// contract tables must already exist, which holds once TORLAFENConnect has run.
        /// </summary>
        public int GetContractByString(string strContract, ref Contract c)
        {
            int iRet = 0;
            if (torlafenClient1 == null) return iRet;
            // A Hashtable indexer yields null for a missing key, so each miss falls through to the
            // next table.
            c = (Contract)torlafenFutureContractList[strContract];
            if (c == null)
            {
                c = (Contract)torlafenForexContractList[strContract];
            }
            if (c == null)
            {
                c = (Contract)torlafenOptionContractList[strContract];
            }
            if (c != null)
            {
                iRet = 1;
            }
            return iRet;
        }
        /// <summary>
        /// Subscribes the contract for price updates, which come back as OnPriceChanged, and for
        /// ticks starting at the current UTC time, then returns the tick subscription's ID. Returns
        /// 0 when the name is in none of the contract tables.
        /// </summary>
        public int TORLAFENSubscribe(string strContract)
        {
            int iRet = 0;
            Contract c = null;
            iRet = GetContractByString(strContract, ref c);
            if (iRet == 1)
            {
                try
                {
                    //subscribe for prices
                    torlafenClient1.Subscribe(c);
                    DateTime dt = DateTime.UtcNow;

                    //subscribe for real time ticks (only for those contracts)
                    // specified in UseRealTimeTicksForContracts parameter of TORLAFENClient
                    Subscription s = torlafenClient1.SubscribeTicks(c, dt);
                    // Stored by the caller's contract string so TORLAFENUnsubscribe can cancel it and
                    // the tick handler can pick out live ticks. Subscribing again overwrites the
                    // earlier entry.
                    RTSubscriptions[strContract] = s;
                    // The tick handler compares incoming updatable ticks against this same ID, and
                    // it arrives as the last argument of OnTicksReceived.
                    iRet = s.ID;
                }
                catch(Exception e)
                {
                    if (OnError != null) OnError("Subscribe failed: " + e.Message);
                }
            }
            return iRet;
        }
        /// <summary>
        /// Cancels the tick subscription stored under this exact string, if any, then stops price
        /// updates. Returns 1 whenever the contract is found, even if a library call throws; the
        /// error then goes to OnError.
        /// </summary>
        public int TORLAFENUnsubscribe(string strContract)
        {
            int iRet = 0;
            Contract c = null;
            iRet = GetContractByString(strContract, ref c);
            if (iRet == 1)
            {
                try
                {
                    Subscription s = (Subscription)RTSubscriptions[strContract];
                    if (s != null)
                    {
                        torlafenClient1.CancelSubscription(s);
                        // Removed only after CancelSubscription returns, so if that call throws,
                        // the entry stays and a later unsubscribe tries it again.
                        RTSubscriptions.Remove(strContract);
                    }
                    torlafenClient1.Unsubscribe(c);
                }
                catch(Exception e)
                {
                    if (OnError != null) OnError("Unsubscribe failed: " + e.Message);
                }
            }
            return iRet;
        }
        /// <summary>
        /// Needs both a client and an OnContractData handler. Contracts come back through the
        /// contracts-changed handler, which raises OnContractData only for keys not yet cached. A
        /// repeat call therefore reports only new contracts, or futures dropped by the table clear
        /// at a later login. Options are requested only once the option flag is set.
        /// </summary>
        public int RequestSymbolList()
        {
            int iRet = 0;
            if(torlafenClient1 == null || OnContractData == null) return 0;
            
            RequestAllContracts();
            // 1 means only that requests were issued; the contract list arrives later through
            // events.
            iRet = 1;
            return iRet;
        }
        /// <summary>
        /// Replays every cached futures contract through OnFutureContractData at once, then
        /// requests all futures base contracts, those whose name starts with strSymbol's first
        /// character first. Each response raises OnFutureContractData again for every contract, so
        /// cached contracts are reported twice. Returns 1 when at least one futures base contract
        /// exists.
        /// </summary>
        public int RequestFutureSymbolList(string strSymbol)
        {
            int iRet = 0;
            foreach (Contract c in torlafenFutureContractList.Values)
            {
                if (OnFutureContractData != null) OnFutureContractData(c.Symbol, c.BaseSymbol, c.Name, c.ExpirationDate, c.Exchange.ToString(), c.PriceFormat, c.TickSize, c.ContractSize);
            }
            iRet = RequestFutureContracts(strSymbol) == true ? 1 : 0;
            return iRet;
        }
        /// <summary>
        /// Sets the option flag before replaying, so later logins and RequestSymbolList calls also
        /// request option lists. Otherwise it behaves like RequestFutureSymbolList for options.
        /// </summary>
        public int RequestOptionSymbolList(string strSymbol)
        {
            int iRet = 0;
            bOptListRequested = true;
            foreach (Contract c in torlafenOptionContractList.Values)
            {
                if (OnOptionContractData != null) OnOptionContractData(c.Symbol, c.BaseSymbol, c.Name, c.ExpirationDate, c.Exchange.ToString(), c.PriceFormat, c.Strike, c.Put);
            }
            iRet = RequestOptionContracts(strSymbol) == true ? 1 : 0;
            return iRet;
        }
        /// <summary>
        /// Forex version of RequestFutureSymbolList; as in every contract event, PriceScale is the
        /// contract's PriceFormat.
        /// </summary>
        public int RequestForexSymbolList(string strSymbol)
        {
            int iRet = 0;
            foreach (Contract c in torlafenForexContractList.Values)
            {
                if (OnForexContractData != null) OnForexContractData(c.Symbol, c.BaseSymbol, c.Name, c.ExpirationDate, c.Exchange.ToString(), c.PriceFormat);
            }
            iRet = RequestForexContracts(strSymbol) == true ? 1 : 0;
            return iRet;
        }
        /// <summary>
        /// Asks for historical ticks between the two times. Returns the subscription ID, or 0 when
        /// the contract is unknown or the request throws. Ticks forwarded by the tick handler carry
        /// this ID as the last argument of OnTicksReceived.
        /// </summary>
        public int RequestTicks(string strContract, DateTime StartTime, DateTime FinishTime)
        {
            int iRet = 0;
            Contract c=null;
            iRet = GetContractByString(strContract, ref c);

            if (iRet == 1)
            {
                try
                {
                    //request specified historical ticks
                    Subscription s = torlafenClient1.RequestTicks(c, StartTime, FinishTime);
                    iRet = s.ID;
                }
                catch(Exception e)
                {
                    iRet = 0;
                    if (OnError != null) OnError("RequestTicks failed: " + e.Message);
                }
            }
            return iRet;
        }
        /// <summary>
        /// Requests bars at a 1-minute interval. The lookup's 1 is replaced by the subscription ID,
        /// and any exception returns 0.
        /// </summary>
        public int RequestMinutes(string strContract, DateTime StartTime, DateTime FinishTime)
        {
            int iRet = 0;
            Contract c=null;
            iRet = GetContractByString(strContract, ref c);
            // A one-minute span has Interval.Days equal to 0, which keeps the response on the
            // minutes path of the bars handler; a span of one day or more would be routed to
            // OnDaysReceived instead.
            TimeSpan span = System.TimeSpan.FromMinutes(1);
            if (iRet == 1)
            {
                try
                {
                    //request specified historical bars
                    Subscription s = torlafenClient1.RequestBars(c, StartTime, FinishTime, span);
                    iRet = s.ID;

                }
                catch(Exception e)
                {
                    iRet = 0;
                    if (OnError != null) OnError("RequestBars failed: " + e.Message);
                }
            }
            return iRet;
        }
        /// <summary>
        /// Daily data goes through RequestHistory, whose responses reach the history handler and
        /// are raised as OnDaysReceived, tagged with the returned ID.
        /// </summary>
        public int RequestDays(string strContract, DateTime StartTime, DateTime FinishTime)
        {
            int iRet = 0;
            Contract c=null;
            iRet = GetContractByString(strContract, ref c);

            if (iRet == 1)
            {
                try
                {
                    //request specified historical data
                    Subscription s = torlafenClient1.RequestHistory(c, StartTime, FinishTime);
                    iRet = s.ID;
                }
                catch(Exception e)
                {
                    iRet = 0;
                    if (OnError != null) OnError("RequestHistory failed: " + e.Message);
                }
            }
            return iRet;
        }
        public int CheckCompleteRequest(string strContract)
        {
            int iRet = 0;
            return iRet;
        }
        /// <summary>
        /// Runs a full garbage collection and returns 1. It neither disconnects nor detaches the
        /// library handlers; TORLAFENDisconnect does that.
        /// </summary>
        public int OnDestroy()
        {
            int iRet = 0;
            GC.Collect();
            GC.WaitForPendingFinalizers();
            iRet = 1;
            return iRet;
        }

        /// <summary>
        /// Returns 1 once the name is in the futures or option table, and 0 while it is in neither,
        /// which is the case until the contract lists have arrived. Only these two tables are
        /// checked.
        /// </summary>
        public int IsContractReady(string strContract)
        {
            // The first name containing " C" or " P" triggers an option-list request for it and
            // sets the flag, so this happens at most once while the flag stays true. For example,
            // "XYZ C100" gives the symbol character 'X': option base contracts whose second
            // character is 'X' are requested first, then those starting with 'X', then the rest.
            if (bOptListRequested == false)
            {
                if (strContract.Contains(" C") || strContract.Contains(" P"))
                {
                    RequestOptionContracts(strContract);
                    bOptListRequested = true;
                }
            }
            if (torlafenFutureContractList[strContract] == null)
            {
                if (torlafenOptionContractList[strContract] != null)
                {
                    return 1;   // contract seems like an option contract
                }
                else
                {
                    return 0;   // filling of list is not complete
                }
            }
            else
            {
                return 1;
            }
        }

        #region Seldezo Utils members
        /// <summary>
        /// Issues a contract-list request for every base contract of the kind in the library's
        /// global groups, and returns true if at least one such base contract exists. strSymbol
        /// only sets the order. With an empty string, all are requested in group order. Otherwise
        /// those whose ToString starts with the symbol's first character go first, and for options
        /// those whose second character matches go before even these. For example, kind Future with
        /// "GC" requests every futures base contract starting with 'G', then all other futures.
        /// </summary>
        bool RequestContracts(ContractKind ContrKind, string strSymbol) // ContractKind 1 - Futures, 3 - Option, 5 - Forex
        {
            bool bRequested = false;
            Hashtable tbAlreadyRequested = new Hashtable();
            if (strSymbol.Length > 0)
            {
                char chSymbol = strSymbol[0];
                if (ContrKind == ContractKind.Option)  // option - look at exch symbol first
                {
                    foreach (TORLAFEN.API.ContractGroup grp in TORLAFENClient.Global.ContractGroups)
                    {
                        foreach (TORLAFEN.API.BaseContract bc in grp.BaseContracts)
                        {
                            // The Length check guards the index of the second character; a
                            // one-character name can only match in the next pass.
                            if (bc.ContractKind == ContrKind && bc.ToString().Length > 1 && bc.ToString()[1] == chSymbol)
                            {
                                bRequested = true;
                                TORLAFENClient.Global.RequestContracts(bc);
                                tbAlreadyRequested[bc.ToString()] = bc;
                            }
                        }
                    }
                }
                foreach (TORLAFEN.API.ContractGroup grp in TORLAFENClient.Global.ContractGroups)
                {
                    foreach (TORLAFEN.API.BaseContract bc in grp.BaseContracts)
                    {
                        // tbAlreadyRequested, keyed by ToString text, skips base contracts the
                        // option pass already requested, so none is requested twice by the first
                        // two passes.
                        if (bc.ContractKind == ContrKind && tbAlreadyRequested[bc.ToString()] == null && bc.ToString().Length > 0 && bc.ToString()[0] == chSymbol)
                        {
                            bRequested = true;
                            TORLAFENClient.Global.RequestContracts(bc);
                            tbAlreadyRequested[bc.ToString()] = bc;
                        }
                    }
                }
            }
            // Runs even for an empty symbol and covers everything not requested above; with an
            // empty symbol this pass alone decides the result.
            foreach (TORLAFEN.API.ContractGroup grp in TORLAFENClient.Global.ContractGroups)
            {
                foreach (TORLAFEN.API.BaseContract bc in grp.BaseContracts)
                {
                    if (bc.ContractKind == ContrKind && tbAlreadyRequested[bc.ToString()] == null)
                    {
                        bRequested = true;
                        TORLAFENClient.Global.RequestContracts(bc);
                    }
                }
            }
            return bRequested;
        }
        bool RequestFutureContracts(string strSymbol)
        {
            return RequestContracts(ContractKind.Future, strSymbol);
        }
        bool RequestOptionContracts(string strSymbol)
        {
            return RequestContracts(ContractKind.Option, strSymbol);
        }
        bool RequestForexContracts(string strSymbol)
        {
            return RequestContracts(ContractKind.Forex, strSymbol);
        }

        /// <summary>
        /// Used by RequestSymbolList. Unlike the login path it keeps the futures table, so
        /// contracts already cached do not raise OnContractData again.
        /// </summary>
        void RequestAllContracts()
        {
            RequestFutureContracts("");
            RequestForexContracts("");
            if (bOptListRequested == true)
            {
                RequestOptionContracts("");
            }
        }
        /// <summary>
        /// Clearing first lets every futures contract in the coming responses be added again and
        /// raise OnContractData again.
        /// </summary>
        void RequestAllFutures()
        {
            torlafenFutureContractList.Clear();
            RequestFutureContracts("");
        }
        /// <summary>
        /// Runs after a successful login. The caller's OnLoginComplete handler runs before the
        /// contract requests go out, so at that moment the tables still hold the previous session's
        /// contracts, and the futures table is emptied right after.
        /// </summary>
        void torlafenClient1_OnLoginComplete()
        {
            if (OnLoginComplete != null) OnLoginComplete();
            RequestAllFutures();
            RequestForexContracts("");
            if (bOptListRequested == true)
            {
                RequestOptionContracts("");
            }
        }
        
        /// <summary>
        /// The library's FailReason reaches the caller only as its ToString text.
        /// </summary>
        void torlafenClient1_OnLoginFailed(FailReason Reason)
        {
            if (OnLoginFailed != null) OnLoginFailed(Reason.ToString());
        }


        void torlafenClient1_OnDisconnected(bool Unexpected)
        {
            if (OnDisconnected != null) OnDisconnected(Unexpected);
        }

        /// <summary>
        /// Every value is read from Contract.CurrentPrice, and the Price argument is not used. The
        /// previous-close argument is derived as last price minus change: Last 101.5 with Change
        /// 1.5 gives 100.
        /// </summary>
        void torlafenClient1_OnPriceChanged(TORLAFEN.API.Contract Contract, TORLAFEN.API.Price Price)
        {
            if (OnPriceChanged != null) OnPriceChanged(Contract.ToString(),
                                                            Contract.CurrentPrice.LastPrice,
                                                            Contract.CurrentPrice.LastVol,
                                                            Contract.CurrentPrice.AskPrice,
                                                            Contract.CurrentPrice.AskVol,
                                                            Contract.CurrentPrice.BidPrice,
                                                            Contract.CurrentPrice.BidVol,
                                                            Contract.CurrentPrice.OpenPrice,
                                                            Contract.CurrentPrice.HighPrice,
                                                            Contract.CurrentPrice.LowPrice,
                                                            Contract.CurrentPrice.LastPrice - Contract.CurrentPrice.Change,
                                                            Contract.CurrentPrice.TotalVol,
                                                            Contract.CurrentPrice.LastDateTime);
        }

        /// <summary>
        /// Ticks of an updatable subscription are forwarded only when its ID matches the one
        /// TORLAFENSubscribe stored for that contract. For example, after two subscribes to one
        /// contract only the second ID is stored, so ticks still arriving on the first are dropped.
        /// Ticks of non-updatable subscriptions are forwarded without that check.
        /// </summary>
        void torlafenClient1_OnTicksReceived(TORLAFEN.API.Subscription Subscr, TORLAFEN.API.Ticks Ticks)
        {
            // Prices changes subscriptions
            if (OnTicksReceived != null && Ticks != null && Subscr != null)
            {
                string strCont = Subscr.Contract.ToString();
                if (Subscr.Updatable)
                {
                    // The lookup key must be the contract's ToString text, which is the same
                    // string TORLAFENSubscribe stored under only when the caller used that text as
                    // strContract.
                    TORLAFEN.API.Subscription sRT = (TORLAFEN.API.Subscription)RTSubscriptions[Subscr.Contract.ToString()];
                    if (sRT != null && Subscr.ID == sRT.ID)
                    {
                        // Subscr.ID fills the argument named Updatable, the same ID the subscribe
                        // or request call returned.
                        OnTicksReceived(strCont,
                                    Ticks.Timestamps,
                                    Ticks.Prices,
                                    Ticks.Volumes,
                                    Subscr.Start,
                                    Subscr.End,
                                    Subscr.ID);
                    }
                }
                else
                {
                    OnTicksReceived(strCont,
                                 Ticks.Timestamps,
                                 Ticks.Prices,
                                 Ticks.Volumes,
                                 Subscr.Start,
                                 Subscr.End,
                                 Subscr.ID);
                }
            }
        }
        /// <summary>
        /// Any subscription whose interval is a day or longer is handed to the history handler and
        /// reported as OnDaysReceived. For example, a 1-day interval has Days 1 and goes there,
        /// while a 23-hour interval has Days 0 and stays here. Empty Bars still raise the event,
        /// with zero-length arrays.
        /// </summary>
        void torlafenClient1_OnBarsReceived(TORLAFEN.API.Subscription Subscr, TORLAFEN.API.Bar[] Bars)
        {
            // for days and weeks instead call RequestHistory or RequestHistoryScroll
            if (Subscr.Interval.Days > 0)
            {
                torlafenClient1_OnHistoryReceived(Subscr, Bars);
                return;
            }
            // Bars request response
            if (OnMinutesReceived != null && Bars != null)
            {
                // Each bar is split into parallel arrays because the event carries one array per
                // field; index i of every array is bar i.
                DateTime[] arDT = new DateTime[Bars.Length];
                double[] arOp = new double[Bars.Length];
                double[] arHi = new double[Bars.Length];
                double[] arLo = new double[Bars.Length];
                double[] arCl = new double[Bars.Length];
                int[] arVol = new int[Bars.Length];
                for (int i = 0; i < Bars.Length; i++)
                {
                    arDT[i] = Bars[i].Timestamp;
                    arOp[i] = Bars[i].Open;
                    arHi[i] = Bars[i].High;
                    arLo[i] = Bars[i].Low;
                    arCl[i] = Bars[i].Close;
                    arVol[i] = Bars[i].Volume;
                }
                // The symbol is the contract's ToString text, the same text used as key in the
                // contract tables, and the subscription ID fills the last slot.
                OnMinutesReceived(Subscr.Contract.ToString(),
                                arDT,
                                arOp,
                                arHi,
                                arLo,
                                arCl,
                                arVol,
                                Subscr.Start,
                                Subscr.End,
                                Subscr.ID);

            }
        }
        /// <summary>
        /// Same conversion as the bars handler, raised as OnDaysReceived. It is reached directly
        /// for RequestDays responses and through the bars handler for day-or-longer intervals.
        /// </summary>
        void torlafenClient1_OnHistoryReceived(TORLAFEN.API.Subscription Subscr, TORLAFEN.API.Bar[] Bars)
        {
            // History request response
            if (OnDaysReceived != null && Bars != null)
            {
                DateTime[] arDT = new DateTime[Bars.Length];
                double[] arOp = new double[Bars.Length];
                double[] arHi = new double[Bars.Length];
                double[] arLo = new double[Bars.Length];
                double[] arCl = new double[Bars.Length];
                int[] arVol = new int[Bars.Length];
                for (int i = 0; i < Bars.Length; i++)
                {
                    arDT[i] = Bars[i].Timestamp;
                    arOp[i] = Bars[i].Open;
                    arHi[i] = Bars[i].High;
                    arLo[i] = Bars[i].Low;
                    arCl[i] = Bars[i].Close;
                    arVol[i] = Bars[i].Volume;
                }
                OnDaysReceived(Subscr.Contract.ToString(),
                                arDT,
                                arOp,
                                arHi,
                                arLo,
                                arCl,
                                arVol,
                                Subscr.Start,
                                Subscr.End,
                                Subscr.ID);

            }
        }

        /// <summary>
        /// Only the exception's message crosses to the caller.
        /// </summary>
        void torlafenClient1_OnError(Exception ex)
        {
            if (OnError != null) OnError(ex.Message);
        }

        /// <summary>
        /// Called by the library with a base contract whose contract list changed. For each
        /// contract, the kind-specific event is raised every time. The contract is cached under its
        /// ToString text, and OnContractData is raised only the first time that key appears in its
        /// kind's table. Contracts of any other kind are neither cached nor reported.
        /// </summary>
        void torlafenClient1_OnContractsChanged(TORLAFEN.API.BaseContract bc)
        {
            foreach (Contract c in bc.Contracts.Values)
            {
                if (bc.ContractKind == ContractKind.Future)
                {
                    if (OnFutureContractData != null) OnFutureContractData(c.Symbol, c.BaseSymbol, c.Name, c.ExpirationDate, c.Exchange.ToString(), c.PriceFormat, c.TickSize, c.ContractSize);
                    // The null test comes before Add because Hashtable.Add throws when the key is
                    // already present.
                    if (torlafenFutureContractList[c.ToString()] == null)
                    {
                        torlafenFutureContractList.Add(c.ToString(), c);
                        if (OnContractData != null) OnContractData(c.Symbol, c.BaseSymbol, c.Name, c.ExpirationDate, c.Exchange.ToString(), c.PriceFormat);
                    }
                }
                else if (bc.ContractKind == ContractKind.Option)
                {
                    if (OnOptionContractData != null) OnOptionContractData(c.Symbol, c.BaseSymbol, c.Name, c.ExpirationDate, c.Exchange.ToString(), c.PriceFormat, c.Strike, c.Put);
                    if (torlafenOptionContractList[c.ToString()] == null)
                    {
                        torlafenOptionContractList.Add(c.ToString(), c);
                        if (OnContractData != null) OnContractData(c.Symbol, c.BaseSymbol, c.Name, c.ExpirationDate, c.Exchange.ToString(), c.PriceFormat);
                    }
                }
                else if (bc.ContractKind == ContractKind.Forex)
                {
                    if (OnForexContractData != null) OnForexContractData(c.Symbol, c.BaseSymbol, c.Name, c.ExpirationDate, c.Exchange.ToString(), c.PriceFormat);
                    if (torlafenForexContractList[c.ToString()] == null)
                    {
                        torlafenForexContractList.Add(c.ToString(), c);
                        if (OnContractData != null) OnContractData(c.Symbol, c.BaseSymbol, c.Name, c.ExpirationDate, c.Exchange.ToString(), c.PriceFormat);
                    }
                }
            }
        }

        #endregion

        /// <summary>
        /// Null before the first connect and after each TORLAFENDisconnect; GetContractByString and
        /// RequestSymbolList test it to tell whether a session exists.
        /// </summary>
        public TORLAFENClient torlafenClient1;
        /// <summary>
        /// Contract caches keyed by Contract.ToString. A lookup with a caller's string finds a
        /// contract only when the caller passes exactly that text.
        /// </summary>
        public Hashtable torlafenFutureContractList;
        public Hashtable torlafenOptionContractList;
        public Hashtable torlafenForexContractList;
        /// <summary>
        /// Maps the caller's contract string to the tick subscription made by TORLAFENSubscribe,
        /// and is emptied entry by entry in TORLAFENUnsubscribe.
        /// </summary>
        public Hashtable RTSubscriptions;
        /// <summary>
        /// Set true by RequestOptionSymbolList, or by IsContractReady on an option-looking name.
        /// Once it is true, logins and RequestSymbolList also request option lists. Only the
        /// constructor sets it to false.
        /// </summary>
        public bool bOptListRequested;
    }


}
