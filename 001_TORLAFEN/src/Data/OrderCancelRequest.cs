namespace TORLAFEN.Data
{
	/// <summary>
	/// Represents a cancel order request.
	/// </summary>
	public class OrderCancelRequest: OrderRequest
	{
		/// <summary>
		/// Order cancel command.
		/// </summary>
		public OrderCommand Command;
	}
}
