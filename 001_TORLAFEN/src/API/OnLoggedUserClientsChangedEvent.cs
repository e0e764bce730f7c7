/*
 * Callback signature delivering the updated list of logged-in user clients.
 */
namespace TORLAFEN.API
{
	public delegate void OnLoggedUserClientsChangedEvent(LoggedUserClientList loggedUserClientList);
}
