namespace TORLAFEN.API.Strategies
{
	/// <summary>
	/// Raised when the server confirmed a strategy; localID is the ID given by StartStrategy, or 0.
	/// </summary>
	public delegate void OnServerStrategyConfirmedEvent(ServerStrategy strategy, int localID);
}
