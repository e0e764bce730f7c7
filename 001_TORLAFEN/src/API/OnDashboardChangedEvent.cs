/*
 * Parameterless callback signature, hidden from IntelliSense, for dashboard changes.
 */
using System.ComponentModel;

namespace TORLAFEN.API
{
	[EditorBrowsable(EditorBrowsableState.Never)]
	public delegate void OnDashboardChangedEvent();
}
