using TORLAFEN.API.Bases;

namespace TORLAFEN.API {
	/// <summary>
	/// Represents a list of bars
	/// </summary>
	public class Bars: BasicList<Bar> {
		/// <summary>
		/// Passes the array straight to the BasicList base.
		/// </summary>
		public Bars(Bar[] bars): base(bars) {

		}
	}
}
