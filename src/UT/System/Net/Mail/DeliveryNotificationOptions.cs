using System;
using System.ComponentModel;

namespace UT.System.Net.Mail
{
	/// <summary>
	/// Specifies the delivery notifications for a <see cref="UT.System.Net.Mail.SmtpClient"/>.
	/// </summary>
	/// <remarks>
	/// <para>This enumeration is used by the <see cref="UT.System.Net.Mail.SmtpClient"/> class.</para>
	/// </remarks>
	[global::System.Flags]
	public enum DeliveryNotificationOptions
	{
		/// <summary>
		/// Remark: If we have more than one options, there may be an error.
		/// </summary>
		None = 0,
		/// <summary>
		/// Specifies that the delivery failure report is sent only if the delivery status response indicates success.
		/// </summary>
		[DescriptionAttribute("Specifies that the delivery failure report is sent only if the delivery status response indicates success.") ]
		OnSuccess = 1,
		/// <summary>
		/// Specifies that the delivery failure report is sent only if the delivery status response indicates a delay.
		/// </summary>
		[DescriptionAttribute("Specifies that the delivery failure report is sent only if the delivery status response indicates a delay.") ]
		OnFailure = 2,
		/// <summary>
		/// Specifies that the delivery failure report is sent only if there is a failure of the message delivery.
		/// </summary>
		[DescriptionAttribute("Specifies that the delivery failure report is sent only if there is a failure of the message delivery.") ]
		Delay = 4,
		/// <summary>
		/// Specifies that the delivery failure report is never sent.
		/// </summary>
		[DescriptionAttribute("Specifies that the delivery failure report is never sent.") ]
		Never = 134217728,
	}
}
