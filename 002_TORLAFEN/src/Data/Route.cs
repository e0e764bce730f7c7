using System.Collections.Generic;
using System.ComponentModel;
using ProtoSharp.Core;

namespace TORLAFEN.Data
{
	/// <summary>
	/// Order route; an empty ContractKinds list allows every kind of contract.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	public class Route : NamedEntity
	{
		[Tag(3)]
		public List<ContractKind> ContractKinds;
	}

	/// <summary>
	/// Trading session an order is meant for: the electronic session or the extended
	/// morning/evening sessions.
	/// </summary>
	public enum TradingSession
	{
		GLOBEX = 0,
		AM = 1,
		PM = 2,
	}
}
