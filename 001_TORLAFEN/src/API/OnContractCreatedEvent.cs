/*
 * Callback signature, hidden from IntelliSense, carrying a request ID and the created contract.
 */
using System.ComponentModel;

namespace TORLAFEN.API
{
	[EditorBrowsable(EditorBrowsableState.Never)]
	public delegate void OnContractCreatedEvent(int requestID, Contract contract);
}
