namespace UT.System.Net.Mail
{
	using global::System;
	using global::System.ComponentModel;

	/// <summary>
	/// Represents the method that will handle the <see cref="UT.System.Net.Mail.SmtpClient.SendCompleted"/> event of a <see cref="UT.System.Net.Mail.SmtpClient"/>.
	/// </summary>
	/// <remarks>
	/// <para>This delegate is used by the <see cref="UT.System.Net.Mail.SmtpClient"/> class.</para>
	/// </remarks>
	public delegate void SendCompletedEventHandler(object sender, AsyncCompletedEventArgs e);
}
