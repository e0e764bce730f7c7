/*
 * Round-trips an Order and a Price through an ObjectWriter and ObjectReader and checks that each
 * comes back as the same type with equal values. For the Price, only fields flagged in Fields are
 * expected back, so unflagged Settlement reads as zero.
 */
using System;
using TORLAFEN.Data;
using TORLAFEN.Transport;
using Xunit;

namespace TORLAFEN.Transport.Tests
{
	public class ObjectWriterReaderTests
	{
		[Fact]
		public void OrderAndPriceReadBackEqual()
		{
			// Writer and reader share the same ObjectTypes.Instance, so the reader can resolve the
			// type the writer records.
			var writer = new ObjectWriter(ObjectTypes.Instance);
			var reader = new ObjectReader(ObjectTypes.Instance);

			var order = new Order { ID = 17, UserID = 3, AccountID = 42, Side = OrderSide.Sell, ContractID = 1001,
				Timestamp = new DateTime(2024, 5, 6, 7, 8, 9, DateTimeKind.Utc), CurrentState = OrderState.Working,
				PitGroupID = 5, Pit = true, Comments = "hedge" };
			var o = Assert.IsType<Order>(reader.Read(writer.Write(order)));
			Assert.True(order.Match(o));
			Assert.Equal(order.Side, o.Side);
			Assert.Equal(order.Timestamp, o.Timestamp);
			Assert.Equal(order.CurrentState, o.CurrentState);
			Assert.Equal(order.PitGroupID, o.PitGroupID);
			Assert.Equal(order.Pit, o.Pit);
			Assert.Equal(order.Comments, o.Comments);

			// Only the flagged fields travel; prices go as float, volumes as ushort.
			var price = new Price(1001, true) { LastPrice = 1234.5, LastVol = 7, LastDateTime = new DateTime(2024, 5, 6, 7, 8, 10),
				AskPrice = 1234.75, AskVol = 12, BidPrice = 1234.25, BidVol = 9, OpenInterest = 321, Settlement = 1230.0 };
			price.Fields = PriceFields.LastPrice | PriceFields.LastVol | PriceFields.LastDateTime | PriceFields.AskPrice |
				PriceFields.AskVol | PriceFields.BidPrice | PriceFields.BidVol | PriceFields.OpenInterest;
			var p = Assert.IsType<Price>(reader.Read(writer.Write(price)));
			Assert.Equal(price.ContractID, p.ContractID);
			// Pit is expected back as true, though it is not one of the flagged fields.
			Assert.True(p.Pit);
			Assert.Equal(price.Fields, p.Fields);
			// The prices 1234.5, 1234.75 and 1234.25 are exact binary fractions, so they pass
			// through float unchanged and exact equality holds.
			Assert.Equal(price.LastPrice, p.LastPrice);
			Assert.Equal(price.LastVol, p.LastVol);
			Assert.Equal(price.LastDateTime, p.LastDateTime);
			Assert.Equal(price.AskPrice, p.AskPrice);
			Assert.Equal(price.AskVol, p.AskVol);
			Assert.Equal(price.BidPrice, p.BidPrice);
			Assert.Equal(price.BidVol, p.BidVol);
			Assert.Equal(price.OpenInterest, p.OpenInterest);
			Assert.Equal(price.ToString(), p.ToString());
			Assert.Equal(0.0, p.Settlement); // not flagged, so not sent
		}
	}
}
