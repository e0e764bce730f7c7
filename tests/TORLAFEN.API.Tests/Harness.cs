using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using TORLAFEN.API;
using TORLAFEN.API.Layers;
using TORLAFEN.Protocol;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TORLAFEN.API.Tests
{
	/// <summary>
	/// The trading server's side, behind the login: loaded in front of the connection with
	/// AddLayer, it keeps every request the client sends down and sends up the responses that
	/// Answer gives for it, or that a test hands to Send.
	/// </summary>
	public class ServerLayer : ExecutionLayer
	{
		public static ServerLayer Current;
		public readonly List<ClientRequest> Requests = new List<ClientRequest>();
		public Func<ClientRequest, IEnumerable<ClientResponse>> Answer = r => Enumerable.Empty<ClientResponse>();
		private readonly Queue<ClientResponse> _pending = new Queue<ClientResponse>();

		public ServerLayer(ExecutionLayer next) : base(next)
		{
			Current = this;
		}

		public override void ExecuteRequest(ClientRequest request)
		{
			lock (_pending)
				Requests.Add(request);
			foreach (var response in Answer(request))
				Send(response);
		}

		public void Send(ClientResponse response)
		{
			lock (_pending)
				_pending.Enqueue(response);
		}

		public override void MainThreadPump()
		{
			while (true)
			{
				ClientResponse response;
				lock (_pending)
				{
					if (_pending.Count == 0) break;
					response = _pending.Dequeue();
				}
				SendResponseUp(response);
			}
			base.MainThreadPump();
		}
	}

	/// <summary>
	/// The one thread with a WinForms message loop, where the clients live as in a host program
	/// (WinForms under Mono runs from a single thread).
	/// </summary>
	public sealed class UiThread
	{
		public static readonly UiThread Shared = new UiThread();
		private readonly Thread _thread;
		private SynchronizationContext _context;

		private UiThread()
		{
			var ready = new ManualResetEventSlim();
			_thread = new Thread(() =>
			{
				_context = new WindowsFormsSynchronizationContext();
				SynchronizationContext.SetSynchronizationContext(_context);
				ready.Set();
				Application.Run();
			}) { IsBackground = true };
			_thread.SetApartmentState(ApartmentState.STA);
			_thread.Start();
			ready.Wait();
		}

		public T Invoke<T>(Func<T> func)
		{
			T result = default(T);
			Exception error = null;
			_context.Send(_ => { try { result = func(); } catch (Exception e) { error = e; } }, null);
			if (error != null) throw new AggregateException(error);
			return result;
		}

		public void Invoke(Action action)
		{
			Invoke(() => { action(); return 0; });
		}
	}

	/// <summary>
	/// Listens on two loopback ports in a row, for the order and price streams.
	/// </summary>
	public sealed class LoopbackServer : IDisposable
	{
		public readonly TcpListener Orders, Prices;

		public LoopbackServer()
		{
			for (int attempt = 0; ; attempt++)
			{
				var first = new TcpListener(IPAddress.Loopback, 0);
				first.Start();
				int port = ((IPEndPoint)first.LocalEndpoint).Port;
				try
				{
					var second = new TcpListener(IPAddress.Loopback, port + 1);
					second.Start();
					Orders = first;
					Prices = second;
					return;
				}
				catch (SocketException) when (attempt < 20)
				{
					first.Stop();
				}
			}
		}

		public int Port => ((IPEndPoint)Orders.LocalEndpoint).Port;

		public void Dispose()
		{
			Orders.Stop();
			Prices.Stop();
		}
	}

	/// <summary>
	/// The server's sockets: every connection to the order or the price port, in arrival order.
	/// </summary>
	public sealed class Peers : IDisposable
	{
		public readonly LoopbackServer Server = new LoopbackServer();
		public readonly BlockingCollection<Socket> Orders = new BlockingCollection<Socket>(), Prices = new BlockingCollection<Socket>();
		private readonly List<Socket> _taken = new List<Socket>();

		public Peers()
		{
			Accept(Server.Orders, Orders);
			Accept(Server.Prices, Prices);
		}

		private static void Accept(TcpListener listener, BlockingCollection<Socket> into)
		{
			listener.BeginAcceptSocket(ar =>
			{
				try { into.Add(listener.EndAcceptSocket(ar)); Accept(listener, into); }
				catch (Exception) { }
			}, null);
		}

		public Socket Take(BlockingCollection<Socket> from)
		{
			Socket socket;
			Assert.True(from.TryTake(out socket, 10000), "connection");
			_taken.Add(socket);
			return socket;
		}

		/// <summary>
		/// The server side closes every stream it has accepted and not handed out.
		/// </summary>
		public void Drop()
		{
			foreach (var socket in Orders.Concat(Prices))
				socket.Close();
		}

		public void Dispose()
		{
			Server.Dispose();
			_taken.Concat(Orders).Concat(Prices).ToList().ForEach(s => s.Close());
		}
	}

	/// <summary>
	/// A client logged in through ServerLayer: Connect reaches the loopback server, which stays
	/// silent, and the layer sends up the login snapshot.
	/// </summary>
	public sealed class LoggedInClient : IDisposable
	{
		public readonly UiThread Ui = UiThread.Shared;
		public readonly Peers Peers = new Peers();
		public readonly TORLAFENClient Client;
		public ServerLayer Layer { get; private set; }
		public readonly List<Exception> Errors = new List<Exception>();

		public LoggedInClient(APIData login)
		{
			Client = Ui.Invoke(() => new TORLAFENClient());
			var loggedIn = new ManualResetEventSlim();
			Ui.Invoke(() =>
			{
				Client.OnLoginComplete += loggedIn.Set;
				Client.OnError += e => Errors.Add(e);
				Client.AddLayer(typeof(ServerLayer).Assembly);
				Layer = ServerLayer.Current;
				Layer.Send(new ClientResponse { InitializationResponse = login });
				Client.Connect("127.0.0.1", Peers.Server.Port, "trader", "secret", false);
			});
			Assert.True(loggedIn.Wait(10000), "login " + string.Join("; ", Errors));
		}

		/// <summary>
		/// Runs action on the client's thread, then waits for the event it leads to.
		/// </summary>
		public void Await(Action<Action> subscribe, Action action)
		{
			var done = new ManualResetEventSlim();
			Ui.Invoke(() => subscribe(done.Set));
			Ui.Invoke(action);
			Assert.True(done.Wait(10000), "event");
		}

		public void Dispose()
		{
			Ui.Invoke(() => { Client.Disconnect(); Client.Dispose(); });
			Peers.Dispose();
		}
	}
}
