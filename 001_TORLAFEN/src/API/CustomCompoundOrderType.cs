/*
 * Pricing kinds for a custom compound order, hidden from IntelliSense.
 */
using System.ComponentModel;

namespace TORLAFEN.API
{
	[EditorBrowsable(EditorBrowsableState.Never)]
	public enum CustomCompoundOrderType
	{
		Unknown,
		Market,
		Even,
		Debit,
		Credit
	}
}
