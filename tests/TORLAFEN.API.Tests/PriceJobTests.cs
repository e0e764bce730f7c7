/*
 * Tests the client's price streams against a scripted layer. Each test sets Layer.Answer to turn
 * matching PriceRequests into PriceResponses, or pushes responses itself with Layer.Send. Inside
 * session.Await the handler is attached before the client call that triggers it, and the test then
 * reads back client state (CurrentPrice, DOM, Histogram, currency rates) and the requests the
 * client logged. Helpers build a reply that echoes a request's subscription, contract and type,
 * pick one contract's price requests out of the log, and copy a ValueList into an array.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TORLAFEN.Data;
using TORLAFEN.Protocol;
using Xunit;

namespace TORLAFEN.API.Tests
{
	public class PriceJobTests
	{
		/// <summary>
		/// This shared empty reply answers every request a test's Answer does not handle; a
		/// zero-length array can't change, so one instance serves all tests.
		/// </summary>
		private static readonly ClientResponse[] None = new ClientResponse[0];

		/// <summary>
		/// The server's reply to a price request: its subscription and contract, with the payload fill adds.
		/// </summary>
		private static ClientResponse[] Reply(PriceRequest request, Action<PriceResponse> fill)
		{
			// The reply copies the request's SubscriptionID, ContractID and Type so it matches the
			// subscription that asked; fill then adds the payload (histogram, ticks or bars).
			var response = new PriceResponse { SubscriptionID = request.SubscriptionID, ContractID = request.ContractID, Type = request.Type };
			fill(response);
			return new[] { new ClientResponse { Price = response } };
		}

		private static List<PriceRequest> PriceRequests(LoggedInClient session, int contractID)
		{
			// The layer's request log is read on the UI thread, keeping only price requests for
			// the given contract in the log's order; the tests compare Subscribe and Type
			// sequences by position.
			return session.Ui.Invoke(() => session.Layer.Requests.Where(r => r.Price != null && r.Price.ContractID == contractID).Select(r => r.Price).ToList());
		}

		private static Data.Bar Bar(DateTime time, float close)
		{
			// Open, high and low sit at fixed offsets from close (close 100 gives open 99, high
			// 101, low 98) with volume 10; the tests only read Close and Timestamp.
			return new Data.Bar { Timestamp = time, Open = close - 1, High = close + 1, Low = close - 2, Close = close, Volume = 10 };
		}

		// Subscribe sends a price request; the quotes raise OnPriceChanged (throttled) and
		// OnPriceTick, fill Contract.CurrentPrice; Unsubscribe ends the subscription on the server.
		[Fact]
		public void SubscribeStreamsQuotesUntilUnsubscribed()
		{
			using (var session = new LoggedInClient(LoginTests.Login()))
			{
				var client = session.Client;
				var es = client.Contracts.GetContract(71);
				// Only the start of a plain price subscription gets the full quote (last 5000.25,
				// bid 5000, ask 5000.5); any other request gets nothing.
				session.Layer.Answer = r => r.Price?.Subscribe == SubscribeType.start && r.Price.Type == SubscriptionType.Price
					? new[] { new ClientResponse { Price = new PriceResponse { Quote = new Quote { ContractID = r.Price.ContractID, FullQuote = true, LastPrice = 5000.25, BidPrice = 5000, AskPrice = 5000.5 } } } }
					: None;
				Price changed = null;
				// The second Subscribe on the same contract sends no further request, as the
				// single logged request after the first Unsubscribe shows.
				session.Await(done => client.OnPriceChanged += (c, p) => { if (c == es) { changed = p; done(); } }, () => { client.Subscribe(es); client.Subscribe(es); });
				Assert.Equal(5000.25, changed.LastPrice);
				Assert.Equal(5000.5, es.CurrentPrice.AskPrice);

				Price tick = null;
				session.Await(done => client.OnPriceTick += (c, p) => { tick = p; done(); },
					() => session.Layer.Send(new ClientResponse { Price = new PriceResponse { Quote = new Quote { ContractID = 71, LastPrice = 5000.5 } } }));
				Assert.Equal(5000.5, tick.LastPrice);
				Assert.Equal(5000, es.CurrentPrice.BidPrice);

				// Subscriptions are counted: only the last Unsubscribe ends it.
				session.Ui.Invoke(() => client.Unsubscribe(es));
				// After the first of two Unsubscribe calls only the start request is logged; the
				// end goes out on the second.
				Assert.Single(PriceRequests(session, 71));
				session.Ui.Invoke(() => client.Unsubscribe(es));
				var requests = PriceRequests(session, 71);
				Assert.Equal(new[] { SubscribeType.start, SubscribeType.end }, requests.Select(r => r.Subscribe).ToArray());
				// The end request carries the same subscription ID as the start.
				Assert.Equal(requests[0].SubscriptionID, requests[1].SubscriptionID);
			}
		}

		// A server currency rate raises OnCurrencyPriceChanged; a quote of a USD pair sets
		// the rate of the matching "*" currency (inverted when USD comes first), which the server's
		// common rates no longer overwrite.
		[Fact]
		public void CurrencyRatesFollowTheServerAndFxQuotes()
		{
			var login = LoginTests.Login();
			login.Currencies.Add(new Data.Currency { ID = 3, Name = "*JPY" });
			login.BaseContracts.Add(new Data.BaseContract { ID = 8, Name = "USD/JPY", Symbol = "USD/JPY", GroupID = 3, CurrencyID = 1, Active = true, TickSize = 0.01, ContractKind = Data.ContractKind.Forex });
			login.Contracts.Add(new Data.Contract { ID = 81, BaseContractID = 8, Symbol = "USD/JPY" });
			using (var session = new LoggedInClient(login))
			{
				var client = session.Client;
				var changes = new List<Tuple<string, double>>();
				// The server's rate for currency 2 arrives inside an Account message and becomes
				// that currency's CurrentPrice of 1.1.
				session.Await(done => client.OnCurrencyPriceChanged += (cy, p) => { changes.Add(Tuple.Create(cy.Name, p.LastPrice)); done(); },
					() => session.Layer.Send(new ClientResponse { Account = new AccountRequest { CurrencyRate = new CurrencyRate { CurrencyID = 2, Rate = 1.1, Date = DateTime.UtcNow } } }));
				Assert.Equal(1.1, client.Currencies[2].CurrentPrice);

				var jpy = client.Currencies[3];
				var usdJpy = client.Contracts.GetContract(81);
				session.Await(done => client.OnPriceChanged += (c, p) => { if (c == usdJpy) done(); }, () =>
				{
					client.Subscribe(usdJpy);
					session.Layer.Send(new ClientResponse { Price = new PriceResponse { Quote = new Quote { ContractID = 81, FullQuote = true, BidPrice = 124.99, AskPrice = 125.01, LastPrice = 125 } } });
				});
				// USD comes first in USD/JPY, so the rate is inverted: 1 / 125 = 0.008, where 125
				// is both the last price and the midpoint of 124.99 and 125.01.
				Assert.Equal(0.008, jpy.CurrentPrice, 6);
				Assert.Contains(Tuple.Create("*JPY", jpy.CurrentPrice), changes);

				session.Await(done => client.OnCurrencyPriceChanged += (cy, p) => done(), () =>
				{
					// A server rate of 0.5 for *JPY leaves the fx-derived 0.008 in place; the EUR
					// rate sent after it provides a change event for Await to end on.
					session.Layer.Send(new ClientResponse { Account = new AccountRequest { CurrencyRate = new CurrencyRate { CurrencyID = 3, Rate = 0.5 } } });
					session.Layer.Send(new ClientResponse { Account = new AccountRequest { CurrencyRate = new CurrencyRate { CurrencyID = 2, Rate = 1.2 } } });
				});
				Assert.Equal(0.008, jpy.CurrentPrice, 6);
			}
		}

		// SubscribeDOM sends a DOM request; the book fills Contract.DOM and raises
		// OnDOMChanged; a delta replaces, adds and (size 0) removes levels.
		[Fact]
		public void SubscribeDOMFillsTheContractBook()
		{
			using (var session = new LoggedInClient(LoginTests.Login()))
			{
				var client = session.Client;
				var es = client.Contracts.GetContract(71);
				// The asks are sent out of order (100.25 before 100) to show that the client sorts
				// each side.
				session.Layer.Answer = r => r.Price?.Type == SubscriptionType.DOM && r.Price.Subscribe == SubscribeType.start
					? new[] { new ClientResponse { Price = new PriceResponse { DOM = new Data.DOM { ContractID = r.Price.ContractID,
						Bids = new List<PriceLevel> { new PriceLevel { Price = 99.5f, Size = 3 }, new PriceLevel { Price = 99.75f, Size = 5 } },
						Asks = new List<PriceLevel> { new PriceLevel { Price = 100.25f, Size = 4 }, new PriceLevel { Price = 100f, Size = 2 } } } } } }
					: None;
				session.Await(done => client.OnDOMChanged += c => { if (c == es) done(); }, () => client.SubscribeDOM(es));
				// Bids come back best first, highest price first, and asks lowest first. So asks
				// 100.25 and 100 become 100 and 100.25, with sizes 2 and 4.
				Assert.Equal(new[] { 99.75f, 99.5f }, Levels(es.DOM.BidLevels));
				Assert.Equal(new[] { 100f, 100.25f }, Levels(es.DOM.AskLevels));
				Assert.Equal(new uint[] { 2, 4 }, Levels(es.DOM.AskSizes));

				// A Delta book changes only the levels it lists. Bid 99.75 with size 0 is removed
				// and 99.25 is added after 99.5; ask 100 goes from size 2 to 9, and ask 100.25
				// keeps 4.
				session.Await(done => client.OnDOMChanged += c => done(), () => session.Layer.Send(new ClientResponse { Price = new PriceResponse { DOM = new Data.DOM { ContractID = 71, Delta = true,
					Bids = new List<PriceLevel> { new PriceLevel { Price = 99.75f, Size = 0 }, new PriceLevel { Price = 99.25f, Size = 7 } },
					Asks = new List<PriceLevel> { new PriceLevel { Price = 100f, Size = 9 } } } } }));
				Assert.Equal(new[] { 99.5f, 99.25f }, Levels(es.DOM.BidLevels));
				Assert.Equal(new uint[] { 9, 4 }, Levels(es.DOM.AskSizes));

				session.Ui.Invoke(() => client.UnsubscribeDOM(es));
				Assert.Equal(new[] { SubscribeType.start, SubscribeType.end }, PriceRequests(session, 71).Select(r => r.Subscribe).ToArray());
			}
		}

		private static T[] Levels<T>(Bases.ValueList<T> list)
		{
			// The list is read only through Length and its indexer, one element at a time.
			return Enumerable.Range(0, list.Length).Select(i => list[i]).ToArray();
		}

		// SubscribeHistogram sends a histogram request; the reply raises OnHistogramReceived
		// with the contract's histogram; an update of the same time merges (volume 0 removes a level).
		[Fact]
		public void SubscribeHistogramRaisesOnHistogramReceived()
		{
			using (var session = new LoggedInClient(LoginTests.Login()))
			{
				var client = session.Client;
				var es = client.Contracts.GetContract(71);
				var time = new DateTime(2026, 3, 2, 15, 0, 0);
				session.Layer.Answer = r => r.Price?.Type == SubscriptionType.Histogram && r.Price.Subscribe == SubscribeType.start
					? Reply(r.Price, p => p.Histogram = new Data.Histogram { Timestamp = time, Levels = new SortedList<float, int> { { 100f, 30 }, { 100.25f, 12 } } })
					: None;
				Histogram received = null;
				session.Await(done => client.OnHistogramReceived += (s, h) => { received = h; done(); }, () => client.SubscribeHistogram(es));
				// The event passes the contract's own Histogram object, so later merges show up in
				// es.Histogram.
				Assert.Same(es.Histogram, received);
				Assert.Equal(new[] { 100, 100.25 }, received.Prices);
				Assert.Equal(new[] { 30, 12 }, received.Volumes);

				// The update goes by the subscription ID of the first logged request and uses the
				// same timestamp, so it merges. Level 100 with volume 0 is dropped, 100.25 keeps
				// 12, and 100.5 is added with 4.
				var subscriptionID = PriceRequests(session, 71)[0].SubscriptionID;
				session.Await(done => client.OnHistogramReceived += (s, h) => done(), () => session.Layer.Send(new ClientResponse { Price = new PriceResponse { SubscriptionID = subscriptionID,
					Histogram = new Data.Histogram { Timestamp = time, Levels = new SortedList<float, int> { { 100f, 0 }, { 100.5f, 4 } } } } }));
				Assert.Equal(new[] { 100.25, 100.5 }, es.Histogram.Prices);
				Assert.Equal(new[] { 12, 4 }, es.Histogram.Volumes);
			}
		}

		// SubscribeTicks streams ticks to OnTicksReceived for its subscription until
		// CancelSubscription ends it; RequestTicks asks once.
		[Fact]
		public void TicksArriveForTheirSubscription()
		{
			using (var session = new LoggedInClient(LoginTests.Login()))
			{
				var client = session.Client;
				var es = client.Contracts.GetContract(71);
				var start = new DateTime(2026, 3, 2, 14, 30, 0);
				// Every tick request except an end gets two ticks, at its StartDate and one second
				// later, so the replies to the stream and to the one-off request differ only by
				// subscription.
				session.Layer.Answer = r => r.Price?.Type == SubscriptionType.Tick && r.Price.Subscribe != SubscribeType.end
					? Reply(r.Price, p => p.Ticks = new Data.Ticks { Items = new List<Data.Tick> { new Data.Tick { Timestamp = r.Price.StartDate, Price = 100.25f, Volume = 2 }, new Data.Tick { Timestamp = r.Price.StartDate.AddSeconds(1), Price = 100.5f, Volume = 1 } } })
					: None;
				Subscription stream = null, got = null;
				Ticks ticks = null;
				session.Await(done => client.OnTicksReceived += (s, t) => { got = s; ticks = t; done(); }, () => stream = client.SubscribeTicks(es, start));
				Assert.Same(stream, got);
				Assert.Equal(new[] { 100.25f, 100.5f }, ticks.Prices);
				// Only a one-tick batch ends this wait, so the single Tick pushed to the stream's
				// ID is the one checked.
				session.Await(done => client.OnTicksReceived += (s, t) => { if (t.Count == 1) { ticks = t; done(); } }, () => session.Layer.Send(new ClientResponse { Price = new PriceResponse { SubscriptionID = stream.ID,
					Tick = new Data.Tick { Timestamp = start.AddMinutes(1), Price = 100.75f, Volume = 3 } } }));
				Assert.Equal(start.AddMinutes(1), ticks.Timestamps[0]);

				Subscription once = null;
				// once is assigned inside the triggering delegate, and the handler compares
				// against it when the event arrives.
				session.Await(done => client.OnTicksReceived += (s, t) => { if (s == once) done(); }, () => once = client.RequestTicks(es, start, start.AddHours(1)));
				session.Ui.Invoke(() => client.CancelSubscription(stream));
				var requests = PriceRequests(session, 71);
				// The one-off request sits between the stream's start and its end, and carries the
				// end time it was given.
				Assert.Equal(new[] { SubscribeType.start, SubscribeType.once, SubscribeType.end }, requests.Select(r => r.Subscribe).ToArray());
				Assert.Equal(start.AddHours(1), requests[1].EndDate);
				Assert.Equal(stream.ID, requests[2].SubscriptionID);
			}
		}

		// A request the price restraints refuse (start in the future) is not sent; it is
		// answered locally with no ticks.
		[Fact]
		public void RefusedTickRequestEndsEmptyWithoutTheServer()
		{
			using (var session = new LoggedInClient(LoginTests.Login()))
			{
				var client = session.Client;
				var start = DateTime.UtcNow.AddDays(3);
				Ticks ticks = null;
				// No Answer is set here, so the empty Ticks must come from the client itself; the
				// log then shows no request for the contract.
				session.Await(done => client.OnTicksReceived += (s, t) => { ticks = t; done(); }, () => client.RequestTicks(client.Contracts.GetContract(71), start, start.AddHours(1)));
				Assert.Equal(0, ticks.Count);
				Assert.Empty(PriceRequests(session, 71));
			}
		}

		// RequestBars raises OnBarsReceived and OnBarCollectionReceived; RequestHistory
		// also raises the history events; a Duration/BarDescription subscription streams bars until
		// it is cancelled.
		[Fact]
		public void BarsAndHistoryArriveForTheirSubscriptions()
		{
			using (var session = new LoggedInClient(LoginTests.Login()))
			{
				var client = session.Client;
				var es = client.Contracts.GetContract(71);
				var start = new DateTime(2026, 3, 2);
				// Every request except an end gets two bars, the second one Interval minutes after
				// start. For RequestBars with 5 minutes this puts the second bar at start plus 5
				// minutes.
				session.Layer.Answer = r => r.Price != null && r.Price.Subscribe != SubscribeType.end
					? Reply(r.Price, p => p.Bars = new Data.Bars { Items = new List<Data.Bar> { Bar(start, 100), Bar(start.AddMinutes(r.Price.Interval), 101) } })
					: None;
				Bar[] bars = null;
				Bars collection = null;
				session.Await(done =>
				{
					// The wait ends on the collection event, and the array from OnBarsReceived is
					// read afterwards, so it is expected to be set by then.
					client.OnBarsReceived += (s, b) => bars = b;
					client.OnBarCollectionReceived += (s, b) => { collection = b; done(); };
				}, () => client.RequestBars(es, start, start.AddHours(1), TimeSpan.FromMinutes(5)));
				Assert.Equal(new[] { 100.0, 101.0 }, bars.Select(b => b.Close));
				Assert.Equal(start.AddMinutes(5), bars[1].Timestamp);
				Assert.Equal(2, collection.Count);

				Bar[] history = null;
				session.Await(done => client.OnHistoryReceived += (s, b) => { history = b; done(); }, () => client.RequestHistory(es, start, start.AddDays(5)));
				// Under this Answer the second bar lands one day later, so the history request
				// carried an Interval of 1440 minutes.
				Assert.Equal(start.AddDays(1), history[1].Timestamp);

				Subscription live = null;
				session.Await(done => client.OnBarsReceived += (s, b) => { if (s == live) done(); }, () => live = client.Subscribe(es, Duration.Amount(20), BarDescription.HoursMinutes(15)));
				session.Ui.Invoke(() => client.CancelSubscription(live));
				var requests = PriceRequests(session, 71);
				// The live subscription sends a Bar start with Amount 20 and Interval 15 from
				// HoursMinutes(15), and cancelling it sends a Bar end.
				Assert.Equal(new[] { SubscriptionType.Bar, SubscriptionType.History, SubscriptionType.Bar, SubscriptionType.Bar }, requests.Select(r => r.Type).ToArray());
				Assert.Equal(new[] { SubscribeType.once, SubscribeType.once, SubscribeType.start, SubscribeType.end }, requests.Select(r => r.Subscribe).ToArray());
				Assert.Equal(20, requests[2].Amount);
				Assert.Equal(15, requests[2].Interval);
			}
		}
	}
}
