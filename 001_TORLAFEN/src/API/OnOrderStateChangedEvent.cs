/*
 * Callback signature carrying an order and its state before the change.
 */
using TORLAFEN.Data;

namespace TORLAFEN.API
{
	public delegate void OnOrderStateChangedEvent(Order order, OrderState oldOrderState);
}
