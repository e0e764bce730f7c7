/*
 * Callback signature carrying the BaseContract whose product calendar was updated.
 */
namespace TORLAFEN.API
{
	public delegate void OnProductCalendarUpdatedEvent(BaseContract baseContract);
}
