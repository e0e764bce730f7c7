namespace TORLAFEN.API.Monitoring
{
	/// <summary>
	/// Raised when a monitoring rule was added, replaced or removed.
	/// </summary>
	public delegate void OnRuleEvent(Rule rule);
}
