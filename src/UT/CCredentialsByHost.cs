using System.Net;

namespace UT
{
	/// <summary>
	/// The account name and password given to the SMTP client, whatever host, port or
	/// authentication type it asks for.
	/// </summary>
	public class CCredentialsByHost : ICredentialsByHost
	{
		private readonly string _userName;
		private readonly string _password;

		public CCredentialsByHost(string userName, string password)
		{
			_userName = userName;
			_password = password;
		}

		public NetworkCredential GetCredential(string host, int port, string authenticationType)
		{
			return new NetworkCredential(_userName, _password);
		}
	}
}
