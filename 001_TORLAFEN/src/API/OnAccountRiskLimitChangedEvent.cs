/*
 * Callback signature carrying an account whose risk limit changed.
 */
namespace TORLAFEN.API
{
	public delegate void OnAccountRiskLimitChangedEvent(Account account);
}
