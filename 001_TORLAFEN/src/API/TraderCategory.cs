using TORLAFEN.API.Bases;
using Data = TORLAFEN.Data;

namespace TORLAFEN.API
{
	/// <summary>Represents grouping information for traders.</summary>
	public class TraderCategory : NamedObject
	{
		/// <summary>
		/// Casts reach the ID and name through the entity interfaces; a cat that is not a
		/// NamedEntity throws.
		/// </summary>
		internal TraderCategory(Data.Category cat)
			: base((cat as Data.IDEntity).ID, (cat as Data.NamedEntity).Name)
		{
		}
	}

	/// <summary>List of trader categories.</summary>
	public class CategoryList : NamedList<TraderCategory>
	{
	}
}
