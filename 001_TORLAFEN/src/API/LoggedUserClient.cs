using System;
using TORLAFEN.API.Bases;
using TORLAFEN.Data;

namespace TORLAFEN.API
{
	/// <summary>Status of a logged in session</summary>
	public class LoggedUserClientList : BasicList<LoggedUserClient>
	{
	}

	/// <summary>Status of a logged in session</summary>
	public class LoggedUserClient
	{
		/// <summary>
		/// The session code is exposed as UUID.
		/// </summary>
		internal readonly LoggedUserSession Session;

		internal LoggedUserClient( LoggedUserSession luc )
		{
			Session = luc;
			ApplicationName = luc.ApplicationName;
			LoginTime = luc.LoginTime;
			Host = luc.Host;
			UUID = luc.SessionCode;
		}

		/// <summary>Client application name.</summary>
		public string ApplicationName { get; private set; }

		/// <summary>Client login time.</summary>
		public DateTime LoginTime { get; private set; }

		/// <summary>Client host.</summary>
		public string Host { get; private set; }

		/// <summary>Client code.</summary>
		public string UUID { get; private set; }
	}
}
