/*
 * Callback signature for a forced disconnection, carrying the message text.
 */
namespace TORLAFEN.API
{
	public delegate void OnForciblyDisconnectedEvent(string message);
}
