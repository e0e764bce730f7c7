namespace TORLAFEN.Data
{
	using System;
	using System.ComponentModel;
	using ProtoSharp.Core;

	public enum DealQuoteState
	{
		Pending = 0,
		Active = 1,
		Expired = 2,
		Canceled = 3,
		Rejected = 4
	}

	/// <summary>
	/// A dealer's forex quote. Data2 holds the second leg of a swap.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	public class DealQuote
	{
		[Tag(1)]
		public string			ID;
		[Tag(2)]
		public DealQuoteState	State;
		[Tag(3)]
		public DateTime			ValidUntil;
		[Tag(4)]
		public DealQuoteBody	Data;
		[Tag(5)]
		public DealQuoteBody	Data2;
	}

	/// <summary>
	/// Prices and sizes of one quoted leg; a side that is not quoted stays null.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	public class DealQuoteBody
	{
		[Tag(1)]
		public int?		BidSize;
		[Tag(2)]
		public int?		MinBidSize;
		[Tag(3)]
		public int?		OfferSize;
		[Tag(4)]
		public int?		MinOfferSize;
		[Tag(5)]
		public double?	BidPx;
		[Tag(6)]
		public double?	OfferPx;
		[Tag(7)]
		public double?	BidForwardPoints;
		[Tag(8)]
		public double?	OfferForwardPoints;
		[Tag(9)]
		public double?	BidSpotRate;
		[Tag(10)]
		public double?	OfferSpotRate;
		[Tag(11)]
		public DateTime	SettleDate;
		[Tag(12)]
		public double?	CombinedPtsBid;
		[Tag(13)]
		public double?	CombinedPtsOffer;
	}
}
