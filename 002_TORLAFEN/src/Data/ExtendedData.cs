namespace TORLAFEN.Data
{
	using System.ComponentModel;

	/// <summary>
	/// Base of the extra parameters of an order (trailing stop, iceberg, OSM, ...).
	/// </summary>
	[EditorBrowsable( EditorBrowsableState.Never )]
	public abstract class ExtendedData : ObjectBase
	{
		/// <summary>
		/// Shallow copy: reference-type fields stay shared between the clone and the original.
		/// </summary>
		public virtual ExtendedData Clone()
		{
			return (ExtendedData) this.MemberwiseClone();
		}
	}
}
