using System.ComponentModel;
using ProtoSharp.Core;

namespace TORLAFEN.Data
{
	/// <summary>
	/// Record contains a pair userID-channel ID. 
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	public class UserChannel
	{
		/// <summary>
		/// User identificator
		/// </summary>
		[Tag(1)]
		public int UserID;

		/// <summary>
		/// Channel identificator
		/// </summary>
		[Tag(2)]
		public int ChannelID;

		/// <summary>
		/// Allowed access of user in given channel
		/// </summary>
		[Tag(3)]
		public ChannelAccess Access;
	}

}
