namespace TORLAFEN.API.Strategies
{
	/// <summary>
	/// Raised when a server strategy has been started.
	/// </summary>
	public delegate void OnServerStrategyStartedEvent(ServerStrategy strategy);
}
