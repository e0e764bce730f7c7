/*
 * Runs two TCP connections to the server: a main stream and a price stream. Each is opened
 * asynchronously, and after that it is driven by ProtoClient message and disconnect callbacks.
 * Each stream starts with a server challenge. The server's RSA key is checked against the built-in
 * key, and then a logon goes out. On the main stream the logon is protected by a fresh RC2 session
 * key, and on the price stream it is sent as RSA-encrypted chunks. Messages received on either
 * stream go into one shared queue, which callers drain with Read, and each queued message raises
 * OnObjectReceived. Write sends price and volatility requests to the price stream and everything
 * else to the main stream. _connectionLock guards stream replacement, writing and closing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Management;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using TORLAFEN.API.Objects;
using TORLAFEN.CommLib;
using TORLAFEN.Data;
using TORLAFEN.HashTools;
using TORLAFEN.Protocol;

namespace TORLAFEN.API
{
  internal class Connection
  {
    #region Nested types

    /// <summary>
    /// Per-slot throttle state for datafeed logging. It is a struct, so LogDataFeedObject must
    /// store the changed copy back into the dictionary.
    /// </summary>
    private struct LastEntryInfo
    {
      public int DataFeedLogAccumulator;
      public DateTime DateTime;
    }

    delegate void SendAuthResponseDelegate(ProtoClient<ClientResponse, ClientRequest> client,
      RSACryptoServiceProvider rsa, DateTime timestamp, int sessionToken);

    #endregion

    /// <summary>
    /// ProcessChallenge compares the XML export of the key the server sends with this exact text,
    /// and any difference rejects the server.
    /// </summary>
    internal const string RSAPublicKey = "<RSAKeyValue><Modulus>2zUJOZbpYiUA2SAvACL6b1qkVzEDzmWqIAjC8jf5NYYRzrugSnt4BbqGons23ebdrKwsT/T2PsxHpMgGfkN4J77WhNSfi+FIYOqrHkAcjps3/fEr5MZl04hVj1H8weRk490J9CRNEZeM4zG3iSyNIMz0dUaN2gjsCkKYRAQrodU=</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";
    /// <summary>
    /// These flags go into every logon request on both streams.
    /// </summary>
    private const APIFeatures SupportedFeatures = APIFeatures.VolAdjustedBackAdjustedContinuousContract | APIFeatures.GFT | APIFeatures.ContingentsType;

    /// <summary>
    /// Computed once per process in the static constructor and sent with every logon.
    /// </summary>
    private static readonly string MachineID;

    public SlowConnectionSimulation SlowConnectionSimulation = new SlowConnectionSimulation();
    private readonly object _connectionLock = new object();
    /// <summary>
    /// Both streams' receive callbacks enqueue into this queue, while Read, Clear and DataAvailable
    /// use it from outside.
    /// </summary>
    private readonly SyncQueue<ClientResponse> _incomingQue = new SyncQueue<ClientResponse>();
    private ProtoClient<ClientResponse, ClientRequest> _stream;
    private ProtoClient<ClientResponse, ClientRequest> _priceStream;
    /// <summary>
    /// Write and WriteKeepAlive set this, so a keep-alive is sent only after a write-free interval.
    /// </summary>
    private DateTime _lastWrite = DateTime.UtcNow;
    private readonly TimeSpan _keepAliveInterval = TimeSpan.FromSeconds(1);
    public string LastError = string.Empty;
    /// <summary>
    /// Stays true from BeginConnect until the connect callback finishes. During that time Closed
    /// reports false and CheckTimeout skips the stream.
    /// </summary>
    private volatile bool _connecting;
    private volatile bool _priceConnecting;
    /// <summary>
    /// Set by a successful price initialization response or through PriceConnectionReady. Until
    /// then, Write drops price and volatility requests.
    /// </summary>
    private volatile bool _priceStreamReady;
    /// <summary>
    /// Called without a null check when a price login succeeds, so it must be assigned before
    /// ConnectPrice. The argument tells whether the server restored the previous price session.
    /// </summary>
    public Action<bool> OnPriceLogin;
    private ClientInfo _clientInfo;
    private NetworkCredential _credentials;
    private ConnectionFeatures _features;
    private Certificate _certificate;
    internal string UUID;
    /// <summary>
    /// Session identifier reserved for the vendor's own signed application (Core.DoConnect).
    /// </summary>
    internal const string UUIDTorlafen = "551231C8-57A7-4131-B322-D0DDE4F4541F";
    /// <summary>
    /// Holds the session IDs the server last reported. Each is sent back in the next logon on its
    /// stream, and ResetSessions sets both to zero.
    /// </summary>
    private int _sessionID;
    private int _priceSessionID;
    /// <summary>
    /// Logging helpers read this without a null check, so SetLoggingConfig must be called before
    /// any connecting or traffic.
    /// </summary>
    private LoggingConfiguration _logConfig;
    /// <summary>
    /// Keyed by price subscription ID, or -1 for messages without a price. The factory gives a
    /// zeroed entry to each new slot.
    /// </summary>
    private readonly CreatingDictionary<int, LastEntryInfo> _lastDataFeedLog = new CreatingDictionary<int, LastEntryInfo>(i => default (LastEntryInfo));
    private readonly TORLAFENClient _clientSource;
    public event EventHandler OnObjectReceived;

    static Connection()
    {
      MachineID = GetMachineId();
    }

    public Connection(TORLAFENClient clientSource)
    {
      this._clientSource = clientSource;
    }

    public bool PriceConnectionReady
    {
      set
      {
        _priceStreamReady = value;
      }
    }

    public void ResetSessions()
    {
      _sessionID = 0;
      _priceSessionID = 0;
    }

    /// <summary>
    /// Returns as soon as the connection attempt has started. The outcome shows later through
    /// Closed and LastError. Credentials, features and certificate are stored for the logon that
    /// follows the server's challenge.
    /// </summary>
    public void Connect(ServerInfo server, NetworkCredential credentials, ConnectionFeatures features, Certificate certificate)
    {
      WriteLog("MainStream connecting to {0}:{1}", server.Host, server.Port);
      LastError = string.Empty;
      _credentials = credentials;
      _features = features;
      _certificate = certificate;

      TcpClient client = new TcpClient();
      _connecting = true;
      try
      {
        client.BeginConnect(server.Host, server.Port, _stream_OnConnected, client);
      }
      catch (Exception ex)
      {
        // Only failures thrown by BeginConnect itself reach the caller. Failures during the
        // connection are recorded in LastError by the callback.
        _connecting = false;
        WriteLog("Connect Failed: {0}", ex.Message);
        LastError = ex.Message;
        throw;
      }
    }

    private void _stream_OnConnected(IAsyncResult ar)
    {
      try
      {
        TcpClient client = (TcpClient)ar.AsyncState;
        client.EndConnect(ar);
        // The new stream is built and its handlers attached under the lock, before StartSync
        // begins reading. Write, Close and Closed therefore see either no stream or a fully wired
        // one.
        lock (this._connectionLock)
        {
          _stream = new ProtoClient<ClientResponse, ClientRequest>(client.Client);
          WriteLog("MainStream connected to {0}", _stream.Host);
          _stream.OnDisconnected += StreamOnDisconnected;
          _stream.OnNewMessage += StreamOnNewMessage;
          _stream.StartSync("Order");
        }
      }
      catch (Exception ex)
      {
        WriteLog("Connect Failed: {0}", ex.Message);
        LastError = ex.Message;
      }
      finally
      {
        // Runs on success and on failure, so Closed stops waiting for a connection attempt either
        // way.
        _connecting = false;
      }
    }

    private void StreamOnNewMessage(ProtoClient<ClientResponse, ClientRequest> client, ClientResponse item)
    {
      // Challenge messages are handled here and are never queued.
      if (item.Challenge != null)
        ProcessChallenge(client, item.Challenge, SendAuthResponse);
      else
      {
        // Account messages that carry a currency rate are queued without being logged. All other
        // messages are logged as "In".
        if (item.Account?.CurrencyRate == null) 
          LogObject("In", item);
        // The latest session ID is kept so the next main-stream logon can send it.
        if (item.SessionID.HasValue) _sessionID = item.SessionID.Value;
        _incomingQue.Enqueue(item);
        if (this.OnObjectReceived != null) OnObjectReceived(this, null);
      }
    }

    private void ProcessChallenge(ProtoClient<ClientResponse, ClientRequest> client, 
      AuthChallenge authChallenge, SendAuthResponseDelegate sendResponse)
    {
      _clientSource.LogCore("Login to {0}", authChallenge.ServerVersion);
      // Rebuilds the server's key from the modulus and exponent in the challenge, so that its XML
      // form can be compared with RSAPublicKey.
      RSAParameters parameters =
        new RSAParameters
          {
            Modulus = authChallenge.PublicKeyM,
            Exponent = authChallenge.PublicKeyE
          };
      RSACryptoServiceProvider rsa = new RSACryptoServiceProvider();
      rsa.ImportParameters(parameters);
      if (!rsa.ToXmlString(false).Equals(RSAPublicKey))
      {
        LastError = string.Format("Wrong server detected - {0}", authChallenge.ServerVersion);
        // Thrown from inside the message callback, after LastError has been set so the reason
        // stays readable.
        throw new CryptographicException(LastError);
      }
      // The caller picks the response style: SendAuthResponse for the main stream,
      // SendPriceAuthResponse for the price stream.
      sendResponse(client, rsa, authChallenge.Timestamp, authChallenge.Token);
    }

    private void SendAuthResponse(ProtoClient<ClientResponse, ClientRequest> client, RSACryptoServiceProvider rsa, 
      DateTime timestamp, int sessionToken)
    {
      // A fresh random RC2 key and IV are made for each main-stream login.
      RC2CryptoServiceProvider security = new RC2CryptoServiceProvider();
      security.GenerateKey();
      security.GenerateIV();
      // The RC2 key is RSA-encrypted with PKCS#1 v1.5 padding (fOAEP false) and sent before the
      // crypto provider is switched. The logon below is then written after the switch, under that
      // key.
      client.WriteSync(new ClientRequest
                       {
                         AuthResponse = new AuthResponse
                                        {
                                          EncryptedKey = rsa.Encrypt(security.Key, false),
                                          IV = security.IV
                                        }
                       });
      client.SetCryptoProvider(security);
      client.WriteSync(new ClientRequest
                       {
                         Logon = new LogonRequest
                                 {
                                   UserName = _credentials.UserName,
                                   Password = _credentials.Password,
                                   ClientVersion = _certificate.StrongName,
                                   APIVersion = GetType().Assembly.GetName().Version.ToString(),
                                   FrameworkVersion = SystemInfo.FrameworkVersion,
                                   BrandId = GetBrandId(),
                                   OSVersion = SystemInfo.OSVersion,
                                   MachineId = MachineID,
                                   UUID = UUID,
                                   Features = SupportedFeatures,
                                   SessionID = _sessionID,
                                   Timestamp = timestamp,
                                   Token = sessionToken,
                                   PluginsInfo = !string.IsNullOrEmpty(this._clientInfo?.PluginsInfo) ? this._clientInfo.PluginsInfo : null,
                                   KickExisting = _features.ForceLogin
                                 }
                       });
    }

    /// <summary>
    /// Joins the first network interface's MAC with the first WMI values for disk serial, board
    /// serial and processor ID. Any source that fails adds nothing to the string. The result is an
    /// MD5 hash in Base64, which is always 24 characters for the 16-byte hash.
    /// </summary>
    private static string GetMachineId()
    {
      String identifier = GetMAC() + GetWmiObj("Win32_PhysicalMedia", "SerialNumber")
                          + GetWmiObj("Win32_BaseBoard", "SerialNumber")
                          + GetWmiObj("Win32_processor", "ProcessorID");
      byte[] bytes = new MD5CryptoServiceProvider().ComputeHash(Encoding.Default.GetBytes(identifier));
      var res = Convert.ToBase64String(bytes);
      return res;
    }

    /// <summary>
    /// Turns any exception into null, so one unreadable hardware source does not stop the ID from
    /// being built.
    /// </summary>
    private static string Silent(Func<string> get)
    {
      try
      {
        return get();
      }
      catch
      {
        return null;
      }
    }

    private static string GetMAC()
    {
      return Silent(() =>
                    {
                      NetworkInterface[] nics = NetworkInterface.GetAllNetworkInterfaces();
                      // Returns on the first interface. "None" is returned only when there are no
                      // interfaces.
                      foreach (NetworkInterface nic in nics)
                        return nic.GetPhysicalAddress().ToString();
                      return "None";
                    });
    }

    private static string GetWmiObj(string qry, string prop)
    {
      return Silent(() =>
      {
        ManagementObjectSearcher mos = new ManagementObjectSearcher("select * from " + qry);
        ManagementObjectCollection moc = mos.Get();
        // Only the first object the query returns is used. "None" is returned when the query
        // returns nothing.
        foreach (ManagementObject mo in moc)
          return (string)mo[prop];
        return "None";
      });

    }

    private int GetBrandId()
    {
      // Without client info, logons send brand 0.
      return this._clientInfo != null ? _clientInfo.BrandId : 0;
    }

    /// <summary>
    /// Disposes the main stream, and under the same lock also stops the price stream.
    /// </summary>
    private void StreamOnDisconnected(ProtoClient<ClientResponse, ClientRequest> client, Exception item)
    {
      lock (this._connectionLock)
      {
        _clientSource.LogCore("MainStream disconnected: {0}", item);
        if (_stream != null)
        {
          // The field is cleared before Stop and Dispose, so other code under the lock sees no
          // stream rather than a closing one.
          ProtoClient<ClientResponse, ClientRequest> stream = _stream;
          _stream = null;
          stream.Stop();
          stream.Dispose();
        }
        if (_priceStream != null) _priceStream.Stop();
      }
    }

    /// <summary>
    /// Unlike Connect, a failure from BeginConnect is only logged, not rethrown, and LastError is
    /// left as it was.
    /// </summary>
    public void ConnectPrice(ServerInfo server)
    {
      WriteLog("PriceStream connecting to {0}:{1}", server.Host, server.Port);
      // Readiness is cleared so price requests are dropped until the new price login succeeds.
      this._priceStreamReady = false;
      _priceConnecting = true;
      TcpClient client = new TcpClient();
      try
      {
        client.BeginConnect(server.Host, server.Port, PriceStreamOnConnected, client);
      }
      catch (Exception ex)
      {
        _priceConnecting = false;
        WriteLog("ConnectPrice Failed: {0}", ex.Message);
      }
    }

    private void PriceStreamOnConnected(IAsyncResult ar)
    {
      try
      {
        TcpClient client = (TcpClient) ar.AsyncState;
        client.EndConnect(ar);
        lock (this._connectionLock)
        {
          _priceStream = new ProtoClient<ClientResponse, ClientRequest>(client.Client);
          _priceStream.OnNewMessage += PriceStreamOnNewMessage;
          _priceStream.OnDisconnected += PriceStreamOnDisconnected;
          _priceStream.StartSync("Price");
          WriteLog("PriceStream connected to {0}", _priceStream.Host);
        }
      }
      catch (Exception ex)
      {
        // The failure is only logged. _priceStream keeps whatever value it had.
        lock (this._connectionLock)
        {
          WriteLog("ConnectPrice Failed: {0}", ex.Message);
        }
      }
      finally
      {
        _priceConnecting = false;
      }
    }

    private void PriceStreamOnDisconnected(ProtoClient<ClientResponse, ClientRequest> client, Exception item)
    {
      lock (this._connectionLock)
      {
        if (_priceStream != null)
        {
          _clientSource.LogCore("PriceStream disconnected: {0}", item);
          ProtoClient<ClientResponse, ClientRequest> stream = _priceStream;
          _priceStream = null;
          stream.Stop();
          stream.Dispose();
        }
      }
    }

    private void PriceStreamOnNewMessage(ProtoClient<ClientResponse, ClientRequest> client, ClientResponse item)
    {      
      // A challenge is answered here, but a message with no InitializationResponse still goes on
      // to the else branch below.
      if (item.Challenge != null) 
        ProcessChallenge(client, item.Challenge, SendPriceAuthResponse);
      if(item.InitializationResponse!=null)
      {
        // A failed login status is ignored: readiness stays false and OnPriceLogin is not called.
        if (item.InitializationResponse.LoginStatus == FailReason.Success)
        {
          _priceStreamReady = true;
          // True only when the server restored exactly the session ID stored here. For example, a
          // stored 42 with a restored 42 gives true. A first login with stored 0 and no restored
          // value gives false.
          bool restoreLast = item.InitializationResponse.RestoredSessionID.HasValue 
            && item.InitializationResponse.RestoredSessionID.Value == _priceSessionID;
          OnPriceLogin(restoreLast);
        }
      }
      else
      {
        // Price messages that reach this point go into the same queue as main-stream messages.
        if (item.SessionID.HasValue) _priceSessionID = item.SessionID.Value;
        // Datafeed logging is throttled per subscription slot, and messages without a price share
        // slot -1.
        if ((_logConfig.Level & LogLevel.Datafeed) == LogLevel.Datafeed)
          LogDataFeedObject(item, item.Price != null ? item.Price.SubscriptionID : -1);
        _incomingQue.Enqueue(item);
        if (OnObjectReceived != null) OnObjectReceived(this, null);
        // When the simulation is on, the receive thread sleeps after a price message only if no
        // more data is waiting. This holds back the reading of later messages.
        if (item.Price != null && SlowConnectionSimulation.Enabled && !client.HasPendingData)
        {
          Thread.Sleep(SlowConnectionSimulation.Timeout);
        }
      }
    }

    /// <summary>
    /// On the price stream the whole logon is serialized and RSA-encrypted in chunks with the
    /// server key, and no session key is set up.
    /// </summary>
    private void SendPriceAuthResponse(ProtoClient<ClientResponse, ClientRequest> client, RSACryptoServiceProvider rsa, 
      DateTime timestamp, int sessionToken)
    {
      LogonRequest logonRequest = new LogonRequest
                                  {
                                    UserName = _credentials.UserName,
                                    Password = _credentials.Password,
                                    ClientVersion = _certificate.StrongName,
                                    APIVersion = GetType().Assembly.GetName().Version.ToString(),
                                    UUID = UUID,
                                    Features = SupportedFeatures,
                                    SessionID = _priceSessionID,
                                    Timestamp = timestamp,
                                    Token = sessionToken,
                                    MachineId = MachineID,
                                    FrameworkVersion = SystemInfo.FrameworkVersion,
                                    BrandId = GetBrandId(),
                                    PluginsInfo = _clientInfo != null && !string.IsNullOrEmpty(_clientInfo.PluginsInfo) ? _clientInfo.PluginsInfo : null,
                                    OSVersion = SystemInfo.OSVersion,
                                    KickExisting = _features.ForceLogin
                                  };
      var encryptedLogon = new List<byte[]>(Tools.RSAChunkEncrypt(rsa, Serializer.Serialize(logonRequest)));
      // A single chunk goes in EncryptedKey and several go in EncryptedChunks, so exactly one of
      // the two is filled.
      _priceStream.WriteSync(new ClientRequest
                             {
                               AuthResponse = new AuthResponse
                                              {
                                                EncryptedChunks = encryptedLogon.Count > 1 ? encryptedLogon : null,
                                                EncryptedKey = encryptedLogon.Count == 1 ? encryptedLogon[0] : null
                                              }
                             });
    }

    /// <summary>
    /// Stops whichever streams are still open without clearing the fields. A field is set to null
    /// only when its Stop throws. The reason is always stored in LastError.
    /// </summary>
    public void Close(string reason)
    {
      lock (this._connectionLock)
      {
        try
        {
          if (!Closed && _stream != null)
          {
            _stream.Stop();
          }
        }
        catch (Exception ex)
        {
          WriteLog("Close: {0}", ex);
          _stream = null;
        }
        try
        {
          if (!PriceClosed && _priceStream != null)
          {
            _priceStream.Stop();
          }
        }
        catch (Exception ex)
        {
          WriteLog("Close2: {0}", ex);
          _priceStream = null;
        }
        LastError = reason;
      }
    }

    public bool Closed
    {
      get
      {
        // Counts as closed when there is no stream or the stream is closed, and no connection
        // attempt is in progress.
        lock (this._connectionLock)
          return (_stream == null || _stream.Closed) && !_connecting;
      }
    }
    public bool PriceClosed
    {
      get
      {
        lock (this._connectionLock)
          return (_priceStream == null || _priceStream.Closed) && !_priceConnecting;
      }
    }

    public bool DataAvailable
    {
      get { return _incomingQue.Count > 0; }
    }

    public ClientResponse Read()
    {
      // Uses DequeueNoWait, so callers check DataAvailable or handle an empty result.
      return _incomingQue.DequeueNoWait();
    }

    public void Clear()
    {
      _incomingQue.Clear();
    }

    public void Write(ClientRequest data)
    {
      lock (this._connectionLock)
      {
        // Price and volatility requests go to the price stream. When that stream is null they are
        // dropped without logging, and when it is not ready they are logged as "NoPriceStream".
        if (data.Price != null || data.Volatility != null)
        {
          if (_priceStream != null)
            if (_priceStreamReady)
            {
              LogObject("PriceOut", data);
              _priceStream.WriteSync(data);
            }
            else
              LogObject("NoPriceStream", data);
        }
        else 
          if (_stream != null)
          {
            LogObject("Out", data);
            _stream.WriteSync(data);
          }
          else
            LogObject("NoStream", data);
        // Updated even when the request was dropped, which also pushes back the next keep-alive.
        _lastWrite = DateTime.UtcNow;
      }
    }

    public void WriteKeepAlive()
    {
      // The check runs outside the lock. For example, a call made 1.2 s after the last write sends
      // a keep-alive on each open stream, while a call made after 0.8 s sends nothing.
      if (DateTime.UtcNow > _lastWrite + _keepAliveInterval)
      {
        lock (this._connectionLock)
        {
          if (_stream != null && !_stream.Closed) _stream.WriteKeepAliveSync();
          if (_priceStream != null && !_priceStream.Closed) _priceStream.WriteKeepAliveSync();
        }
        _lastWrite = DateTime.UtcNow;
      }
    }

    public void CheckTimeout(bool started)
    {
      // After startup the allowed silence is 60 seconds. Before that it is 10 minutes.
      TimeSpan connectionTimeout = started ? TimeSpan.FromSeconds(60) : TimeSpan.FromMinutes(10);
      lock (this._connectionLock)
      {
        // A stream that is still connecting is never timed out.
        if (_stream != null && !_connecting && _stream.CheckTimeout(connectionTimeout))
        {
          _stream.Close("Timeout");
        }
        if (_priceStream != null && !_priceConnecting && _priceStream.CheckTimeout(connectionTimeout))
        {
          _priceStream.Close("Timeout");
        }
      }
    }

    internal void SetLoggingConfig(LoggingConfiguration config)
    {
      _logConfig = config;
    }

    /// <summary>
    /// Counts messages per slot. On every DataFeedLogIndexNumber-th message the counter resets, and
    /// that message is logged only if more than DataFeedLoggingInterval has passed since the slot's
    /// last entry. For example, with 100 and 5 s, the 100th message is logged if the last entry is
    /// older than 5 s, and otherwise counting starts again.
    /// </summary>
    private void LogDataFeedObject<T>(T data, int logSlot)
    {
      LastEntryInfo lastEntryInfo = _lastDataFeedLog[logSlot];
      ++lastEntryInfo.DataFeedLogAccumulator;
      DateTime now = DateTime.Now;
      if (lastEntryInfo.DataFeedLogAccumulator >= _logConfig.DataFeedLogIndexNumber)
      {
        lastEntryInfo.DataFeedLogAccumulator = 0;
        if (now - lastEntryInfo.DateTime > _logConfig.DataFeedLoggingInterval)
        {
          _clientSource.WriteLog(LogLevel.Datafeed, "PriceIn: #{0}, {1}", logSlot, Tools.DumpFields(data));
          lastEntryInfo.DateTime = now;
        }
      }
      // Writes back the struct copy. Without this, the counter and time changes would be lost.
      _lastDataFeedLog[logSlot] = lastEntryInfo;
    }

    private void LogObject<T>(string prefix, T data)
    {
      // Only logged when the Transport level is set, which also skips the field dump.
      if((_logConfig.Level & LogLevel.Transport) == LogLevel.Transport)
        WriteLog("{0}: {1}", prefix, Tools.DumpFields(data));
    }

    private void WriteLog(string format, params object[] args)
    {
      if ((_logConfig.Level & LogLevel.Transport) == LogLevel.Transport)
        _clientSource.WriteLog(LogLevel.Transport, format, args);
    }

    /// <summary>
    /// Builds XML-like text from public instance fields through reflection. Any field named
    /// password, in any case, is skipped. Class-type fields other than string are dumped
    /// recursively as children, and the items of an enumerable are added one per line. For example,
    /// an object of type T with int X = 1 and name "" gives &lt;T X="1" /&gt;.
    /// </summary>
    public static string Dump(object data, string name)
    {
      if (data == null) return string.Format("<NULL name={0} />", name);
      StringBuilder sbattr = new StringBuilder();
      StringBuilder sbchild = new StringBuilder();
      sbattr.AppendFormat("<{0} ", data.GetType().Name);
      if (name != "") sbattr.AppendFormat("name=\"{0}\" ", name);
      if (data is ArrayList)
        sbattr.AppendFormat("Count=\"{0}\" ", (data as ArrayList).Count);
      FieldInfo[] fields =
        data.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public);
      foreach (FieldInfo field in fields)
      {
        if (field.Name.ToLower() == "password") continue;
        object value = field.GetValue(data);
        if (field.FieldType.IsClass && field.FieldType != typeof (string))
        {
          sbchild.AppendFormat("{0} ", Dump(value, field.Name));
        }
        else
        {
          sbattr.AppendFormat("{0}=\"{1}\" ", field.Name, value);
        }
      }
      IEnumerable ie = data as IEnumerable;
      if (ie != null)
      {
        foreach (object d in ie)
          sbchild.AppendFormat("{0}\n", Dump(d, ""));
      }
      if (sbchild.Length > 0)
        sbattr.AppendFormat("> {0} </>", sbchild);
      else
        sbattr.Append("/>");
      return sbattr.ToString();
    }

    internal void SetClientInfo(ClientInfo clientInfo)
    {
      CheckPermission();
      // A clone is kept, so later changes to the caller's object do not affect logons.
      this._clientInfo = clientInfo.Clone();
    }

    private void CheckPermission()
    {
      // Compares the public keys of the entry assembly and this assembly as Encoding.Default
      // strings. Any difference throws SecurityException.
      if (Encoding.Default.GetString(Assembly.GetEntryAssembly().GetName().GetPublicKey())
        != Encoding.Default.GetString(GetType().Assembly.GetName().GetPublicKey()))
        throw new System.Security.SecurityException("Access denied");
    }
  }
}
