/*
 * Callback signature carrying the BaseContract whose contracts changed.
 */
namespace TORLAFEN.API
{
	public delegate void OnContractsChangedEvent(BaseContract bc);
}
