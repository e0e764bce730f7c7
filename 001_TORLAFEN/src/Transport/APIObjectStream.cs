using System;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Security.Cryptography;

using TORLAFEN.Data;


namespace TORLAFEN.Transport
{
	class TcpClientWithSocket : System.Net.Sockets.TcpClient
	{
		public System.Net.Sockets.Socket Socket{get{return this.Client;}}
	}

    /// <summary>
    ///   Defines the ObjectStream class that is used to send a receive 
    ///   objects.
    ///  
    ///   Instance of this class trigger callback functions that must be
    ///   registered with the onObjectReceived property of this class.
    /// </summary>
    internal class APIObjectStream : ObjectStream
    {
		#region public members

		/// <summary>
		/// When true, pings are sent before any key exchange.
		/// </summary>
		internal bool NotEncrypted = false;



		/// <summary>
		/// The frame limit starts at 0x4000 (16 KB) and rises to 0x2000000 (32 MB) after a key
		/// exchange or logon. A longer frame drops the connection.
		/// </summary>
		internal int m_MaxLength = StartMaxLength;
		const int StartMaxLength = 0x4000;
		const int WorkingMaxLength = 0x2000000;


		#endregion


		#region Private/Protected Members

		protected ObjectWriter m_Writer;
		protected ObjectReader m_Reader;

		private BinaryWriter m_OutWriter;

		/// <summary>
		/// Static, so one RSA key loaded by SetKey serves every stream in the process.
		/// </summary>
		static RSACryptoServiceProvider m_rsa=new RSACryptoServiceProvider();


		private RC2CryptoServiceProvider m_rc2;

		private int cnt;

		byte[] m_lbuf = new byte [4]; 
		int m_length;
		int m_loffset;

		int m_offset;
		byte[] m_buf;

		#endregion


        #region Constructors

		/// <summary>
		/// Uses the base constructor without a socket, so writes queue until connected. It starts
		/// at the working limit.
		/// </summary>
		public APIObjectStream(bool encryption)
		{
			Init();
			m_MaxLength=WorkingMaxLength;
			NotEncrypted=!encryption;
		}
        ///  <summary>
        ///  Creates a new ObjectStream class that uses the specified opened .NET socket.
        /// 
        ///  OnObjectReceived is called whenever an object from the remote side has
        ///  been received.
        ///  </summary>
        
        public APIObjectStream(Socket socket)
            : base(socket)
        {
			Init();
        }

        #endregion


		#region Static Members

		public static void SetKey(string key)
		{
			m_rsa.FromXmlString(key);
		}



		#endregion


		#region Private Methods

		private void Init()
		{
			m_Reader = new ObjectReader(ObjectTypes.Instance);
			m_Writer = new ObjectWriter(ObjectTypes.Instance);
			m_OutWriter=new BinaryWriter(m_OutStream);
			m_rc2=new RC2CryptoServiceProvider();
			m_rc2.KeySize=128;
		}

		/// <summary>
		/// The writer switches to RC2 in Encode after this request is queued, so the request itself
		/// goes out unencrypted. Replies are read with the new key.
		/// </summary>
		public void WriteAuthRequest()
		{
			m_rc2.GenerateKey();
			m_rc2.GenerateIV();
			AuthRequest req=new AuthRequest();
			req.key = m_rsa.Encrypt(m_rc2.Key ,false);
			req.IV = m_rc2.IV;
			Write(req);
			m_Reader.SetCryptoProvider(m_rc2);
		}

		/// <summary>
		/// With false (PKCS#1 v1.5), each value must fit one RSA block, e.g. at most 117 bytes for
		/// a 1024-bit key.
		/// </summary>
		public void WriteLogonRequest2(string User, string Password)
		{
			TORLAFEN.Data.LogonRequest2 req=new TORLAFEN.Data.LogonRequest2();
			req.User = m_rsa.Encrypt(Encoding.UTF8.GetBytes(User),false);
			req.Password = m_rsa.Encrypt(Encoding.UTF8.GetBytes(Password),false);
			Write(req);		
		}

		
		protected override void Ping()
		{
			// Pings wait until the writer encrypts, unless encryption is off.
			if (m_Writer.Encryption||NotEncrypted)
				Write(new Ping(cnt++));
		}
		
		/// <summary>
		/// Frames are a 4-byte little-endian length and then the body. State survives between
		/// calls, so a prefix or body may span several receives.
		/// </summary>
		protected override void Decode(byte[] buf, int length)
		{
			int srcOffset = 0;
			while (srcOffset < length)
			{
				int read;
				// read length prefix
				if (m_length == 0)
				{
					// A partial prefix is kept in m_lbuf until all 4 bytes arrive.
					read = Math.Min(m_lbuf.Length - m_loffset, length - srcOffset);
					System.Array.Copy(buf, srcOffset, m_lbuf, m_loffset, read);
					m_loffset += read;
					srcOffset += read;
					if (m_loffset < m_lbuf.Length)
					{
						return;
					}
					
					// Bytes 05 00 00 00 give length 5. A set top bit gives a negative length,
					// which the next check rejects.
					m_length = m_lbuf[0] | m_lbuf[1] << 8 | m_lbuf[2] << 16 | m_lbuf[3] << 24;
					
					if (m_length < 0 || m_length > m_MaxLength)
					{
						// invalid datagram, disconnect
						Disconnect("bad datagram length");
						return;
					}
					m_buf = new byte[m_length];
					m_offset = 0;
					m_loffset = 0;
				}
				read = Math.Min(m_buf.Length - m_offset, length - srcOffset);
				if (read == 0) {
					return;
				}
				System.Array.Copy(buf, srcOffset, m_buf, m_offset, read);
				m_offset += read;
				srcOffset += read;
				
				// The body is incomplete, so the next receive continues it.
				if (m_offset < m_length)
				{
					return;
				}
				
				// Reset before reading, so a reader exception does not leave the framing in
				// mid-frame.
				m_length = 0;
				
				Object obj=null;
				try{
					obj = m_Reader.Read(m_buf);
				}
				catch(Exception ex){
					// Listeners get the exception itself. obj stays null and falls to the last
					// branch.
					this.RaiseObjectReceived(ex);
				}

				// AuthRequest and the encrypted LogonRequest2 are consumed here. Only the
				// decrypted logon reaches listeners.
				if (obj is AuthRequest) 
				{
					ProcessAuthRequest(obj as AuthRequest);
				}
				else if (obj is TORLAFEN.Data.LogonRequest2) 
				{
					RaiseObjectReceived(ProcessLogonRequest2(obj as TORLAFEN.Data.LogonRequest2));
				}
				else if(obj is Ping)      // heartbeat from the other side - just ignore
				{
				}
				else
					this.RaiseObjectReceived(obj);
			}

			
		}

		/// <summary>
		/// The unqualified LogonRequest2 here is the Transport class with plain strings. A logon
		/// also lifts the frame limit.
		/// </summary>
		private object ProcessLogonRequest2(TORLAFEN.Data.LogonRequest2 req)
		{
			byte[] buser= Decrypt(req.User);
			byte[] bpass = Decrypt(req.Password);
			m_MaxLength=WorkingMaxLength;
			return new LogonRequest2(Encoding.UTF8.GetString(buser),Encoding.UTF8.GetString(bpass));
		}

		protected override void Encode(object item ) 
		{

			byte[] buf;

			// Byte arrays are written as they are, skipping the writer.
			if(item is byte[])buf=(byte[])item;
			else buf=m_Writer.Write(item);
			    
			// BinaryWriter writes the int as 4 little-endian bytes, which matches Decode.
			m_OutWriter.Write(buf.Length);
			m_OutWriter.Write(buf);

			// The Encryption check keeps a second AuthRequest from resetting the writer.
			if (!m_Writer.Encryption && item is AuthRequest)
			{
				m_Writer.SetCryptoProvider(m_rc2);
			}
		}


		/// <summary>
		/// A ciphertext that does not decrypt gives random bytes of a key's length instead of an
		/// error, so the sender cannot tell a bad padding from a wrong key or logon.
		/// </summary>
		private byte[] Decrypt(byte[] data)
		{
			try
			{
				return m_rsa.Decrypt(data,false);
			}
			catch (CryptographicException)
			{
				// KeySize 128 gives 16 random bytes.
				byte[] random = new byte[m_rc2.KeySize / 8];
				RandomNumberGenerator.Create().GetBytes(random);
				return random;
			}
		}

		/// <summary>
		/// Both directions switch to RC2 before anything else is written, and only then is the
		/// frame limit raised.
		/// </summary>
		private void ProcessAuthRequest(AuthRequest req)
		{
			byte[] key = Decrypt(req.key);
			m_rc2.Key = key;
			m_rc2.IV = req.IV;
			m_Reader.SetCryptoProvider(m_rc2);
			m_Writer.SetCryptoProvider(m_rc2);
			m_MaxLength=WorkingMaxLength;
		}

		#endregion



    }
}
