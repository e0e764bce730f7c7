using System.ComponentModel;

namespace TORLAFEN.Data
{
	/// <summary>
	/// Standard SPAN margin of an account; same record as the portfolio margin.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	public class SpanMargin : PortfolioMargin
	{
	}
}
