/*
 * A monitoring signal tied to a rule by RuleID; Update applies a SignalStatusChange by copying its
 * owner, status and change time, and leaves level, reason and creation time as they were.
 */
namespace TORLAFEN.Data.Monitoring
{
	using System;
	using System.ComponentModel;

	using ProtoSharp.Core;

	[EditorBrowsable( EditorBrowsableState.Never )]
	public class Signal : IDEntity
	{
		[Tag(10)]
		public int RuleID;

		[Tag(11)]
		public Level Level;

		[Tag( 12 )]
		public string BalanceGroup;

		[Tag(13)]
		public string Reason;

		[Tag(14)]
		public string Comment;

		[Tag(21)]
		public SignalStatus Status;

		[Tag(22)]
		public DateTime CreationTimestamp;

		[Tag(23)]
		public DateTime StatusChangeTimestamp;

		[Tag( 24 )]
		public string Owner;

		/// <summary>
		/// The change's ID is not checked against this signal's ID.
		/// </summary>
		public void Update( SignalStatusChange change )
		{
			this.Owner = change.Owner;
			this.Status = change.Status;
			this.StatusChangeTimestamp = change.StatusChangeTimestamp;
		}
	}
}
