using System;
using System.ComponentModel;
using ProtoSharp.Core;

namespace TORLAFEN.Data
{
	/// <summary>
	/// Software registered for a user.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	public class UserSoftware : IEquatable<UserSoftware>
	{
		/// <summary>
		/// User id.
		/// </summary>
		[Tag(1)]
		public int UserID;

		/// <summary>
		/// Software ID.
		/// </summary>
		[Tag(2)]
		public int SoftwareID;

		/// <summary>
		/// Application title.
		/// </summary>
		[Tag(3)]
		public string AppTitle;

		/// <summary>
		/// Is software enabled.
		/// </summary>
		[Tag(5)]
		public bool Enabled;

		/// <summary>
		/// Unique software ID.
		/// </summary>
		[Tag(6)]
		public string UUID;

		/// <summary>
		/// Is realtime PnL enabled.
		/// </summary>
		[Tag(7)]
		public bool RealTimePnL;

		/// <summary>
		/// Identity is UUID alone; two null UUIDs compare equal. GetHashCode is not overridden, so
		/// hash-based collections do not use this equality.
		/// </summary>
		public bool Equals(UserSoftware other)
		{
			return other != null && UUID == other.UUID;
		}

		/// <summary>
		/// Copies only the editable fields; UserID, SoftwareID and UUID stay as they are. Returns
		/// this so calls can be chained.
		/// </summary>
		public UserSoftware Update(UserSoftware software)
		{
			AppTitle = software.AppTitle;
			Enabled = software.Enabled;
			RealTimePnL = software.RealTimePnL;

			return this;
		}

		public override string ToString()
		{
			return $"{SoftwareID}: {AppTitle} [{UUID}] {(Enabled ? "" : "disabled")}";
		}
	}
}
