/*
 * Parameterless callback delegate for a generic API action.
 */
namespace TORLAFEN.API
{
	public delegate void APIAction();
}
