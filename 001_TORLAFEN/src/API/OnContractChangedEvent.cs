/*
 * Callback signature carrying a single contract that has changed.
 */
namespace TORLAFEN.API
{
	public delegate void OnContractChangedEvent(Contract contract);
}
