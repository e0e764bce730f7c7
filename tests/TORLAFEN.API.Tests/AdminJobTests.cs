/*
 * Drives an administrator's client through responses the server pushes and through requests it
 * sends, using the Harness's LoggedInClient and ServerLayer. Each test logs in with a snapshot and
 * then works in one of two ways. Either it pushes a ClientResponse with Push and waits for the
 * event that response should raise, or it sets Layer.Answer so that a request the client sends is
 * echoed back as the server would echo it. The asserts then read the client's state and, through
 * Last, the newest recorded request that carries a given part. Await subscribes before it runs the
 * action, so an event raised while the action runs still reaches the handler.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TORLAFEN.API.Monitoring;
using TORLAFEN.API.OSM.Info;
using TORLAFEN.API.Strategies;
using TORLAFEN.Data;
using TORLAFEN.Protocol;
using Xunit;
using MonitoringData = TORLAFEN.Protocol.RiskMessage.MonitoringData;

namespace TORLAFEN.API.Tests
{
	public class AdminJobTests
	{
		/// <summary>
		/// The login snapshot of an administrator: the administrators-role user (-1) is among the
		/// relations, beside user 5 (bob), who also trades; a news channel is readable.
		/// </summary>
		private static APIData AdminLogin()
		{
			var login = LoginTests.Login();
			// Users 5 and 7 are the ones looked up later. The relations push in
			// ConfigUpdatesRaiseTheirEvents drops user 5 from this list, and
			// MessagesAndErrorsReachTheirEvents expects user 5 to resolve to bob.
			login.Relations = new List<UserStatus> { new UserStatus { UserID = -1, Name = "Administrators" }, new UserStatus { UserID = 5, Name = "bob" } };
			login.Traders = new List<Data.Trader> { new Data.Trader { ID = 5, Name = "bob" } };
			login.ReadChannels = new List<Data.Channel> { new Data.Channel(4, "Desk") };
			return login;
		}

		private static LoggedInClient Admin()
		{
			var session = new LoggedInClient(AdminLogin());
			// Checking IsAdmin right after login makes every test built on Admin fail at this
			// point if the relations in the snapshot stop granting the administrator role.
			Assert.True(session.Client.Administrator.IsAdmin);
			return session;
		}

		/// <summary>
		/// Sends a server-pushed response up and waits for the event it leads to.
		/// </summary>
		private static void Push(LoggedInClient session, ClientResponse response, Action<Action> subscribe)
		{
			// Send only queues the response. The ServerLayer sends it up on the client's next
			// MainThreadPump, so the handler from subscribe is already attached when the event is
			// raised. Await fails after 10 s without the event.
			session.Await(subscribe, () => session.Layer.Send(response));
		}

		/// <summary>
		/// Walks every recorded request in send order and keeps the last non-null part. A later
		/// request without that part therefore does not hide an earlier match. The test fails when
		/// no request carried the part.
		/// </summary>
		private static T Last<T>(LoggedInClient session, Func<ClientRequest, T> part) where T : class
		{
			T last = null;
			lock (session.Layer.Requests)
				foreach (var request in session.Layer.Requests)
					last = part(request) ?? last;
			Assert.NotNull(last);
			return last;
		}

		// Traders, relations, user status and pit groups pushed after the login
		// replace the client's lists and raise their events.
		[Fact]
		public void ConfigUpdatesRaiseTheirEvents()
		{
			using (var session = Admin())
			{
				var client = session.Client;
				// Account 10 belongs to the new trader 6 here. The asserts expect Accounts[10] and
				// Traders[6].Accounts[10] to be one object whose trader is ann.
				var account = new Data.Account { ID = 10, Spec = "ACC1", Type = AccountType.FCM, BaseCurrencyID = 1 };
				Push(session, new ClientResponse { Traders = new List<Data.Trader> { new Data.Trader { ID = 6, Name = "ann", Accounts = new List<Data.Account> { account } } } },
					done => client.OnTradersChanged += () => done());
				Assert.Equal("ann", client.Accounts[10].Trader.Name);
				Assert.Same(client.Accounts[10], client.Traders[6].Accounts[10]);

				Push(session, new ClientResponse { Relations = new List<UserStatus> { new UserStatus { UserID = -1, Name = "Administrators" }, new UserStatus { UserID = 7, Name = "cid" } } },
					done => client.OnRelationsChanged += () => done());
				// The pushed relations hold only -1 and 7, so user 5 from AdminLogin must be gone
				// and Users[5] gives null.
				Assert.Null(client.Users[5]);
				User changed = null;
				// The status update names only user 7. The event must hand over the same object
				// that Users[7] returns, now marked online.
				Push(session, new ClientResponse { UserStatus = new UserStatus { UserID = 7, Online = true } },
					done => client.OnUserStatusChanged += user => { changed = user; done(); });
				Assert.True(changed.Online);
				Assert.Same(client.Users[7], changed);

				// Only the raising of OnPitGroupsChanged is checked. The pit groups themselves are
				// not asserted.
				Push(session, new ClientResponse { PitGroups = new List<Data.PitGroup> { new Data.PitGroup(2, "Floor") } },
					done => client.OnPitGroupsChanged += () => done());
			}
		}

		// An administrator sees the risk limits the server sends, edits one and approves
		// it; a zero order quantity locks the account.
		[Fact]
		public void RiskLimitsAreViewedEditedAndApproved()
		{
			using (var session = Admin())
			{
				var client = session.Client;
				RiskLimitDataList received = null;
				Account locked = null;
				Contract contractLocked = null;
				// Two MaxOrderQty limits with Value 0 under provider 1, one on account 10 and one
				// on contract 71. A zero quantity is expected to mark both the account and the
				// contract Locked.
				Push(session, new ClientResponse { Risk = new RiskRequest { Response = new RiskResponse { Limits = new List<RiskLimit>
					{
						new Protocol.RiskLimitValue { ProviderId = 1, AccountId = 10, Type = LimitType.MaxOrderQty, Value = 0, Status = RiskLimitStatus.Live, Submitter = "risk" },
						new Protocol.RiskLimitValue { ProviderId = 1, ContractId = 71, Type = LimitType.MaxOrderQty, Value = 0, Status = RiskLimitStatus.Live },
					} } } },
					done =>
					{
						// Only the account event calls done. The contract and details results are
						// read after the wait, so their events must be raised before it while the
						// same response is handled.
						client.OnContractRiskLimitChanged += contract => contractLocked = contract;
						client.OnRiskLimitDetailsReceived += list => received = list;
						client.OnAccountRiskLimitChanged += account => { locked = account; done(); };
					});
				Assert.Equal(RiskLimitsType.Locked, contractLocked.RiskLimitsTypes[1]);
				// The key repeats the first pushed limit: type MaxOrderQty, account 10, no other
				// owner, provider 1.
				var limit = received[new RiskLimitEntity(LimitType.MaxOrderQty, client.Accounts[10], null, null, null, null, null, null, 1)];
				Assert.Equal("0", limit.Limit.GetEditString());
				Assert.Equal(10, limit.Key.AccountID);
				Assert.Same(client.Accounts[10], locked);
				Assert.Equal(RiskLimitsType.Locked, locked.RiskLimitsType);

				// The edit runs on the UI thread, where the client lives. The limit is set to New
				// with value 5, and passing true is expected to produce an Approve request.
				session.Ui.Invoke(() =>
				{
					limit.Update(RiskLimitStatus.New, new RiskLimitIntValue(5));
					client.Administrator.SubmitRiskLimitDetails(new[] { limit }, true, "raise");
				});
				var request = Last(session, r => r.Risk?.DetailsRequest);
				Assert.Equal(RiskDetailRequestType.Approve, request.Type);
				Assert.Equal("raise", request.Comment);
				var sent = request.Values[0];
				// The int 5 set through RiskLimitIntValue goes out as 5.0 with status Submitted,
				// not the New that Update set.
				Assert.Equal(new object[] { 10, LimitType.MaxOrderQty, 5.0, RiskLimitStatus.Submitted }, new object[] { sent.AccountId, sent.Type, sent.Value, sent.Status });
			}
		}

		// Locking an account sends the admin request; the server's list of frozen
		// accounts then raises OnFrozenRiskChanged. Contract requests never carry the final flag.
		[Fact]
		public void LockingAnAccountFreezesIt()
		{
			using (var session = Admin())
			{
				var client = session.Client;
				var admin = client.Administrator;
				// Only a lock request gets an answer: the account IDs of its owners come back as
				// the frozen list, so locking account 10 freezes account 10.
				session.Layer.Answer = request => request.Risk?.AdminRequest?.IsLock == true
					? new[] { new ClientResponse { Risk = new RiskRequest { Response = new RiskResponse { FrozenRiskAccounts = new RiskMessage.FrozenRiskAccountList { Items = request.Risk.AdminRequest.RiskOwners.Select(o => o.AccountId.Value).ToList() } } } } }
					: new ClientResponse[0];
				Account frozen = null;
				session.Await(done => admin.OnFrozenRiskChanged += account => { frozen = account; done(); },
					() => admin.LockUnlockAccounts(new[] { client.Accounts[10] }, true, true, true, "margin call", false));
				Assert.True(frozen.FrozenRisks);
				var sent = Last(session, r => r.Risk?.AdminRequest);
				Assert.Equal(new object[] { true, true, true, "margin call" }, new object[] { sent.IsLiq, sent.IsLock, sent.IsFinal, sent.Comment });

				// IsLock is false here, so Answer returns nothing and no event is awaited. Only
				// the recorded request is checked, with IsFinal false and Compliance true.
				session.Ui.Invoke(() => admin.LockUnlockContracts(new[] { client.Contracts.GetContract(71) }, false, false, "resume", true));
				sent = Last(session, r => r.Risk?.AdminRequest);
				Assert.Equal(71, sent.RiskOwners[0].ContractId);
				Assert.False(sent.IsFinal);
				Assert.True(sent.Compliance);
			}
		}

		// A new monitoring rule goes to the server, whose echo adds it and completes the
		// call; a signal on it arrives, is taken over, and its status change comes back.
		[Fact]
		public void MonitoringRuleAndSignalRoundTrip()
		{
			using (var session = Admin())
			{
				var monitor = session.Client.Administrator.Monitor;
				// A request with rules is echoed with ID 9 given to its first rule. A signal
				// status change is echoed with Owner set to "trader". Any other request gets no
				// response.
				session.Layer.Answer = request =>
				{
					var data = request.Risk?.MonitoringData;
					if (data?.Rules != null)
					{
						var rule = data.Rules[0];
						rule.ID = 9;
						return new[] { new ClientResponse { Risk = new RiskRequest { MonitoringData = new MonitoringData { Rules = new List<Data.Monitoring.Rule> { rule } } } } };
					}
					if (data?.SignalStatusChange != null)
					{
						data.SignalStatusChange.Owner = "trader";
						return new[] { new ClientResponse { Risk = new RiskRequest { MonitoringData = new MonitoringData { SignalStatusChange = data.SignalStatusChange } } } };
					}
					return new ClientResponse[0];
				};
				var newRule = Rule.Create("Net liq", true, false, RuleScope.CreateAnyAccount("ACC*"), ExitMethodDescription.CreateBasicExit(false), false, false, false, 0,
					TriggerCondition.Create("NetLiq < 0"), null, null);
				CompletionResult result = null;
				Action completed = null;
				// Await's subscribe stores done in completed before AddRule runs, so the
				// completion callback can end the wait once the echo arrives.
				session.Await(done => completed = done, () => monitor.AddRule(newRule, r => { result = r; completed(); }));
				Assert.True(result.Success);
				// The rule is looked up under the server's ID 9, not any ID the client gave it.
				var added = monitor.Rules[9];
				Assert.Equal(new object[] { "Net liq", "ACC*", "NetLiq < 0" }, new object[] { added.Name, added.Scope.PreFilterAccount, added.WarningCondition.Text });

				Signal signal = null;
				// Signal 30 names rule 9 and balance group "ACC1". Both are expected to resolve to
				// objects the client already holds: the added rule and account 10 as the group's
				// single account.
				Push(session, new ClientResponse { Risk = new RiskRequest { MonitoringData = new MonitoringData { Signals = new List<Data.Monitoring.Signal>
					{
						new Data.Monitoring.Signal { ID = 30, RuleID = 9, Level = Data.Monitoring.Level.Warning, BalanceGroup = "ACC1", Reason = "NetLiq -5" },
					} } } }, done => monitor.OnSignalAdded += s => { signal = s; done(); });
				Assert.Same(added, signal.Rule);
				Assert.Same(session.Client.Accounts[10], System.Linq.Enumerable.Single(signal.BalanceGroup.Accounts));

				// Answer only sets Owner on the echoed change. The InProgress status therefore has
				// to come from the client's own TakeOwnership request.
				session.Await(done => monitor.OnSignalChanged += s => done(), () => monitor.TakeOwnership(signal));
				Assert.Equal(Data.Monitoring.SignalStatus.InProgress, signal.Status);
				Assert.Equal("trader", signal.Owner);
			}
		}

		// A rule change the server refuses completes the call with its failure message.
		[Fact]
		public void RefusedMonitoringRuleReportsTheFailure()
		{
			using (var session = Admin())
			{
				var monitor = session.Client.Administrator.Monitor;
				// Every request is answered with a failure that carries the GUID of its first
				// rule, and that GUID ties the failure to the pending AddRule call.
				session.Layer.Answer = request => new[] { new ClientResponse { Risk = new RiskRequest { MonitoringData = new MonitoringData
					{
						FailedOperation = new Data.Monitoring.FailedOperation { GUID = request.Risk.MonitoringData.Rules[0].GUID, FailureMessage = "bad condition" },
					} } } };
				CompletionResult result = null;
				Action completed = null;
				session.Await(done => completed = done, () => monitor.AddRule(Rule.Create("r", true, false, RuleScope.CreateAnyTrader("*"), ExitMethodDescription.CreateBasicExit(true), false, false, false, 0,
					TriggerCondition.Create("?"), null, null), r => { result = r; completed(); }));
				Assert.False(result.Success);
				Assert.Equal("bad condition", result.FailureMessage);
				// A refused rule is not kept: the rule list stays empty.
				Assert.Equal(0, monitor.Rules.Count);
			}
		}

		// The administrator's dashboard goes to the server, and the board it sends back
		// replaces DashboardMessages and raises OnDashboardChanged.
		[Fact]
		public void SubmittedDashboardComesBack()
		{
			using (var session = Admin())
			{
				var admin = session.Client.Administrator;
				session.Layer.Answer = request =>
				{
					var board = request.Message?.Dashboard;
					if (board == null) return new ClientResponse[0];
					// The server's echo gives every dashboard message ID 1 before sending the
					// board back.
					board.Messages.ForEach(m => m.ID = 1);
					return new[] { new ClientResponse { Message = new MessageRequest { Dashboard = board } } };
				};
				var expiration = new DateTime(2030, 1, 2);
				session.Await(done => admin.OnDashboardChanged += () => done(),
					() => admin.SubmitDashboard(new DashboardMessages(new[] { new DashboardMessage { Message = "Market closes early", Expiration = expiration } })));
				Assert.Equal(1, admin.DashboardMessages.Count);
				Assert.Equal("Market closes early", admin.DashboardMessages[0].Message);
				Assert.Equal(expiration, admin.DashboardMessages[0].Expiration);
			}
		}

		// A cash adjustment is requested, and the balance the server sends back raises
		// OnBalanceChanged.
		[Fact]
		public void CashAdjustmentChangesTheBalance()
		{
			using (var session = Admin())
			{
				var client = session.Client;
				session.Layer.Answer = request =>
				{
					var adjustment = request.Account;
					if (adjustment?.Operation != AccountOperation.CashAdjustment) return new ClientResponse[0];
					var balance = adjustment.Balance;
					// The answer adds 1000 to the requested amount. A 250 deposit thus comes back
					// as Amount and Cash of 1250, under the same account and currency.
					return new[] { new ClientResponse { Account = new AccountRequest { Balance = new Data.Balance { AccountID = balance.AccountID, CurrencyID = balance.CurrencyID, Amount = 1000 + balance.Amount, Cash = 1000 + balance.Amount, SnapshotID = 2 } } } };
				};
				Account account = null;
				Currency currency = null;
				var usd = client.Currencies[1];
				session.Await(done => client.OnBalanceChanged += (a, c) => { account = a; currency = c; done(); },
					() => client.Administrator.RequestCashAdjustment(client.Accounts[10], usd, 250, CashChangeReason.Deposit, "wire", null));
				Assert.Same(client.Accounts[10], account);
				Assert.Same(usd, currency);
				Assert.Equal(1250, account.Balances[usd].Cash);
				var sent = Last(session, r => r.Account);
				// Last finds the adjustment because Account is set only on that request. The test
				// also checks that its reason and comment were sent.
				Assert.Equal(new object[] { CashChangeReason.Deposit, "wire" }, new object[] { sent.Balance.Reason, sent.Balance.Comment });
			}
		}

		// Chat from a known user, news on a read channel, system news and a server error
		// reach their events.
		[Fact]
		public void MessagesAndErrorsReachTheirEvents()
		{
			using (var session = Admin())
			{
				var client = session.Client;
				User from = null;
				string text = null;
				// FromUserID 5 must resolve to the user named bob in AdminLogin's relations.
				Push(session, new ClientResponse { Message = new MessageRequest { ChatMessage = new Data.ChatMessage { FromUserID = 5, Message = "hi" } } },
					done => client.OnUserMessage += (user, message) => { from = user; text = message; done(); });
				Assert.Equal(new object[] { "bob", "hi" }, new object[] { from.Name, text });

				var news = new List<string>();
				Push(session, new ClientResponse { Message = new MessageRequest { NewsMessage = new Data.NewsMessage { ChannelID = 4, Message = "Fed" } } },
					done => client.OnNewsMessage += (channel, message) => { news.Add(channel + ": " + message); done(); });
				// The second Push adds a handler that only ends the wait. The first handler stays
				// attached and records this message too, so news ends as "Desk: Fed" and then
				// "SYSTEM: Restart at 6": channel 4 resolves to Desk and -1 to SYSTEM.
				Push(session, new ClientResponse { Message = new MessageRequest { NewsMessage = new Data.NewsMessage { ChannelID = -1, Message = "Restart at 6" } } }, done => client.OnNewsMessage += (c, m) => done());
				Assert.Equal(new[] { "Desk: Fed", "SYSTEM: Restart at 6" }, news);

				Exception error = null;
				// An error naming user 5 is expected to arrive as a TORLAFENError whose Trader is
				// Traders[5] from the login snapshot.
				Push(session, new ClientResponse { Error = new Error { UserID = 5, Message = "Order rejected" } },
					done => client.OnError += e => { error = e; done(); });
				var serverError = Assert.IsType<TORLAFENError>(error);
				Assert.Equal("Order rejected", serverError.Message);
				Assert.Same(client.Traders[5], serverError.Trader);
			}
		}

		// A response the client cannot process (a signal of an unknown rule) raises
		// OnError and is reported to the server as a system message.
		[Fact]
		public void UnprocessableResponseIsReported()
		{
			using (var session = Admin())
			{
				Exception error = null;
				// Rule 99 does not exist. The client is expected to raise a SoftwareErrorException
				// that wraps an UnknownServerResponseException.
				Push(session, new ClientResponse { Risk = new RiskRequest { MonitoringData = new MonitoringData { Signals = new List<Data.Monitoring.Signal> { new Data.Monitoring.Signal { ID = 1, RuleID = 99, BalanceGroup = "ACC1" } } } } },
					done => session.Client.OnError += e => { error = e; done(); });
				Assert.IsType<UnknownServerResponseException>(Assert.IsType<SoftwareErrorException>(error).InnerException);
				var report = Last(session, r => r.Message?.ChatMessage);
				// The report goes out as a chat message to user 0, carrying the exception text.
				Assert.Equal(0, report.ToUserID);
				Assert.Contains("unknown rule: 99", report.Exception);
			}
		}

		// The user's other sessions come with the login and with later updates, and one
		// of them can be disconnected.
		[Fact]
		public void OtherSessionsAreListedAndDisconnected()
		{
			// This test builds its LoggedInClient itself, because the login has to carry the
			// session list. IsAdmin is not asserted here.
			var login = AdminLogin();
			login.LoggedUserClients = new List<LoggedUserSession> { new LoggedUserSession { UserID = 1, ApplicationName = "Desk", Host = "pc1", SessionCode = "A" } };
			using (var session = new LoggedInClient(login))
			{
				var client = session.Client;
				Assert.Equal("Desk", client.LoggedUserClients[0].ApplicationName);
				LoggedUserClientList changed = null;
				Push(session, new ClientResponse { LoggedUserClients = new List<LoggedUserSession>
					{
						new LoggedUserSession { UserID = 1, ApplicationName = "Desk", Host = "pc1", SessionCode = "A" },
						new LoggedUserSession { UserID = 1, ApplicationName = "Web", Host = "pc2", SessionCode = "B" },
					} }, done => client.OnLoggedUserClientsChanged += list => { changed = list; done(); });
				// The client shows each SessionCode as UUID.
				Assert.Equal(new[] { "A", "B" }, changed.Select(c => c.UUID));

				session.Ui.Invoke(() => client.DisconnectClient(changed[1]));
				var command = Last(session, r => r.LoggedUserSessionCommand);
				Assert.Equal(LoggedUserSessionCommandType.Disconnect, command.CommandType);
				// Disconnecting session B sends a Disconnect command with that session's code and
				// host.
				Assert.Equal(new object[] { "B", "pc2" }, new object[] { command.LoggedUserSession.SessionCode, command.LoggedUserSession.Host });
			}
		}

		// A server strategy described at login is started, confirmed under its server
		// ID, reported started, stopped and reported stopped.
		[Fact]
		public void ServerStrategyStartsAndStops()
		{
			var login = AdminLogin();
			// TWAP has one integer parameter, Slices, with default "4". CreateParamList is
			// expected to turn the default into the int 4.
			login.ServerStrategyInfoList = new List<ServerStrategyInfo>
			{
				new ServerStrategyInfo { Type = "TWAP", Params = new List<ServerStrategyParamInfo> { new ServerStrategyParamInfo { Name = "Slices", Type = ServerStrategyParamType.Integer, DefaultValue = "4" } } },
			};
			using (var session = new LoggedInClient(login))
			{
				var manager = session.Client.ServerStrategyManager;
				// New requests are confirmed under server ID 500 with the local ID echoed back.
				// Any other strategy request is answered with a change to D400_Stopped.
				session.Layer.Answer = request =>
				{
					var strategy = request.Strategy;
					if (strategy == null) return new ClientResponse[0];
					var response = strategy.Action == ServerStrategyRequestAction.New
						? new ServerStrategyMessage.StrategyResponse { Action = ServerStrategyResponseAction.Confirmed, LocalID = strategy.Strategy.ID, Params = strategy.Params,
							Strategy = new Data.ServerStrategy { ID = 500, Type = strategy.Strategy.Type, State = ServerStrategyState.R100_Starting } }
						: new ServerStrategyMessage.StrategyResponse { Action = ServerStrategyResponseAction.StateChanged, StopReason = ServerStrategyStopReason.None,
							Strategy = new Data.ServerStrategy { ID = strategy.Strategy.ID, Type = strategy.Strategy.Type, State = ServerStrategyState.D400_Stopped } };
					return new[] { new ClientResponse { Strategy = response } };
				};
				var parameters = manager.InfoStrategies["TWAP"].CreateParamList();
				Strategies.ServerStrategy started = null;
				int localID = 0;
				session.Await(done => manager.OnServerStrategyConfirmed += (s, id) => { localID = id; done(); },
					() => started = manager.StartStrategy("TWAP", parameters, null));
				// The local ID the client sends before confirmation is negative. The strategy
				// returned by StartStrategy must carry ID 500 afterwards and be listed under it.
				Assert.True(localID < 0);
				Assert.Equal(500, started.ID);
				Assert.Same(started, manager.Strategies[500]);
				Assert.Equal(4, started.Params["Slices"].Value);

				// The pushed change to R200_Started under ID 500 must raise
				// OnServerStrategyStarted for the strategy already confirmed.
				Push(session, new ClientResponse { Strategy = new ServerStrategyMessage.StrategyResponse { Action = ServerStrategyResponseAction.StateChanged,
					Strategy = new Data.ServerStrategy { ID = 500, Type = "TWAP", State = ServerStrategyState.R200_Started } } },
					done => manager.OnServerStrategyStarted += s => done());
				bool stopping = false;
				// StopStrategy returns true, and its request is answered with D400_Stopped. That
				// answer raises OnServerStrategyStopped and updates started.State.
				session.Await(done => manager.OnServerStrategyStopped += (s, reason) => done(), () => stopping = manager.StopStrategy(started));
				Assert.True(stopping);
				Assert.Equal(ServerStrategyState.D400_Stopped, started.State);
			}
		}

		// The OSM algo list the server pushes is loaded and raised.
		[Fact]
		public void OsmAlgoListIsLoaded()
		{
			using (var session = Admin())
			{
				// The list is built in the test and sent as XML. After loading, VWAP is found and
				// the absent TWAP gives null.
				var infos = new OsmAlgoInfoList();
				var vwap = new OsmAlgoInfo("VWAP");
				vwap.AddParam(new OsmAlgoInfo.Param { Name = "Duration", DefaultValue = "30" });
				infos.AddAlgo(vwap);
				IAlgoList loaded = null;
				Push(session, new ClientResponse { OsmAlgoList = new OsmAlgoList { XmlString = infos.SerializeToXml() } },
					done => session.Client.OnOsmAlgoListLoaded += list => { loaded = list; done(); });
				Assert.NotNull(loaded["VWAP"]);
				Assert.Null(loaded["TWAP"]);
			}
		}
	}
}
