/*
 * Thread-safe FIFO queue: each Enqueue sets an AutoResetEvent, Dequeue waits on it up to a timeout
 * and returns default(T) on timeout, and DequeueNoWait sets the event again while items remain so
 * a later wait does not block. CounterIn and CounterOut count items added and removed until
 * ClearStats.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace TORLAFEN
{
	class SyncQueue<T>
	{
		public int CounterIn = 0;
		public int CounterOut = 0;
		private Queue<T>	m_Queue = new Queue<T>( 1000 );
		private Object		SyncRoot = new Object();
		private AutoResetEvent	ev = new AutoResetEvent(false);

		public SyncQueue() 
		{
		}

		public void Enqueue( T item )
		{
			lock( SyncRoot )
			{
				m_Queue.Enqueue(item);
				ev.Set();
				CounterIn++;
			}
		}
	
		public T Dequeue( int TimeoutMs )
		{
			if( ev.WaitOne( TimeoutMs, false ) )
				return DequeueNoWait();
			else
				return default(T);
		}

		public T DequeueNoWait()
		{
			T retVal;
			lock( SyncRoot )
			{
				if( m_Queue.Count > 0 )
				{
					retVal = m_Queue.Dequeue();
					CounterOut++;
				}
				else
				{
					// An empty queue gives default(T), the same as a stored default value.
					retVal = default(T);
				}
				// AutoResetEvent resets on each wake, so without this a second item queued before
				// the first was taken would wait for the next Enqueue.
				if( m_Queue.Count > 0 )
					ev.Set();
				return retVal;
			}
		}

		public int Count
		{
			get
			{
				return m_Queue.Count;
			}
		}

		public void Clear()
		{
			lock( SyncRoot )
			{
				m_Queue.Clear();
			}
		}

		public void ClearStats()
		{
			lock( SyncRoot )
			{
				CounterIn = 0;
				CounterOut = 0;
			}
		}
	}

	class SyncQueue : SyncQueue<Object>
	{
	}
}
