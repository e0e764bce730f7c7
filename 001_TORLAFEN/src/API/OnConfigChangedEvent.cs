/*
 * Parameterless callback signature raised when the configuration changes.
 */
namespace TORLAFEN.API
{
	public delegate void OnConfigChangedEvent();
}
