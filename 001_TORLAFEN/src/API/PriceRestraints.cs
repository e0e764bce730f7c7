/*
 * Binds the data-layer restraint container to a string-keyed BaseDictionary of IPriceRestraint.
 */
using TORLAFEN.API;

namespace TORLAFEN.API
{
	internal class PriceRestraints : TORLAFEN.Data.PriceRestraints<BaseDictionary<string, TORLAFEN.Data.IPriceRestraint>>
	{
	}
}
