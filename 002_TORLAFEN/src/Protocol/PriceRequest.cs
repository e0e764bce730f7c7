/*
 * PriceRequest describes a price subscription or history query by contract, currency, type, date
 * range, interval and amount. PriceResponse extends it, so a reply repeats the request's fields
 * and adds the payload fields Quote, DOM, Bars or Ticks. GetFinalPacket builds such a reply from a
 * request. The Clone methods copy replies and drop the cached Serialized bytes. A request can nest
 * an UnderlyingRequest, and Batch carries several responses in one message.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using ProtoSharp.Core;
using TORLAFEN.Data;
using Continuous = TORLAFEN.Data.Continuous;

namespace TORLAFEN.Protocol {
	[EditorBrowsable(EditorBrowsableState.Never)]
	public class PriceRequest {
		[Tag(1)]
		public SubscribeType Subscribe;

		[Tag(2)]
		public SubscriptionType Type;

		[Tag(3)]
		public DateTime StartDate;
		
		[Tag(4)]
		public DateTime EndDate;
		
		[Tag(5)]
		public int Interval;

		[Tag(6)]
		public int SubscriptionID;

		[Tag(7)]
		public int ContractID;

		[Tag(8)]
		public int CurrencyID;
		
		[Tag(10)]
		public bool Delayed;

		[Tag(11)]
		public bool IgnoreSessionBoundaries;

		[Tag(12)]
		public int Priority;

		[Tag(13)]
		public int PendingRequestID;

		/// <summary>
		/// Has no Tag, like DealQuote and Resubscribing below, so it has no wire field number.
		/// </summary>
		public DealQuoteRequest DealQuoteRequest;

		[Tag(15)]
		public int Amount;


		[Tag(99)]
		public bool Pit;

		[Tag(100)]
		public Quote Quote;

		[Tag(101)]
		public DOM DOM;

		[Tag(102)]
		public Histogram Histogram;

		[Tag(103)]
		public Bars Bars;

		[Tag(104)]
		public Ticks Ticks;

		[Tag(105)]
		public Tick Tick;

		public DealQuote DealQuote;

		[Tag(107)]
		public ContinuousContractRule ContinuousContractRule;

		[Tag(108)]
		public List<Continuous.Offset> ContinuousContractOffsets;

		[Tag(110)]
		public PriceRequest UnderlyingRequest;

		[Tag(111)]
		public ExchangeDailyStats ExchangeDailyStats;
		
		[Tag(201)]
		public List<PriceResponse> Batch;

		[Tag(300)]
		public int ProviderID;

		/// <summary>
		/// Cancels every subscription of the connection; the other fields are not used.
		/// </summary>
		[Tag(301)]
		public bool UnsubscribeAll;

		public bool Resubscribing = false;

		/// <summary>
		/// The reply that ends this request without data (empty Ticks or Bars for history
		/// requests), for answering a request locally that is not sent to the server.
		/// </summary>
		public PriceResponse GetFinalPacket() {
			// Copies only the subscription scalars. Payload fields, Priority, PendingRequestID,
			// continuous-contract data and nested requests stay unset.
			var resp = new PriceResponse {
				Subscribe = Subscribe, Type = Type, StartDate = StartDate, EndDate = EndDate, Interval = Interval,
				SubscriptionID = SubscriptionID, ContractID = ContractID, CurrencyID = CurrencyID, Delayed = Delayed,
				IgnoreSessionBoundaries = IgnoreSessionBoundaries, Amount = Amount, Pit = Pit, ProviderID = ProviderID
			};
			// The enum value is matched by its name text, so a member named "tick" in any letter
			// case selects an empty Ticks list.
			if (string.Equals(Type.ToString(), "tick", StringComparison.OrdinalIgnoreCase))
				resp.Ticks = new Ticks { Items = new List<Tick>() };
			else if (Type != SubscriptionType.Price && Type != SubscriptionType.DOM && Type != SubscriptionType.Histogram)
				resp.Bars = new Bars { Items = new List<Bar>() };
			return resp;
		}

		public override string ToString() {
			// Placeholder {6} puts ContractID first, so the text reads: contract, subscribe kind,
			// type in parentheses, interval, then start-end/amount.
			return string.Format("PriceRequest({6} {0}({1}); Interval: {2}; {3}-{4}/{5}  )", Subscribe, Type, Interval, StartDate, EndDate, Amount, ContractID);
		}
	}

	[EditorBrowsable(EditorBrowsableState.Never)]
	public class PriceResponse : PriceRequest {
		public byte[] Serialized;

		public PriceResponse Clone() {
			// MemberwiseClone is shallow: Quote, DOM, Bars, Ticks, Batch and the other references
			// stay shared with the original.
			var resp = (PriceResponse) MemberwiseClone();
			// Cleared because the cached encoding belongs to the original and would no longer
			// match once the copy is changed.
			resp.Serialized = null;
			return resp;
		}

		public bool RequiresLocalSubID {
			// True for replies with neither a DOM nor a Quote, for example a Bars or Ticks reply.
			get { return (DOM == null && Quote == null); }
		}

		public PriceResponse DeepClone() {
			// Only Bars and Ticks get fresh copies through their own DeepClone; everything else
			// stays shared as in Clone.
			PriceResponse resp = Clone();
			if (resp.Bars != null) {
				resp.Bars = resp.Bars.DeepClone();
			}
			if (resp.Ticks != null) {
				resp.Ticks = resp.Ticks.DeepClone();
			}
			return resp;
		}
	}

	[EditorBrowsable( EditorBrowsableState.Never )]
	public class DealQuoteRequest {
		[Tag(1)] public OrderSide Side;
		[Tag(2)] public int SecondLegContractID;
		[Tag(3)] public int SecondLegQty;
	}
}
