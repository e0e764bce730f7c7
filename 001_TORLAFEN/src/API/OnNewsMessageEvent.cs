/*
 * Callback signature carrying a news channel name and the message text.
 */
namespace TORLAFEN.API
{
	public delegate void OnNewsMessageEvent(string channel, string message);
}
