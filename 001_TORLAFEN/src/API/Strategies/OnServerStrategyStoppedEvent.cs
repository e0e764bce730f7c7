namespace TORLAFEN.API.Strategies
{
	/// <summary>
	/// Raised when a server strategy has stopped, with the reason.
	/// </summary>
	public delegate void OnServerStrategyStoppedEvent(ServerStrategy strategy, TORLAFEN.Data.ServerStrategyStopReason reason);
}
