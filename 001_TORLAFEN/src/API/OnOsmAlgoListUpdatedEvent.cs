/*
 * Parameterless callback signature raised when the algo list is updated.
 */
namespace TORLAFEN.API
{
	public delegate void OnOsmAlgoListUpdatedEvent();
}
