using System;
using System.Collections.Generic;
using TORLAFEN.API.FuturesPairer;
using TORLAFEN.Data;
using Xunit;

namespace TORLAFEN.API.Tests
{
	public class PairingTests
	{
		/// <summary>
		/// A fill of the client's account on contract at local time day + hour, as the server's fill
		/// reaches the position code.
		/// </summary>
		private static PositionFill Fill(Account account, Contract contract, int id, OrderSide side, int quantity, double price, DateTime day, int hour)
		{
			var order = new Order(id) { Side = side, Contract = contract, Account = account };
			var fill = new Fill(order, new Data.Fill { ID = id, Quantity = quantity, Price = price, Active = true, Timestamp = day.AddHours(hour).ToUniversalTime() }, contract, null);
			return new PositionFill(fill);
		}

		// The pairing over fills of two days (PositionPairer over DALLANIX): day one buys 2
		// at 100 and sells 1 at 104, day two sells 2 at 101 - first in, first out, realized
		// (104-100 + 101-100) * 1000, one short left at 101; a busted fill unpairs again.
		[Fact]
		public void PositionPairerPairsFillsOfTwoDays()
		{
			using (var session = new LoggedInClient(LocalJobTests.Login()))
			{
				var account = session.Client.Accounts[10];
				var note = session.Ui.Invoke(() => session.Client.Contracts.GetContract(91));
				var patches = new List<DALLANIX.FuturesPairer.DataPatch>();
				var pairer = new PositionPairer(note, patches.Add);
				var day1 = new DateTime(2030, 3, 4);
				var first = pairer.Process(new[] { Fill(account, note, 1, OrderSide.Buy, 2, 100, day1, 10), Fill(account, note, 2, OrderSide.Sell, 1, 104, day1, 11) });
				Assert.Equal(4000, first.CashDiff);
				Assert.Equal(1, first.NetPos);
				Assert.Equal(100, first.AvgPrice);
				var second = pairer.Process(new[] { Fill(account, note, 3, OrderSide.Sell, 2, 101, day1.AddDays(1), 10) });
				Assert.Equal(1000, second.CashDiff);
				Assert.Equal(-1, second.NetPos);
				Assert.Equal(101, second.AvgPrice);
				Assert.Equal(2, patches.Count);

				// The same fills through UbixPairing land in the account's detailed positions: two
				// closed pair positions and the open short.
				var ubix = new UbixPairing(account.DetailedPositions, note);
				ubix.AddFills(new[] { Fill(account, note, 1, OrderSide.Buy, 2, 100, day1, 10), Fill(account, note, 2, OrderSide.Sell, 1, 104, day1, 11) });
				ubix.AddFills(new[] { Fill(account, note, 3, OrderSide.Sell, 2, 101, day1.AddDays(1), 10) });
				Assert.Equal(-1, account.DetailedPositions.GetOpenPosition(note).Net.Volume);
				Assert.Equal(3, account.DetailedPositions[note].Count);
			}
		}
	}
}
