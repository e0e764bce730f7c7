/*
 * A tagged IDEntity carrying one float shift value, Delta, under Tag 3.
 */
namespace TORLAFEN.Data.Continuous
{
	using System.ComponentModel;

	using ProtoSharp.Core;

	[EditorBrowsable( EditorBrowsableState.Never )]
	public class Offset : IDEntity
	{
		/// <summary>
		/// Значение сдвига
		/// </summary>
		[Tag( 3 )]
		public float Delta;
	}
}
