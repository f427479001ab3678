using System.ComponentModel;

namespace UT.System.Net.Mail
{
	/// <summary>
	/// Specifies the format to use when sending e-mail.
	/// </summary>
	/// <remarks>
	/// <para>This enumeration is used by the <see cref="UT.System.Net.Mail.SmtpClient"/> class.</para>
	/// </remarks>
	public enum SmtpDeliveryFormat
	{
		/// <summary>
		/// Text is in 7bit format.
		/// </summary>
		[Description("Text is in 7bit format.")]
		SevenBit = 0,
		/// <summary>
		/// Text is unicode encoded.
		/// </summary>
		[Description("Text is unicode encoded.")]
		International = 1,
	}
}
