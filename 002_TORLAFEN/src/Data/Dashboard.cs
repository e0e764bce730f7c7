using System;
using System.Collections.Generic;
using ProtoSharp.Core;

namespace TORLAFEN.Data
{
	/// <summary>
	/// Dashboard message record.
	/// </summary>
	public class Dashboard
	{
		/// <summary>
		/// Collection of dashboard messages.
		/// </summary>
		[Tag(1)]
		public List<DashboardMessage> Messages;
	}

	/// <summary>
	/// Dashboard messages.
	/// </summary>
	public class DashboardMessage
	{
		/// <summary>
		/// Message text.
		/// </summary>
		[Tag(1)]
		public string Message;

		/// <summary>
		/// Message sender ID.
		/// </summary>
		[Tag(2)]
		public int FromUserID;

		/// <summary>
		/// Message ID.
		/// </summary>
		[Tag(3)]
		public int ID;

		/// <summary>
		/// Is message assigned with ID.
		/// </summary>
		public bool IsIDAssigned => ID > 0;

		/// <summary>
		/// Message timestamp.
		/// </summary>
		[Tag(4)]
		public DateTime Timestamp = DateTime.UtcNow;

		/// <summary>
		/// Message expiration timestamp.
		/// </summary>
		[Tag(5)]
		public DateTime Expiration = DateTime.MaxValue;

		/// <summary>
		/// Message is deleted.
		/// </summary>
		[Tag(6)]
		public bool IsDeleted;

		/// <summary>
		/// Compares messages only by ID, so two versions of one message count as equal; unassigned
		/// IDs of 0 all collide.
		/// </summary>
		public static readonly EqualityByComparer<DashboardMessage, int> IDEqualityComparer = new EqualityByComparer<DashboardMessage, int>(m => m.ID);
	}
}
