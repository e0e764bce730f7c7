/*
 * Callback signature carrying an account whose portfolio margin changed.
 */
namespace TORLAFEN.API
{
	public delegate void OnPortfolioMarginChangedEvent(Account account);
}
