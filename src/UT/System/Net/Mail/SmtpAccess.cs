using System.ComponentModel;

namespace UT.System.Net.Mail
{
	/// <summary>
	/// Specifies the Access Control List for SMTP connection.
	/// </summary>
	public enum SmtpAccess
	{
		/// <summary>
		/// No connection attempt will be made.
		/// </summary>
		[ Description( "No connection attempt will be made." ) ]
		None = 0,
		/// <summary>
		/// Connect to the remote computer.
		/// </summary>
		[ Description( "Connect to the remote computer." ) ]
		Connect = 1,
		/// <summary>
		/// Connect to the remote computer without restriction regarding the port used.
		/// </summary>
		[ Description( "Connect to the remote computer without restriction regarding the port used." ) ]
		ConnectToUnrestrictedPort = 2,
	}
}
