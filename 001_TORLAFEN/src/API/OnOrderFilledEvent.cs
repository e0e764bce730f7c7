/*
 * Callback signature carrying an order and the fill received for it.
 */
namespace TORLAFEN.API
{
	public delegate void OnOrderFilledEvent(Order order, Fill fill);
}
