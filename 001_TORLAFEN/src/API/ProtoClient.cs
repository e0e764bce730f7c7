using System;
using System.IO;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Threading;
using TORLAFEN.Protocol;

namespace TORLAFEN.CommLib
{
    /// <summary>
    /// One TCP connection that carries protocol messages framed as Serializer.SerializeLen frames
    /// them: a 4-byte length in BitConverter order, then the body. A reader thread raises
    /// OnNewMessage for every TIn that arrives; TOut is written by the caller. A frame of length 0
    /// is a keep-alive. After SetCryptoProvider every body is RC2-encrypted on its own, in both
    /// directions, and the length gives the encrypted size. The client side is
    /// ProtoClient&lt;ClientResponse, ClientRequest&gt;, a server side the reverse.
    /// </summary>
    public class ProtoClient<TIn, TOut> : IDisposable where TIn : class, new()
    {
        public delegate void NewMessageHandler(ProtoClient<TIn, TOut> client, TIn message);

        public delegate void DisconnectedHandler(ProtoClient<TIn, TOut> client, Exception error);

        /// <summary>
        /// Larger lengths can only come from a broken stream or a wrong key.
        /// </summary>
        private const int MaxFrameLength = 256 * 1024 * 1024;

        private readonly Socket _socket;
        private readonly NetworkStream _stream;
        private readonly object _writeLock = new object();
        private Thread _reader;
        private volatile Cipher _cipher;
        private volatile bool _stopped;
        private volatile bool _closed;
        private volatile string _closeReason;
        private int _disconnectRaised;
        private long _lastReceived = DateTime.UtcNow.Ticks;

        /// <summary>
        /// Raised on the reader thread, one message at a time. An exception thrown by a handler
        /// ends the connection and is passed to OnDisconnected.
        /// </summary>
        public event NewMessageHandler OnNewMessage;

        /// <summary>
        /// Raised once when the connection ends by itself or by Close; not after Stop or Dispose.
        /// </summary>
        public event DisconnectedHandler OnDisconnected;

        public ProtoClient(Socket socket)
        {
            _socket = socket;
            _socket.NoDelay = true;
            _stream = new NetworkStream(socket, false);
            Host = socket.RemoteEndPoint?.ToString();
        }

        /// <summary>
        /// The remote end point, "address:port".
        /// </summary>
        public string Host { get; }

        public bool Closed => _closed;

        /// <summary>
        /// True while received bytes wait to be read.
        /// </summary>
        public bool HasPendingData
        {
            get
            {
                try
                {
                    return !_closed && _socket.Available > 0;
                }
                catch (Exception ex) when (ex is SocketException || ex is ObjectDisposedException)
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Starts the reader thread; name says which stream it serves ("Order", "Price").
        /// </summary>
        public void StartSync(string name)
        {
            if (_reader != null) throw new InvalidOperationException("The client is already started.");
            Interlocked.Exchange(ref _lastReceived, DateTime.UtcNow.Ticks);
            _reader = new Thread(ReadLoop) { Name = name + " stream reader", IsBackground = true };
            _reader.Start();
        }

        /// <summary>
        /// From now on every message written and every message read is encrypted with the key and
        /// IV of provider. Called by a reader's handler, it applies from the next frame read.
        /// </summary>
        public void SetCryptoProvider(RC2CryptoServiceProvider provider)
        {
            lock (_writeLock)
                _cipher = provider == null ? null : new Cipher(provider);
        }

        /// <summary>
        /// Writes one message. A failed write closes the connection; the loss is reported through
        /// OnDisconnected, and writes on a closed connection are dropped.
        /// </summary>
        public void WriteSync(TOut item)
        {
            byte[] frame = Serializer.SerializeLen(item);
            lock (_writeLock)
            {
                Cipher cipher = _cipher;
                if (cipher != null)
                {
                    byte[] body = cipher.Encrypt(frame, 4, frame.Length - 4);
                    frame = new byte[body.Length + 4];
                    Buffer.BlockCopy(BitConverter.GetBytes(body.Length), 0, frame, 0, 4);
                    Buffer.BlockCopy(body, 0, frame, 4, body.Length);
                }
                Send(frame);
            }
        }

        /// <summary>
        /// Writes an empty frame, which keeps the peer's timeout from expiring.
        /// </summary>
        public void WriteKeepAliveSync()
        {
            lock (_writeLock)
                Send(new byte[4]);
        }

        /// <summary>
        /// True when nothing, not even a keep-alive, arrived for longer than timeout.
        /// </summary>
        public bool CheckTimeout(TimeSpan timeout)
        {
            return !_closed && DateTime.UtcNow.Ticks - Interlocked.Read(ref _lastReceived) > timeout.Ticks;
        }

        /// <summary>
        /// Closes the connection; OnDisconnected reports it with reason.
        /// </summary>
        public void Close(string reason)
        {
            _closeReason = reason;
            _closed = true;
            CloseSocket();
            if (_reader == null) RaiseDisconnected(null);
        }

        /// <summary>
        /// Closes the connection without raising OnDisconnected. It does not wait for the reader
        /// thread, so it may be called from a handler.
        /// </summary>
        public void Stop()
        {
            _stopped = true;
            _closed = true;
            CloseSocket();
        }

        public void Dispose()
        {
            Stop();
            _stream.Dispose();
        }

        private void Send(byte[] frame)
        {
            if (_closed) return;
            try
            {
                _stream.Write(frame, 0, frame.Length);
            }
            catch (Exception ex) when (ex is IOException || ex is SocketException || ex is ObjectDisposedException)
            {
                Close("Write failed: " + ex.Message);
            }
        }

        private void ReadLoop()
        {
            Exception error = null;
            try
            {
                var header = new byte[4];
                while (!_stopped && ReadExactly(header, 4, true))
                {
                    int length = BitConverter.ToInt32(header, 0);
                    Interlocked.Exchange(ref _lastReceived, DateTime.UtcNow.Ticks);
                    if (length == 0) continue;
                    if (length < 0 || length > MaxFrameLength)
                        throw new InvalidDataException("Invalid message length " + length);
                    var body = new byte[length];
                    ReadExactly(body, length, false);
                    Interlocked.Exchange(ref _lastReceived, DateTime.UtcNow.Ticks);
                    Cipher cipher = _cipher;
                    if (cipher != null)
                    {
                        body = cipher.Decrypt(body, 0, length);
                        length = body.Length;
                    }
                    TIn message = Serializer.Deserialize<TIn>(body, length);
                    OnNewMessage?.Invoke(this, message);
                }
            }
            catch (Exception ex)
            {
                error = ex;
            }
            RaiseDisconnected(error);
        }

        /// <summary>
        /// False when the peer closed the connection between two messages.
        /// </summary>
        private bool ReadExactly(byte[] buffer, int count, bool endAllowed)
        {
            int read = 0;
            while (read < count)
            {
                int n = _stream.Read(buffer, read, count - read);
                if (n == 0)
                {
                    if (read == 0 && endAllowed) return false;
                    throw new EndOfStreamException("The connection was closed in the middle of a message.");
                }
                read += n;
            }
            return true;
        }

        private void RaiseDisconnected(Exception error)
        {
            _closed = true;
            CloseSocket();
            if (_stopped || Interlocked.Exchange(ref _disconnectRaised, 1) != 0) return;
            string reason = _closeReason;
            if (reason != null)
                error = new IOException("Connection closed: " + reason, error);
            else if (error == null)
                error = new EndOfStreamException("The connection was closed by the remote host.");
            OnDisconnected?.Invoke(this, error);
        }

        /// <summary>
        /// Shutdown comes first: on Linux only it wakes a reader blocked in Read.
        /// </summary>
        private void CloseSocket()
        {
            try
            {
                _socket.Shutdown(SocketShutdown.Both);
            }
            catch (Exception ex) when (ex is SocketException || ex is ObjectDisposedException)
            {
            }
            _socket.Close();
        }

        /// <summary>
        /// The key and IV are copied once, so both threads make their transforms from fixed values.
        /// </summary>
        private sealed class Cipher
        {
            private readonly SymmetricAlgorithm _algorithm;
            private readonly byte[] _key;
            private readonly byte[] _iv;

            public Cipher(SymmetricAlgorithm algorithm)
            {
                _algorithm = algorithm;
                _key = algorithm.Key;
                _iv = algorithm.IV;
            }

            public byte[] Encrypt(byte[] data, int offset, int count)
            {
                using (ICryptoTransform transform = _algorithm.CreateEncryptor(_key, _iv))
                    return transform.TransformFinalBlock(data, offset, count);
            }

            public byte[] Decrypt(byte[] data, int offset, int count)
            {
                using (ICryptoTransform transform = _algorithm.CreateDecryptor(_key, _iv))
                    return transform.TransformFinalBlock(data, offset, count);
            }
        }
    }
}
