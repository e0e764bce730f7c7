using System;
namespace TORLAFEN.Data {
    internal enum SerialType {
        Ping = 0,
        ArrayList = 1,

        /// <summary>
        /// Values are wire identifiers: implicit members count up by one from each block base, so
        /// inserting or reordering a member shifts every later code in the block and breaks
        /// compatibility with the other side.
        /// </summary>
        Exchange = 0x00000100, Currency, TraderAccount,
        TraderBaseContract, TraderContract, Order, Fill, State,
        OrderVersion, OrderCommand, Cancel, Price, PriceStats,
        Position, Cash, Bar, Trader, Relation, Channel, Commission, 
		ContractGroup, PitGroup, ClearingHouse, TrailingStopData, VolumeBasedStopData,
        IcebergData, UserCategory, UserProperty,
        RootABOrder, ChildABOrder,
		DummyExtendedData,
		TypedAccount,
		SpreadFill,	TraderSpreadContract, Margin, TraderSpreads, Histogram,
		TraderOptionContract, TraderCompound, TraderOptions, TraderBaseContract2,
		OrderExtendedData, FillExtendedData,
        OsmRootOrder, OsmChildOrder, OsmAlgoInfo, OsmAlgoInfoList,
        Param, AlgoParam,
        
        /// <summary>
        /// Responses start at 0x200; a block holds 256 codes before it collides with the next base.
        /// </summary>
        InitializationResponse   = 0x00000200, LogonFailedResponse, OrderCreatedResponse,
        OrderConfirmedResponse, OrderStateResponse, OrderFillResponse, OrderVersionResponse,
        CommandConfirmedResponse, CommandStateResponse, PriceResponse, DOMResponse, PositionResponse, CashResponse,
        TickResponse, HistoryResponse, MessageResponse, NewsResponse, UserStatusResponse, 
		BarResponse, ErrorResponse, AllocationBlockResponse,
		OrderSpreadFillResponse, 
		MarginResponse,
		SingleTickResponse,
		HistogramResponse,
		ContractsResponse,
		UDPConfirmation,
		ClientAuthCheckResponse,
        OsmAlgoListUpdatedResponse, OsmAlgoListLoadedResponse,
        OrderExtendedDataResponse, FillExtendedDataResponse,

        /// <summary>
        /// Requests start at 0x300; new requests belong at the end of this block.
        /// </summary>
        AuthRequest  = 0x00000300, LogonRequest, OrderCreateRequest, OrderModifyRequest,
        OrderCancelRequest, OrderStateRequest, OrderFillRequest, RTPriceRequest, DOMPriceRequest,
        TickRequest, HistoryRequest, ChatMessageRequest, NewsMessageRequest, CommandStateRequest,
        ExtendedOrderCreateRequest, OCOOrderCreateRequest, ChainOrderCreateRequest, BarRequest,
        AccountCashAdjustRequest, ABOrderCreateRequest, AllocationPair, AllocationBlock, ABOCOOrderCreateRequest,
        ABChainOrderCreateRequest, // allocation block order request
        HistSubscribeRequest, HistUnsubscribeRequest,	// histogram subscriptions
        ExtendedOrderModifyRequest, // extended fields in order modification request
		ContractRequest,
        ClientAuthCheckRequest,
        UpdateOsmAlgoListRequest, LoadOsmAlgoListRequest,

        RelationsUpdate = 0x00000400, TradersUpdate, PitGroupsUpdate,

        /// <summary>
        /// Placed outside the 0x300 block, so it does not shift request codes.
        /// </summary>
        LogonRequest2 = 0x00001000, // extended logon request

        UDPPing = 0x00004000,
    }
	/// <summary>
	/// Each field owns one bit so a single value marks every changed quote field; twenty-five bits
	/// are in use. The short names (Last, Ask, Time, ...) and the option names (TheoAsk,
	/// VolatilityMid, OptionAsk, OptionBid) name the same bits as the fields they stand for.
	/// </summary>
	[Flags]
		public enum PriceFields {
			LastPrice = 0x00000001,
			LastVol = 0x00000002,
			LastDateTime = 0x00000004,
			TotalVol = 0x00000008,

			AskPrice = 0x00000010,
			AskVol = 0x00000020,
			BidPrice = 0x00000040,
			BidVol = 0x00000080,

			OpenPrice = 0x00000100,
			HighPrice = 0x00000200,
			LowPrice = 0x00000400,
			OldPrice = 0x00000800,
			Change = 0x00001000,
			ChangePercent = 0x00002000,
			Settlement = 0x00004000,
			OpenInterest = 0x00008000,

			/// <summary>
			/// Equals the OR of all twenty-five field bits; a new field needs this mask widened.
			/// </summary>
			All = 0x01ffffff,

			Last = LastPrice,
			Time = LastDateTime,
			Ask = AskPrice,
			Bid = BidPrice,
			Open = OpenPrice,
			High = HighPrice,
			Low = LowPrice,
			CumLastTradeVolume = 0x00010000,
			PendingSettlement = 0x00020000,
			TheoreticalPrice = 0x00040000,
			ImpliedVolatility = 0x00080000,
			Delta = 0x00100000,
			Gamma = 0x00200000,
			Theta = 0x00400000,
			Vega = 0x00800000,
			Rho = 0x01000000,
			TheoAsk = TheoreticalPrice,
			VolatilityMid = ImpliedVolatility,
			OptionAsk = AskPrice,
			OptionBid = BidPrice
		}

    public enum SubscriptionType:int {
		Price = 0,
		DOM = 1,
		/// <summary>
		/// Implicit values continue from DOM, so Tick is 2 and RangeBar is 7.
		/// </summary>
		Tick,
		Bar,
		Histogram,
		TickBar, VolumeBar, RangeBar,
		SecondBar = 8,
		MomentumBar = 9,
		DayBar = 10,
		WeeklyBar = 11,
		MonthlyBar = 12,
		NLineBreakBar = 13,
		DEAL_QUOTE = 14,
		History = 15,
		// Short names of the bar kinds (BarDescription); bar, tick and value are the names the
		// obsolete Subscription.Interval reads.
		Vol1 = VolumeBar, Min = Bar, Sec = SecondBar, EOD = DayBar, Wly = WeeklyBar, Mly = MonthlyBar,
		Momentum = MomentumBar, Range = RangeBar, NLineBreak = NLineBreakBar,
		bar = Bar, tick = Tick, value = Price
	};
}
