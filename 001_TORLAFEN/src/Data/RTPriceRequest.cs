/*
 * Price requests for live quotes or for depth of market; each names a contract and an on/off flag.
 */
namespace TORLAFEN.Data
{
	public abstract class PriceRequest : UserRequest
	{
		protected PriceRequest()
		{
		}
	}

	public class RTPriceRequest : PriceRequest
	{
		public bool Subscribe;

		public int ContractID;
		/// <summary>
		/// Readonly: it can be set only in the constructor, which replaces this false initializer.
		/// </summary>
		public readonly bool Pit = false;
		public RTPriceRequest(bool subscribe, int contractID, bool pit)
		{
			Subscribe = subscribe;
			ContractID= contractID;
			Pit = pit;
		}
	}

	public class DOMPriceRequest : PriceRequest
	{
		public int ContractID;
		public bool Activate;

		public DOMPriceRequest(bool subcribe, int contractID)
		{
			Activate=subcribe;
			ContractID= contractID;
		}
	}
}
