namespace TORLAFEN.Data
{
	public abstract class BaseID : ObjectBase, IIDKey
	{
		public int ID;

		int IIDKey.Key
		{
			get { return ID; }
		}
	}
}
