/*
 * Callback signature carrying a confirmed order and its previous order ID.
 */
namespace TORLAFEN.API
{
	public delegate void OnOrderConfirmedEvent(Order order, int oldOrderID);
}
