/*
 * Defers API event callbacks until a scope ends, then runs them in the order they were queued. Get
 * takes a DeferredEvents from a shared pool or creates a new one, and points its exception
 * callback at the core's handler for the given response. Callers queue actions with CallEvent and
 * then dispose the object. Dispose runs the queued actions and raises Disposed, which puts the
 * object back into the pool for the next Get.
 */
using System;
using System.Collections.Generic;
using TORLAFEN.Protocol;

namespace TORLAFEN.API
{
    internal class DeferredEventsPool
    {
        public static DeferredEventsPool Instance = new DeferredEventsPool();
        private readonly SafeQue<DeferredEvents> _queue = new SafeQue<DeferredEvents>();

        internal DeferredEvents Get(Core core, ClientResponse response)
        {
            DeferredEvents deferredEvents = _queue.DequeueOrNull();
            if (deferredEvents == null)
            {
                deferredEvents = new DeferredEvents();
                // The return-to-pool handler is attached only when the object is created, so a
                // recycled object is never subscribed twice.
                deferredEvents.Disposed += (sender, args) => _queue.Enqueue(sender as DeferredEvents);
            }

            // This is replaced on every Get, so a recycled object reports errors against the
            // current response rather than the previous one.
            deferredEvents.OnExeption = exception => core.HandleCaughtException(response, exception);
            return deferredEvents;
        }
    }

    internal class DeferredEvents : IDisposable
    {
        private readonly List<APIAction> _deferredEvents = new List<APIAction>();
        private bool _directCallEvents = false;

        public Action<Exception> OnExeption { get; set; }

        public event EventHandler Disposed;

        private void Execute()
        {
            // While this is set, CallEvent runs actions at once instead of adding them. An action
            // that raises another event therefore neither waits nor modifies the list being
            // enumerated.
            _directCallEvents = true;

            try
            {
                foreach (APIAction action in _deferredEvents)
                {
                    if (action != null)
                    {
                        try
                        {
                            action();
                        }
                        catch (Exception e)
                        {
                            // A failing action is reported, and the loop continues with the next
                            // one.
                            if (OnExeption != null)
                            {
                                OnExeption(e);
                            }
                        }
                    }
                }
            }
            finally
            {
                _directCallEvents = false;
            }

            _deferredEvents.Clear();
        }

        public void CallEvent(APIAction action)
        {
            if (_directCallEvents)
                action();
            else
                _deferredEvents.Add(action);
        }

        public void Dispose()
        {
            Execute();
            OnDisposed();
        }

        protected virtual void OnDisposed()
        {
            var handler = Disposed;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
    }
}
