using System;
using System.Collections.Generic;
using TORLAFEN.Data;
using TORLAFEN.Protocol;
using Xunit;

namespace TORLAFEN.API.Tests
{
	public class LocalJobTests
	{
		/// <summary>
		/// The lead's login snapshot plus a future with a tick (ID 73) and two options on it (call 81,
		/// put 82, strike 100, a year left) of an option base contract priced by the given model.
		/// </summary>
		internal static APIData Login(string optionModel = "2")
		{
			var login = LoginTests.Login();
			login.BaseContracts[0].Description = "E-mini S&P 500";
			login.BaseContracts.Add(new Data.BaseContract { ID = 8, Name = "ES options", Description = "ES Options", Symbol = "OES", GroupID = 3, CurrencyID = 1, Active = true, TickSize = 0.0001, PriceFormat = 4, ContractKind = Data.ContractKind.Option,
				ExtParams = new List<BaseContractExtendedParameter> { new BaseContractExtendedParameter { ID = 1, BaseContractID = 8, Name = "OptionModel", Value = optionModel } } });
			login.BaseContracts.Add(new Data.BaseContract { ID = 9, Name = "10Y Note", Description = "10 Year Note", Symbol = "ZN", GroupID = 3, CurrencyID = 1, ContractSize = 1000, DayClose = new TimeSpan(16, 0, 0), Active = true, TickSize = 1.0 / 64, PriceFormat = -32, ContractKind = Data.ContractKind.Future });
			var note = LoginTests.Contract(91, 9, 202703, "ZNH27");
			note.TickSize = 1.0 / 64;
			login.Contracts.Add(note);
			var future = LoginTests.Contract(73, 7, 202703, "ESH27");
			future.TickSize = 0.25;
			login.Contracts.Add(future);
			var expiry = DateTime.UtcNow.AddDays(365);
			foreach (var put in new[] { false, true })
			{
				var option = LoginTests.Contract(put ? 82 : 81, 8, 202703, put ? "OESH27 P100" : "OESH27 C100");
				option.ParentID = 73;
				option.Strike = 100;
				option.Put = put;
				option.TickSize = 0.0001;
				option.ExpirationTime = expiry;
				login.Contracts.Add(option);
			}
			return login;
		}

		private static Price Quote(double bid, double ask)
		{
			return new Price(new Data.Quote { BidPrice = bid, AskPrice = ask });
		}

		// The option contracts of a logged-in client price with their base contract's model:
		// Black-Scholes S=K=100, r=5%, sigma=20%, T=1 gives the textbook 10.4506 / 5.5735, put-call
		// parity holds, the greeks are the analytic ones and the implied volatility comes back.
		[Fact]
		public void BlackScholesPricesGreeksAndImpliedVolatility()
		{
			using (var session = new LoggedInClient(Login()))
			{
				var call = session.Ui.Invoke(() => session.Client.Contracts.GetContract(81));
				var put = session.Ui.Invoke(() => session.Client.Contracts.GetContract(82));
				Assert.IsType<BlackScholes>(call.OptionModel);
				var c = call.OptionModel.CalculatePriceAndGreeks(100, 0.05, 0.05, 0.2);
				var p = put.OptionModel.CalculatePriceAndGreeks(100, 0.05, 0.05, 0.2);
				Assert.Equal(10.4506, c.TheoreticalPrice.Value, 4);
				Assert.Equal(5.5735, p.TheoreticalPrice.Value, 4);
				Assert.Equal(100 - 100 * Math.Exp(-0.05), c.TheoreticalPrice.Value - p.TheoreticalPrice.Value, 4);
				Assert.Equal(0.6368, c.Delta.Value, 4);
				Assert.Equal(0.6368 - 1, p.Delta.Value, 4);
				Assert.Equal(0.018762, c.Gamma.Value, 6);
				Assert.Equal(0.37524, c.Vega.Value, 5);
				Assert.Equal(-0.017573, c.Theta.Value, 6);
				Assert.Equal(53.2325, c.Rho.Value, 4);
				Assert.Equal(0.2, call.OptionModel.CalculateImpliedVolatility(Quote(99.75, 100.25), Quote(10.4506, 10.4506), 0.05, 0.05), 4);
				Assert.Equal(0.2, put.OptionModel.CalculateImpliedVolatility(Quote(99.75, 100.25), Quote(5.5735, 5.5735), 0.05, 0.05), 4);
			}
		}

		// The other models over the same contracts - Black76 (futures form, b = 0), the
		// American approximations, which are worth at least the European value, exactly the
		// intrinsic one deep in the money and the European one at a zero rate, where early exercise
		// never pays, Bachelier's round trip, and a NaN volatility that clears.
		[Fact]
		public void OtherOptionModels()
		{
			using (var session = new LoggedInClient(Login("0")))
			{
				var call = session.Ui.Invoke(() => session.Client.Contracts.GetContract(81));
				var put = session.Ui.Invoke(() => session.Client.Contracts.GetContract(82));
				Assert.IsType<BjerksundStensland2002>(call.OptionModel);
				var t = call.OptionModel.TimeToExpiration;
				Assert.Equal(7.5771, new Black76(call).CalculatePrice(100, t, 0.05, 0, 0.2), 4);
				foreach (var contract in new[] { call, put })
				{
					double european = new Black76(contract).CalculatePrice(100, t, 0.05, 0, 0.2);
					foreach (OptionModel american in new OptionModel[] { new BaroneAdesiWhaley(contract), new BjerksundStensland1993(contract), new BjerksundStensland2002(contract) })
					{
						Assert.InRange(american.CalculatePrice(100, t, 0.05, 0, 0.2), european - 1e-6, european + 0.5);
						Assert.Equal(contract.Put ? 50 : 100, american.CalculatePrice(contract.Put ? 50 : 200, t, 0.05, 0, 0.2), 4);
						Assert.Equal(new Black76(contract).CalculatePrice(100, t, 0, 0, 0.2), american.CalculatePrice(100, t, 0, 0, 0.2), 4);
					}
					Assert.Equal(new Black76(contract).CalculatePriceAndGreeks(100, 0, 0, 0.2).Delta.Value, new BaroneAdesiWhaley(contract).CalculatePriceAndGreeks(100, 0, 0, 0.2).Delta.Value, 4);
					// Barone-Adesi and Whaley (1987) at f = 105, computed by hand with the critical price
					// solved by bisection: call 10.5410 (trigger 140.117), put 5.7006 (trigger 71.369).
					Assert.Equal(contract.Put ? 5.7006 : 10.5410, new BaroneAdesiWhaley(contract).CalculatePrice(105, t, 0.05, 0, 0.2), 3);
					// Its delta and gamma are the slopes of its own price on the continuation side. Each call
					// reads the clock for the time to expiry, so the step of 0.1 keeps that drift out of the
					// second difference.
					var baw = new BaroneAdesiWhaley(contract);
					foreach (var f in new[] { 95.0, 105.0 })
					{
						var greeks = baw.CalculatePriceAndGreeks(f, 0.05, 0, 0.2);
						double up = baw.CalculatePrice(f + 0.1, t, 0.05, 0, 0.2), at = baw.CalculatePrice(f, t, 0.05, 0, 0.2), down = baw.CalculatePrice(f - 0.1, t, 0.05, 0, 0.2);
						Assert.Equal((up - down) / 0.2, greeks.Delta.Value, 4);
						Assert.Equal((up - 2 * at + down) / 0.01, greeks.Gamma.Value * 100, 4);
					}
				}
				// Bachelier round trip, near the money and out in the wing (f = 100.5 for the put).
				foreach (var f in new[] { 100.05, 100.5 })
				{
					var bachelier = new Bachelier(f > 100.1 ? put : call);
					double price = bachelier.CalculatePrice(f, t, 0.05, 0, 0.08);
					Assert.Equal(0.08, bachelier.CalculateImpliedVolatility(Quote(f, f), Quote(price, price), 0.05, 0), 5);
				}
				Assert.Equal(OptionModel.GreekFields, new BlackScholes(call).CalculatePriceAndGreeks(100, 0.05, 0.05, double.NaN).Cleared);
			}
		}
	
		// A 32nds contract of the client formats and parses its prices (with the half-tick
		// digit), an order draft shows them through its format codes, money and kilo quantities.
		[Fact]
		public void PricesMoneyAndQuantitiesFormatAndParse()
		{
			using (var session = new LoggedInClient(Login()))
			{
				var bond = session.Ui.Invoke(() => session.Client.Contracts.GetContract(91));
				Assert.Equal("110'165", bond.PriceToString(110.515625));
				Assert.Equal("-0'080", bond.PriceToString(-0.25));
				Assert.Equal(110.515625, bond.StringToPrice("110'165"));
				Assert.Equal(110.5, bond.StringToPrice("110 16/32"));
				Assert.Equal(110.5, bond.StringToPrice("110.5"));
				Assert.Equal("0'000", Strings.GetPriceMask(-32, 1.0 / 64));
				Assert.Equal("110.5234375", Strings.AvgPriceToString(2, 0, 1.0 / 64 / 2, 110.515625 + 1.0 / 128));

				var draft = session.Ui.Invoke(() => session.Client.CreateOrderDraft());
				draft.Contract = bond;
				draft.Side = OrderSide.Buy;
				draft.Quantity = 1500;
				draft.Type = OrderType.StopLimit;
				draft.Price = 110.5;
				draft.Price2 = 110.515625;
				Assert.Equal("STP 110'160 LMT 110'165", draft.ToString("E"));
				Assert.Equal("110'165", draft.ToString("P2"));
				Assert.Equal("BUY", draft.ToString("SU"));
				Assert.Equal("1500", draft.ToString("Q"));
				Assert.Throws<FormatException>(() => draft.ToString("X"));
				Assert.Equal(draft.ToString(), draft.ToString(""));

				Assert.Equal("\u20ac1,234.50", Strings.MoneyToString("EUR*", 1234.5));
				Assert.Equal("1.25M", Strings.KiloNumberFormatter.Format(1250000));
				Assert.Equal(-1500L, Strings.KiloNumberFormatter.Parse("-1.5k"));
				Assert.Null(Strings.KiloNumberFormatter.Parse("1.5X"));
				var min = new DateTime(2030, 1, 2, 18, 0, 0);
				Assert.Equal(new DateTime(2030, 1, 3, 17, 53, 30), Strings.TextToExecutionTime("2030-01-02 17:53:30", DateTime.MinValue, min));
			}
		}

		// A bar subscription sends its duration and (nested) bar description down in the
		// PriceRequest; the cancel repeats only the type; durations only grow.
		[Fact]
		public void SubscriptionDescriptorsFillThePriceRequest()
		{
			using (var session = new LoggedInClient(Login()))
			{
				var end = new DateTime(2030, 1, 2);
				Subscription subscription = null;
				session.Ui.Invoke(() => subscription = session.Client.Subscribe(session.Client.Contracts.GetContract(73),
					Duration.Amount(500, end, true), BarDescription.NLineBreak(3, BarDescription.Range(10, true))));
				session.Ui.Invoke(() => session.Client.CancelSubscription(subscription));
				var sent = System.Linq.Enumerable.ToList(System.Linq.Enumerable.Where(session.Layer.Requests, r => r.Price != null && r.Price.ContractID == 73));
				Assert.Equal(2, sent.Count);
				var request = sent[0].Price;
				Assert.Equal(SubscribeType.RealTime, request.Subscribe);
				Assert.Equal(500, request.Amount);
				Assert.Equal(end, request.EndDate);
				Assert.Equal(SubscriptionType.NLineBreak, request.Type);
				Assert.Equal(3, request.Interval);
				Assert.Equal(SubscriptionType.Range, request.UnderlyingRequest.Type);
				Assert.Equal(10, request.UnderlyingRequest.Interval);
				Assert.True(request.UnderlyingRequest.IgnoreSessionBoundaries);
				var cancel = sent[1].Price;
				Assert.Equal(SubscribeType.end, cancel.Subscribe);
				Assert.Equal(SubscriptionType.NLineBreak, cancel.Type);
				Assert.Equal(0, cancel.Interval);

				var dates = Duration.Date(end.AddDays(-5), DateTime.MaxValue);
				var filled = new PriceRequest();
				dates.FillSubscribe(filled, end.AddDays(-1));
				Assert.Equal(end.AddDays(-1), filled.StartDate);
				Assert.Equal(DateTime.MaxValue.AddSeconds(-1), filled.EndDate);
				Assert.Same(dates, dates.Update(end, 0));
				Assert.Equal(end.AddDays(-9), ((Duration.DateDuration)dates.Update(end.AddDays(-9), 0)).StartDate);
				Assert.Equal(900, ((Duration.AmountDuration)Duration.Amount(500).Update(end, 900)).Amount);
				Assert.Equal(end, ((Duration.AmountDuration)Duration.Amount(500, end).Update(end, 900)).EndDate);
			}
		}

		// Contracts of the client carry their own month and year (sorted by them), base
		// names come from contract and option symbols, product-calendar months give month codes.
		[Fact]
		public void ContractMonthsAndBaseNames()
		{
			using (var session = new LoggedInClient(Login()))
			{
				var client = session.Client;
				var z26 = session.Ui.Invoke(() => client.Contracts.GetContract(71));
				var call = session.Ui.Invoke(() => client.Contracts.GetContract(81));
				Assert.Equal(12, z26.Month);
				Assert.Equal(2026, z26.Year);
				Assert.Equal('Z', z26.MonthChar);
				Assert.Equal("Z26", z26.MonthYear);
				Assert.Equal(new DateTime(2026, 12, 18), z26.ExpirationDate);
				Assert.Equal("H27", call.MonthYear);
				Assert.Equal("C100", call.Suffix);
				Assert.Equal(new[] { "ESZ26", "ESH27" }, System.Linq.Enumerable.Select(client.BaseContracts[7].Contracts, c => c.Symbol));
				Assert.Equal("ES", client.BaseContracts.FindBySymbol("ESZ26").Symbol);
				Assert.Equal("OES", client.BaseContracts.FindBySymbol("OESH27 C100").Symbol);
				Assert.Equal("ES", BaseContract.GetBaseNameBySymbol("ES(P)Z26"));
				Assert.Equal("ES", BaseContract.GetBaseNameBySymbol("ES"));
				var month = new ContractMonth(client.BaseContracts[7], new Data.ContractMonth { ID = 5, ExpirationMonth = 202703, ExpirationDate = new DateTime(2027, 3, 19, 15, 30, 0) });
				Assert.Equal("H27", month.Symbol);
				Assert.Equal(new DateTime(2027, 3, 19), month.ExpirationDate);
			}
		}

		// Lookup criteria filter the client's contracts locally: text modes, kinds, option
		// side and strike range, and an And/Or chain.
		[Fact]
		public void SymbolLookupCriteriaFilterContracts()
		{
			using (var session = new LoggedInClient(Login()))
			{
				var client = session.Client;
				var all = session.Ui.Invoke(() => System.Linq.Enumerable.ToList(client.Contracts.Values));
				Func<SymbolLookupCriteria, string> find = criteria => string.Join(",", System.Linq.Enumerable.Select(criteria.ContractFilter(all, null, 0), c => c.Symbol));

				Assert.Equal("ESZ26,ESH27", find(new SymbolLookupCriteria { SearchText = "es", Mode = SymbolLookupMode.SymbolStartsWith }));
				Assert.Equal("ESZ26", find(new SymbolLookupCriteria { SearchText = "ESZ26", Mode = SymbolLookupMode.ExactMatch }));
				Assert.Equal("OESH27 C100,OESH27 P100", find(new SymbolLookupCriteria { SearchText = "options", Mode = SymbolLookupMode.AnyInclusion }));
				var puts = new SymbolLookupCriteria { SearchText = "*", OptionType = SymbolLookupCriteriaOptionType.Put };
				Assert.Equal("OESH27 P100", find(puts));
				var strikes = new SymbolLookupCriteria { SearchText = "OES", Mode = SymbolLookupMode.SymbolStartsWith, MinStrikePrice = 95 };
				Assert.Equal("OESH27 C100,OESH27 P100", find(strikes));
				strikes.MaxStrikePrice = 99;
				Assert.Equal("", find(strikes));
				var futures = new SymbolLookupCriteria { SearchText = "*" };
				futures.ContractKinds.Add(ContractKind.Future);
				futures.AdditionalExpression = new SymbolLookupExpression(SymbolLookupOperator.And, new SimpleSymbolLookupCriteria { BaseContract = client.BaseContracts[9] });
				Assert.Equal("ZNH27", find(futures));
				futures.AdditionalExpression = new SymbolLookupExpression(SymbolLookupOperator.Or, puts);
				Assert.Equal("ESZ26,ESH27,OESH27 P100,ZNH27", find(futures));
			}
		}
	}
}
