/*
 * Callback signature, hidden from IntelliSense, carrying a contract with received index
 * components.
 */
using System.ComponentModel;

namespace TORLAFEN.API
{
	[EditorBrowsable(EditorBrowsableState.Never)]
	public delegate void OnIndexComponentsReceivedEvent(Contract contract);
}
