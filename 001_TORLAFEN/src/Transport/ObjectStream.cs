using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Net.Sockets;
using System.Net;
using System.Windows.Forms;

namespace TORLAFEN.Transport
{

    /// <summary>
    ///   Defines the ObjectStream class that is used to send a receive 
    ///   objects.  This class has two constructors that can be used to
    ///   create an instance of this class.  The first on takes a .NET
    ///   socket class, whereas the second one takes a host name and a port
    ///   which is used to initiate a connection.
    ///  
    ///   Instance of this class trigger callback functions that must be
    ///   registered with the onObjectReceived property of this class.
    ///   The property indicates the callback to be invoked when a fill 
    ///   has been received.
    /// </summary>
    internal abstract class ObjectStream
    {
		#region public members
		/// <summary>
		/// Raised on every Close, after the socket is stopped.
		/// </summary>
		public event EventHandler OnError;
		

        public event OnObjectReceivedEvent OnObjectReceived;
        public delegate void OnObjectReceivedEvent(object obj);

        public event EventHandler OnConnected;


		public string Error = string.Empty;

		#endregion
		#region Private/Protected Members

		/// <summary>
		/// Seconds between timer ticks and the idle time before a ping.
		/// </summary>
		protected int PING_INTERVAL = 1;
		protected int PING_TIMEOUT = 60;
		long m_TotalBytes = 0;
		long m_TotalPackets = 0;

		/// <summary>
		/// Reused for every receive. Decode copies out what it keeps before the next BeginReceive.
		/// </summary>
		byte[] m_RecBuf = new byte[0x4000];
		
		private bool m_Closed=false;
		
		/// <summary>
		/// Encode appends here under the lock, and Send drains it in one batch.
		/// </summary>
		protected MemoryStream m_OutStream = new MemoryStream();
		protected int MAX_SEND=10*1024;      // 10 Kbytes

		/// <summary>
		/// At most one BeginSend is in flight. SendCallback clears this and calls Send again for
		/// what queued meanwhile.
		/// </summary>
		private bool m_Sending;
		private bool m_Connecting;

		private TcpClientWithSocket m_client;

		private bool m_closing=false;
		/// <summary>
		/// Volatile because Write and Send read it without the lock.
		/// </summary>
		private volatile bool m_Flush=false;
		private DateTime m_lastreceive;
		private DateTime m_lastsend;

		protected Socket m_Socket;
		private System.Threading.Timer m_Timer;

		private DateTime m_StartTime;
		#endregion


		#region Constructors

        
        /// <summary>
        ///  Creates a new ObjectStream class that uses the specified opened .NET socket.
        /// 
        ///  OnObjectReceived is called whenever an object from the remote side has
        ///  been received.
        ///  </summary>
        public ObjectStream(Socket socket)
        {
			SetSocket(socket);
        }

        /// <summary>
        ///  Creates a new ObjectStream class that is connected to the specified server and port.
        /// 
        ///  host is a DNS name or a dotted IP number.
        /// 
        ///  OnObjectReceived is called whenever an object from the remote side has
        ///  been received.
        ///  </summary>
        public ObjectStream(string host, int port)
        {
			// Connects synchronously. On failure the client is closed before the exception is
			// rethrown.
			m_client = new TcpClientWithSocket();
			m_client.NoDelay=true;			
			
			try
			{
				m_client.Connect(host, port);
			}
			catch
			{
				m_client.Close();
				throw;
			}
			SetSocket(m_client.Socket);
        }

		private void SetSocket(Socket socket)
		{
			m_Socket = socket;
			m_Socket.NoDelay=true;
		}
  
        /// <summary>
        /// m_Connecting makes Write only queue until ConnectedCallback sends the queue.
        /// </summary>
        public ObjectStream()
        {
			m_client = new TcpClientWithSocket();
			m_client.NoDelay=true;
			m_Connecting = true;
        }

        #endregion

        public void Connect(string host, int port)
		{
			m_client.BeginConnect(host, port, new AsyncCallback(ConnectedCallback), null);			
		}

		/// <summary>
		/// The socket is set under the lock before m_closing is checked, so a Close requested while
		/// connecting still closes the new socket.
		/// </summary>
		private void ConnectedCallback(IAsyncResult res)
		{
			try
			{
				m_Connecting = false;
				m_client.EndConnect(res);

				lock(this){
					
					SetSocket(m_client.Socket);

					if(m_closing)
					{
						Close();
						return;
					}
				}
				


				if (OnConnected != null)
					OnConnected(this, null);
				
				// Reading starts before Send, which then flushes what was queued while connecting.
				StartReading();                
				Send();
                
                
			}
			catch(SocketException e)
			{
				Close(e);
			}
		}





		private void Close()
		{
		
			// Set before the lock so a pending connect sees it.
			m_closing=true;
			
			lock(this)
			{
				Stop();
				m_Closed=true;	
			}
			
			// Raised outside the lock, so handlers may call back into the stream.
			RaiseError();
		}

		private void Close(int error)
		{
			SocketException se = new SocketException(error);
			Close(se.Message);
		}

		/// <summary>
		/// Messages are appended while open ("a" then "b" gives "a,b"). After close they are
		/// dropped.
		/// </summary>
		private void Close(string message)
		{
			lock(this)
			{
				if (m_Closed)
					return;
						
				if(Error==string.Empty)Error=message;
				else Error=Error+","+message;
			}

			Close();

		}

		/// <summary>
		/// Sets the error message and closes the stream
		/// </summary>
		/// <param name="message"></param>
		public void Disconnect(string message)
		{
			lock(this)
			{
				if (m_Closed)
					return;
				Error=message;
			}
			
			try
			{
				Close();
			}
			catch(Exception e)
			{
				//ignore
			}
		}

		private void Close(Exception ex)
		{
        
			Close(ex.ToString());
		}

		public string Address 
		{
			get 
			{
				// "N/A" when there is no socket, before connect or after Stop.
				lock(this)
					return m_Socket == null? "N/A": m_Socket.RemoteEndPoint.ToString();
			}
		}

		public IPEndPoint LocalEndPoint {get{lock(this)return(m_Socket!=null)?m_Socket.LocalEndPoint as IPEndPoint : null;}}
		public IPEndPoint RemoteEndPoint {get{lock(this)return(m_Socket!=null)?m_Socket.RemoteEndPoint as IPEndPoint : null;}}
		/// <summary>
		/// 2048 bytes in 4 packets over 2 s give Kb:2.0, Kb/s:1.0, pkt/s:2.0 and b/pkt:512. Zero
		/// time or packets give 0.
		/// </summary>
		public string GetStats()
		{
			TimeSpan ts = DateTime.UtcNow-m_StartTime;
			double sec = ts.TotalSeconds;
			return string.Format("Que:{0}, pkts:{1}, pkt/s:{2:0.0}, Kb:{3:0.0}, Kb/s:{4:0.0}, b/pkt:{5}",
				m_OutStream.Length,
				m_TotalPackets,
				sec==0?0:m_TotalPackets/sec,
				m_TotalBytes/1024.0,
				(sec==0?0:m_TotalBytes/sec)/1024.0,
				m_TotalPackets==0?0:(m_TotalBytes/m_TotalPackets));
		}


        /// <summary>
        ///  Abstract method called by the base class to encode an object by writing to the
        ///  memory stream that is accessible through the protected property of this class.
        ///  </summary>
        protected  abstract void  Encode(object item);
  
        protected abstract void Decode(byte[] buf, int size);

        protected abstract void Ping();

		

		/// <summary>
		/// Called by a timer for ping
		/// </summary>
		private void OnTimer(object state)
		{
			// An exception escaping a timer callback would end the process, so all are caught.
			try
			{
				
				// Pings only after more than PING_INTERVAL seconds without a Write. The ping's own
				// Write resets the clock.
				if ((DateTime.UtcNow - m_lastsend).TotalSeconds > PING_INTERVAL && !m_Closed)
				{
					Ping();
				}
			}
			catch (Exception ex)
			{
			}
		}

		/// <summary>
		/// Raises the error event
		/// </summary>
		private void RaiseError()
		{
			try
			{
				if (OnError != null)
					OnError(this,null);
			}
			catch(Exception e)
			{
				//ignore
			}
		}

		/// <summary>
		/// Handler exceptions are caught, since one escaping into ReceiveCallback would close the
		/// connection.
		/// </summary>
		protected void RaiseObjectReceived(object obj)
		{
			try
			{
				if (OnObjectReceived != null)
					OnObjectReceived(obj);
			}
			catch(Exception ex)
			{

			}
		}

		/// <summary>
		/// ReceiveCallback calls this again after each chunk, so one receive is outstanding at a
		/// time.
		/// </summary>
		private void Receive()
		{
			lock(this)
			{
				if (m_Socket == null) return;
			}
			try
			
			{
				SocketError err;
				m_Socket.BeginReceive(m_RecBuf, 0, m_RecBuf.Length, SocketFlags.None,out err,new AsyncCallback(ReceiveCallback), null);
				// Some errors come back in err instead of being thrown, so both paths close.
				if(err!=	SocketError.Success)
				{
					Close((int) err );
				}
			}
			catch (Exception e)
			{
				Close(e);
            }
        }

        private void ReceiveCallback(IAsyncResult ar)
        {
            try {
				
				int size;
				SocketError err;
				lock(this)
				{
					if (m_Socket == null) return;
					size = m_Socket.EndReceive(ar,out err);
				}

				if(err != SocketError.Success)
				{
					Close((int) err );
					return;
				}

				// Zero bytes means the remote side closed the connection.
				if (size == 0) 
				{
					Close("Connection closed");
					return ;
				}
				Decode(m_RecBuf, size); 
			}
			catch(Exception ex)
            {
				Close(ex);
				return ;
			}
			
            // Updated only after a successful Decode.
            m_lastreceive = DateTime.UtcNow;
            Receive();
        }
  
        private void Send()
        {

			try
			{
			
            byte[] buf = null;

            
			lock(this)
			{
				if (m_Socket == null) return;

				if(m_Closed || m_Sending)
					return ;
                
				if (m_OutStream.Length > 0)
				{
					// ToArray copies, so the queue can refill while this batch is sent.
					buf = m_OutStream.ToArray();
					m_OutStream.SetLength(0);  // don't reduce the capacity
					// Length is zeroed first, since setting Capacity below Length throws.
					m_OutStream.Capacity=MAX_SEND;
					m_Sending = true;
				}
			}

            if (buf == null) 
			{
				// With a flush requested, closes only once the queue is empty after the last send.
				if(m_Flush)Close("Requested");
                return ;
			}
			

			SocketError err;
			m_Socket.BeginSend(buf, 0, buf.Length, SocketFlags.None,out err, new AsyncCallback(SendCallback), null);
			if(err != SocketError.Success)
			{
				lock(this)
				{
					m_Sending = false;
				}
				Close((int) err );
			}

			}
			catch(Exception ex)
			{
				lock(this)
				{
					m_Sending = false;
				}    
				Close(ex); 
			}
        }
  
        private void SendCallback(IAsyncResult ar)
        {
			try
			{
				SocketError err;
				int bytes;
				lock(this)
				{
					// Cleared first, so the Send at the end can start the next batch.
					m_Sending = false;
					if (m_Socket == null) return;
					bytes = m_Socket.EndSend(ar,out err);
					m_TotalBytes += bytes;
					m_TotalPackets ++;
				}
			
				if(err != SocketError.Success)
				{
					Close((int) err );
					return;
				}
			}

			catch(Exception ex)
			{
				Close(ex);
				return ;
			}
			Send();
        }

		public void StartReading()
		{
			// m_lastsend is set here so the first ping waits a full interval.
			m_StartTime = m_lastreceive =m_lastsend= DateTime.UtcNow;
			Receive();
			// Ticks every PING_INTERVAL seconds, the first after one interval.
			m_Timer = new System.Threading.Timer(new TimerCallback(OnTimer), null, TimeSpan.FromSeconds(PING_INTERVAL), TimeSpan.FromSeconds(PING_INTERVAL));
		}

		public void Stop()
		{
			try
			{
				// The timer goes first so no ping races the socket close.
				if (m_Timer != null)
					m_Timer.Dispose();
				lock(this)
				{
					if (m_Socket != null)
					{
						m_Socket.Close();
						// Nulled so callbacks that run later see no socket and return.
						m_Socket = null;
					}
				}
			}
			catch(Exception ex)
			{
				// ignore
			}
		}

        /// <summary>
        ///  Sends a object to the remote side of this object stream. 
        ///  </summary>
		public long Write(object obj)
        {
			// After FlushAndClose, writes are dropped and return 0.
			if(m_Flush)return 0;
			m_lastsend=DateTime.UtcNow;
			long len_out,len_in;
			lock(this)
			{
				if (m_Closed) return 0;
				len_in = m_OutStream.Length;
				Encode(obj);
				len_out = m_OutStream.Length;
			}
			// While connecting, items only queue.
			if(!m_Connecting)Send();
	
			// Returns the queue length after this item, counting earlier unsent items.
			return len_out;
		}
  
		/// <summary>
		///  Returns true if stream is closed
		/// </summary>
		public bool Closed 
		{ 
			get{return m_Closed;}
		}

        /// <summary>
        ///  Sends what is queued and then closes the object stream.
        ///  </summary>
        public void FlushAndClose()
        {
			// Send closes the stream once the queue is empty.
			m_Flush = true;		
			Send();
        }

		public override string ToString()
		{
			lock(this)
				return m_Socket!=null?m_Socket.RemoteEndPoint.ToString():"ObjectStream";
		}

		// Log stuff
		[Conditional("NetDEBUG")]
		public void Log(string format, params object[] args)
		{
			System.Console.WriteLine("{0} {1}", DateTime.Now.ToString("HH:mm:ss.fff"), string.Format(format, args));
		}


	}

}
