/*
 * Holds the plain user and password that APIObjectStream decrypts from a Data.LogonRequest2 and
 * raises to receivers in its place.
 */
using TORLAFEN.Data;


namespace TORLAFEN.Transport
{
	/// <summary>
	/// Summary description for LogonRequest2.
	/// </summary>
	internal class LogonRequest2 : UserRequest
	{
        public readonly string User;
        public readonly string Password;

        public LogonRequest2(string user, string password)
        {
            User = user;
            Password = password;
        }
	}
}
