/*
 * Callback signature carrying an account and the currency whose balance changed.
 */
namespace TORLAFEN.API
{
	public delegate void OnBalanceChangedEvent(Account account, Currency currency);
}
