namespace TORLAFEN.Data
{
	/// <summary>
	/// Represents a request to notify about entering an order state.
	/// </summary>
	public class OrderStateRequest: OrderRequest
	{
		/// <summary>
		/// The order identifier.
		/// </summary>
		public int OrderID;
		
		/// <summary>
		/// The new order state.
		/// </summary>
		public OrderState State;

		/// <summary>
		/// Additional comments.
		/// </summary>
		public string Comments = "";
	}
	/// <summary>
	/// Represents a request to notify about entering a command state.
	/// </summary>
	public class CommandStateRequest: OrderRequest
	{
		/// <summary>
		/// The order identifier.
		/// </summary>
		public int OrderID;
		
		/// <summary>
		/// The command identifier.
		/// </summary>
		public int CommandID;

		/// <summary>
		/// The new command state.
		/// </summary>
		public CommandState State;

		/// <summary>
		/// Additional comments.
		/// </summary>
		public string Comments = "";
	}
	/// <summary>
	/// Represents a request that carries an order fill.
	/// </summary>
	internal class OrderFillRequest: OrderRequest
	{
		/// <summary>
		/// The fill.
		/// </summary>
		public Fill Fill;
	}
}
