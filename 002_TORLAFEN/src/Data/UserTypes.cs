using System;
using System.Collections.Generic;
using System.ComponentModel;
using ProtoSharp.Core;

namespace TORLAFEN.Data
{
	public enum UserType
	{
		Trader = 0,
		RiskManager = 1,
		Administrator = 2,
		/// <summary>Account used by a server component, not a person.</summary>
		System = 3,
	}

	/// <summary>
	/// Registers a client that is reached over remoting, identified by its UUID.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	public class RemotingSession
	{
		[Tag(1)]
		public DateTime StartTime;

		[Tag(2)]
		public string UUID;
	}

	/// <summary>
	/// The user's allocation block definitions.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	public class UserAllocationBlockList
	{
		[Tag(1)]
		public List<AllocationBlockDesc> Items;
	}
}
