/*
 * Collection of aggregated positions keyed by Contract.
 */
using TORLAFEN.API.Bases;

namespace TORLAFEN.API
{
	public class ABAggregatedPositionIDList : IDList<Contract, ABAggregatedPosition>
	{
		public ABAggregatedPositionIDList()
		{
		}
	}
}
