/*
 * A thread-safe FIFO queue: Enqueue adds an item under a lock and signals an auto-reset event, and
 * Dequeue waits up to a timeout for that signal before taking an item. Because one signal may
 * stand for several enqueued items, each take signals again while items remain.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace TORLAFEN {
    public class SyncQueue<T> {
        public int CounterIn { get; protected set; }
        public int CounterOut { get; protected set; }
        protected Queue<T> m_Queue = new Queue<T>(1000);
        protected object SyncRoot = new object();
        /// <summary>
        /// Several Sets before a wait collapse into one signal, so the extra Set in DequeueNoWait
        /// keeps a backlog draining.
        /// </summary>
        protected AutoResetEvent ev = new AutoResetEvent(false);

        public SyncQueue() { }

        public int Enqueue(T item) {
            lock (SyncRoot) {
                m_Queue.Enqueue(item);
                ev.Set();
                CounterIn++;
                return m_Queue.Count;
            }
        }

        public T Dequeue(int TimeoutMs) {
            if (ev.WaitOne(TimeoutMs, false)) {
                return DequeueNoWait();
            }
            // On timeout this returns default(T), which looks the same as a queued default value.
            return (default(T));
        }

        public T DequeueNoWait() {
            T retVal;
            lock (SyncRoot) {
                if (m_Queue.Count > 0) {
                    retVal = m_Queue.Dequeue();
                    CounterOut++;
                } else {
                    retVal = default(T);
                }
                if (m_Queue.Count > 0) {
                    ev.Set();
                }
            }
            return (retVal);
        }

        public int Count {
            get {
                // This count is read outside the lock, so it may already be out of date.
                return (m_Queue.Count);
            }
        }

        public void Clear() {
            lock (SyncRoot) {
                m_Queue.Clear();
            }
        }

        public string GetStats() {
            return (String.Format("Queue {0}/{1}", CounterIn, CounterOut));
        }

        public void ClearStats() {
            lock (SyncRoot) {
                CounterIn = 0;
                CounterOut = 0;
            }
        }
    }
}
