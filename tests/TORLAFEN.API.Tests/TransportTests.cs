/*
 * Opens a loopback TCP pair and wraps each end in a ProtoClient, with request and response types
 * swapped between the two ends. Messages and disconnect errors are collected in
 * BlockingCollections filled by the event handlers, so the test can wait on them with a timeout.
 * It checks a plain exchange, then an RC2-encrypted exchange under a shared key and IV, then the
 * report when the peer closes.
 */
using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using TORLAFEN.CommLib;
using TORLAFEN.Protocol;
using Xunit;

namespace TORLAFEN.API.Tests
{
	public class TransportTests
	{
		// A loopback pair of ProtoClients exchanges messages both ways, then the
		// same after SetCryptoProvider with one RC2 key on both ends; a closed peer is reported.
		[Fact]
		public void ProtoClientPairExchangesPlainThenRc2Messages()
		{
			// Port 0 lets the system choose a free port.
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			var socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
			socket.Connect(listener.LocalEndpoint);
			var client = new ProtoClient<ClientResponse, ClientRequest>(socket);
			var server = new ProtoClient<ClientRequest, ClientResponse>(listener.AcceptSocket());
			// Only one connection is needed, so the listener stops after the accept.
			listener.Stop();
			var atClient = new BlockingCollection<ClientResponse>();
			var atServer = new BlockingCollection<ClientRequest>();
			var lost = new BlockingCollection<Exception>();
			client.OnNewMessage += (c, m) => atClient.Add(m);
			server.OnNewMessage += (c, m) => atServer.Add(m);
			client.OnDisconnected += (c, e) => lost.Add(e);
			client.StartSync("Order");
			server.StartSync("Peer");
			try
			{
				ClientRequest request;
				ClientResponse response;
				// The keep-alive must not surface as a message: the first request taken is the
				// logon, and the count check below finds nothing left over.
				client.WriteKeepAliveSync();
				client.WriteSync(new ClientRequest { Logon = new LogonRequest { UserName = "plain" } });
				Assert.True(atServer.TryTake(out request, 5000));
				Assert.Equal("plain", request.Logon.UserName);
				server.WriteSync(new ClientResponse { Challenge = new AuthChallenge { ServerVersion = "v1", Token = 3 } });
				Assert.True(atClient.TryTake(out response, 5000));
				Assert.Equal(3, response.Challenge.Token);

				var key = new RC2CryptoServiceProvider();
				client.SetCryptoProvider(key);
				// The server gets the same Key and IV, so each side can decrypt what the other
				// sends.
				server.SetCryptoProvider(new RC2CryptoServiceProvider { Key = key.Key, IV = key.IV });
				// A 200,000-character password makes one large encrypted frame.
				var big = new string('x', 200000);
				client.WriteSync(new ClientRequest { Logon = new LogonRequest { UserName = "secret", Password = big } });
				Assert.True(atServer.TryTake(out request, 5000));
				Assert.Equal("secret", request.Logon.UserName);
				Assert.Equal(big, request.Logon.Password);
				server.WriteSync(new ClientResponse { Challenge = new AuthChallenge { ServerVersion = "v2", Token = 4 } });
				Assert.True(atClient.TryTake(out response, 5000));
				Assert.Equal("v2", response.Challenge.ServerVersion);
				// Nothing extra arrived at either end.
				Assert.Equal(0, atServer.Count + atClient.Count);

				// Closing the server ends the client's stream, which is reported as
				// EndOfStreamException and leaves the client Closed.
				server.Dispose();
				Exception error;
				Assert.True(lost.TryTake(out error, 5000));
				Assert.IsType<System.IO.EndOfStreamException>(error);
				Assert.True(client.Closed);
			}
			finally
			{
				// Both ends are disposed even when an assertion fails.
				client.Dispose();
				server.Dispose();
			}
		}
	}
}
