/*
 * Result codes from validating a custom compound order, with OK meaning no error; the enum is
 * hidden from IntelliSense.
 */
using System.ComponentModel;

namespace TORLAFEN.API
{
	[EditorBrowsable(EditorBrowsableState.Never)]
	public enum CustomCompoundError
	{
		OK,
		CannotMixPutCall,
		ShouldMixPutCall,
		SymbolAppearedMoreThanOnce,
		IncorrectSellBuyDirection,
		QtyShouldBeSame,
		IncorrectDebitCredit,
		UnsupportedCompoundType,
		IncorrectLegs
	}
}
