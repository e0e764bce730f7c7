/*
 * Callback signature delivering the algo list once it has loaded.
 */
using TORLAFEN.API.OSM.Info;

namespace TORLAFEN.API
{
	public delegate void OnOsmAlgoListLoadedEvent(IAlgoList algoList);
}
