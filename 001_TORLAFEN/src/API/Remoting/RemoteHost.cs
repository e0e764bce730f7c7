/*
 * Publishes or reaches a MarshalByRefObject over a .NET Remoting IPC channel and runs queued
 * delegates on the thread that built the host. RemoteHost registers the channel, named by the port
 * name, with custom binary sink providers, and drains Queue through Control.BeginInvoke while
 * counting active remoting work. RemoteHostT<T> publishes an object under the port name or
 * connects a proxy to another port, and sponsors its lease; Dispose reverses this and unregisters
 * the channel.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Runtime.Remoting.Services;
using System.Runtime.Serialization.Formatters;
using System.Collections;
using System.Windows.Forms;
using System.Security.Permissions;
using System.Runtime.CompilerServices;
using System.Reflection;
using System.Management;
using Lifetime = System.Runtime.Remoting.Lifetime;

using TORLAFEN.API;
using TORLAFEN.API.Remoting;
using TORLAFEN.API.MarginCalculator;
using TORLAFEN.Data;

namespace TORLAFEN.API.Remoting
{
    /// <summary>
    /// Registered as a tracking handler in the constructor, so MarshaledObject is called for
    /// objects marshaled anywhere in the app domain, not only this host's.
    /// </summary>
    internal abstract class RemoteHost : ITrackingHandler
    {
        private IpcChannel _channel;

        protected readonly string PortName;
        protected readonly string LockMethod;
        protected readonly string UnlockMethod;

		internal SyncDelegateQueue Queue = new SyncDelegateQueue();
		/// <summary>
		/// Created on the constructing thread; ProcessQueue posts Application_Idle through it, so
		/// queued delegates run on that thread.
		/// </summary>
		internal readonly Control Control = new Control();
		/// <summary>
		/// Set while a drain is already posted, so repeated ProcessQueue calls post only one
		/// BeginInvoke.
		/// </summary>
		private bool _inProcessQueue;
		private int _remotingCounter;

        protected RemoteHost(string portName, string lockMethod, string unlockMethod )
        {
			PortName	 = portName;
			LockMethod   = lockMethod;
			UnlockMethod = unlockMethod;

			Control.CreateControl();
            TrackingServices.RegisterTrackingHandler(this);
        }

        protected RemoteHost(string portName) : this (portName, String.Empty, String.Empty)
        {
        }

        public Boolean Start()
        {
            if ( this.RegisterChannel( ) )
            {
				// Runs only while no application name is set; setting it first means later Start
				// calls skip registering TORLAFENClient again.
				if ( String.IsNullOrEmpty( RemotingConfiguration.ApplicationName ) )
                {
					RemotingConfiguration.ApplicationName = "IpcService";
					WellKnownServiceTypeEntry wellKnownService = new WellKnownServiceTypeEntry( typeof ( TORLAFENClient ), "IpcService", WellKnownObjectMode.Singleton );
					RemotingConfiguration.RegisterWellKnownServiceType( wellKnownService );
				}
                return true;
            }

            return false;
        }

        protected Boolean RegisterChannel()
        {
            // A channel already registered under this name is reused, and the method then returns
            // true without building a new one.
            _channel = ChannelServices.GetChannel(PortName) as IpcChannel;
            
			if ( _channel == null )
			{
				IDictionary dct	= new Hashtable();
				
				dct[ "name" ]                  = PortName;
				dct[ "portName" ]              = PortName;
				dct[ "typeFilterLevel" ]       = TypeFilterLevel.Low;
				dct[ "exclusiveAddressUse" ]   = false;

				var serverProvider = new STABinaryServerFormatterSinkProvider( this );
				var clientProvider = new STABinaryClientFormatterSinkProvider( this );

				serverProvider.FilterLevel = System.Runtime.Serialization.Formatters.TypeFilterLevel.Full;
				serverProvider.LockMethod = LockMethod;
				serverProvider.UnlockMethod = UnlockMethod;
				
				// On any failure the channel stays null, so Enabled reads false and Start or
				// Connect report false.
				try
                {
                    _channel = new IpcChannel(dct, clientProvider, serverProvider);
					ChannelServices.RegisterChannel(_channel, false);
				}
				catch
				{
					_channel = null;
					return false;
				}
			}
			return true;
        }

		internal void ProcessQueue()
		{
			if (!_inProcessQueue)
			{
				_inProcessQueue = true;
				Control.BeginInvoke(new SimpleDelegate(Application_Idle));
			}
		}

		public bool InRemoting
		{
			get { return Interlocked.CompareExchange(ref _remotingCounter, 0, 0) != 0; }
		}

		internal void StartRemotingExecution()
		{
			Interlocked.Increment(ref _remotingCounter);
		}

		internal void EndRemotingExecution()
		{
			Interlocked.Decrement(ref _remotingCounter);
		}

		private void Application_Idle()
		{
			// Counted for the whole drain, and decremented in finally even if a delegate throws,
			// so InRemoting reflects only running work.
			StartRemotingExecution();
			try
			{
				// Cleared before draining, so ProcessQueue calls made during the loop post another
				// drain rather than being ignored.
				_inProcessQueue = false;
				SimpleDelegate deserializer;
				while ((deserializer = Queue.DequeueNoWait(false)) != null)
					deserializer();
			}
			finally
			{
				EndRemotingExecution();
			}
		}

		void Stop()
		{
			if ( _channel != null )
			{
                ChannelServices.UnregisterChannel( _channel );
				_channel = null;
			}
		}

		public Boolean Enabled
		{
			// Only a change of state acts: true calls Start, whose result is ignored, and false
			// unregisters the channel.
			set
			{
				if ( value != this.Enabled )
				{
					if ( value )
						this.Start();
					else
						this.Stop();
				}
			}
			get
			{
				return _channel != null;
			}
		}

        /// <summary>
        /// The finalizer calls the virtual Dispose, so derived cleanup also runs on the finalizer
        /// thread.
        /// </summary>
        ~RemoteHost()
        {
            this.Dispose();
        }

		public abstract Lifetime.ILease Lease { get; }
        protected abstract Type BaseType { get; }

		public virtual void Dispose()
		{
			Stop();
		}

        public void DisconnectedObject(object obj)
        {
        }

        public void MarshaledObject(object obj, ObjRef or)
        {
            // Only objects from this host's assembly get their lease renewed for one day.
            if(obj.GetType().Assembly == this.GetType().Assembly)
            {
                Lifetime.ILease myLease = (Lifetime.ILease)RemotingServices.GetLifetimeService((MarshalByRefObject)obj);
                myLease.Renew(TimeSpan.FromDays(1D));
            }
        }

        public void UnmarshaledObject(object obj, ObjRef or)
        {
        }
    }


    internal class RemoteHostT<T> : RemoteHost where T: MarshalByRefObject
    {
        class ClientSponsor : MarshalByRefObject, Lifetime.ISponsor
        {
            public static ClientSponsor Instance = new ClientSponsor();
            /// <summary>
            /// Asked by the lease when it is about to expire; each answer keeps the object alive
            /// another 60 seconds.
            /// </summary>
            public TimeSpan Renewal(Lifetime.ILease lease)
            {
                return TimeSpan.FromSeconds(60); // renew for 60 seconds
            }
        }

        private T _hostObject;
        private ObjRef  _objRef;

        public RemoteHostT(string portName, string lockMethod, string unlockMethod) : base(portName, lockMethod, unlockMethod)
        {
        }

        public RemoteHostT(string portName) : base(portName)
        {
        }

        protected override Type BaseType { get { return typeof(T); } }

        public override Lifetime.ILease Lease
        {
            get 
            {
                return (Lifetime.ILease)RemotingServices.GetLifetimeService(_hostObject);
            }
        }

        public T HostObject //(server-side or proxy-side)
        {
            get
            {
                return _hostObject; 
            }
            set
            {
                _objRef = RemotingServices.Marshal(value, PortName);
                _hostObject = value;
                Lifetime.ILease lease = this.Lease;
                // The lease is null for objects with infinite lifetime; otherwise the shared
                // sponsor is registered.
                if(lease != null)
                    lease.Register(RemoteHostT<T>.ClientSponsor.Instance);
            }
        }

        public Boolean Connect(string servicePortName)
        {
            if (this.RegisterChannel())
            {
                try
                {
                    // Failures creating the proxy or fetching its lease are logged and reported as
                    // false.
                    _hostObject = (T)Activator.GetObject(typeof(T), string.Format("ipc://{0}/{0}", servicePortName));
                    Lifetime.ILease lease = RemotingServices.GetLifetimeService(_hostObject) as Lifetime.ILease;
                    if (lease != null)
                    {
                        ClientSponsor clientSponsor = new ClientSponsor();
                        lease.Register(clientSponsor);
                        return true;
                    }
                    // A proxy without a lease is discarded and the method falls through to return
                    // false.
                    this.Dispose();
                }
                catch (Exception ex)
                {
                    Log.WriteLine("Cannot connect to remoting PRILEDEX object: {0}", ex);
                    return false;
                }
            }
            return false;
        }

		public override void Dispose()
		{
			if ( _objRef != null )
			{
				RemotingServices.Unmarshal( _objRef );
			}
            Lifetime.ILease lease = this.Lease;
            if(lease != null)
    			Lease.Renew(TimeSpan.FromMilliseconds(1));
            _hostObject = null;
			_objRef = null;
			base.Dispose();
		}
    }
}
