using System.ComponentModel;
using ProtoSharp.Core;

namespace TORLAFEN.Data
{
	/// <summary>
	/// Information record. Shows the relationship between users / accounts.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	public class UserRelation
	{
		/// <summary>
		/// ID of the user which is being linked.
		/// </summary>
		[Tag(1)]
		public int UserID;

		/// <summary>
		/// ID of the linked user.
		/// </summary>
		[Tag(2)]
		public int LinkedUserID;
	}
}
