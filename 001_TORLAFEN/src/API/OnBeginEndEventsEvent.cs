/*
 * Parameterless callback signature for marking a begin or end of events.
 */
namespace TORLAFEN.API
{
	public delegate void OnBeginEndEventsEvent();
}
