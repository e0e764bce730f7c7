/*
 * Callback signature for a disconnection, flagging whether it was unexpected.
 */
namespace TORLAFEN.API
{
	public delegate void OnDisconnectedEvent(bool unexpected);
}
