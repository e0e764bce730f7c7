/*
 * Callback signature carrying the User whose status changed.
 */
namespace TORLAFEN.API
{
	public delegate void OnUserStatusChangedEvent(User status);
}
