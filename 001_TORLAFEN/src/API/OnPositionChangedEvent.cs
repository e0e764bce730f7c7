/*
 * Callback signature carrying an account and the position that changed.
 */
namespace TORLAFEN.API
{
	public delegate void OnPositionChangedEvent(Account account, Position contractPosition);
}
