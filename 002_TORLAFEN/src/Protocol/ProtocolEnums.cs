namespace TORLAFEN.Protocol {
	/// <summary>
	/// What a PriceRequest does with its subscription. start/once are the names the
	/// subscriptions use, RealTime/SnapShot/Load the ones the durations and restraints use.
	/// </summary>
	public enum SubscribeType {
		/// <summary>Subscribe and keep receiving updates.</summary>
		start = 0,
		/// <summary>One-shot request: the data once, then the subscription ends.</summary>
		once = 1,
		/// <summary>Cancel the subscription.</summary>
		end = 2,
		/// <summary>Ask for the offsets of a continuous contract (reply in ContinuousContractOffsets).</summary>
		ContractOffsetsRequest = 3,
		RealTime = start,
		SnapShot = once,
		Load = once,
	}

	public enum ServerStrategyRequestAction {
		New,
		Stop,
	}

	public enum ServerStrategyResponseAction {
		Confirmed,
		StateChanged,
	}
}
