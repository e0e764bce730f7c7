/*
 * Callback signature carrying the sending user and the message text.
 */
namespace TORLAFEN.API
{
	public delegate void OnUserMessageEvent(User user, string message);
}
