/*
 * Runs a logged-in client against a scripted server layer. Each test sets layer.Answer to map
 * outgoing requests to canned ClientResponses, or pushes responses with layer.Send. It then drives
 * the client and waits in session.Await until a client event calls done. Finally it checks the
 * requests recorded in layer.Requests and the client's resulting state, reading client state
 * through session.Ui.Invoke. Confirm and Push build the server side, and
 * LoginWithAllocationAccounts builds on LoginWithPosition, which builds on LoginTests.Login.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TORLAFEN.Data;
using TORLAFEN.Protocol;
using Xunit;

namespace TORLAFEN.API.Tests
{
	public class TradingJobTests
	{
		/// <summary>
		/// Answer returns this for requests a test leaves unanswered, so nothing is pushed back for
		/// them.
		/// </summary>
		private static ClientResponse[] None = new ClientResponse[0];

		/// <summary>
		/// The server's confirmation of a new order sent under a local ID.
		/// </summary>
		private static ClientResponse Confirm(ClientRequest request, int orderID, int stateID)
		{
			// The order as the client sent it, still under its local ID. Account, contract and
			// side are copied from it. The local ID goes into ReplaceLocalID so the client can
			// swap it for orderID, and the order starts Working under stateID.
			var sent = request.Order.Order;
			return new ClientResponse
			{
				Order = new OrderRequest
				{
					ReplaceLocalID = sent.ID,
					Order = new Data.Order { ID = orderID, AccountID = sent.AccountID, ContractID = sent.ContractID, Side = sent.Side, Timestamp = DateTime.UtcNow },
					State = new Data.State { ID = stateID, OrderID = orderID, NewState = OrderState.Working },
				}
			};
		}

		/// <summary>
		/// Wraps an order update the server sends on its own, not as an answer to a request.
		/// </summary>
		private static ClientResponse Push(OrderRequest order)
		{
			return new ClientResponse { Order = order };
		}

		// Place an order, see it confirmed, modified, filled and cancelled.
		[Fact]
		public void OrderIsPlacedConfirmedModifiedFilledAndCancelled()
		{
			using (var session = new LoggedInClient(LoginTests.Login()))
			{
				var client = session.Client;
				var layer = session.Layer;
				// A new order is confirmed as 500 with state 900. A request carrying a Version
				// (the modify) gets command 501 twice: first Sent, replacing the local command ID,
				// then Accepted. Anything else, such as the cancel, gets no answer.
				layer.Answer = r => r.Order?.Order != null ? new[] { Confirm(r, 500, 900) }
					: r.Order?.Version != null ? new[]
					{
						Push(new OrderRequest { ReplaceLocalID = r.Order.Command.ID, Command = new OrderCommand { ID = 501, OrderID = 500, Type = CommandType.Modify, State = CommandState.Sent } }),
						Push(new OrderRequest { Command = new OrderCommand { ID = 501, OrderID = 500, Type = CommandType.Modify, State = CommandState.Accepted } }),
					}
					: None;
				Order order = null;
				int localID = 0;
				// OnOrderConfirmed passes the order's previous ID, which is the local ID it was
				// sent under.
				session.Await(done => client.OnOrderConfirmed += (o, old) => { localID = old; done(); },
					() => order = client.PlaceOrder(client.Accounts[10], client.Contracts.GetContract(71), OrderSide.Buy, 2, OrderType.Limit, 4000.25, 0));
				var sent = layer.Requests.Last(r => r.Order != null).Order;
				// Until confirmed, the order is numbered with a negative local ID.
				Assert.True(localID < 0);
				// The create request carried that local ID together with account 10 and contract
				// 71.
				Assert.Equal(new[] { localID, 10, 71 }, new[] { sent.Order.ID, sent.Order.AccountID, sent.Order.ContractID });
				Assert.Equal(2, sent.Version.Quantity);
				// The object PlaceOrder returned now carries the server ID and is indexed under
				// it.
				Assert.Equal(500, order.ID);
				Assert.Same(order, client.Orders[500]);

				Command updated = null;
				// The handler also sees the Sent update, so done is called only on Accepted, and
				// updated ends as the accepted command.
				session.Await(done => client.OnCommandUpdated += (o, c) => { updated = c; if (c.State == CommandState.Accepted) done(); }, () =>
				{
					var draft = client.CreateOrderDraft(order);
					// Moves the limit price from 4000.25 to 4001.
					draft.Price = 4001;
					client.ModifyOrder(draft);
				});
				sent = layer.Requests.Last(r => r.Order != null).Order;
				Assert.Equal(500, sent.Version.OrderID);
				Assert.Equal(4001, sent.Version.Price);
				Assert.Equal(501, updated.ID);
				// Once the modify is accepted, the order itself shows the new price.
				Assert.Equal(4001, session.Ui.Invoke(() => order.Price));

				Fill filled = null;
				// The fill is pushed before anything subscribes, and the empty action below only
				// waits for OnOrderFilled.
				layer.Send(Push(new OrderRequest { Fill = new Data.Fill { ID = 800, OrderID = 500, Quantity = 1, Price = 4001, Active = true, Timestamp = DateTime.UtcNow } }));
				session.Await(done => client.OnOrderFilled += (o, f) => { filled = f; done(); }, () => { });
				Assert.Equal(1, filled.Quantity);
				// Filling 1 lot of the buy makes the long volume of account 10 in contract 71
				// equal 1.
				Assert.Equal(1, session.Ui.Invoke(() => client.Accounts[10].AvgPositions[client.Contracts.GetContract(71)].Long.Volume));

				OrderState before = OrderState.None;
				// The cancel command goes out without an answer, and the pushed CANCELED state is
				// what raises OnOrderStateChanged.
				session.Await(done => client.OnOrderStateChanged += (o, old) => { before = old; done(); }, () =>
				{
					client.CancelOrder(order);
					layer.Send(Push(new OrderRequest { State = new Data.State { ID = 901, OrderID = 500, NewState = OrderState.CANCELED } }));
				});
				// The last order request is the cancel command addressed to server ID 500.
				Assert.Equal(CommandType.Cancel, layer.Requests.Last(r => r.Order != null).Order.Command.Type);
				Assert.Equal(500, layer.Requests.Last(r => r.Order != null).Order.Command.OrderID);
				Assert.Equal(OrderState.CANCELED, order.CurrentState);
			}
		}
	
		// A cancel issued before the confirmation waits for the server ID; the confirmation links the OCO pair.
		[Fact]
		public void CancelBeforeConfirmationIsSentWithTheServerIDAndOCOIsLinked()
		{
			using (var session = new LoggedInClient(LoginTests.Login()))
			{
				var client = session.Client;
				var layer = session.Layer;
				int nextID = 500;
				// Only the first new order is confirmed, because nextID leaves 500 after one use,
				// so the second order stays local.
				layer.Answer = r => r.Order?.Order != null && nextID == 500 ? new[] { Confirm(r, nextID++, 900) } : None;
				Order first = null, second = null;
				session.Await(done => client.OnOrderConfirmed += (o, old) => done(),
					() => first = client.PlaceOrder(client.Accounts[10], client.Contracts.GetContract(71), OrderSide.Buy, 1, OrderType.Limit, 3990, 0));
				// Placing and cancelling in one UI call issues the cancel before any confirmation
				// can arrive.
				session.Ui.Invoke(() =>
				{
					second = client.PlaceOrder(client.Accounts[10], client.Contracts.GetContract(71), OrderSide.Sell, 1, OrderType.Limit, 4010, 0);
					client.CancelOrder(second);
				});
				var create = layer.Requests.Last(r => r.Order?.Order != null);
				// The second order still carries the local ID it was created under.
				Assert.Equal(second.ID, create.Order.Order.ID);
				// The cancel is held back while the order has no server ID.
				Assert.DoesNotContain(layer.Requests, r => r.Order?.Command?.Type == CommandType.Cancel);

				var confirmation = Confirm(create, 501, 901);
				// The confirmation of the second order also links 500 and 501 as an OCO pair.
				confirmation.Order.OCOOrderLink = new OCOOrderLink { FirstOrderID = 500, SecondOrderID = 501 };
				// The handler ignores other confirmations and waits only for the second order.
				session.Await(done => client.OnOrderConfirmed += (o, old) => { if (o == second) done(); }, () => layer.Send(confirmation));
				// Once confirmed, the held cancel is sent with the server ID 501.
				var cancel = layer.Requests.Last(r => r.Order?.Command?.Type == CommandType.Cancel).Order.Command;
				Assert.Equal(501, cancel.OrderID);
				// The link is set in both directions.
				Assert.Same(first, second.OCO);
				Assert.Same(second, first.OCO);
			}
		}

		/// <summary>
		/// The login snapshot with an ES contract of size 50, a filled buy of 2 at 4000 in ACC1,
		/// the account's net position of it and 100,000 USD cash.
		/// </summary>
		internal static APIData LoginWithPosition()
		{
			var login = LoginTests.Login();
			// The contract size scales P&L: each point of price is worth 50 per lot.
			login.Contracts[0].ContractSize = 50;
			login.Contracts[0].TickSize = 0.25;
			var now = DateTime.UtcNow;
			// Order 600, filled by 700 for 2 lots at 4000, matches the long position of 2 at 4000
			// given below.
			login.Orders = new List<Data.Order> { new Data.Order { ID = 600, AccountID = 10, ContractID = 71, Side = OrderSide.Buy, Timestamp = now } };
			login.Fills = new List<Data.Fill> { new Data.Fill { ID = 700, OrderID = 600, Quantity = 2, Price = 4000, Active = true, Timestamp = now } };
			login.Positions = new List<Data.Position> { new Data.Position { AccountID = 10, ContractID = 71, LongPosition = 2, AvgPriceLong = 4000, Date = now.Date, Timestamp = now } };
			// Cash of 100,000 in currency 1 is the base for the NetLiq checks.
			login.CashHistory = new List<Data.Balance> { new Data.Balance { AccountID = 10, CurrencyID = 1, Amount = 100000, Cash = 100000, SnapshotID = 1, Date = now } };
			return login;
		}

		// Positions and balances from the login, P&L on a new price, a balance update, hypothetical P&L.
		[Fact]
		public void PositionsAndBalancesFollowPricesAndUpdates()
		{
			using (var session = new LoggedInClient(LoginWithPosition()))
			{
				var client = session.Client;
				var account = client.Accounts[10];
				var es = client.Contracts.GetContract(71);
				var usd = client.Currencies[1];
				// The average and detailed positions both show the 2 lots from the login.
				Assert.Equal(2, account.AvgPositions[es].Net.Volume);
				Assert.Equal(2, account.DetailedPositions.GetOpenPosition(es).Net.Volume);

				Position changed = null;
				session.Await(done => client.OnAvgPositionChanged += (a, p) => { changed = p; done(); },
					() => session.Layer.Send(new ClientResponse { Price = new PriceResponse { Quote = new Quote { ContractID = 71, FullQuote = true, LastPrice = 4010, BidPrice = 4010, AskPrice = 4010, LastDateTime = DateTime.UtcNow } } }));
				Assert.Same(account.AvgPositions[es], changed);
				session.Ui.Invoke(() =>
				{
					// OTE = size 50 × 10 points × 2 lots = 1000.
					Assert.Equal(50 * 10 * 2, changed.OTE, 6);
					Assert.Equal(1000, account.Balances[usd].OpenPnL, 6);
					// NetLiq = cash 100,000 + open P&L 1000 = 101,000.
					Assert.Equal(101000, account.Balances[usd].NetLiq, 6);
				});

				Currency changedCurrency = null;
				session.Await(done => client.OnBalanceChanged += (a, c) => { changedCurrency = c; done(); },
					() => session.Layer.Send(new ClientResponse { Account = new AccountRequest { Balance = new Data.Balance { AccountID = 10, CurrencyID = 1, Amount = 100500, Cash = 100500, SnapshotID = 2, Date = DateTime.UtcNow } } }));
				Assert.Same(usd, changedCurrency);
				// NetLiq = 100,500 + 1000 = 101,500; the open P&L is unchanged.
				Assert.Equal(101500, session.Ui.Invoke(() => account.Balances[usd].NetLiq), 6);

				// Switching UseHypoPnL on raises OnAvgPositionChanged, and at 4010 the
				// hypothetical P&L equals the open P&L of 1000.
				session.Await(done => client.OnAvgPositionChanged += (a, p) => done(), () => client.UseHypoPnL = true);
				Assert.Equal(1000, session.Ui.Invoke(() => account.Balances[usd].HypoPnL), 6);

				// The new position is long 3 at 4000 and short 1 at 4020.
				session.Await(done => client.OnAvgPositionChanged += (a, p) => done(),
					() => session.Layer.Send(new ClientResponse { Account = new AccountRequest { Position = new Data.Position { AccountID = 10, ContractID = 71, LongPosition = 3, AvgPriceLong = 4000, ShortPosition = 1, AvgPriceShort = 4020, Date = DateTime.UtcNow.Date, Timestamp = DateTime.UtcNow } } }));
				// The test expects a net of 2 lots priced at 4000, so OTE stays 50 × 10 × 2 =
				// 1000.
				Assert.Equal(4000, account.AvgPositions[es].Net.Price);
				Assert.Equal(50 * 10 * 2, session.Ui.Invoke(() => account.AvgPositions[es].OTE), 6);
			}
		}

		/// <summary>
		/// The position snapshot, with ACC1 a post-allocation account holding the filled order
		/// and two more accounts of the same clearing house.
		/// </summary>
		internal static APIData LoginWithAllocationAccounts()
		{
			var login = LoginWithPosition();
			// All three accounts share clearing house 1, but only ACC1 has post-allocation
			// permission.
			login.ClearingHouses = new List<Data.ClearingHouse> { new Data.ClearingHouse { ID = 1, Name = "CH" } };
			login.Accounts = new List<Data.Account>
			{
				new Data.Account { ID = 10, Spec = "ACC1", Type = AccountType.FCM, BaseCurrencyID = 1, ClearingID = 1, PostAllocationPermission = PostAllocationPermission.Allowed },
				new Data.Account { ID = 11, Spec = "ACC2", Type = AccountType.FCM, BaseCurrencyID = 1, ClearingID = 1 },
				new Data.Account { ID = 12, Spec = "ACC3", Type = AccountType.FCM, BaseCurrencyID = 1, ClearingID = 1 },
			};
			// Marks order 600 Filled, matching its fill from LoginWithPosition.
			login.States = new List<Data.State> { new Data.State { ID = 601, OrderID = 600, NewState = OrderState.Filled, Timestamp = DateTime.UtcNow } };
			return login;
		}

		// Allocation blocks go down and come back; the server's post-allocation of a fill arrives on the order.
		[Fact]
		public void AllocationBlocksAndPostAllocationReachTheClient()
		{
			using (var session = new LoggedInClient(LoginWithAllocationAccounts()))
			{
				var client = session.Client;
				// The server echoes the submitted blocks, so the event returns what was sent.
				session.Layer.Answer = r => r.AllocationBlocks != null ? new[] { new ClientResponse { AllocationBlocks = r.AllocationBlocks } } : None;
				AllocationBlockList blocks = null;
				session.Await(done => client.OnAllocationBlocksChanged += b => { blocks = b; done(); }, () =>
				{
					var list = new AllocationBlockList();
					// A sequential block giving ACC2 weight 1 and ACC3 weight 3.
					var block = list.Add("Split", AllocationRule.Sequential);
					block.Add(client.Accounts[11], 1);
					block.Add(client.Accounts[12], 3);
					Assert.True(block.Valid);
					client.SubmitAllocationBlocks(list);
				});
				var sent = session.Layer.Requests.Last(r => r.AllocationBlocks != null).AllocationBlocks.Items[0];
				// The accounts and weights are sent in the order they were added.
				Assert.Equal(new[] { 11, 12 }, sent.AllocationMap.Select(i => i.AccountId));
				Assert.Equal(new[] { 1, 3 }, sent.AllocationMap.Select(i => i.Weight));
				var received = blocks["Split"];
				Assert.Equal(new[] { client.Accounts[11], client.Accounts[12] }, received.Items.Select(i => i.Account));
				// TotalLots = 1 + 3 = 4.
				Assert.Equal(4, received.TotalLots);

				PostAllocationCheckResult result = PostAllocationCheckResult.NotValid;
				PostAllocationBlock posted = null;
				// Splits order 600's 2 lots one each to accounts 11 and 12, both at price 4000.
				var instruction = new PostAllocationInstruction
				{
					ContractID = 71,
					AllocationBlock = new Data.PostAllocationBlock
					{
						AllocationRule = AllocationRule.Sequential,
						AllocationMap = new List<PostAllocationPair> { new PostAllocationPair { AccountID = 11, Weight = 1, AllocationPrice = 4000 }, new PostAllocationPair { AccountID = 12, Weight = 1, AllocationPrice = 4000 } },
					},
				};
				// The server pushes the instruction on order 600 with the check result NoError.
				session.Await(done => client.OnPostAllocation += (o, c, b, res) => { posted = b; result = res; done(); },
					() => session.Layer.Send(new ClientResponse { Order = new OrderRequest { PostAllocation = new PostAllocationRequest { OrderID = 600, Instruction = instruction, CheckResult = PostAllocationCheckResult.NoError } } }));
				var order = client.Orders[600];
				var es = client.Contracts.GetContract(71);
				Assert.Equal(PostAllocationCheckResult.NoError, result);
				// The block is stored on the order under its contract.
				Assert.Same(posted, order.PostAllocationInstructions[es]);
				// TotalLots = 1 + 1 = 2, the filled quantity of order 600.
				Assert.Equal(2, posted.TotalLots);
				// Checked against the order, the two lots cover the fill, so the result is Valid
				// and the state is Complete.
				Assert.Equal(PostAllocationCheckResult.Valid, session.Ui.Invoke(() => posted.CheckPostAllocationInstructions(order, es)));
				Assert.Equal(PostAllocationState.Complete, session.Ui.Invoke(() => order.PostAllocationInstructions.State));
			}
		}

		// A margin calculation goes down with the hypothetical trades merged per contract; the result comes up.
		[Fact]
		public void MarginCalculationIsRequestedAndCompleted()
		{
			using (var session = new LoggedInClient(LoginTests.Login()))
			{
				var client = session.Client;
				// The server answers with margins under the same RequestID, which is how the
				// response is matched to the request.
				session.Layer.Answer = r => r.Account?.MarginCalculator == null ? None : new[]
				{
					new ClientResponse { Account = new AccountRequest { MarginCalculator = new Data.MarginCalculator { RequestID = r.Account.MarginCalculator.RequestID, AccountID = 10, Result = new MarginCalculatorResult { Initial = 6000, Maintenance = 5500 } } } }
				};
				var request = new MarginCalculator.MarginCalculatorRequest(client.Accounts[10]);
				var es = client.Contracts.GetContract(71);
				request.Positions.Add(new MarginCalculator.HypoPosition { Contract = es, MinHypoNet = -1, MaxHypoNet = 2 });
				// Buy 5, sell 2 and buy 3 on one contract merge into buy 8, sell 2, as asserted
				// below.
				request.Orders.Add(new MarginCalculator.HypoOrder { Contract = es, Side = OrderSide.Buy, Qty = 5 });
				request.Orders.Add(new MarginCalculator.HypoOrder { Contract = es, Side = OrderSide.Sell, Qty = 2 });
				request.Orders.Add(new MarginCalculator.HypoOrder { Contract = es, Side = OrderSide.Buy, Qty = 3 });
				MarginCalculator.MarginCalculatorResponse response = null;
				session.Await(done => client.OnMarginCalculationCompleted += m => { response = m; done(); }, () => client.RequestMarginCalculation(request));

				var sent = session.Layer.Requests.Last(r => r.Account?.MarginCalculator != null).Account.MarginCalculator;
				Assert.Equal(10, sent.AccountID);
				// The position range −1..2 is sent unchanged.
				Assert.Equal(new[] { 71, -1, 2 }, new[] { sent.Positions[0].ContractID, sent.Positions[0].MinValue, sent.Positions[0].MaxValue });
				Assert.Equal(new[] { 71, 8, 2 }, new[] { sent.Orders[0].ContractID, sent.Orders[0].BuyQty, sent.Orders[0].SellQty });
				Assert.Equal(request.RequestID, response.RequestID);
				Assert.Equal(6000, response.InitialMarginRequirements);
				Assert.Equal(5500, response.MaintenanceMarginRequirements);

				// A request with no positions and no orders is not sent at all.
				int before = session.Layer.Requests.Count;
				session.Ui.Invoke(() => client.RequestMarginCalculation(new MarginCalculator.MarginCalculatorRequest(client.Accounts[10])));
				Assert.Equal(before, session.Layer.Requests.Count);
			}
		}

		// The checks before sending refuse what the server would refuse.
		[Fact]
		public void ChecksBeforeSendingRefuseBrokenInput()
		{
			using (var session = new LoggedInClient(LoginWithAllocationAccounts()))
			{
				var client = session.Client;
				var es = client.Contracts.GetContract(71);
				session.Ui.Invoke(() =>
				{
					var draft = client.CreateOrderDraft();
					// An empty draft lacks an account, a quantity and a contract.
					Assert.Equal(OrderParts.Account | OrderParts.Quantity | OrderParts.Contract, draft.GetInvalidParts());
					draft.Account = client.Accounts[10];
					draft.Contract = es;
					draft.Quantity = 1;
					// A StopLimit with only Price set leaves Price2 invalid.
					draft.Type = OrderType.StopLimit;
					draft.Price = 4000;
					Assert.Equal(OrderParts.Price2, draft.GetInvalidParts());
					int before = session.Layer.Requests.Count;
					// The refused order neither reaches the layer nor leaves a local order with a
					// negative ID.
					Assert.Throws<TORLAFENException>(() => client.PlaceOrderFromDraft(draft));
					Assert.Equal(before, session.Layer.Requests.Count);
					Assert.Equal(0, client.Orders.Count(o => o.ID < 0));

					var request = new MarginCalculator.MarginCalculatorRequest();
					// Without an account, Check throws ArgumentNullException.
					Assert.Throws<ArgumentNullException>(() => request.Check());
					request.Account = client.Accounts[10];
					request.Positions.Add(new MarginCalculator.HypoPosition { Contract = es, MinHypoNet = 1, MaxHypoNet = 0 });
					// With the account set, a position whose minimum 1 is above its maximum 0
					// still fails with ArgumentNullException.
					Assert.Throws<ArgumentNullException>(() => request.Check());
					request.Positions.Add(new MarginCalculator.HypoPosition { Contract = es, MaxHypoNet = int.MaxValue });
					request.Orders.Add(new MarginCalculator.HypoOrder { Contract = es, Side = OrderSide.Buy, Qty = 1 });
					// After adding a position with maximum int.MaxValue and an order, Check throws
					// ArgumentOutOfRangeException instead.
					Assert.Throws<ArgumentOutOfRangeException>(() => request.Check());

					var block = new AllocationBlock("B", AllocationRule.Sequential);
					// A block with no items is invalid, and adding an account with weight 0 keeps
					// it invalid.
					Assert.False(block.Valid);
					block.Add(client.Accounts[11], 0);
					Assert.False(block.Valid);

					var compound = client.CreateCustomCompound(CompoundType.STRADDLE);
					// A straddle created with no legs fails verification with IncorrectLegs.
					Assert.Equal(CustomCompoundError.IncorrectLegs, compound.Verify(CustomCompoundOrderType.Debit));
				});
			}
		}

		// With greek calculation on, live quotes of an option and its future give the option its greeks.
		[Fact]
		public void GreeksFollowLiveOptionPrices()
		{
			var login = LoginTests.Login();
			// The OptionModel extended parameter is what gives the option contract its
			// OptionModel, asserted below.
			login.BaseContracts.Add(new Data.BaseContract { ID = 8, Name = "ES options", Symbol = "OES", GroupID = 3, CurrencyID = 1, Active = true, TickSize = 0.25, PriceFormat = -2, ContractKind = Data.ContractKind.Option,
				ExtParams = new List<BaseContractExtendedParameter> { new BaseContractExtendedParameter { BaseContractID = 8, Name = "OptionModel", Value = "2" } } });
			login.Contracts[0].TickSize = 0.25;
			// A call on contract 71 with strike 4000, at the money against the 4000 future quote
			// used below, and 90 days to expiry.
			var call = LoginTests.Contract(81, 8, 202612, "OESZ26 C4000");
			call.ParentID = 71;
			call.ContractKind = Data.ContractKind.Option;
			call.Strike = 4000;
			call.ExpirationTime = DateTime.UtcNow.AddDays(90);
			call.TickSize = 0.25;
			call.ContractSize = 50;
			login.Contracts.Add(call);
			using (var session = new LoggedInClient(login))
			{
				var client = session.Client;
				var ui = session.Ui;
				// Greek calculation is chosen while disconnected: the program logs in again with it on.
				ui.Invoke(() => client.Disconnect());
				// Retries up to 100 times with 50 ms sleeps, because setting the flag throws
				// InvalidOperationException until the disconnect has taken effect.
				for (int i = 0; i < 100 && !ui.Invoke(() => { try { client.IsGreekCalculationEnabled = true; return true; } catch (InvalidOperationException) { return false; } }); i++)
					System.Threading.Thread.Sleep(50);
				Assert.True(client.IsGreekCalculationEnabled);
				session.Await(done => client.OnLoginComplete += () => done(), () =>
				{
					// The login snapshot is sent before Connect, so the new login receives it.
					session.Layer.Send(new ClientResponse { InitializationResponse = login });
					client.Connect("127.0.0.1", session.Peers.Server.Port, "trader", "secret", false);
				});

				var option = client.Contracts.GetContract(81);
				Assert.NotNull(option.OptionModel);
				ui.Invoke(() => client.Subscribe(option));
				// Quotes the underlying future first, then the option at 160.
				session.Layer.Send(new ClientResponse { Price = new PriceResponse { Quote = new Quote { ContractID = 71, FullQuote = true, BidPrice = 3999.75, AskPrice = 4000.25, LastPrice = 4000 } } });
				session.Layer.Send(new ClientResponse { Price = new PriceResponse { Quote = new Quote { ContractID = 81, FullQuote = true, BidPrice = 159, AskPrice = 161, LastPrice = 160 } } });
				Price price = null;
				// Earlier price updates may carry no greeks yet, so the wait ends only on a
				// nonzero delta for the option.
				session.Await(done => client.OnPriceChanged += (c, p) => { if (c == option && p.Delta != 0) { price = p; done(); } }, () => { });
				// An at-the-money call is expected to have a delta near 0.5.
				Assert.InRange(price.Delta, 0.4, 0.7);
				Assert.True(price.ImpliedVolatility > 0);
				Assert.True(price.Gamma > 0);
			}
		}
}
}
