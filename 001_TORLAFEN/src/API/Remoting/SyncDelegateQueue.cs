/*
 * Holds a queue of SimpleDelegate values guarded by a lock, together with an AutoResetEvent that
 * is set whenever items may be waiting. Enqueue sets the event, and DequeueNoWait sets it again
 * while items remain, so each waiter that wakes takes one item.
 */
using System.Collections.Generic;
using System.Threading;

namespace TORLAFEN.API.Remoting
{
    class SyncDelegateQueue
    {
        readonly AutoResetEvent _ev = new AutoResetEvent(false);
        readonly Queue<SimpleDelegate> _queue = new Queue<SimpleDelegate>(100);

        public WaitHandle WaitHandle { get { return _ev; } }

        public int Count { get { lock (_queue) { return _queue.Count; } } }

        public void Enqueue(SimpleDelegate item)
        {
            lock (_queue)
            {
                _queue.Enqueue(item);
                _ev.Set();
            }
        }

        public SimpleDelegate Dequeue(int timeoutMs)
        {
            // Returns null if no item is signalled within timeoutMs.
            return _ev.WaitOne(timeoutMs, false) ? DequeueNoWait(true) : null;
        }

        public SimpleDelegate DequeueNoWait(bool setEvent)
        {
            lock (_queue)
            {
                var res = this._queue.Count > 0 ? this._queue.Dequeue() : null;
                // With setEvent false the event is reset even when items remain, so waiters are
                // not woken for them.
                if (_queue.Count > 0 & setEvent)
                    _ev.Set();
                else
                    _ev.Reset();

                return res;
            }
        }
    }
}
