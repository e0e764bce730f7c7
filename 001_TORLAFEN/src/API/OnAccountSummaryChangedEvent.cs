/*
 * Callback signature carrying an account and the currency whose summary changed.
 */
namespace TORLAFEN.API
{
	public delegate void OnAccountSummaryChangedEvent(Account account, Currency currency);
}
