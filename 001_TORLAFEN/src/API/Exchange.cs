using TORLAFEN.API.Bases;

namespace TORLAFEN.API {
	/// <summary>
	/// Exchange object represents an Exchange
	/// </summary>
	public class Exchange : NamedObject {
		/// <summary>
		/// Copies the id, name and paid-data flag from the data-layer exchange.
		/// </summary>
		internal Exchange(TORLAFEN.Data.Exchange ex)
			: base(ex.ID, ex.Name) {
			this.PaidData = ex.PaidData;
		}
		/// <summary>
		/// Gets if this exchange is paid for prices or not
		/// </summary>
		public bool PaidData { get; private set; }
	}
}
