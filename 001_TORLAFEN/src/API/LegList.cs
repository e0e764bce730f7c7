/*
 * Plain list type for a compound contract's legs.
 */
namespace TORLAFEN.API
{
	using TORLAFEN.API.Bases;

	public class LegList : BasicList<Leg>
	{
	}
}
