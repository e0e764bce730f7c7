namespace TORLAFEN.API.Monitoring
{
	/// <summary>
	/// Raised when a monitoring signal was added or changed.
	/// </summary>
	public delegate void OnSignalEvent(Signal signal);
}
