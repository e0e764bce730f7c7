/*
 * Parameterless callback signature raised once login has completed.
 */
namespace TORLAFEN.API
{
	public delegate void OnLoginCompleteEvent();
}
