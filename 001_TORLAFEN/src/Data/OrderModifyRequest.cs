namespace TORLAFEN.Data
{
	/// <summary>
	/// Represents a modify order request.
	/// </summary>
	public class OrderModifyRequest: OrderRequest
    {
		/// <summary>
		/// Order modificaton command.
		/// </summary>
		public OrderCommand Command;

		/// <summary>
		/// New order version.
		/// </summary>
		public OrderVersion NewVersion;

		/// <summary>
		/// Constructs a modify order request.
		/// </summary>
		/// <param name="cmd">The order cnagecommand.</param>
		/// <param name="ver">Mthe new order version.</param>
		public OrderModifyRequest(OrderCommand cmd, OrderVersion ver) 
  		{
			Command = cmd;
			NewVersion = ver;
		}
	}

	/// <summary>
	/// Modifies order with extended properties
	/// </summary>
    internal class ExtendedOrderModifyRequest : OrderModifyRequest
    {
        public ExtendedData ExtData;
        public ExtendedOrderModifyRequest(OrderCommand cmd, OrderVersion version, ExtendedData data) : base(cmd, version)
        {
            // Stored as given, with no check.
            ExtData = data;
        }
    }
}
