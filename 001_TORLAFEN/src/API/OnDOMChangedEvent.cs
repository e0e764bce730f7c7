/*
 * Callback signature carrying the contract whose DOM data has changed.
 */
namespace TORLAFEN.API
{
	public delegate void OnDOMChangedEvent(Contract contract);
}
