namespace TORLAFEN.Data
{
	/// <summary>
	/// Represents an abstract order request.
	/// </summary>
	public abstract class OrderRequest : UserRequest
	{
		protected OrderRequest()
		{
		}
	}

	/// <summary>
	/// Represents a create order request.
	/// </summary>
	public class OrderCreateRequest : OrderRequest
	{		
		/// <summary>
		/// The new order.
		/// </summary>
		public Order NewOrder;
		
		/// <summary>
		/// The order version to be used.
		/// </summary>
		public OrderVersion NewVersion;
		
		/// <summary>
		/// Constructs create order request.
		/// </summary>
		/// <param name="order">The order.</param>
		/// <param name="version">The order version.</param>
		public OrderCreateRequest(Order order, OrderVersion version)
		{
			NewOrder = order;
			NewVersion = version;
		}

	}

	/// <summary>
	/// Creates order with optional extended fields
	/// </summary>
	public class ExtendedOrderCreateRequest : OrderCreateRequest
	{
		/// <summary>
		/// Stored as given, with no check, and the summary calls it optional.
		/// </summary>
		public ExtendedData ExtData;

		/// <summary>
		/// Constructs create order request.
		/// </summary>
		/// <param name="order">The order.</param>
		/// <param name="version">The order version.</param>
		/// <param name="data">Optional extended data</param>
		public ExtendedOrderCreateRequest(Order order, OrderVersion version,ExtendedData data):base(order,version)
		{
			ExtData = data;
		}
	}

	/// <summary>
	/// Represents an OCO order request.
	/// </summary>
	public class OCOOrderCreateRequest : OrderRequest
	{		
		/// <summary>
		/// The new orders.
		/// </summary>
		public OrderCreateRequest[] OrderRequests;
	}

	/// <summary>
	/// Represents a chain order request.
	/// </summary>
	public class ChainOrderCreateRequest : OrderRequest
	{		
		/// <summary>
		/// The main new order.
		/// </summary>
		public OrderCreateRequest MainOrder;

		/// <summary>
		/// The linked order.
		/// </summary>
		public OrderRequest Linked;
	}

}
