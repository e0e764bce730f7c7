/*
 * Replaces the standard binary client formatter sink with a wrapper. Every channel method is
 * forwarded unchanged except the synchronous message call. That call runs on a thread-pool thread,
 * after a delegate in the first argument is swapped for its ReDelegate wrapper. While the call is
 * outstanding, a calling thread that is not a pool thread keeps running delegates taken from
 * RemoteHost.Queue, so work queued for it still executes until the reply arrives.
 */
using System;
using System.Collections;
using System.IO;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Messaging;

namespace TORLAFEN.API.Remoting
{
    class STABinaryClientFormatterSinkProvider : IClientFormatterSinkProvider
    {
        #region STAClientSink

        /// <summary>
        /// Holds the inner binary sink and the provider, which gives access to the shared
        /// RemoteHost queue.
        /// </summary>
        class STAClientSink : IClientFormatterSink
        {
            readonly STABinaryClientFormatterSinkProvider _provider;
            readonly IClientChannelSink _base;

            public STAClientSink(STABinaryClientFormatterSinkProvider provider, IClientChannelSink _base)
            {
                this._base = _base;
                this._provider = provider;
            }

            public void AsyncProcessRequest(IClientChannelSinkStack sinkStack, IMessage msg, ITransportHeaders headers, Stream stream)
            {
                _base.AsyncProcessRequest(sinkStack, msg, headers, stream);
            }

            public void AsyncProcessResponse(IClientResponseChannelSinkStack sinkStack, object state, ITransportHeaders headers, Stream stream)
            {
                _base.AsyncProcessResponse(sinkStack, state, headers, stream);
            }

            public Stream GetRequestStream(IMessage msg, ITransportHeaders headers)
            {
                return _base.GetRequestStream(msg, headers);
            }

            public IClientChannelSink NextChannelSink
            {
                get { return _base.NextChannelSink; }
            }

            public void ProcessMessage(IMessage msg, ITransportHeaders requestHeaders, Stream requestStream, out ITransportHeaders responseHeaders, out Stream responseStream)
            {
                _base.ProcessMessage(msg, requestHeaders, requestStream, out responseHeaders, out responseStream);
            }

            public IDictionary Properties { get { return _base.Properties; } }

            public IMessageCtrl AsyncProcessMessage(IMessage msg, IMessageSink replySink)
            {
                return ((IMessageSink)_base).AsyncProcessMessage(msg, replySink);
            }

            public IMessageSink NextSink { get { return ((IMessageSink)_base).NextSink; } }

            public IMessage SyncProcessMessage(IMessage msg)
            {
                // Written by the pool thread and read by the caller only after insideEvent is
                // signalled.
                IMessage result = null;

                var insideEvent = new System.Threading.AutoResetEvent(false);
                System.Threading.ThreadPool.QueueUserWorkItem(delegate(object _)
                {
                    // A RemotingException from the call is swallowed, leaving result null. The
                    // finally block still sets insideEvent, so the waiting thread always resumes.
                    try
                    {

                        var mcm = msg as IMethodCallMessage;

                        if (mcm != null && mcm.InArgCount > 0)
                        {
                            // Only the first argument is inspected; a delegate there, such as an
                            // event handler being subscribed, is replaced by a by-reference
                            // wrapper.
                            if (mcm.InArgs[0] is Delegate)
                            {
                                var d = mcm.InArgs[0];
                                // When Wrap finds no matching class it returns null, and the
                                // original message is sent unchanged.
                                var dr = ReDelegate.Wrap(d);
                                if (dr != null)
                                    msg = new EventSubscriberMessageWrapper(mcm, dr);
                            }
                        }

                        result = ((IMessageSink)_base).SyncProcessMessage(msg);

                        var mrm = result as IMethodReturnMessage;
                        if (mrm != null)
                        {
                            // When the call failed and its target method is declared on a direct
                            // subclass of ReDelegate, so that it was a callback into a Slot, the
                            // reply is rebuilt as an ordinary return. The exception then does not
                            // reach the caller.
                            if (mrm.Exception != null)
                            {
                                try
                                {
                                    if (mcm != null && mcm.MethodBase != null && mcm.MethodBase.DeclaringType != null && mcm.MethodBase.DeclaringType.BaseType == typeof(ReDelegate))
                                    {
                                        object[] args = mrm.OutArgs;
                                        // If rebuilding the reply throws, the empty catch keeps
                                        // the original reply, exception included.
                                        result = new ReturnMessage(mrm.ReturnValue, args, mrm.OutArgCount, mrm.LogicalCallContext, msg as IMethodCallMessage);
                                    }
                                }
                                catch { }
                            }
                        }
                    }
                    catch (RemotingException) { }
                    finally
                    {
                        insideEvent.Set();
                    }
                });

                // A thread-pool caller simply blocks and does not run queued work.
                if (System.Threading.Thread.CurrentThread.IsThreadPoolThread)
                {
                    insideEvent.WaitOne();
                    return result;
                }

                // WaitAny returns the lowest signalled index, so completion (index 0) wins even
                // when queued work is also pending.
                for (; ; )
                {
                    int idx = System.Threading.WaitHandle.WaitAny(new System.Threading.WaitHandle[] { insideEvent, RemoteHost.Queue.WaitHandle });
                    if (idx == 0)
                        return result;
                    // Passing true re-sets the queue's event while items remain, so the next
                    // WaitAny wakes again for the rest; a null result is skipped.
                    var call = RemoteHost.Queue.DequeueNoWait(true);
                    if (call != null)
                        call();
                }

            }
            RemoteHost RemoteHost { get { return _provider._remoteHost; } }
        }

        #endregion

        private readonly RemoteHost _remoteHost;
        private readonly BinaryClientFormatterSinkProvider _base = new BinaryClientFormatterSinkProvider();

        public STABinaryClientFormatterSinkProvider(RemoteHost remoteHost)
        {
            this._remoteHost = remoteHost;
        }

        /// <summary>
        /// Each sink the inner binary provider creates is wrapped, so every channel built from this
        /// provider gets the thread behaviour above.
        /// </summary>
        public IClientChannelSink CreateSink(IChannelSender channel, string url, object remoteChannelData)
        {
            var sink = _base.CreateSink(channel, url, remoteChannelData);
            return new STAClientSink(this, sink);
        }

        /// <summary>
        /// The provider chain is kept on the inner provider, so this wrapper adds no link of its
        /// own.
        /// </summary>
        public IClientChannelSinkProvider Next
        {
            get { return _base.Next; }
            set { _base.Next = value; }
        }
    }
}
