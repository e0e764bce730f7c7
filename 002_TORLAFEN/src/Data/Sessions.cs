namespace TORLAFEN.Data
{
	using System;
	using System.ComponentModel;
	using ProtoSharp.Core;

	/// <summary>
	/// Identifies one logged-in client: the user and the session code of its connection.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	public class ClientKey
	{
		[Tag(1)]
		public int		UserID;
		[Tag(2)]
		public string	SessionCode;

		public override bool Equals(object obj)
		{
			var other = obj as ClientKey;
			return other != null && other.UserID == UserID && other.SessionCode == SessionCode;
		}

		public override int GetHashCode()
		{
			return UserID ^ (SessionCode == null ? 0 : SessionCode.GetHashCode());
		}

		public override string ToString()
		{
			return string.Format("{0}/{1}", UserID, SessionCode);
		}
	}

	/// <summary>
	/// A session of a logged-in user, as listed to administrators.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	public class LoggedUserSession
	{
		[Tag(1)]
		public int		UserID;
		[Tag(2)]
		public string	ApplicationName;
		[Tag(3)]
		public string	Host;
		[Tag(4)]
		public DateTime	LoginTime;
		[Tag(5)]
		public string	SessionCode;
	}

	/// <summary>
	/// The session an order command came from.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	public class CommandSessionRec
	{
		[Tag(1)]
		public int		CommandID;
	}

	/// <summary>
	/// Commission rate of a base contract for electronic or pit trading.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	public class CommissionRecord
	{
		[Tag(1)]
		public int				BaseContractID;
		[Tag(2)]
		public CommissionType	Type;
		[Tag(3)]
		public double			Commissions;
	}

	/// <summary>
	/// Trading state an exchange reported for a contract.
	/// </summary>
	public enum ExchangeNotificationState
	{
		None = 0,
		PreOpen = 1,
		Open = 2,
		Halted = 3,
		Closed = 4
	}

	/// <summary>
	/// A user category; traders are grouped by it.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	public class Category: NamedEntity
	{
	}

	/// <summary>
	/// What a user may do in a chat channel.
	/// </summary>
	[Flags]
	public enum ChannelAccess
	{
		None = 0,
		Read = 1,
		Write = 2,
		ReadWrite = Read | Write
	}

	/// <summary>
	/// Price data a feed entitlement covers; flags, so TopOfBook | DOM covers both. NOT_SET
	/// counts as everything.
	/// </summary>
	[Flags]
	public enum DataFeedEntitlementSubscriptionType
	{
		NOT_SET = 0,
		TopOfBook = 1,
		DOM = 2,
		BBO = 4
	}

	public enum DataFeedEntitlementType
	{
		NOT_SET = 0,
		Professional = 1,
		NonProfessional = 2
	}
}
