/*
 * Callback signature carrying the FailReason when a login fails.
 */
using TORLAFEN.Data;

namespace TORLAFEN.API
{
	public delegate void OnLoginFailedEvent(FailReason reason);
}
