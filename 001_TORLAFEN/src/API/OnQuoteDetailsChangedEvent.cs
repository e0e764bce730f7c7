/*
 * Callback signature, hidden from IntelliSense, carrying a contract whose quote details changed.
 */
using System.ComponentModel;

namespace TORLAFEN.API
{
	[EditorBrowsable(EditorBrowsableState.Never)]
	public delegate void OnQuoteDetailsChangedEvent(Contract contract);
}
