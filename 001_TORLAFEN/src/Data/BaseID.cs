/*
 * Exposes the inherited ID as the IIDKey key through an explicit interface implementation.
 */
namespace TORLAFEN.Data
{
	public abstract class BaseID : IDEntity, IIDKey
	{
		int IIDKey.Key
		{
			get { return ID; }
		}
	}
}
