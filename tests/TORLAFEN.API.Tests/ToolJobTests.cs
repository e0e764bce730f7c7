/*
 * Tests the client's supporting parts: process certificate and hashing, trace logging and its
 * thread context, reconnect rules, and OSM algo and server strategy parameter checks. The
 * remaining tests cover order ext data, locations, enum parsing, profile folders and risk-limit
 * values. TraceLines captures Trace output for the logging tests. Peers hands out the sockets the
 * client opens, and LoggedInClient gives a ready session with its server layer. Clients are
 * created and closed through the shared UI thread.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Cryptography;
using System.Threading;
using TORLAFEN.API.OSM.Info;
using TORLAFEN.CommLib;
using TORLAFEN.Data;
using TORLAFEN.HashTools;
using TORLAFEN.Protocol;
using Xunit;
using InfoParam = TORLAFEN.API.OSM.Info.AlgoParam;
using OrderParam = TORLAFEN.API.OSM.AlgoParam;
using OrderParams = TORLAFEN.API.OSM.AlgoParams;

namespace TORLAFEN.API.Tests
{
	/// <summary>
	/// Keeps the lines written to System.Diagnostics.Trace while it lives.
	/// </summary>
	internal sealed class TraceLines : TraceListener
	{
		/// <summary>
		/// Locked because connection threads can write lines while the test thread reads them
		/// through With.
		/// </summary>
		private readonly List<string> _lines = new List<string>();

		/// <summary>
		/// Registers itself with the global Trace listeners, so it receives every line traced while
		/// it lives. Dispose unregisters it.
		/// </summary>
		public TraceLines() { Trace.Listeners.Add(this); }

		/// <summary>
		/// Partial writes are dropped; only whole lines are kept.
		/// </summary>
		public override void Write(string message) { }

		public override void WriteLine(string message) { lock (_lines) _lines.Add(message); }

		/// <summary>
		/// Returns a copy of the matching lines, so callers can inspect it while more lines arrive.
		/// </summary>
		public string[] With(string text) { lock (_lines) return _lines.Where(l => l.Contains(text)).ToArray(); }

		protected override void Dispose(bool disposing) { Trace.Listeners.Remove(this); base.Dispose(disposing); }
	}

	public class ToolJobTests
	{
		private static readonly UiThread Ui = UiThread.Shared;

		private static void Close(TORLAFENClient client)
		{
			Ui.Invoke(() => { client.Disconnect(); client.Dispose(); });
		}

		// The certificate Connect sends is the running process's name, version and module
		// hash; the machine id is an MD5 even where WMI is missing (Mono).
		[Fact]
		public void TheRunningProcessGetsItsCertificateAndMachineId()
		{
			var process = Process.GetCurrentProcess();
			var hasher = new ProcessHasher(process);
			var certificate = hasher.Certificate;
			Assert.True(hasher.Calculated);
			Assert.Equal(Path.GetFileNameWithoutExtension(process.MainModule.ModuleName), certificate.AppTitle);
			// The hash is either the literal "<unknown>" or base64 of 16 bytes, which is the MD5
			// length.
			Assert.True(certificate.HashCode == "<unknown>" || Convert.FromBase64String(certificate.HashCode).Length == 16, certificate.HashCode);
			Assert.Equal(string.Format("{0}, Version={1}, HashCode={2}", certificate.AppTitle, certificate.Version, certificate.HashCode), certificate.StrongName);

			// MachineID is a private static field of Connection, so it is read through reflection.
			var machineId = (string)typeof(Connection).GetField("MachineID", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
			Assert.Equal(16, Convert.FromBase64String(machineId).Length);
		}

		// The module hash is one MD5 over all files in order, read in 1 MB blocks.
		[Fact]
		public void ModuleHashIsOneStreamOverTheFiles()
		{
			var big = Path.GetTempFileName();
			var small = Path.GetTempFileName();
			try
			{
				// Two 1 MB blocks plus 1000 bytes, so hashing crosses block edges and ends on a
				// partial block.
				var bigBytes = new byte[1048576 * 2 + 1000];
				new Random(1).NextBytes(bigBytes);
				File.WriteAllBytes(big, bigBytes);
				File.WriteAllBytes(small, new byte[] { 1, 2, 3 });
				// Expected value: one MD5 over the big file's bytes followed by the small file's,
				// as if both were one stream.
				var expected = Convert.ToBase64String(MD5.Create().ComputeHash(bigBytes.Concat(new byte[] { 1, 2, 3 }).ToArray()));
				Assert.Equal(expected, HashHelper<MD5CryptoServiceProvider>.ComputeFilesHash(new[] { big, small }));
				// Swapping the file order changes the hash.
				Assert.NotEqual(expected, HashHelper<MD5CryptoServiceProvider>.ComputeFilesHash(new[] { small, big }));
				// No files gives an empty string rather than a hash of no data.
				Assert.Equal("", HashHelper<MD5CryptoServiceProvider>.ComputeFilesHash(new string[0]));
				Assert.Throws<FileNotFoundException>(() => HashHelper<MD5CryptoServiceProvider>.ComputeFilesHash(new[] { big, small + ".missing" }));
			}
			finally
			{
				File.Delete(big);
				File.Delete(small);
			}
		}

		// SetLoggingConfig turns transport and data feed logging on and off; the data feed
		// log takes every DataFeedLogIndexNumber-th price of a subscription, at most once an interval.
		[Fact]
		public void LoggingConfigChoosesWhatTheConnectionLogs()
		{
			using (var peers = new Peers())
			using (var trace = new TraceLines())
			{
				var client = Ui.Invoke(() => new TORLAFENClient());
				try
				{
					int port = peers.Server.Port;
					Ui.Invoke(() =>
					{
						// DataFeedLogIndexNumber 2 with a one-hour interval, traced through the
						// price messages below.
						client.SetLoggingConfig(new LoggingConfiguration { Level = LogLevel.Transport | LogLevel.Datafeed, DataFeedLogIndexNumber = 2, DataFeedLoggingInterval = TimeSpan.FromHours(1) });
						client.Connect("127.0.0.1", port, "trader", "secret", false);
					});
					Assert.Single(trace.With("Transport: MainStream connecting to 127.0.0.1:" + port));
					// The price stream connects to the port one above the order port.
					Assert.Single(trace.With("Transport: PriceStream connecting to 127.0.0.1:" + (port + 1)));

					// The server end of the client's price socket, used to push price responses
					// directly.
					var prices = new ProtoClient<ClientRequest, ClientResponse>(peers.Take(peers.Prices));
					// Subscription 5 gets four prices and subscription 6 gets two. With every
					// second price taken, but at most once an hour, each id is logged exactly
					// once.
					foreach (var id in new[] { 5, 5, 5, 5, 6, 6 })
						prices.WriteSync(new ClientResponse { Price = new PriceResponse { SubscriptionID = id } });
					// Waits up to five seconds for the line for id 6, which is written after all
					// of id 5's.
					for (int i = 0; i < 100 && trace.With("PriceIn: #6").Length == 0; i++)
						Thread.Sleep(50);
					Assert.Single(trace.With("Datafeed: PriceIn: #6"));
					Assert.Single(trace.With("Datafeed: PriceIn: #5"));

					Ui.Invoke(() =>
					{
						client.Disconnect();
						// An empty configuration turns logging off, so the second connect adds no
						// connecting line and the count stays at one.
						client.SetLoggingConfig(new LoggingConfiguration());
						client.Connect("127.0.0.1", port, "trader", "secret", false);
					});
					Assert.Single(trace.With("MainStream connecting"));
				}
				finally
				{
					Close(client);
				}
			}
		}

		// The data log prefixes the context pushed on the thread, and disposing an outer
		// push also drops what was pushed inside it.
		[Fact]
		public void LogLinesCarryTheirThreadContext()
		{
			using (var trace = new TraceLines())
			{
				// The stack under the client log property name. Lines print its top value as
				// "TORLAFENClient=".
				var stack = Data.Log.ThreadContext.Stacks[LoggingProperties.LogSourceClientPropertyName];
				var outer = stack.Push("outer");
				stack.Push("inner");
				Data.Log.WriteLine(Data.Severity.Warning, "first {0}", 1);
				// Disposing the outer push also pops inner, leaving the stack empty, so "second"
				// carries no context.
				outer.Dispose();
				Data.Log.WriteLine(Data.Severity.Warning, "second");
				Assert.Contains("TORLAFENClient=inner first 1", trace.With("first 1")[0]);
				Assert.DoesNotContain("TORLAFENClient=", trace.With("second")[0]);
				Assert.Equal(0, stack.Count);
			}
		}

		// Connect reaches the order port and the price port above it; once logged in,
		// auto-reconnect connects again after the server drops the order stream.
		[Fact]
		public void AutoReconnectConnectsAgainAfterTheLogin()
		{
			using (var peers = new Peers())
			{
				var client = Ui.Invoke(() => new TORLAFENClient());
				try
				{
					// Set by the OnLoginComplete handler on the UI thread and waited on from here.
					var loggedIn = new ManualResetEventSlim();
					Ui.Invoke(() =>
					{
						client.OnLoginComplete += loggedIn.Set;
						client.AddLayer(typeof(ServerLayer).Assembly);
						// The login reply is queued before Connect, so it is ready when the client
						// asks.
						ServerLayer.Current.Send(new ClientResponse { InitializationResponse = LoginTests.Login() });
						client.Connect("127.0.0.1", peers.Server.Port, "trader", "secret", true);
					});
					Assert.True(loggedIn.Wait(10000), "login");
					// Accepts the price connection, then closes the first order connection. The
					// test counts a second accepted order connection as the reconnect.
					peers.Take(peers.Prices);
					peers.Take(peers.Orders).Close();
					peers.Take(peers.Orders);
				}
				finally
				{
					Close(client);
				}
			}
		}

		// Before the first login auto-reconnect is held back, so a dropped connection is
		// reported and not retried; client info may be set only by the vendor's signed program.
		[Fact]
		public void NoReconnectBeforeTheFirstLoginAndClientInfoIsGuarded()
		{
			using (var peers = new Peers())
			{
				var client = Ui.Invoke(() => new TORLAFENClient());
				try
				{
					// The event fires on another thread, and the collection lets the test wait for
					// it with a timeout.
					var disconnected = new BlockingCollection<bool>();
					Ui.Invoke(() =>
					{
						client.OnDisconnected += unexpected => disconnected.Add(unexpected);
						client.Connect("127.0.0.1", peers.Server.Port, "trader", "secret", true);
					});
					// No login reply is queued, so this drop happens before the first login.
					peers.Take(peers.Orders).Close();
					bool unexpectedly;
					Assert.True(disconnected.TryTake(out unexpectedly, 10000), "OnDisconnected");
					Assert.True(unexpectedly);
					Socket again;
					// No new order connection within 2.5 seconds shows that nothing was retried.
					Assert.False(peers.Orders.TryTake(out again, 2500));

					// Ui.Invoke wraps the exception from the UI thread in an AggregateException.
					var error = Assert.Throws<AggregateException>(() => Ui.Invoke(() => client.SetClientInfo(new ClientInfo { BrandId = 4 })));
					// CheckPermission stays as written: where the host has no entry assembly (this
					// test host, a COM host) the refusal comes as a NullReferenceException from it.
					Assert.IsType<NullReferenceException>(error.InnerException);
					Assert.Equal("CheckPermission", error.InnerException.TargetSite.Name);
				}
				finally
				{
					Close(client);
				}
			}
		}

		/// <summary>
		/// One algo named TWAP with an int Qty in lots and a Style enum of Passive or Aggressive.
		/// It allows only limit orders with no flags.
		/// </summary>
		private static IAlgoList TwapList()
		{
			var parameters = new Algo.AlgoParams();
			parameters.AddParam(new InfoParam("Qty", DataDomain.IntDomain("lots", 10, 1, 100), true, "slice size"));
			parameters.AddParam(new InfoParam("Style", DataDomain.EnumDomain("Passive", "Passive", "Aggressive"), true, "style"));
			var twap = new Algo("TWAP", parameters);
			twap.SetOrderTypes(new[] { OrderType.Limit });
			twap.SetOrderFlags(new[] { OrderFlags.None });
			var list = new AlgoList();
			list.AddAlgo(twap);
			return list;
		}

		/// <summary>
		/// Buys 200 of contract 71 at 4000 on account 10. The ext data is an OSM root order named
		/// "twap" holding the given parameters.
		/// </summary>
		private static OrderDraft TwapDraft(TORLAFENClient client, OrderType type, params OrderParam[] parameters)
		{
			var draft = client.CreateOrderDraft();
			draft.Account = client.Accounts[10];
			draft.Contract = client.Contracts.GetContract(71);
			draft.Side = OrderSide.Buy;
			draft.Quantity = 200;
			draft.Type = type;
			draft.Price = 4000;
			var values = new OrderParams();
			values.AddParams(parameters);
			draft.ExtData = new OSM.RootOrder("twap", values);
			return draft;
		}

		// An OSM order checked against the algo list the server sent carries the algo and
		// its parameters down with the order.
		[Fact]
		public void OsmOrderIsCheckedAgainstTheAlgoListAndSent()
		{
			using (var session = new LoggedInClient(LoginTests.Login()))
			{
				// The list travels as XML, as the server sends it.
				var xml = ((AlgoList)TwapList()).Serialize().SerializeToXml();
				IAlgoList algos = null;
				// Hooks the load event first, then sends the list.
				session.Await(done => session.Client.OnOsmAlgoListLoaded += list => { algos = list; done(); },
					() => session.Layer.Send(new ClientResponse { OsmAlgoList = new OsmAlgoList { XmlString = xml } }));

				Order order = null;
				session.Ui.Invoke(() =>
				{
					// The draft uses "twap" and "style" in lower case and still passes the check,
					// so names match without case. The request keeps the spelling as given.
					var draft = TwapDraft(session.Client, OrderType.Limit, new OrderParam("Qty", 25), new OrderParam("style", "Aggressive"));
					algos.ValidateRootDraft(draft);
					order = session.Client.PlaceOrderFromDraft(draft);
				});
				var root = session.Layer.Requests.Last(r => r.Order != null).Order.OrderExtData.OsmRoot;
				Assert.Equal(order.ID, session.Layer.Requests.Last(r => r.Order != null).Order.OrderExtData.OrderID);
				Assert.Equal("twap", root.AlgoName);
				Assert.Equal(new[] { "Qty=25", "style=Aggressive" }, root.AlgoParams.Select(p => p.Name + "=" + p.Value));
			}
		}

		// What the algo check refuses; server strategy parameters made from their
		// descriptions, checked and sent; GTX extended data read back from its text.
		[Fact]
		public void AlgoAndStrategyParametersAreChecked()
		{
			var client = Ui.Invoke(() => new TORLAFENClient());
			try
			{
				var algos = TwapList();
				// Runs the check, expects it to throw, and returns the exception message.
				Func<OrderDraft, string> refusal = draft => Assert.ThrowsAny<Exception>(() => algos.ValidateRootDraft(draft)).Message;
				// 500 lies outside the Qty domain.
				Assert.Contains("Value 500 lots of param \"Qty\" is not valid", refusal(TwapDraft(client, OrderType.Limit, new OrderParam("Qty", 500), new OrderParam("Style", "Passive"))));
				Assert.Equal("Value Fast of param \"Style\" is not in enumeration", refusal(TwapDraft(client, OrderType.Limit, new OrderParam("Qty", 5), new OrderParam("Style", "Fast"))));
				Assert.Equal("Algo param \"Style\" not specified", refusal(TwapDraft(client, OrderType.Limit, new OrderParam("Qty", 5))));
				// Only Limit was set as an allowed order type.
				Assert.Equal("Order type Market not supported", refusal(TwapDraft(client, OrderType.Market, new OrderParam("Qty", 5), new OrderParam("Style", "Passive"))));
			}
			finally
			{
				Close(client);
			}

			var infos = new Strategies.Info.ServerStrategyList(new[] { new ServerStrategyInfo { Type = "Bracket", Params = new List<ServerStrategyParamInfo>
			{
				new ServerStrategyParamInfo { Name = "Stop", Type = ServerStrategyParamType.Double, DefaultValue = 1.5.ToString() },
				new ServerStrategyParamInfo { Name = "Exit", Type = ServerStrategyParamType.Container, Children = new List<ServerStrategyParamInfo>
				{
					new ServerStrategyParamInfo { Name = "Mode", Type = ServerStrategyParamType.Enum, DefaultValue = "Fast", DomainValues = new List<string> { "Fast", "Slow" } },
				} },
				new ServerStrategyParamInfo { Name = "Note", Type = ServerStrategyParamType.String, Optional = true },
			} } });
			// "BRACKET" finds the type "Bracket". Lookups here, and "stop", "exit.mode" and "MODE"
			// below, match without case.
			var bracket = infos["BRACKET"];
			// CreateParamList fills in the defaults: Stop's text default reads back as the double
			// 1.5, and Mode starts as Fast.
			var values = bracket.CreateParamList();
			bracket.ValidateParamList(values);
			Assert.Equal(1.5, values["stop"].Value);
			// Assigning an int to a Double parameter throws.
			Assert.Throws<ArgumentException>(() => values["Stop"].Value = 2);
			// A dotted path reaches a child of a container. FullName keeps the declared case.
			var mode = values.ValueParam("exit.mode");
			Assert.Equal("Exit.Mode", mode.FullName);
			mode.Value = "Slow";
			// Serializing the container and rebuilding it shows the changed child value is
			// carried.
			var sent = new Strategies.ServerStrategyParam(values["Exit"].Serialize());
			Assert.Equal("Slow", sent.Children["Mode"].Value);
			// Removing the required Mode fails validation. Note is optional, so leaving it out
			// passed earlier.
			values["Exit"].Children.RemoveParam("MODE");
			Assert.Equal("Param 'Exit.Mode' is missing.", Assert.Throws<ArgumentException>(() => bracket.ValidateParamList(values)).Message);

			var gtx = new GtxOrderExtData { MinQty = 5, MaxFloor = 2, RightHand = true, MatchIncrement = 3, PegScope = (PegScope)2 };
			// A full value survives a round trip through its text form.
			Assert.Equal(gtx.Serialize(), GtxOrderExtData.Parse(gtx.Serialize()).Serialize());
			// Parsing tolerates bad input. "abc" leaves MinQty at 0, the later lower-case
			// maxfloor=9 does not replace 7, and the unknown key and the pair without "=" cause no
			// error.
			var partial = GtxOrderExtData.Parse("MinQty=abc;MaxFloor=7;maxfloor=9;RightHand=True;Bogus=1;NoValue");
			Assert.Equal(new object[] { 0, 7, true }, new object[] { partial.MinQty, partial.MaxFloor, partial.RightHand });
			// Cloning keeps an empty AlgoName as "".
			Assert.Equal("", ((OSM.RootOrder)new OSM.RootOrder(new OsmRootOrder { AlgoName = "" }).Clone()).AlgoName);
		}

		// The sender location of an order goes down as its country/subdivision code.
		[Fact]
		public void OrderCarriesItsSenderLocation()
		{
			using (var session = new LoggedInClient(LoginTests.Login()))
			{
				session.Ui.Invoke(() =>
				{
					var draft = session.Client.CreateOrderDraft();
					draft.Account = session.Client.Accounts[10];
					draft.Contract = session.Client.Contracts.GetContract(71);
					draft.Side = OrderSide.Sell;
					draft.Quantity = 1;
					draft.Type = OrderType.Market;
					draft.SenderLocation = Location.UnitedStatesOfAmerica.California;
					session.Client.PlaceOrderFromDraft(draft);
				});
				// California goes down as the country and subdivision codes "US,CA".
				Assert.Equal("US,CA", session.Layer.Requests.Last(r => r.Order != null).Order.Command.SenderLocation);
			}
		}

		// Locations are equal by their codes; enum names parse without case and never as
		// numbers; profile folders need all three parts.
		[Fact]
		public void LocationsEnumNamesAndFolders()
		{
			Assert.Equal(Location.UnitedStatesOfAmerica.California, Location.UnitedStatesOfAmerica.California);
			Assert.NotEqual(Location.Canada.Yukon, Location.Mayotte);
			Assert.Single(new HashSet<Location> { Location.Germany, Location.Germany, });
			// A location is not equal to its own code string.
			Assert.False(Location.Germany.Equals("DE"));

			OrderSide side;
			// When ignoring case, surrounding spaces and case are accepted. Matching with case
			// rejects "sell". Numeric text is refused, unlike Enum.TryParse, and null gives false
			// rather than an exception.
			Assert.True(Enum<OrderSide>.TryParse(" sell ", true, out side));
			Assert.Equal(OrderSide.Sell, side);
			Assert.False(Enum<OrderSide>.TryParse("sell", false, out side));
			Assert.False(Enum<OrderSide>.TryParse("1", true, out side));
			Assert.False(Enum<OrderSide>.TryParse(null, true, out side));

			// An empty middle part throws ArgumentNullException.
			Assert.Throws<ArgumentNullException>(() => FolderInfo.InitializeProfileFolders("App", "", "Co"));
			FolderInfo.InitializeProfileFolders("App", "Client", "Co");
			// The path is LocalApplicationData, then company, app and client name, each followed
			// by a backslash.
			Assert.Equal(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\Co\App\Client\", FolderInfo.AppLocalDataFolder);
		}

		// Risk-limit values made from the server's limits, compared, merged and sent back.
		[Fact]
		public void RiskLimitValuesFollowTheirKinds()
		{
			// MaxOrderQty 2.9 becomes an int value whose edit text is "2", cut rather than
			// rounded.
			var qty = RiskLimitValue.Create(new Protocol.RiskLimitValue { Type = LimitType.MaxOrderQty, Value = 2.9, Submitter = "risk" });
			Assert.IsType<RiskLimitIntValue>(qty);
			Assert.Equal("2", qty.GetEditString());
			Assert.Equal("Enabled", RiskLimitValue.Create(new Protocol.RiskLimitValue { Type = LimitType.Active, Value = 2 }).ToString());
			// A set value compares above its cleared form, and the cleared form equals an int
			// value holding null.
			Assert.True(qty.CompareTo(qty.Cleared) > 0);
			Assert.Equal(qty.Cleared, new RiskLimitIntValue((int?)null));

			// The entity supplies account 10 and the limit type. Serializing with true marks the
			// value Submitted.
			var entity = new RiskLimitEntity(new Protocol.RiskLimitValue { Type = LimitType.VegaTotal, AccountId = 10 });
			var sent = (Protocol.RiskLimitValue)new RiskLimitRealValue(1.25).SerializeWith(entity, true).First();
			Assert.Equal(new object[] { 10, LimitType.VegaTotal, 1.25, RiskLimitStatus.Submitted }, new object[] { sent.AccountId, sent.Type, sent.Value, sent.Status });

			// Margin levels merge by Level. Adding level 1 gives two levels, and a deleted level 1
			// removes it again without marking the whole set deleted. Adding level 3 leaves levels
			// 0 and 3, which the clone compares equal to and keeps.
			var levels = (RiskLimitMarginLevels)RiskLimitValue.Create(new Protocol.RiskLimitMarginLevel { Type = LimitType.CoveredCalls, Level = 0, Limit = 10, Margin = 5, MarginType = MarginType.Absolute });
			levels.Update((RiskLimit)new Protocol.RiskLimitMarginLevel { Level = 1, Limit = 20, Margin = 7 });
			Assert.Equal(2, levels.Count);
			var deleted = new RiskLimitMarginLevels();
			deleted.Update((RiskLimit)new Protocol.RiskLimitMarginLevel { Level = 1, IsDeleted = true });
			levels.Update(deleted);
			Assert.Equal(1, levels.Count);
			Assert.False(levels.IsDeleted);
			Assert.Equal(new[] { 0 }, levels.SerializeWith(entity).Cast<Protocol.RiskLimitMarginLevel>().Select(l => l.Level));
			levels.Update((RiskLimit)new Protocol.RiskLimitMarginLevel { Level = 3, Limit = 30, Margin = 9 });
			var clone = (RiskLimitMarginLevels)levels.Clone();
			Assert.Equal(0, levels.CompareTo(clone));
			Assert.Equal(new[] { 0, 3 }, clone.SerializeWith(entity).Cast<Protocol.RiskLimitMarginLevel>().Select(l => l.Level));
		}
	}
}
