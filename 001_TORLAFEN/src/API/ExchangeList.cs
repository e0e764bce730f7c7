using TORLAFEN.API.Bases;

namespace TORLAFEN.API
{
	/// <summary>
	/// The exchanges known to the client, reachable by ID and by name.
	/// </summary>
	public class ExchangeList : NamedList<Exchange>
	{
	}
}
