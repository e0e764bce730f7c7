/*
 * Models FX deal-quote streaming. DealQuoteSubscription extends a price subscription with a side,
 * a second-leg contract and a second quantity, and attaches them to each subscribe and unsubscribe
 * request. Incoming quote records are wrapped as DealQuote, which exposes its two bodies as
 * DealQuoteData views.
 */
using System;
using TORLAFEN.API.Bases;
using TORLAFEN.Data;
using TORLAFEN.Protocol;

namespace TORLAFEN.API
{
	public class DealQuoteSubscription : Subscription
	{
		public readonly OrderSide Side;
		public readonly Contract SwapToContract;

		/// <summary>
		/// The quantity travels in the base class's interval slot, which the Quantity property
		/// reads back. The start is DateTime.MinValue.
		/// </summary>
		internal DealQuoteSubscription(Contract contract, Contract swapToContract, int quantity, int quantity2, Currency currency, OrderSide side, DateTime endDate)
			: base(currency, contract, DateTime.MinValue, endDate, quantity, true, SubscriptionType.DEAL_QUOTE)
		{
			SwapToContract = swapToContract;
			Side = side;
			Quantity2 = quantity2;
		}

		public int Quantity { get { return IntInterval; } }
		public int Quantity2 { get; private set; }

		/// <summary>
		/// A subscription is valid only with a positive quantity, a forex contract, and a side of
		/// BID, OFFER or NOT_SET.
		/// </summary>
		internal override Boolean Valid { get { return Quantity > 0 && Contract != null && Contract.IsForex && (Side == OrderSide.BID || Side == OrderSide.OFFER || Side == OrderSide.NOT_SET); } }

		/// <summary>
		/// Changes and returns the request built by the base class. A missing currency or
		/// second-leg contract is sent as ID 0.
		/// </summary>
		private PriceRequest Extend(PriceRequest req)
		{
			req.CurrencyID = Currency != null ? Currency.ID : 0;
			req.DealQuoteRequest = new Protocol.DealQuoteRequest
				{
					Side = Side,
					SecondLegContractID = SwapToContract != null ? SwapToContract.ID : 0,
					SecondLegQty = Quantity2
				};

			return req;
		}

		internal override PriceRequest ToSubscribeReq() { return Extend(base.ToSubscribeReq()); }
		internal override PriceRequest ToUnsubscribeReq() { return Extend(base.ToUnsubscribeReq()); }
	}

	public class DealQuote
	{
		private readonly Data.DealQuote _dataQuote;

		internal DealQuote(DealQuoteSubscription subscription, Data.DealQuote data)
		{
			_dataQuote = data;

			Subscription = subscription;

			// A missing body is replaced by the shared Empty body, so QuoteData properties return
			// null instead of failing.
			QuoteData = new DealQuoteData(data.Data ?? Empty);
			QuoteData2 = new DealQuoteData(data.Data2 ?? Empty);
		}

		private DealQuoteBody Data { get { return _dataQuote.Data; } }

		public String ID { get { return _dataQuote.ID; } }

		public DealQuoteState State { get { return _dataQuote.State; } }

		public DealQuoteSubscription Subscription { get; private set; }

		public DateTime ValidUntil { get { return _dataQuote.ValidUntil; } }

		public DealQuoteData QuoteData { get; private set; }
		public DealQuoteData QuoteData2 { get; private set; }

		/// <summary>
		/// Combined points come from the first body only; they are null when that body is absent.
		/// </summary>
		public Double? CombinedPtsBid { get { return _dataQuote.Data != null ? _dataQuote.Data.CombinedPtsBid : null; } }
		public Double? CombinedPtsOffer { get { return _dataQuote.Data != null ? _dataQuote.Data.CombinedPtsOffer : null; } }

		/// <summary>
		/// Static initialization runs before any instance constructor, so Empty is already set when
		/// the constructor uses it.
		/// </summary>
		private static readonly DealQuoteBody Empty = new DealQuoteBody();

		public override String ToString()
		{
			return String.Format("Subscription: #{0}, Contract: {1}, BidPx: {2}, OfferPx: {3}", Subscription.ID, Subscription.Contract, QuoteData.BidPx, QuoteData.OfferPx);
		}

		/// <summary>
		/// Returns the wrapped record instance itself.
		/// </summary>
		internal Data.DealQuote Serialize()
		{
			return _dataQuote;
		}
	}

	public class DealQuoteData
	{
		private readonly DealQuoteBody _data;

		internal DealQuoteData(DealQuoteBody data)
		{
			_data = data;
		}

		public Int32? BidSize { get { return _data.BidSize; } }
		public Int32? MinBidSize { get { return _data.MinBidSize; } }
		public Int32? OfferSize { get { return _data.OfferSize; } }
		public Int32? MinOfferSize { get { return _data.MinOfferSize; } }
		public Double? BidPx { get { return _data.BidPx; } }
		public Double? OfferPx { get { return _data.OfferPx; } }
		public Double? BidForwardPoints { get { return _data.BidForwardPoints; } }
		public Double? OfferForwardPoints { get { return _data.OfferForwardPoints; } }
		public Double? BidSpotRate { get { return _data.BidSpotRate; } }
		public Double? OfferSpotRate { get { return _data.OfferSpotRate; } }
		public DateTime SettleDate { get { return _data.SettleDate; } }
	}
}
