/*
 * Concrete UDP object stream that serializes outgoing objects with ObjectWriter and parses
 * incoming buffers with ObjectReader, both built from ObjectTypes.Instance.
 */
namespace TORLAFEN.Transport
{
	using System;
	using System.Net;
	using System.Net.Sockets;


	class APIUDPObjectStream : UDPObjectStream
	{
		protected ObjectWriter m_Writer;
		protected ObjectReader m_Reader;

		public APIUDPObjectStream(Socket socket)
			: base(socket)
		{
			Init();
		}		

		public APIUDPObjectStream(int port)
			: this(CreateSocket(port))
		{
		}

		/// <summary>
		/// Binds an IPv4 UDP socket on all interfaces at the given port; on failure it prints the
		/// error and returns null, which the base class treats as a closed stream.
		/// </summary>
		private static Socket CreateSocket(int port)
		{
			try
			{
				// asynchronous
				IPEndPoint ep = new IPEndPoint(IPAddress.Any, port);
				Socket soc = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
				soc.Bind(ep);
				return soc;
			}
			catch (Exception e)
			{
				Console.WriteLine("CreateSocket: {0}", e);
				return null;
			}
		}

		private void Init()
		{			
			m_Reader = new ObjectReader(ObjectTypes.Instance);
			m_Writer = new ObjectWriter(ObjectTypes.Instance);
		}

		protected override object Decode(byte[] buf, int size)
		{
			return m_Reader.Read(buf);
		}

		protected override byte[] Encode(object item)
		{
			// Byte arrays are sent as they are, without serialization.
			return item is byte[] ? item as byte[] : m_Writer.Write(item);
		}
	}
}
