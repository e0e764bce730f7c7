/*
 * Requests that carry an account, a contract or a credential check on top of UserRequest.
 * AccountRequest is abstract, so only subclasses such as the cash adjustment are built.
 */
namespace TORLAFEN.Data
{
	public abstract class AccountRequest : UserRequest
	{
		public int AccountID;

		protected AccountRequest()
		{
		}
	}

	public class AccountCashAdjustRequest : AccountRequest
	{
		public double Amount;

		public int CurrencyID;

		public AccountCashAdjustRequest() : base()
		{
		}
	}

	public class ContractRequest : UserRequest
	{
		public int BaseContractID;

		/// <summary>
		/// The base contract ID is fixed at construction, because no parameterless constructor
		/// exists.
		/// </summary>
		public ContractRequest(int bcID) : base()
		{
			BaseContractID = bcID;
		}
	}

	public class ClientAuthCheckRequest : UserRequest
	{
		public string User;

		public string Password;
	}

}
