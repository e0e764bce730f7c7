/*
 * Passes a local delegate across a .NET Remoting boundary by wrapping it in an object derived from
 * MarshalByRefObject, so the remote side calls back through a proxy into this process. Wrap picks
 * a ReDelegate subclass by the delegate's type: three event types map to ReDelegateEmpty, and the
 * rest are looked up by the name "ReDelegate" plus the delegate type's name. It then builds a new
 * delegate of the same type, bound to that subclass's public Slot. Each Slot hands its arguments
 * to execute, which invokes the stored original delegate. EventSubscriberMessageWrapper rewrites
 * an outgoing call message so its only argument is the wrapped delegate.
 */
using System;
using System.Collections;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Lifetime;
using System.Runtime.Remoting.Messaging;
using System.Reflection;

namespace TORLAFEN.API.Remoting
{
    /// <summary>
    /// Because this derives from MarshalByRefObject, a wrapper sent to a remote process travels by
    /// reference, so a remote call to Slot runs here.
    /// </summary>
    class ReDelegate : MarshalByRefObject
    {
        /// <summary>
        /// Holds the original delegate as object; execute casts it to Delegate, so it must be null
        /// or a Delegate.
        /// </summary>
        internal object Signal;

        /// <summary>
        /// Takes the Slot arguments in their declared order and passes them unchanged to the
        /// original delegate.
        /// </summary>
        protected void execute(params object[] args)
        {
            // With no Signal set, a callback does nothing and raises no error.
            if (Signal != null)
            {
                var sig = (Delegate)Signal;

                // DynamicInvoke wraps any exception thrown by the target in
                // TargetInvocationException; rethrowing the inner exception gives the caller the
                // target's own exception type.
                try
                {
                    sig.DynamicInvoke(args);
                }
                catch (TargetInvocationException e)
                {
                    throw e.InnerException;
                }
            }
        }

        /// <summary>
        /// Class must derive from ReDelegate, have a public parameterless constructor and declare
        /// exactly one public Slot whose parameters match DelegateT, or CreateDelegate throws.
        /// </summary>
        static DelegateT Wrap<DelegateT, Class>(object signal)
        {
            ReDelegate rd = Activator.CreateInstance(typeof(Class)) as ReDelegate;
            rd.Signal = signal;
            // The cast goes through object because C# does not allow a direct cast from Delegate
            // to an unconstrained type parameter.
            return (DelegateT)(object)Delegate.CreateDelegate(typeof(DelegateT), rd, rd.GetType().GetMethod("Slot"));
        }

        /// <summary>
        /// The delegate type is taken from the signal itself, so the wrapper has exactly the same
        /// delegate type as the original and can replace it in a call.
        /// </summary>
        static object Wrap(Type Class, object signal)
        {
            var rd = Activator.CreateInstance(Class) as ReDelegate;
            rd.Signal = signal;
            // GetMethod finds Slot by name on the runtime type, so it binds the subclass's Slot
            // even though ReDelegate declares none.
            return Delegate.CreateDelegate(signal.GetType(), rd, rd.GetType().GetMethod("Slot"));
        }

        /// <summary>
        /// Returns the wrapper as object, or null when no matching ReDelegate class exists, in
        /// which case the caller sends the original delegate unchanged. The argument must not be
        /// null, because its GetType is called.
        /// </summary>
        internal static object Wrap(object delegat)
        {
            // These three event types bind to the parameterless Slot of ReDelegateEmpty, so
            // CreateDelegate only succeeds if they take no arguments.
            if (delegat is OnLoginCompleteEvent) return Wrap<OnLoginCompleteEvent, ReDelegateEmpty>(delegat);
            if (delegat is OnBeginEndEventsEvent) return Wrap<OnBeginEndEventsEvent, ReDelegateEmpty>(delegat);
            if (delegat is OnConfigChangedEvent) return Wrap<OnConfigChangedEvent, ReDelegateEmpty>(delegat);
            {
                // Example: a System.EventHandler has the type name "EventHandler", so the lookup
                // finds ReDelegateEventHandler and binds its Slot(object, EventArgs).
                var t = FindReDelegate(delegat.GetType());
                if (t != null)
                    return Wrap(t, delegat);
                return null;
            }
        }

        /// <summary>
        /// Assembly.GetType returns null when no class has the built name. Type.Name of a generic
        /// delegate carries a backtick and an arity, as in "EventHandler`1", so such types find no
        /// class.
        /// </summary>
        static Type FindReDelegate(Type eventType)
        {
            return
                eventType == typeof(OnLoginCompleteEvent) ? typeof(ReDelegateEmpty) :
                eventType == typeof(OnBeginEndEventsEvent) ? typeof(ReDelegateEmpty) :
                eventType == typeof(OnConfigChangedEvent) ? typeof(ReDelegateEmpty) :
                typeof(ReDelegate).Assembly.GetType(typeof(ReDelegate).Namespace + ".ReDelegate" + eventType.Name);
        }
    }

    /// <summary>
    /// Serves every parameterless event that Wrap maps here; Slot forwards an empty argument list.
    /// </summary>
    class ReDelegateEmpty : ReDelegate
    {
        public void Slot()
        {
            execute();
        }
    }

    class ReDelegateEventHandler : ReDelegate
    {
        public void Slot(object sender, EventArgs args)
        {
            execute(sender, args);
        }
    }

    /// <summary>
    /// Each class from here on follows one rule: its name is "ReDelegate" plus the event type's
    /// name, and its Slot parameters match that event's parameters in order. Renaming either side
    /// breaks the lookup, and Wrap then returns null.
    /// </summary>
    class ReDelegateOnErrorEvent : ReDelegate
    {
        public void Slot(Exception ex)
        {
            execute(ex);
        }
    }

    class ReDelegateOnLoginFailedEvent : ReDelegate
    {
        public void Slot(TORLAFEN.Data.FailReason reason)
        {
            execute(reason);
        }
    }

    class ReDelegateOnDisconnectedEvent : ReDelegate
    {
        public void Slot(bool unexpected)
        {
            execute(unexpected);
        }
    }

    class ReDelegateOnForciblyDisconnectedEvent : ReDelegate
    {
        public void Slot(String message)
        {
            execute(message);
        }
    }

    class ReDelegateOnOrderConfirmedEvent : ReDelegate
    {
        public void Slot(API.Order order, int oldOrderID)
        {
            execute(order, oldOrderID);
        }
    }

    class ReDelegateOnOrderStateChangedEvent : ReDelegate
    {
        public void Slot(API.Order order, TORLAFEN.Data.OrderState oldOrderState)
        {
            execute(order, oldOrderState);
        }
    }

    class ReDelegateOnOrderFilledEvent : ReDelegate
    {
        public void Slot(Order order, Fill fill)
        {
            execute(order, fill);
        }
    }

    class ReDelegateOnCommandUpdatedEvent : ReDelegate
    {
        public new void Slot(Order order, Command command)
        {
            execute(order, command);
        }
    }

    class ReDelegateOnPositionChangedEvent : ReDelegate
    {
        public new void Slot(Account account, Position contractPosition)
        {
            execute(account, contractPosition);
        }
    }

    class ReDelegateOnAccountSummaryChangedEvent : ReDelegate
    {
        public new void Slot(Account account, Currency currency)
        {
            execute(account, currency);
        }
    }

    class ReDelegateOnPriceChangedEvent : ReDelegate
    {
        public new void Slot(Contract contract, Price price)
        {
            execute(contract, price);
        }
    }

    class ReDelegateOnCurrencyPriceChangedEvent : ReDelegate
    {
        public new void Slot(Currency currency, Price price)
        {
            execute(currency, price);
        }
    }

    class ReDelegateOnDOMChangedEvent : ReDelegate
    {
        public new void Slot(Contract contract)
        {
            execute(contract);
        }
    }

    class ReDelegateOnBalanceChangedEvent : ReDelegate
    {
        public new void Slot(Account account, Currency currency)
        {
            execute(account, currency);
        }
    }

    class ReDelegateOnUserStatusChangedEvent : ReDelegate
    {
        public new void Slot(User status)
        {
            execute(status);
        }
    }

    class ReDelegateOnUserMessageEvent : ReDelegate
    {
        public new void Slot(User user, String message)
        {
            execute(user, message);
        }
    }

    class ReDelegateOnNewsMessageEvent : ReDelegate
    {
        public new void Slot(String channel, String message)
        {
            execute(channel, message);
        }
    }

    class ReDelegateOnTicksReceivedEvent : ReDelegate
    {
        public new void Slot(Subscription subscription, Ticks ticks)
        {
            execute(subscription, ticks);
        }
    }

    class ReDelegateOnHistoryReceivedEvent : ReDelegate
    {
        public new void Slot(Subscription subscription, Bar[] bars)
        {
            execute(subscription, bars);
        }
    }

    /// <summary>
    /// This has the same Slot signature as its neighbours, but lookup goes by event name, not by
    /// signature, so each event type still needs its own class.
    /// </summary>
    class ReDelegateOnHistoryCollectionReceivedEvent : ReDelegate
    {
        public new void Slot(Subscription subscription, Bar[] bars)
        {
            execute(subscription, bars);
        }
    }

    class ReDelegateOnBarsReceivedEvent : ReDelegate
    {
        public new void Slot(Subscription subscription, Bar[] bars)
        {
            execute(subscription, bars);
        }
    }

    class ReDelegateOnBarCollectionReceivedEvent : ReDelegate
    {
        public new void Slot(Subscription subscription, Bars bars)
        {
            execute(subscription, bars);
        }
    }

    class ReDelegateOnHistogramReceivedEvent : ReDelegate
    {
        public new void Slot(Subscription subscription, Histogram hist)
        {
            execute(subscription, hist);
        }
    }

    class ReDelegateOnContractsChangedEvent : ReDelegate
    {
        public new void Slot(BaseContract bc)
        {
            execute(bc);
        }
    }

    /// <summary>
    /// Although parameterless, this event is found by the name lookup rather than by the explicit
    /// checks that lead to ReDelegateEmpty.
    /// </summary>
    class ReDelegateOnOsmAlgoListUpdatedEvent : ReDelegate
    {
        public new void Slot()
        {
            execute();
        }
    }

    class ReDelegateOnOsmAlgoListLoadedEvent : ReDelegate
    {
        public new void Slot(TORLAFEN.API.OSM.Info.IAlgoList algoList)
        {
            execute(algoList);
        }
    }

    class ReDelegateOnSymbolLookupEvent : ReDelegate
    {
        public new void Slot(SymbolLookupCriteria symbolLookup, ContractList contracts)
        {
            execute(symbolLookup, contracts);
        }
    }

    class ReDelegateOnQuoteDetailsChangedEvent : ReDelegate
    {
        public new void Slot(Contract contract)
        {
            execute(contract);
        }
    }

    class ReDelegateOnIndexComponentsReceivedEvent : ReDelegate
    {
        public new void Slot(Contract contract)
        {
            execute(contract);
        }
    }

    class ReDelegateOnCompoundPositionGroupChangedEvent : ReDelegate
    {
        public new void Slot(CompoundPositionGroup compoundPositionGroup, CompoundLegPosition compoundLegPosition)
        {
            execute(compoundPositionGroup, compoundLegPosition);
        }
    }

    class ReDelegateOnAccountRiskLimitChangedEvent : ReDelegate
    {
        public new void Slot(Account account)
        {
            execute(account);
        }
    }

    class ReDelegateOnContractRiskLimitChangedEvent : ReDelegate
    {
        public new void Slot(Contract contract)
        {
            execute(contract);
        }
    }

    class ReDelegateOnContractChangedEvent : ReDelegate
    {
        public new void Slot(Contract contract)
        {
            execute(contract);
        }
    }

    class ReDelegateOnAllocationBlocksChangedEvent : ReDelegate
    {
        public new void Slot(AllocationBlockList allocationBlocks)
        {
            execute(allocationBlocks);
        }
    }

    class ReDelegateOnLoggedUserClientsChangedEvent : ReDelegate
    {
        public new void Slot(LoggedUserClientList loggedUserClientList)
        {
            execute(loggedUserClientList);
        }
    }

    class ReDelegateOnRiskLimitDetailsReceivedEvent : ReDelegate
    {
        public new void Slot(RiskLimitDataList riskLimitDataList)
        {
            execute(riskLimitDataList);
        }
    }

    class ReDelegateOnProductCalendarUpdatedEvent : ReDelegate
    {
        public new void Slot(BaseContract baseContract)
        {
            execute(baseContract);
        }
    }

	class ReDelegateOnContinuousContractRuleChangedEvent : ReDelegate
	{
		public new void Slot(int requestID, ContinuousContractRule rule)
		{
			execute(requestID, rule);
		}
	}

    /// <summary>
    /// Takes its method, type name, signature and URI from the wrapped call but reports a single
    /// argument, the wrapped delegate. Any other arguments of the original call are dropped.
    /// </summary>
    class EventSubscriberMessageWrapper : IMethodCallMessage
    {
        readonly IMethodCallMessage _base;
        readonly object _signal;

        public EventSubscriberMessageWrapper(IMethodCallMessage _base, object signal)
        {
            this._base = _base;
            _signal = signal;
        }

        /// <summary>
        /// The index is ignored; every argument accessor returns the signal, which fits only
        /// methods that take exactly one argument.
        /// </summary>
        public object GetInArg(int argNum) { return _signal; }
        public string GetInArgName(int index) { return null; }
        public int InArgCount { get { return 1; } }
        public int ArgCount { get { return 1; } }
        public object GetArg(int argNum) { return GetInArg(argNum); }
        public string GetArgName(int index) { return GetInArgName(index); }
        public bool HasVarArgs { get { return false; } }
        /// <summary>
        /// No call context is carried over from the original message.
        /// </summary>
        public LogicalCallContext LogicalCallContext { get { return null; } }
        public System.Reflection.MethodBase MethodBase { get { return _base.MethodBase; } }
        public string MethodName { get { return _base.MethodName; } }
        public object MethodSignature { get { return _base.MethodSignature; } }
        public string TypeName { get { return _base.TypeName; } }
        public string Uri { get { return _base.Uri; } }
        /// <summary>
        /// A new empty Hashtable is returned on each read, so values written into it are not kept.
        /// </summary>
        public IDictionary Properties { get { return new Hashtable(); } }
        public object[] InArgs { get { return new object[] { _signal }; } }
        public object[] Args { get { return InArgs; } }
    }
}
