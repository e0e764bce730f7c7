/*
 * Records one client connection's details under an inherited ID, and SessionEnd records when that
 * connection ended. GetSessionEnd builds the closing record from an open session.
 */
using System;
using System.ComponentModel;
using ProtoSharp.Core;

namespace TORLAFEN.Data
{
	[EditorBrowsable(EditorBrowsableState.Never)]
	public class Session : IDEntity
	{
		[Tag(2)] public string UserName;
		[Tag(3)] public string Address;
		[Tag(4)] public string AppTitle;
		[Tag(5)] public string Version;
		[Tag(6)] public string PublicKeyToken;
		[Tag(7)] public DateTime StartTime;
		[Tag(8)] public string APIVersion;
		[Tag(9)] public string FrameworkVersion;
		[Tag(10)] public int BrandId;
		[Tag(11)] public string OSVersion;

		[Tag(12)] public string APIServer;

		[Tag(13)] public string UUID;

		[Tag(14)] public string MachineId;

		[Tag(15)] public string SHA;

		[Tag(16)] public string PluginsInfo;

		[Tag(17)] public string UserSessionGuid;

		/// <summary>
		/// Copies ID so the end record matches its session, and stamps EndTime with the current UTC
		/// time, so each call gives a new time.
		/// </summary>
		public SessionEnd GetSessionEnd()
		{
			return new SessionEnd { ID = ID, EndTime = DateTime.UtcNow };
		}
	}

	[EditorBrowsable(EditorBrowsableState.Never)]
	public class SessionEnd : IDEntity
	{
		[Tag(2)] public DateTime EndTime;
	}
}
