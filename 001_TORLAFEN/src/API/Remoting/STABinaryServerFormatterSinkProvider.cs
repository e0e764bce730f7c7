/*
 * Wraps the standard binary server formatter sink so that incoming calls normally run on the
 * host's main thread. The receiving thread enqueues the work on RemoteHost.Queue, asks the host to
 * process the queue and blocks until it finishes. After a reply whose method name equals
 * LockMethod, the main thread is parked in a wait posted through Control.BeginInvoke, and later
 * calls run directly on the receiving thread. A reply for UnlockMethod, or the timer firing
 * UnlockTimeout milliseconds after the last such call, releases it. _locked is set and cleared
 * only by the parked main-thread delegate.
 */
using System.IO;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Messaging;
using System.Threading;
using System.Collections;

namespace TORLAFEN.API.Remoting
{
    class STABinaryServerFormatterSinkProvider : IServerFormatterSinkProvider
    {
        #region STASink

        class STASink : IServerChannelSink
        {
            STABinaryServerFormatterSinkProvider _provider;

            delegate void SimpleDelegate();
            /// <summary>
            /// Created without a due time, so it stays idle until LockMainThread or a locked call
            /// starts it.
            /// </summary>
            readonly Timer _timer;
            readonly IServerChannelSink _base;
            /// <summary>
            /// True only while the main thread sits parked inside the BeginInvoke delegate.
            /// </summary>
            bool _locked;
            /// <summary>
            /// The parked main thread waits on this; setting it releases the lock.
            /// </summary>
            readonly ManualResetEvent _locker = new ManualResetEvent(false);
            /// <summary>
            /// Signalled by the main thread once it is parked, so LockMainThread returns only after
            /// _locked is true.
            /// </summary>
            readonly AutoResetEvent _lockerControl = new AutoResetEvent(false);

            public STASink(STABinaryServerFormatterSinkProvider provider, IServerChannelSink _base)
            {
                this._base = _base;
                this._provider = provider;

                _timer = new Timer(Callback);

            }

            public void AsyncProcessResponse(IServerResponseChannelSinkStack sinkStack, object state, IMessage msg, ITransportHeaders headers, Stream stream)
            {
                _base.AsyncProcessResponse(sinkStack, state, msg, headers, stream);
            }

            public Stream GetResponseStream(IServerResponseChannelSinkStack sinkStack, object state, IMessage msg, ITransportHeaders headers)
            {
                return _base.GetResponseStream(sinkStack, state, msg, headers);
            }

            public IServerChannelSink NextChannelSink { get { return _base.NextChannelSink; } }

            /// <summary>
            /// Returns the inner sink's ServerProcessing result, and the response outputs are
            /// filled on both paths before the lock check.
            /// </summary>
            public ServerProcessing ProcessMessage(IServerChannelSinkStack sinkStack, IMessage requestMsg, ITransportHeaders requestHeaders, Stream requestStream, out IMessage responseMsg, out ITransportHeaders responseHeaders, out Stream responseStream)
            {
                var res = ServerProcessing.Complete;
                if (_locked)
                {

                    if (_locked)
                    {
                        // A period of 0 makes the timer fire once. Restarting it on every call
                        // keeps the lock until UnlockTimeout ms (25000 by default) after the most
                        // recent call.
                        _timer.Change(_provider.UnlockTimeout, 0);
                    }
                    res = _base.ProcessMessage(sinkStack, requestMsg, requestHeaders, requestStream, out responseMsg, out responseHeaders, out responseStream);
                }
                else
                {
                    ITransportHeaders _responseHeaders = null;
                    Stream _responseStream = null;
                    IMessage _responseMsg = null;


                    // Locals receive the outputs because out parameters cannot be assigned inside
                    // an anonymous method.
                    var ev = new AutoResetEvent(false);
                    RemoteHost.Queue.Enqueue(delegate
                    {
                        try
                        {
                            RemoteHost.StartRemotingExecution();
                            res = _base.ProcessMessage(sinkStack, requestMsg, requestHeaders, requestStream, out _responseMsg, out _responseHeaders, out _responseStream);
                        }
                        finally
                        {
                            ev.Set();
                            RemoteHost.EndRemotingExecution();
                        }
                    });
                    // Without a created control the queue is not processed here, and the delegate
                    // runs only when another thread dequeues it from RemoteHost.Queue.
                    if (RemoteHost.Control.Created)
                        RemoteHost.ProcessQueue();
                    // Blocks until the queued delegate's finally block signals, even if processing
                    // threw.
                    ev.WaitOne();

                    responseHeaders = _responseHeaders;
                    responseMsg = _responseMsg;
                    responseStream = _responseStream;
                }

                // With LockMethod left at its default empty string, no locking occurs, and
                // UnlockMethod is ignored as well.
                if (!string.IsNullOrEmpty(_provider.LockMethod) && responseMsg != null)
                {
                    // The method name is read from the response message's properties, so lock and
                    // unlock take effect after the named call has been processed.
                    var mn = responseMsg.Properties["__MethodName"];
                    if (mn != null)
                    {
                        var mns = mn.ToString();
                        if (mns == _provider.LockMethod)
                            LockMainThread();
                        else if (mns == _provider.UnlockMethod)
                            UnlockMainThread();
                    }
                }

                return res;
            }

            RemoteHost RemoteHost { get { return _provider._remoteHost; } }

            /// <summary>
            /// Runs on a timer thread when UnlockTimeout expires without a new call, and releases
            /// the parked main thread.
            /// </summary>
            void Callback(object state)
            {
                lock (this)
                {
                    UnlockMainThread();
                }
            }

            /// <summary>
            /// Both events are reset first, so a set left over from an earlier unlock does not
            /// release the new park at once.
            /// </summary>
            void LockMainThread()
            {
                _locker.Reset();
                _lockerControl.Reset();
                // The delegate runs on the control's UI thread and occupies it until _locker is
                // set, then clears _locked.
                RemoteHost.Control.BeginInvoke(new SimpleDelegate(delegate
                {
                    _locked = true;
                    _lockerControl.Set();
                    _locker.WaitOne();

                    _locked = false;
                }));
                // Waits until the main thread is parked, then starts the unlock timeout.
                _lockerControl.WaitOne();
                _timer.Change(_provider.UnlockTimeout, 0);
            }

            /// <summary>
            /// Stops the timer before releasing the lock; the ManualResetEvent stays set until the
            /// next LockMainThread resets it.
            /// </summary>
            void UnlockMainThread()
            {
                _timer.Change(Timeout.Infinite, 0);
                _locker.Set();
            }

            public IDictionary Properties { get { return _base.Properties; } }
        }

        #endregion

        private readonly RemoteHost _remoteHost;
        private readonly BinaryServerFormatterSinkProvider _base = new BinaryServerFormatterSinkProvider();

        /// <summary>
        /// Compared by exact string equality with the response's method name.
        /// </summary>
        public string LockMethod = string.Empty;
        public string UnlockMethod = string.Empty;
        public int UnlockTimeout = 25000;

        public STABinaryServerFormatterSinkProvider(RemoteHost remoteHost)
        {
            this._remoteHost = remoteHost;
        }

        /// <summary>
        /// Forwards to the inner provider's TypeFilterLevel, which controls which types the binary
        /// formatter will deserialize.
        /// </summary>
        public System.Runtime.Serialization.Formatters.TypeFilterLevel FilterLevel
        {
            get { return _base.TypeFilterLevel; }
            set { _base.TypeFilterLevel = value; }
        }

        public IServerChannelSink CreateSink(IChannelReceiver channel)
        {
            var sink = _base.CreateSink(channel);
            return new STASink(this, sink);
        }

        public void GetChannelData(IChannelDataStore channelData)
        {
            _base.GetChannelData(channelData);
        }

        public IServerChannelSinkProvider Next
        {
            get { return _base.Next; }
            set { _base.Next = value; }
        }
    }
}
