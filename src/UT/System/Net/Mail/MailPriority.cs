using System.ComponentModel;

namespace UT.System.Net.Mail
{
	/// <summary>
	/// Specifies the priority of a <see cref="UT.System.Net.Mail.MailMessage"/>.
	/// </summary>
	/// <remarks>
	/// <para>This enumeration is used by the <see cref="UT.System.Net.Mail.MailMessage"/> class.</para>
	/// </remarks>
	public enum MailPriority
	{
		/// <summary>
		/// Specifies that the <see cref="UT.System.Net.Mail.MailMessage"/> has normal priority.
		/// </summary>
		[DescriptionAttribute("Normal Priority is 3\r\nX-MSMail-Priority: Normal;")]
		Normal = 0,
		/// <summary>
		/// Specifies that the <see cref="UT.System.Net.Mail.MailMessage"/> has low priority.
		/// </summary>
		[DescriptionAttribute("Low Priority is 5\r\nX-MSMail-Priority: Low;")]
		Low = 1,
		/// <summary>
		/// Specifies that the <see cref="UT.System.Net.Mail.MailMessage"/> has high priority.
		/// </summary>
		[DescriptionAttribute("High priority is 1\r\nX-MSMail-Priority: High;")]
		High = 2,
	}
}
