/*
 * Callback signature carrying an order and the command that was updated.
 */
namespace TORLAFEN.API
{
	public delegate void OnCommandUpdatedEvent(Order order, Command command);
}
