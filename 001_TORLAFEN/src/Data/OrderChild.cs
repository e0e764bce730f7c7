/*
 * Base for records that belong to an order, keyed to their parent through OrderID.
 */
using ProtoSharp.Core;

namespace TORLAFEN.Data
{
	public abstract class OrderChild : BaseID, IParentIDKey
	{
    [Tag(2)]
    public int OrderID;

    int IParentIDKey.Key
    {
      get { return OrderID; }
    }
	}
}
