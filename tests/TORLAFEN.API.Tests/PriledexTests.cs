/*
 * Runs the PRILEDEXClass adapter end to end against a loopback server. A scripted login offers
 * three base contracts, Serve answers the contract and price requests, and the test checks what
 * the adapter raises. Every adapter call runs on the shared UI thread. Events land in plain lists
 * that Wait polls from the test thread. Connect builds a new client each time, so one adapter logs
 * in twice and must list its contracts again after the second login.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using PRILEDEX;
using TORLAFEN.Data;
using TORLAFEN.Protocol;
using Xunit;

namespace TORLAFEN.API.Tests
{
	// The adapter a charting program loads, connected behind the login through the test layer.
	public class PriledexTests
	{
		/// <summary>
		/// All three bases share exchange 4. Login adds exactly one exchange with that id, so its
		/// name shows up in each future event the test matches.
		/// </summary>
		private static Data.BaseContract Base(int id, string symbol, ContractKind kind)
		{
			return new Data.BaseContract { ID = id, Name = symbol + " base", Symbol = symbol, GroupID = 3, ExchangeID = 4, CurrencyID = 1, Active = true, TickSize = 0.25, ContractKind = kind };
		}

		/// <summary>
		/// Starts from the shared login data and swaps in one future, one option and one forex
		/// base. Contracts is set to null, so every contract has to come from Serve's contract
		/// responses.
		/// </summary>
		private static APIData Login()
		{
			var login = LoginTests.Login();
			login.Exchanges = new List<Data.Exchange> { new Data.Exchange { ID = 4, Name = "CME" } };
			login.BaseContracts = new List<Data.BaseContract> { Base(7, "ES", ContractKind.Future), Base(8, "OES", ContractKind.Option), Base(9, "EUR", ContractKind.Forex) };
			login.Contracts = null;
			return login;
		}

		/// <summary>
		/// The server: the contracts of each base contract, a quote for a price subscription, and
		/// ticks or bars for history requests.
		/// </summary>
		private static IEnumerable<ClientResponse> Serve(ClientRequest request)
		{
			// Contracts keyed by base contract id. Base 7 has two futures, base 8 has one option
			// whose ParentID 71 is the first future, and base 9 has one forex pair.
			var contracts = new Dictionary<int, Data.Contract[]>
			{
				{ 7, new[] { LoginTests.Contract(71, 7, 202612, "ESZ26"), LoginTests.Contract(72, 7, 202703, "ESH27") } },
				{ 8, new[] { new Data.Contract { ID = 81, BaseContractID = 8, ParentID = 71, Symbol = "OESZ26 C6000", Strike = 6000, ExpirationMonth = 202612 } } },
				{ 9, new[] { new Data.Contract { ID = 91, BaseContractID = 9, Symbol = "EUR/USD" } } },
			};
			// One request can carry both a contract part and a price part. A base id missing from
			// the table gets no contract response, and the request then falls through to the price
			// handling.
			if (request.Contracts != null && contracts.ContainsKey(request.Contracts.BaseContractID))
				yield return new ClientResponse { Contracts = new ContractResponse { BaseContractID = request.Contracts.BaseContractID, Contracts = contracts[request.Contracts.BaseContractID].ToList() } };
			var price = request.Price;
			// A request with no price part, or an unsubscribe, gets nothing more.
			if (price == null || price.Subscribe == SubscribeType.end)
				yield break;
			// Echoing SubscriptionID and ContractID lets the client match the answer to the
			// request that made it.
			var response = new PriceResponse { SubscriptionID = price.SubscriptionID, ContractID = price.ContractID };
			var day = new DateTime(2026, 12, 1, 15, 0, 0);
			// The reply depends on the subscription type. A live price gets one full quote, a
			// one-shot tick request gets two ticks one second apart, and bar and history requests
			// share a single bar. Any other combination, such as a standing tick subscription,
			// gets no price response.
			if (price.Type == SubscriptionType.Price)
				response.Quote = new Quote { ContractID = price.ContractID, FullQuote = true, LastPrice = 6001.25, LastVol = 3, BidPrice = 6001, AskPrice = 6001.5, TotalVol = 900, LastDateTime = day };
			else if (price.Type == SubscriptionType.Tick && price.Subscribe == SubscribeType.once)
				response.Ticks = new Data.Ticks { Items = new List<Tick> { new Tick { Timestamp = day, Price = 6000.5f, Volume = 2 }, new Tick { Timestamp = day.AddSeconds(1), Price = 6000.75f, Volume = 5 } } };
			else if (price.Type == SubscriptionType.Bar || price.Type == SubscriptionType.History)
				response.Bars = new Data.Bars { Items = new List<Data.Bar> { new Data.Bar { Timestamp = day, Open = 6000, High = 6010, Low = 5990, Close = 6005, Volume = 40 } } };
			else
				yield break;
			yield return new ClientResponse { Price = response };
		}

		/// <summary>
		/// Polls the condition every 50 ms, up to 200 times (about ten seconds), then checks it
		/// once more. On timeout the message carries the state text when one is given.
		/// </summary>
		private static void Wait(Func<bool> condition, Func<string> state = null)
		{
			for (int i = 0; i < 200 && !condition(); i++)
				Thread.Sleep(50);
			if (!condition()) throw new Exception("timed out " + state?.Invoke());
		}

		[Fact]
		public void AdapterConnectsListsContractsAndForwardsPrices()
		{
			var ui = UiThread.Shared;
			using (var server = new LoopbackServer())
			{
				// Both lists are filled by adapter handlers on the UI thread and read by Wait on
				// the test thread.
				var events = new List<string>();
				var contractData = new List<string>();
				// Timeout text: every event so far, then each request the server layer saw,
				// written as base contract id / price type.
				Func<string> state = () => string.Join("|", events.Concat(contractData)) + " req " + string.Join(",", ServerLayer.Current.Requests.Select(r => r.Contracts?.BaseContractID + "/" + r.Price?.Type));
				PRILEDEXClass adapter = null;
				// Each call makes a fresh client, adds the test server layer from its assembly,
				// and sets Serve as the answer. It then queues the login reply before connecting
				// and expects TORLAFENConnect to return 1.
				Action connect = () =>
				{
					adapter.torlafenClient1 = new TORLAFENClient();
					adapter.torlafenClient1.AddLayer(typeof(ServerLayer).Assembly);
					ServerLayer.Current.Answer = Serve;
					ServerLayer.Current.Send(new ClientResponse { InitializationResponse = Login() });
					Assert.Equal(1, adapter.TORLAFENConnect("127.0.0.1", server.Port, "trader", "secret"));
				};
				// All handlers are attached before connect runs, so events from the first login
				// are caught.
				ui.Invoke(() =>
				{
					adapter = new PRILEDEXClass();
					adapter.OnLoginComplete += () => events.Add("login");
					adapter.OnContractData += (symbol, b, d, e, exchange, s) => contractData.Add(symbol);
					adapter.OnFutureContractData += (symbol, b, d, e, exchange, s, tick, size) => events.Add("future " + symbol + " " + exchange);
					adapter.OnOptionContractData += (symbol, b, d, e, x, s, strike, put) => events.Add("option " + symbol + " " + strike);
					adapter.OnForexContractData += (symbol, b, d, e, x, s) => events.Add("forex " + symbol);
					adapter.OnPriceChanged += (symbol, last, lastVol, ask, askVol, bid, bidVol, o, h, l, prev, total, time) => events.Add("price " + symbol + " " + last + " " + bid + " " + ask);
					adapter.OnTicksReceived += (symbol, times, prices, sizes, start, end, id) => events.Add("ticks " + symbol + " " + string.Join(",", prices) + " " + string.Join(",", sizes));
					adapter.OnMinutesReceived += (symbol, times, o, h, l, c, v, start, end, id) => events.Add("minutes " + symbol + " " + c[0] + " " + v[0]);
					adapter.OnDaysReceived += (symbol, times, o, h, l, c, v, start, end, id) => events.Add("days " + symbol + " " + h[0]);
					connect();
				});
				// The first login yields three names in OnContractData. The option name only
				// arrives after RequestOptionSymbolList.
				Wait(() => contractData.Count == 3, state);
				Assert.Equal(1, ui.Invoke(() => adapter.RequestOptionSymbolList("O")));
				Wait(() => contractData.Count == 4, state);
				// Listing the futures again raises their data again, but OnContractData only once a name.
				ui.Invoke(() => adapter.RequestFutureSymbolList("E"));
				// Waits for the third future event for ESZ26. The sorted check that follows shows
				// OnContractData still holds each name just once.
				Wait(() => events.Count(e => e == "future ESZ26 CME") == 3, state);
				Assert.Equal(new[] { "ESH27", "ESZ26", "EUR/USD", "OESZ26 C6000" }, contractData.OrderBy(s => s));
				Assert.Contains("option OESZ26 C6000 6000", events);
				Assert.Contains("forex EUR/USD", events);
				Assert.Equal(1, ui.Invoke(() => adapter.IsContractReady("ESZ26")));

				var from = new DateTime(2026, 12, 1);
				ui.Invoke(() =>
				{
					Assert.True(adapter.TORLAFENSubscribe("ESZ26") > 0);
					Assert.True(adapter.RequestTicks("ESZ26", from, from.AddDays(1)) > 0);
					Assert.True(adapter.RequestMinutes("ESZ26", from, from.AddDays(1)) > 0);
					Assert.True(adapter.RequestDays("ESZ26", from, from.AddDays(1)) > 0);
					// An unknown symbol returns 0, whereas every request above returned a positive
					// value.
					Assert.Equal(0, adapter.RequestTicks("NOPE", from, from.AddDays(1)));
				});
				Wait(() => events.Any(e => e.StartsWith("days")), state);
				Wait(() => events.Any(e => e.StartsWith("price")), state);
				// These values trace back to Serve. The quote has last 6001.25, bid 6001 and ask
				// 6001.5. The ticks are 6000.5 and 6000.75 with sizes 2 and 5. The single bar
				// closes at 6005 on volume 40 with a high of 6010, and both minutes and days get
				// that bar.
				Assert.Contains("price ESZ26 6001.25 6001 6001.5", events);
				Assert.Contains("ticks ESZ26 6000.5,6000.75 2,5", events);
				Assert.Contains("minutes ESZ26 6005 40", events);
				Assert.Contains("days ESZ26 6010", events);

				ui.Invoke(() =>
				{
					Assert.Equal(1, adapter.TORLAFENUnsubscribe("ESZ26"));
					Assert.Equal(1, adapter.TORLAFENDisconnect());
				});
				// Logging in again with the same adapter lists the contracts again through the new client.
				ui.Invoke(connect);
				// After the second login the future event for ESZ26 goes from 3 to 4 and the forex
				// event from 1 to 2.
				Wait(() => events.Count(e => e == "future ESZ26 CME") == 4 && events.Count(e => e == "forex EUR/USD") == 2, state);
				ui.Invoke(() =>
				{
					Assert.Equal(1, adapter.TORLAFENDisconnect());
					Assert.Equal(1, adapter.OnDestroy());
				});
			}
		}
	}
}
