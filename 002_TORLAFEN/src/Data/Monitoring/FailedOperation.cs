namespace TORLAFEN.Data.Monitoring
{
	using System.ComponentModel;

	using ProtoSharp.Core;

	/// <summary>
	/// Reports a failed operation by its GUID.
	/// </summary>
	[EditorBrowsable( EditorBrowsableState.Never )]
	public class FailedOperation
	{
		[Tag( 1 )]
		public string GUID;

		[Tag( 2 )]
		public string FailureMessage;
	}
}
