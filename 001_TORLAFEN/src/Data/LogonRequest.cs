namespace TORLAFEN.Data
{
	/// <summary>
	/// Represents a logon request report.
	/// </summary>
	public class LogonRequest : UserRequest
	{
		///<summary>User name</summary>
		public string User;

		///<summary>User password</summary>
		public string Password;

		/// <summary>Protocol version</summary>
		public string ClientProtocolVersion;

		///<summary>Client application version</summary>
		public string ClientVersion;
		/// <summary>
		/// Initializes a new instance of the <c>LogonRequest</c> class
		/// with the same <c>User</c>, <c>Password</c> and <c>ClientVersion</c> properties
		/// as the method arguments..
		/// </summary>
		/// <param name="User">User login</param>
		/// <param name="Password">User password (plaintext)</param>
		/// <param name="Version">Client application version.</param>
		public LogonRequest(string User, string Password, string Version)
		{
			// User and Password pass through StrLimit with 64, while ClientVersion is stored as
			// given.
			this.User		= StrLimit(User, 64);
			this.Password	= StrLimit(Password, 64);
			ClientVersion	= Version;

			// The protocol version comes from ProtocolVersion, not from the caller.
			ClientProtocolVersion = ProtocolVersion;

		}		
		
	}

	/// <summary>
	/// Fields are bytes because APIObjectStream puts RSA-encrypted UTF-8 text in them. The receiver
	/// turns them into the Transport LogonRequest2 with plain strings.
	/// </summary>
	public class LogonRequest2 : UserRequest
	{
        public byte[] User;
        public byte[] Password;
	}
	public class UDPConfirmation : UserRequest
	{
	}
}
