/*
 * Internal selector between last, settle and worst price modes.
 */
namespace TORLAFEN.API
{
	enum PriceMode
	{
		Last,
		Settle,
		Worst,
	}
}
