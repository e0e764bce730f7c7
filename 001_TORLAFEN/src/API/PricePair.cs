/*
 * Carries a new Price together with an old one.
 */
namespace TORLAFEN.API
{
	using TORLAFEN.API.Bases;

	internal class PricePair
	{
		internal Price NewPrice;
		internal Price OldPrice;
		internal PricePair(Price newprice, Price oldprice)
		{
			this.NewPrice = newprice;
			this.OldPrice = oldprice;
		}
	}
}
