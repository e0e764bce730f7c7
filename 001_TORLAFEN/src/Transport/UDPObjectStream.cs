/*
 * Sends and receives objects as UDP datagrams through asynchronous socket calls, leaving
 * conversion to subclasses through Encode and Decode. StartReading begins a loop in which each
 * receive callback decodes the datagram, raises OnObjectReceived and posts the next receive.
 * WriteTo encodes and queues a datagram, and Send keeps at most one send in flight, each send
 * callback starting the next. Shared state is guarded by lock(this), and Close sets m_Closing
 * first so both loops stop at their next turn.
 */
namespace TORLAFEN.Transport
{
	using System;
	using System.Collections.Generic;
	using System.Net;
	using System.Net.Sockets;


	abstract class UDPObjectStream
	{
		public delegate void OnObjectReceivedEvent(object obj);
		public event OnObjectReceivedEvent OnObjectReceived;

		private long bytes = 0;
		private long count = 0;
		/// <summary>
		/// A single receive buffer, reused because only one receive is posted at a time.
		/// </summary>
		private byte[] m_buf = new byte[4096];
		protected Queue<Pair<EndPoint, byte[]>> m_OutStream = new Queue<Pair<EndPoint, byte[]>>();
		public Socket m_Socket;
		private EndPoint m_ReceivingEP;

		private bool m_Sending = false;
		private bool m_Closing = false;
		private bool m_Closed = false;

		private DateTime m_Start = DateTime.UtcNow;


		public UDPObjectStream(Socket socket)
		{
			SetSocket(socket);
		}

		private void SetSocket(Socket socket)
		{
			m_Socket = socket;
			// A null socket, as from a failed bind, marks the stream closed, so WriteTo returns 0
			// and Receive posts nothing.
			if(m_Socket == null) m_Closed = true;
		}

		internal void Close()
		{
			m_Closing = true;
			lock(this)
			{
				if (m_Socket != null)
				{
					m_Socket.Close();
					m_Socket = null;
				}
				m_Closed = true;
			}
		}

		public string Address
		{
			get { return (m_Socket != null ? m_Socket.RemoteEndPoint.ToString() : "N/A"); }
		}

		public string GetStats()
		{
			TimeSpan diff = DateTime.UtcNow - m_Start;
			double sec = diff.TotalSeconds;
			// Example: 200 packets and 51200 bytes over 10 s give pkt/s 20.0, Kb 50.0, Kb/s 5.0
			// and b/pkt 256; zero time or zero count yields 0 instead of dividing.
			return string.Format("Que:{0}, pkts:{1}, pkt/s:{2:0.0}, Kb:{3:0.0}, Kb/s:{4:0.0}, b/pkt:{5}",
				m_OutStream.Count, count, sec == 0 ? 0 : count / sec, bytes / 1024.0, (sec == 0 ? 0 : bytes / sec) / 1024.0, count == 0 ? 0 : bytes/count);
		}

		private void RaiseObjectReceived(object obj)
		{
			try
			{
				if (OnObjectReceived != null) OnObjectReceived(obj);
			}
			catch (Exception e)
			{
				Console.WriteLine("OnReceived: {0}", e);
			}
		}

		private void Receive()
		{
			if (m_Closing)
			{
				Close();
				return;
			}

			lock (this)
			{
				if (m_Closed || m_Socket == null) return;
			}

			try
			{
				m_Socket.BeginReceiveFrom(m_buf, 0, m_buf.Length, SocketFlags.None, ref m_ReceivingEP, ReceiveCallback, null);
			}
			catch (Exception e)
			{
				Console.WriteLine("Receive: {0}", e);
				Close();
			}
		}

		private void ReceiveCallback(IAsyncResult ar)
		{
			try
			{
				int size;
				EndPoint ep;
				object obj;
				lock (this)
				{
					if (m_Socket == null) return;
					ep = new IPEndPoint(System.Net.IPAddress.Any, 0);
					size = m_Socket.EndReceiveFrom(ar, ref ep);
				}
				obj = Decode(m_buf, size);
				if (obj != null) RaiseObjectReceived(obj);
			}
			catch (Exception)
			{
			}
			// Errors on one datagram are swallowed so the loop reposts the receive and keeps
			// listening.
			Receive();			
		}

		protected abstract object Decode(byte[] buf, int size);

		private void Send()
		{
			if (m_Closing)
			{
				Close();
				return;
			}

			byte[] buf = null;
			EndPoint ep = null;

			lock (this)
			{
				// m_Sending keeps one BeginSendTo outstanding; items queued meanwhile wait until
				// SendCallback calls Send again.
				if (m_Closed || m_Sending) return;

				Pair<EndPoint, byte[]> item = m_OutStream.Count > 0 ? m_OutStream.Dequeue() : null;

				if (item == null) return;
				buf = item.Right;
				if (buf == null) return;
				ep = item.Left;

				m_Sending = true;
			}

			try
			{
				m_Socket.BeginSendTo(buf, 0, buf.Length, SocketFlags.None, ep, SendCallback, null);
			}
			catch (Exception)
			{
				lock (this)
				{
					m_Sending = false;
				}
			}
		}

		private void SendCallback(IAsyncResult ar)
		{
			try
			{
				lock (this)
				{
					m_Sending = false;
					if (m_Socket == null) return;
					m_Socket.EndSendTo(ar);
				}
			}
			catch (Exception )
			{
			}
			Send();			
		}

		protected abstract byte[] Encode(object item);

		public void StartReading(EndPoint ep)
		{
			m_ReceivingEP = ep;
			Receive();
		}

		public void Stop()
		{
			try
			{
				if (m_Socket != null)
				{
					m_Socket.Shutdown(SocketShutdown.Both);
					m_Socket.Close();
					m_Socket.Dispose();
				}
			}
			catch (Exception e)
			{
				Console.WriteLine("Stop: {0}", e);
			}
		}

		public long WriteTo(EndPoint point, object obj)
		{
			byte[] buf;

			lock (this)
			{
				if (m_Closed) return 0;
				buf = Encode(obj);
				m_OutStream.Enqueue(new Pair<EndPoint, byte[]>(point, buf));
				bytes += buf.Length;
				count++;
			}
			Send();
			// Returns the running total of bytes queued since creation, not the size of this
			// datagram.
			return bytes;
		}


		public bool Closed
		{
			get { return m_Closed; }
		}
	}

}
