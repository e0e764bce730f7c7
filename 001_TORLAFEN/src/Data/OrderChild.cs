namespace TORLAFEN.Data
{
	public abstract class OrderChild : BaseID, IParentIDKey
	{
    public int OrderID;

    int IParentIDKey.Key
    {
      get { return OrderID; }
    }
	}
}
