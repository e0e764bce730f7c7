

/*
 * Carries the RSA-encrypted session key and its plain IV, as APIObjectStream sends it.
 */
namespace TORLAFEN.Data
{
	public class AuthRequest:UserRequest
	{
		public byte[] key;
		public byte[] IV;


		public AuthRequest()
		{
		}
	}
}
