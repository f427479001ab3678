using System.ComponentModel;

namespace UT.System.Net.Mail
{
	/// <summary>
	/// Specifies how email messages are delivered.
	/// </summary>
	/// <remarks>
	/// <para>This enumeration is used by the <see cref="UT.System.Net.Mail.SmtpClient"/> class.</para>
	/// </remarks>
	public enum SmtpDeliveryMethod
	{
		/// <summary>
		/// Use the SMTP transport to send messages to one or more email servers to deliver across a network.
		/// </summary>
		[DescriptionAttribute("Use the SMTP transport to send messages to one or more email servers to deliver across a network.")]
		Network = 0,
		/// <summary>
		/// Copy the message to the directory specified by <see cref="UT.System.Net.Mail.SmtpClient.PickupDirectoryLocation"/> to be delivered by an external application or transport.
		/// </summary>
		[DescriptionAttribute("Copy the message to the directory specified by PickupDirectoryLocation to be delivered by an external application or transport.")]
		SpecifiedPickupDirectory = 1,
		/// <summary>
		/// Copy messages to the IIS pickup directory to be processed by IIS transport.
		/// </summary>
		[DescriptionAttribute("Copy the message to the IIS pickup directory to be processed by IIS transport.")]
		PickupDirectoryFromIis = 2,
	}
}
