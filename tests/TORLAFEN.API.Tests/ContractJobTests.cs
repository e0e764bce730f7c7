/*
 * Tests for the client's contract jobs: symbol lookup, contract info, compound contracts,
 * continuous contracts, deal quotes and volatility. Each test logs in through LoggedInClient with
 * the data from LoginTests.Login, sometimes extended, and sets session.Layer.Answer to map each
 * request the client sends to the responses that come back. session.Await then attaches an event
 * handler and triggers the call. The assertions check the request recorded in
 * session.Layer.Requests as well as what the event delivered. Responses the test has no use for
 * are answered with an empty array.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TORLAFEN.Data;
using TORLAFEN.Protocol;
using Xunit;

namespace TORLAFEN.API.Tests
{
	public class ContractJobTests
	{
		/// <summary>
		/// Shared empty reply that each Answer returns for requests the test does not handle.
		/// </summary>
		private static readonly ClientResponse[] None = new ClientResponse[0];

		/// <summary>
		/// Wraps a ContractResponse in a ClientResponse, the form every contract reply in these
		/// tests takes.
		/// </summary>
		private static ClientResponse ContractAnswer(ContractResponse contracts)
		{
			return new ClientResponse { Contracts = contracts };
		}

		// A lookup goes down with its criteria, the server's hits come up as OnSymbolLookup.
		[Fact]
		public void SymbolLookupRaisesOnSymbolLookup()
		{
			using (var session = new LoggedInClient(LoginTests.Login()))
			{
				// The reply echoes the sent lookup back as its Request; the assertion on
				// answered.ID below shows the event's criteria come back with the same ID as the
				// ones passed in.
				session.Layer.Answer = r => r.Contracts?.SymbolLookup == null ? None : new[] { ContractAnswer(new ContractResponse { SymbolLookup = new SymbolLookupResponse
				{
					Request = r.Contracts.SymbolLookup,
					Contracts = new List<Data.Contract> { LoginTests.Contract(72, 7, 202703, "ESH27") },
				} }) };
				var criteria = new SymbolLookupCriteria { SearchText = "esh", Mode = SymbolLookupMode.SymbolStartsWith };
				criteria.ContractKinds.Add(ContractKind.Future);
				SymbolLookupCriteria answered = null;
				ContractList found = null;
				// The first action attaches the handler, which stores the event's arguments and
				// calls done; the second makes the call under test.
				session.Await(done => session.Client.OnSymbolLookup += (c, list) => { answered = c; found = list; done(); },
					() => session.Client.SymbolLookup(criteria));

				var sent = session.Layer.Requests.Last().Contracts.SymbolLookup;
				// The criteria were given as lower-case "esh", but the request goes down as "ESH".
				Assert.Equal("ESH", sent.SearchText);
				Assert.Equal(criteria.ID, answered.ID);
				Assert.Equal(new[] { "ESH27" }, found.Values.Select(c => c.Symbol));
				// The hit is the same instance the client's Contracts holds under "ESH27", so
				// lookup results are put in the cache, not kept as separate objects.
				Assert.Same(found.Values[0], session.Client.Contracts["ESH27"]);
			}
		}

		// Hits in the cache that fill the request answer without the server; empty text is refused.
		[Fact]
		public void SymbolLookupAnswersFromTheCacheAndRefusesEmptyText()
		{
			using (var session = new LoggedInClient(LoginTests.Login()))
			{
				ContractList found = null;
				// No Answer is set here: "ESZ26" is already in the login data, and the one cached
				// hit meets DesiredResultCount = 1.
				session.Await(done => session.Client.OnSymbolLookup += (c, list) => { found = list; done(); },
					() => session.Client.SymbolLookup(new SymbolLookupCriteria { SearchText = "ESZ26", DesiredResultCount = 1 }));
				Assert.Equal(new[] { "ESZ26" }, found.Values.Select(c => c.Symbol));
				// No lookup request went down at all, so the event above was answered from the
				// cache alone.
				Assert.DoesNotContain(session.Layer.Requests, r => r.Contracts?.SymbolLookup != null);
				// Criteria with no search text are refused at once; the exception surfaces through
				// Ui.Invoke wrapped in an AggregateException.
				var error = Assert.Throws<AggregateException>(() => session.Ui.Invoke(() => session.Client.SymbolLookup(new SymbolLookupCriteria())));
				Assert.IsType<SymbolLookupException>(error.InnerException);
			}
		}

		// Quote details, index components and the product calendar each come back with their event.
		[Fact]
		public void ContractInfoRequestsRaiseTheirEvents()
		{
			using (var session = new LoggedInClient(LoginTests.Login()))
			{
				var client = session.Client;
				// The part of the InfoResponse that gets filled depends on info.Type: QuoteDetails
				// and IndexComponents get their own data, and any other type gets a one-month
				// product calendar for the requested ID.
				session.Layer.Answer = r =>
				{
					var info = r.Contracts?.Info;
					if (info == null) return None;
					var response = new InfoResponse { Request = info };
					if (info.Type == InfoRequestType.QuoteDetails)
						response.QuoteDetails = new Data.QuoteDetails { Description = "E-mini", Details = new List<QuoteDetailsProperty> { new QuoteDetailsProperty { Name = "Tick", Value = "0.25" } } };
					else if (info.Type == InfoRequestType.IndexComponents)
						response.IndexInfo = new IndexInfo { ContractIDs = new List<int> { info.ContractID }, Contracts = new List<Data.Contract> { LoginTests.Contract(72, 7, 202703, "ESH27") } };
					else
						response.ProductCalendarInfo = new ProductCalendarInfo { BaseContractID = info.ContractID, ProductCalendar = new List<Data.ContractMonth> { new Data.ContractMonth { ID = 71, BaseSymbol = "ES", ExpirationMonth = 202612, ExpirationDate = new DateTime(2026, 12, 18) } } };
					return new[] { ContractAnswer(new ContractResponse { Info = response }) };
				};
				// Contract 71 is ESZ26 from the login data, the month used by the index and quote
				// details requests below.
				var es = client.Contracts.GetContract(71);
				Contract details = null, index = null;
				BaseContract calendar = null;
				session.Await(done => client.OnQuoteDetailsChanged += c => { details = c; done(); }, () => client.RequestContractInfo(InfoRequestType.QuoteDetails, es));
				session.Await(done => client.OnIndexComponentsReceived += c => { index = c; done(); }, () => client.RequestContractInfo(InfoRequestType.IndexComponents, es));
				session.Await(done => client.OnProductCalendarUpdated += b => { calendar = b; done(); }, () => client.RequestProductCalendar(client.BaseContracts[7]));

				Assert.Equal("E-mini", details.QuoteDetails.Description);
				// The index reply lists ID 71 only by number and ESH27 as a full contract, and
				// both end up among the components. They are sorted because their order is not
				// part of the check.
				Assert.Equal(new[] { "ESH27", "ESZ26" }, index.IndexComponents.Values.Select(c => c.Symbol).OrderBy(s => s));
				// The calendar request goes down with the base contract's ID 7, not a month's ID.
				Assert.Equal(7, session.Layer.Requests.Last().Contracts.Info.ContractID);
				// The calendar is keyed by month ID, so 71 finds the one month the reply held.
				Assert.Equal(202612, calendar.ProductCalendar[71].ExpirationMonth);
			}
		}

		/// <summary>
		/// Login data with two more ES months, 72 (ESH27) and 73 (ESM27), besides ESZ26 (71), plus
		/// any extra contracts a test passes in.
		/// </summary>
		private static APIData WithMonths(params Data.Contract[] more)
		{
			var login = LoginTests.Login();
			login.Contracts.Add(LoginTests.Contract(72, 7, 202703, "ESH27"));
			login.Contracts.Add(LoginTests.Contract(73, 7, 202706, "ESM27"));
			login.Contracts.AddRange(more);
			return login;
		}

		// A compound built by the program goes down with its legs; the server's new contract comes up as OnContractCreated.
		[Fact]
		public void CreateContractFromCompoundRaisesOnContractCreated()
		{
			using (var session = new LoggedInClient(WithMonths()))
			{
				var client = session.Client;
				// The reply echoes the RequestID and the sent compound, and gives the new contract
				// ID 90.
				session.Layer.Answer = r => r.Contracts?.CreateContract == null ? None : new[] { ContractAnswer(new ContractResponse { CreateContract = new CreateContractResponse
				{
					RequestID = r.Contracts.CreateContract.RequestID,
					Contract = new Data.Contract { ID = 90, BaseContractID = 7, Symbol = "ES BF", ContractKind = ContractKind.Compound, TickSize = 0.25, Compound = r.Contracts.CreateContract.Contract.Compound },
				} }) };
				var compound = client.CreateCustomCompound(CompoundType.BUTTERFLY);
				compound.AddLeg(client.Contracts["ESZ26"], OrderSide.Buy, 1);
				// The middle leg is a sell of 2, so it goes down with quantity -2. The butterfly
				// therefore reads 1, -2, 1 across months 71, 72, 73.
				compound.AddLeg(client.Contracts["ESH27"], OrderSide.Sell, 2);
				compound.AddLeg(client.Contracts["ESM27"], OrderSide.Buy, 1);
				int requestID = 0, createdID = -1;
				Contract created = null;
				session.Await(done => client.OnContractCreated += (id, c) => { createdID = id; created = c; done(); },
					() => requestID = client.RequestCreateContract(compound.ToContract()));

				var sent = session.Layer.Requests.Last().Contracts.CreateContract.Contract.Compound;
				Assert.Equal(CompoundType.BUTTERFLY, sent.CompoundType);
				Assert.Equal(new[] { 71, 72, 73 }, sent.Legs.Select(l => l.ContractID));
				Assert.Equal(new[] { 1, -2, 1 }, sent.Legs.Select(l => l.Quantity));
				// The ID passed to OnContractCreated is the request ID that RequestCreateContract
				// returned.
				Assert.Equal(requestID, createdID);
				Assert.Equal(new[] { "ESZ26", "ESH27", "ESM27" }, created.Legs.Select(l => l.Contract.Symbol));
				// The created contract is the instance the cache now holds under ID 90.
				Assert.Same(created, client.Contracts.GetContract(90));
			}
		}

		// A user rule with back adjustment; subscribing "@ES" fetches the calendar and the offsets,
		// follows the front month and shows its prices shifted by the offsets on the @ contract.
		[Fact]
		public void ContinuousContractFollowsTheFrontMonthWithOffsets()
		{
			// The "@ES" contract, of kind BuildContinuous, on base contract 7; it is added to the
			// login data so the client knows it by symbol.
			var continuous = new Data.Contract { ID = 70, BaseContractID = 7, Symbol = "@ES", ContractKind = ContractKind.BuildContinuous };
			using (var session = new LoggedInClient(WithMonths(continuous)))
			{
				var client = session.Client;
				// This Answer handles several requests. A rule submission is echoed back. The
				// calendar comes back listing 72 (120 days to expiry) before 71 (30 days). The
				// offsets reply gives 72 a delta of 2.5. A start on 71 gets a quote with last
				// 6000, and lookups get an empty list.
				session.Layer.Answer = r =>
				{
					var c = r.Contracts;
					if (c?.ContinuousContractRuleRequest != null)
						return new[] { new ClientResponse { UpdateContinuousContractRule = new UpdateContinuousContractRuleResponse { RequestID = c.ContinuousContractRuleRequest.RequestID, Rule = c.ContinuousContractRuleRequest.Rule } } };
					if (c?.Info?.Type == InfoRequestType.ProductCalendar)
						return new[] { ContractAnswer(new ContractResponse { Info = new InfoResponse { Request = c.Info, ProductCalendarInfo = new ProductCalendarInfo { BaseContractID = 7, ProductCalendar = new List<Data.ContractMonth>
						{
							new Data.ContractMonth { ID = 72, BaseSymbol = "ES", ExpirationMonth = 202703, ExpirationDate = DateTime.Today.AddDays(120) },
							new Data.ContractMonth { ID = 71, BaseSymbol = "ES", ExpirationMonth = 202612, ExpirationDate = DateTime.Today.AddDays(30) },
						} } } }) };
					var p = r.Price;
					if (p?.Subscribe == SubscribeType.ContractOffsetsRequest)
						return new[] { new ClientResponse { Price = new PriceResponse { ContractID = p.ContractID, ContinuousContractOffsets = new List<Data.Continuous.Offset> { new Data.Continuous.Offset { ID = 72, Delta = 2.5f } } } } };
					if (p?.Subscribe == SubscribeType.start && p.ContractID == 71)
						return new[] { new ClientResponse { Price = new PriceResponse { SubscriptionID = p.SubscriptionID, ContractID = 71, Quote = new Quote { ContractID = 71, FullQuote = true, LastPrice = 6000, BidPrice = 5999.75 } } } };
					if (c?.SymbolLookup != null)
						return new[] { ContractAnswer(new ContractResponse { SymbolLookup = new SymbolLookupResponse { Request = c.SymbolLookup, Contracts = new List<Data.Contract>() } }) };
					return None;
				};
				var es = client.BaseContracts[7];
				var rule = new ContinuousContractRule(es, new TORLAFEN.ContinuousContracts.SpotMonthSplicingRule(), SplicingRulePriceAdjustment.BackAdjustment);
				int ruleRequest = 0, changedRequest = -1;
				ContinuousContractRule changed = null;
				session.Await(done => client.OnContinuousContractRuleChanged += (id, r) => { changedRequest = id; changed = r; done(); },
					() => ruleRequest = client.SubmitContinuousContractRule(rule));
				Assert.Equal(ruleRequest, changedRequest);
				Assert.True(changed.IsUserDefined);
				// Once the event has come, the base contract carries the submitted rule's back
				// adjustment.
				Assert.Equal(SplicingRulePriceAdjustment.BackAdjustment, es.ContinuousContractRule.Adjustment);
				// A null rule makes no round trip: its event comes back with the new request ID.
				session.Await(done => client.OnContinuousContractRuleChanged += (id, r) => done(), () => ruleRequest = client.SubmitContinuousContractRule(null));
				Assert.Equal(ruleRequest, changedRequest);
				Assert.Null(changed);

				var at = client.Contracts["@ES"];
				Price price = null;
				session.Await(done => client.OnPriceChanged += (c, pr) => { if (c == at) { price = pr; done(); } }, () => client.Subscribe(at));
				// The front month is 71, which expires soonest. Its last price of 6000 reaches the
				// @ contract as 6000 + 2.5 = 6002.5, the delta from the offsets reply.
				Assert.Equal(6002.5, price.LastPrice);
				Assert.Equal(6002.5, at.CurrentPrice.LastPrice);
				// Subscribing "@ES" sent exactly one start for 71 and left its counter at 1.
				Assert.Equal(1, session.Layer.Requests.Count(r => r.Price?.ContractID == 71 && r.Price.Subscribe == SubscribeType.start));
				Assert.Equal(1, client.Contracts.GetContract(71).PriceSubscriptionCounter);

				// The front month's book reaches the @ contract shifted by the offset.
				session.Await(done => client.OnDOMChanged += c => { if (c == at) done(); }, () =>
				{
					client.SubscribeDOM(at);
					// A book for month 71 is pushed with a bid of 5999.75; on the @ contract it
					// must appear as 5999.75 + 2.5 = 6002.25.
					session.Layer.Send(new ClientResponse { Price = new PriceResponse { DOM = new Data.DOM { ContractID = 71, Bids = new List<PriceLevel> { new PriceLevel { Price = 5999.75f, Size = 3 } } } } });
				});
				Assert.Equal(6002.25f, at.DOM.BidLevels[0]);

				// A new front month the client doesn't know yet: the resubscribe that a rule change
				// makes waits for it, and unsubscribing then leaves the old month, which the user now
				// holds on its own, subscribed.
				session.Layer.Send(ContractAnswer(new ContractResponse { Info = new InfoResponse { Request = new TORLAFEN.Protocol.ContractMessage.InfoRequest { Type = InfoRequestType.ProductCalendar }, ProductCalendarInfo = new ProductCalendarInfo { BaseContractID = 7, ProductCalendar = new List<Data.ContractMonth>
				{
					new Data.ContractMonth { ID = 74, BaseSymbol = "ES", ExpirationMonth = 202701, ExpirationDate = DateTime.Today.AddDays(10) },
					new Data.ContractMonth { ID = 71, BaseSymbol = "ES", ExpirationMonth = 202612, ExpirationDate = DateTime.Today.AddDays(30) },
				} } } }));
				// The calendar pushed just before makes 74 (10 days to expiry) the front month.
				// The client does not know that contract, and the resubmitted rule leads to a
				// symbol lookup, which Answer answers empty.
				session.Await(done => client.OnSymbolLookup += (c, list) => done(), () => client.SubmitContinuousContractRule(rule));
				session.Ui.Invoke(() => { client.Subscribe(client.Contracts.GetContract(71)); client.Unsubscribe(at); });
				Assert.Equal(1, client.Contracts.GetContract(71).PriceSubscriptionCounter);
				// No error was reported during the whole sequence, including the switch to an
				// unknown month.
				Assert.Empty(session.Errors);
			}
		}

		/// <summary>
		/// Login data plus a forex base contract 8 (EUR/USD, tick 0.0001) and its one contract 81,
		/// since deal quotes are taken only for forex.
		/// </summary>
		private static APIData WithForex()
		{
			var login = LoginTests.Login();
			login.BaseContracts.Add(new Data.BaseContract { ID = 8, Name = "Euro", Symbol = "EUR/USD", GroupID = 3, CurrencyID = 1, Active = true, TickSize = 0.0001, PriceFormat = -4, ContractKind = ContractKind.Forex });
			login.Contracts.Add(new Data.Contract { ID = 81, BaseContractID = 8, Symbol = "EUR/USD", TickSize = 0.0001, ContractSize = 1 });
			return login;
		}

		// A deal-quote subscription goes down as a DEAL_QUOTE price request; the dealer's quote comes up as OnDealQuoteUpdated.
		[Fact]
		public void DealQuoteSubscriptionRaisesOnDealQuoteUpdated()
		{
			using (var session = new LoggedInClient(WithForex()))
			{
				var client = session.Client;
				// BidSize echoes the request's Interval, so the assertion on BidSize shows where
				// the 100000 quantity travels.
				session.Layer.Answer = r => r.Price?.DealQuoteRequest == null ? None : new[] { new ClientResponse { Price = new PriceResponse
				{
					SubscriptionID = r.Price.SubscriptionID,
					ContractID = r.Price.ContractID,
					DealQuote = new Data.DealQuote { ID = "Q1", State = DealQuoteState.Active, Data = new DealQuoteBody { BidPx = 1.1, OfferPx = 1.1002, BidSize = r.Price.Interval } },
				} } };
				var eur = client.Contracts["EUR/USD"];
				DealQuoteSubscription subscription = null;
				DealQuote quote = null;
				session.Await(done => client.OnDealQuoteUpdated += q => { quote = q; done(); },
					() => subscription = client.RequestDealQuote(eur, null, 100000, 0, client.Currencies[2], OrderSide.BID, DateTime.MaxValue));

				var sent = session.Layer.Requests.Last().Price;
				// The quantity argument 100000 goes down in Interval, and Currencies[2] goes down
				// as CurrencyID 2.
				Assert.Equal(SubscriptionType.DEAL_QUOTE, sent.Type);
				Assert.Equal(OrderSide.BID, sent.DealQuoteRequest.Side);
				Assert.Equal(2, sent.CurrencyID);
				// The quote points back to the same subscription object that RequestDealQuote
				// returned.
				Assert.Same(subscription, quote.Subscription);
				Assert.Equal(1.1002, quote.QuoteData.OfferPx);
				Assert.Equal(100000, quote.QuoteData.BidSize);
				// Only forex contracts can be quoted.
				Assert.Throws<AggregateException>(() => session.Ui.Invoke(() => client.RequestDealQuote(client.Contracts["ESZ26"], null, 1, 0, null, OrderSide.BID, DateTime.MaxValue)));
			}
		}

		// The volatility subscription's full update raises OnVolatilitySubscriptionChanged, later updates OnContractVolatilityChanged.
		[Fact]
		public void VolatilityFeedRaisesItsEvents()
		{
			using (var session = new LoggedInClient(LoginTests.Login()))
			{
				var client = session.Client;
				// Any volatility request gets a full update that echoes IsSubscribe and gives 0.2
				// for each requested contract ID. A request without contracts gets a null list.
				session.Layer.Answer = r => r.Volatility == null ? None : new[] { new ClientResponse { Volatility = new VolatilityResponse
				{
					IsFullUpdate = true,
					IsSubscribed = r.Volatility.IsSubscribe,
					ContractsVolatility = r.Volatility.Contracts?.Select(id => new Data.ContractVolatility { ContractID = id, IsValid = true, Volatility = 0.2, Period = 30 }).ToList(),
				} } };
				var es = client.Contracts.GetContract(71);
				bool subscribed = false;
				ICollection<ContractVolatility> all = null;
				session.Await(done => client.OnVolatilitySubscriptionChanged += (s, v) => { subscribed = s; all = v; done(); },
					() => client.SubscribeVolatility(new[] { es }));
				Assert.True(subscribed);
				Assert.Equal(new[] { 71 }, session.Layer.Requests.Last().Volatility.Contracts);
				// Tools defines an extension Single that wraps one item in a sequence, and it is
				// in scope through the enclosing TORLAFEN namespace, so the LINQ method is called
				// by its full name.
				Assert.Equal(0.2, System.Linq.Enumerable.Single(all).Volatility);

				ContractVolatility changed = null;
				// An update without IsFullUpdate raises OnContractVolatilityChanged, with its ID
				// 71 resolved to the same contract instance es.
				session.Await(done => client.OnContractVolatilityChanged += (c, v) => { changed = v; done(); },
					() => session.Layer.Send(new ClientResponse { Volatility = new VolatilityResponse { IsSubscribed = true, ContractsVolatility = new List<Data.ContractVolatility> { new Data.ContractVolatility { ContractID = 71, IsValid = true, Volatility = 0.25, Period = 30 } } } }));
				Assert.Same(es, changed.Contract);
				Assert.Equal(0.25, changed.Volatility);

				// Unsubscribing resets the values the server no longer sends.
				session.Await(done => client.OnVolatilitySubscriptionChanged += (s, v) => { subscribed = s; done(); }, () => client.UnsubscribeVolatility());
				Assert.False(subscribed);
				// changed still refers to the object from the last update, and its value is now
				// NaN, so the reset is made on that object itself.
				Assert.True(double.IsNaN(changed.Volatility));
			}
		}
	}
}
