/*
 * Builds a small login snapshot and runs a client through it. The tests check that the snapshot
 * fills the client's collections, that a refused login and a session the server ended are reported
 * through their events, and that a contracts request gets its answer. They also check that the
 * layer loader keeps an unsigned assembly's layers out. The handshake tests open a listening
 * socket that writes a challenge holding a given RSA public key and then wait for the client's
 * answer or its error: a different key gets an error, and the built-in key gets an encrypted
 * session key. Client objects are created and hooked through the shared UI thread's Invoke.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Reflection.Emit;
using System.Security.Cryptography;
using System.Threading;
using TORLAFEN.API.Layers;
using TORLAFEN.CommLib;
using TORLAFEN.Data;
using TORLAFEN.Protocol;
using Xunit;

namespace TORLAFEN.API.Tests
{
	public class LoginTests
	{
		/// <summary>
		/// A small login snapshot: two currencies, an account, a contract group with one base
		/// contract and one contract of it.
		/// </summary>
		internal static APIData Login()
		{
			// LoginStatus NoError makes this a successful login. The IDs here (currencies 1 and 2,
			// account 10, group 3, base contract 7, contract 71) are the ones the tests look up,
			// and LocalJobTests.Login builds on this same snapshot.
			return new APIData
			{
				LoginStatus = FailReason.NoError,
				Currencies = new List<Data.Currency> { new Data.Currency { ID = 1, Name = "USD" }, new Data.Currency { ID = 2, Name = "EUR" } },
				Accounts = new List<Data.Account> { new Data.Account { ID = 10, Spec = "ACC1", Type = AccountType.FCM, BaseCurrencyID = 1 } },
				ContractGroups = new List<Data.ContractGroup> { new Data.ContractGroup { ID = 3, Name = "Indices" } },
				BaseContracts = new List<Data.BaseContract>
				{
					new Data.BaseContract { ID = 7, Name = "E-mini S&P", Symbol = "ES", GroupID = 3, CurrencyID = 1, Active = true, TickSize = 0.25, PriceFormat = -2, ContractKind = Data.ContractKind.Future },
				},
				Contracts = new List<Data.Contract> { Contract(71, 7, 202612, "ESZ26") },
			};
		}

		internal static Data.Contract Contract(int id, int baseContractID, int month, string symbol)
		{
			// The expiration date comes from the yyyymm code on day 18: 202703 gives year 202703 /
			// 100 = 2027 and month 202703 % 100 = 3. A month part outside 1 to 12 makes the
			// DateTime constructor throw.
			return new Data.Contract { ID = id, BaseContractID = baseContractID, Symbol = symbol, ExpirationMonth = month, ExpirationDate = new DateTime(month / 100, month % 100, 18) };
		}

		// The login snapshot fills the client's collections and raises OnLoginComplete.
		[Fact]
		public void LoginThroughTheLayerLoadsTheSnapshot()
		{
			using (var session = new LoggedInClient(Login()))
			{
				var client = session.Client;
				Assert.Equal("ACC1", client.Accounts[10].Spec);
				// The names are sorted before comparing, so the check does not depend on the order
				// the collection enumerates.
				Assert.Equal(new[] { "EUR", "USD" }, client.Currencies.Select(c => c.Name).OrderBy(n => n));
				var group = client.ContractGroups[3];
				Assert.Equal("Indices", group.Name);
				Assert.Equal("ES", client.BaseContracts[7].Symbol);
				Assert.Equal("ESZ26", client.Contracts.GetContract(71).Symbol);
			}
		}

		// A refused login raises OnLoginFailed; a session the server closed for good raises
		// OnDisconnected and OnForciblyDisconnected when its stream drops.
		[Fact]
		public void RefusedLoginAndForcedDisconnectAreReported()
		{
			using (var server = new LoopbackServer())
			{
				var failed = new ManualResetEventSlim();
				FailReason reason = FailReason.NoError;
				// The client is created on the UI thread, and every later call on it goes through
				// that thread as well.
				var client = UiThread.Shared.Invoke(() => new TORLAFENClient());
				UiThread.Shared.Invoke(() =>
				{
					client.OnLoginFailed += r => { reason = r; failed.Set(); };
					// AddLayer loads the layers of ServerLayer's assembly. The Locked
					// initialization response is then sent through ServerLayer.Current before
					// Connect, and the test expects it back as the login's answer through
					// OnLoginFailed.
					client.AddLayer(typeof(ServerLayer).Assembly);
					ServerLayer.Current.Send(new ClientResponse { InitializationResponse = new APIData { LoginStatus = FailReason.Locked } });
					client.Connect("127.0.0.1", server.Port, "trader", "secret", true);
				});
				// The wait is bounded at 10 seconds, so a missing event fails the test instead of
				// hanging it.
				Assert.True(failed.Wait(10000));
				Assert.Equal(FailReason.Locked, reason);
				UiThread.Shared.Invoke(() => client.Dispose());
			}
			using (var session = new LoggedInClient(Login()))
			{
				string message = null;
				bool? unexpected = null;
				session.Ui.Invoke(() => session.Client.OnDisconnected += u => unexpected = u);
				// This is sent before the drop so the drop is reported as forced; the handler is
				// attached first and Peers.Drop runs second, with done ending the wait.
				session.Layer.Send(new ClientResponse { Account = new AccountRequest { DisableAutoreconnect = true } });
				session.Await(done => session.Client.OnForciblyDisconnected += m => { message = m; done(); }, session.Peers.Drop);
				// OnDisconnected receives true, which marks the drop as unexpected.
				Assert.Equal(true, unexpected);
				Assert.Contains("disconnected", message);
			}
		}

		// RequestContracts sends its request down and the answer raises OnContractsChanged.
		[Fact]
		public void RequestContractsRaisesOnContractsChanged()
		{
			using (var session = new LoggedInClient(Login()))
			{
				// Answer maps each request the client sends to the layer's replies. Only a
				// contracts request for base contract 7 gets one, carrying the new contract 72;
				// any other request gets an empty array.
				session.Layer.Answer = request => request.Contracts?.BaseContractID == 7
					? new[] { new ClientResponse { Contracts = new ContractResponse { BaseContractID = 7, Contracts = new List<Data.Contract> { Contract(72, 7, 202703, "ESH27") } } } }
					: new ClientResponse[0];
				BaseContract changed = null;
				session.Await(done => session.Client.OnContractsChanged += bc => { changed = bc; done(); },
					() => session.Client.RequestContracts(session.Client.BaseContracts[7]));

				Assert.Equal(7, changed.ID);
				Assert.Equal("ESH27", session.Client.Contracts.GetContract(72).Symbol);
			}
		}

		// Only a signed assembly's layers are loaded.
		[Fact]
		public void LoaderRefusesAnUnsignedAssembly()
		{
			// A dynamic assembly named without a key pair is not signed, so Loader.Load hands back
			// the same front layer. With the layers' own assembly it returns a ServerLayer.
			var unsigned = AppDomain.CurrentDomain.DefineDynamicAssembly(new AssemblyName("Unsigned"), AssemblyBuilderAccess.Run);
			var front = new ServerLayer(null);
			Assert.Same(front, Loader.Load(front, unsigned, null));
			Assert.IsType<ServerLayer>(Loader.Load(new ServerLayer(null), typeof(ServerLayer).Assembly, null));
		}
	}

	// The server speaks first; the client checks its key before it answers.
	public class HandshakeTests
	{
		/// <summary>
		/// The accepted socket speaks first with an AuthChallenge built from the given key. The
		/// helper then waits up to 10 seconds for either the client's request or its OnError. It
		/// returns the request, or null if none came, and puts the error message, or null, in
		/// error.
		/// </summary>
		private static ClientRequest Handshake(RSAParameters key, out string error)
		{
			var ui = UiThread.Shared;
			using (var server = new LoopbackServer())
			{
				var answered = new ManualResetEventSlim();
				ClientRequest answer = null;
				server.Orders.BeginAcceptSocket(ar =>
				{
					var peer = new ProtoClient<ClientRequest, ClientResponse>(server.Orders.EndAcceptSocket(ar));
					peer.OnNewMessage += (c, request) => { answer = request; answered.Set(); };
					peer.StartSync("peer");
					peer.WriteSync(new ClientResponse { Challenge = new AuthChallenge { ServerVersion = "loopback", PublicKeyM = key.Modulus, PublicKeyE = key.Exponent, Timestamp = DateTime.UtcNow, Token = 5 } });
				}, null);
				var failed = new ManualResetEventSlim();
				string message = null;
				var client = ui.Invoke(() => new TORLAFENClient());
				ui.Invoke(() =>
				{
					client.OnError += ex => { message = ex.Message; failed.Set(); };
					client.Connect("127.0.0.1", server.Port, "trader", "secret", false);
				});
				// WaitAny returns on the first signal or on timeout; both results are read
				// afterwards either way.
				WaitHandle.WaitAny(new[] { answered.WaitHandle, failed.WaitHandle }, 10000);
				error = message;
				// The client is disconnected and disposed before the using block closes the
				// listener.
				ui.Invoke(() => { client.Disconnect(); client.Dispose(); });
				return answer;
			}
		}

		[Fact]
		public void AnotherServerKeyIsRefused()
		{
			string error;
			// A freshly generated 1024-bit key differs from the client's built-in key, so no
			// answer comes back and the error names the wrong server.
			var answer = Handshake(new RSACryptoServiceProvider(1024).ExportParameters(false), out error);
			Assert.Null(answer);
			Assert.Contains("Wrong server detected", error);
		}

		[Fact]
		public void TheBuiltInKeyGetsTheSessionKey()
		{
			var rsa = new RSACryptoServiceProvider();
			rsa.FromXmlString(Connection.RSAPublicKey);
			string error;
			var answer = Handshake(rsa.ExportParameters(false), out error);
			Assert.Null(error);
			// The session key is RSA-encrypted, so its length is the modulus size in bytes
			// (KeySize / 8, for example 128 for a 1024-bit key). The IV is one 8-byte block.
			Assert.Equal(rsa.KeySize / 8, answer.AuthResponse.EncryptedKey.Length);
			Assert.Equal(8, answer.AuthResponse.IV.Length);
		}
	}
}
