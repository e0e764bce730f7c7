namespace TORLAFEN.API.Strategies
{
	/// <summary>
	/// Raised when a server strategy has been modified by the server.
	/// </summary>
	public delegate void OnServerStrategyChangedEvent(ServerStrategy strategy);
}
