/*
 * A status update for one signal, found by ID, carrying the three values that Signal.Update
 * copies.
 */
namespace TORLAFEN.Data.Monitoring
{
	using System;
	using System.ComponentModel;

	using ProtoSharp.Core;

	[EditorBrowsable( EditorBrowsableState.Never )]
	public class SignalStatusChange
	{
		[Tag(1)]
		public int ID;

		[Tag(2)]
		public SignalStatus Status;

		[Tag(3)]
		public DateTime StatusChangeTimestamp;

		[Tag( 4 )]
		public string Owner;
	}
}
