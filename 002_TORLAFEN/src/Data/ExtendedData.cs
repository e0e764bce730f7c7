namespace TORLAFEN.Data
{
	using System.ComponentModel;

	[EditorBrowsable( EditorBrowsableState.Never )]
	public abstract class ExtendedData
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
