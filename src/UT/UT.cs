/*
 * Sends or composes email from a MailMessage. Compose passes recipients, subject, body and
 * attachment paths to an Android Java class and logs Java exceptions. The Send overloads fill in
 * account from senderEmail and port from DefaultPort, and the full overload configures an
 * SmtpClient, sends the copied message asynchronously and disposes both when SendCompleted fires.
 * Failures are logged rather than thrown.
 */
using System.ComponentModel;
using UnityEngine;
using System.Net.Mail;

namespace UT
{
    public class MailImpl
    {
        public static void Compose(MailMessage message, string annotation)
        {
            try
            {
                using (var jc = new AndroidJavaClass("universal.tools.mail.Manager"))
                {
                    // CallStatic finds the Java method by name and argument types, so the order
                    // and types here must match it.
                    jc.CallStatic(
                        "compose",
                        annotation,
                        MailUtil.MailAddressCollectionToStrings(message.To),
                        MailUtil.MailAddressCollectionToStrings(message.CC),
                        MailUtil.MailAddressCollectionToStrings(message.Bcc),
                        message.Subject,
                        message.Body,
                        message.IsBodyHtml,
                        MailUtil.AttachmentsToFilePaths(message.Attachments)
                    );
                }
            }
            catch (AndroidJavaException e)
            {
                Debug.LogException(e);
            }
        }
    }

	public class Mail {

		public const string Version = "1.0";

		public static void Compose(MailMessage message, string annotation)
		{
			MailImpl.Compose(message, annotation);
		}

		public static void Send(MailMessage message, string host
		, string senderEmail, string password, bool enableSsl)
		{
			// account defaults to senderEmail, for servers whose login is the sender address.
			Send(message, host, senderEmail, senderEmail, password, enableSsl);
		}

		public static void Send(MailMessage message, string host
		, string senderEmail, string account, string password, bool enableSsl)
		{
			// For example, enableSsl true gives port 587 and false gives 25.
			Send(message, host, DefaultPort(enableSsl)
			, senderEmail, account, password, enableSsl);
		}

		public static void Send(MailMessage message, string host, int port
		, string senderEmail, string password, bool enableSsl)
		{
			Send(message, host, port, senderEmail, senderEmail, password, enableSsl);
		}

		public static void Send(MailMessage message, string host, int port
		, string senderEmail, string account, string password, bool enableSsl)
		{
			// This only logs; sending still goes ahead on port 465.
			if (port == 465)
			{
				Debug.LogWarning("Nonstandard port 465 is often used by SMTP servers" +
					" to work with deprecated non-STARTTLS SMTPS clients." +
					" It's not supported by UTMail." +
					" Try using standardized port 587 instead." +
					" For more details see" +
					" https://en.wikipedia.org/wiki/SMTPS");
			}
			try
			{
				// prepare smtp client
				SmtpClient client = new SmtpClient(host, port);
				client.UseDefaultCredentials = false;
				client.Credentials = new CCredentialsByHost(account, password);
				client.EnableSsl = enableSsl;
				client.DeliveryMethod = SmtpDeliveryMethod.Network;

				// clone message
				message = MailUtil.Copy(message);
				// From is set on the object MailUtil.Copy returned, not on the argument.
				message.From = new MailAddress(senderEmail);

				// handler for exceptions and cleanup code
				client.SendCompleted += delegate (
					  object sender
					, AsyncCompletedEventArgs e
				)
				{
					if (e.Error != null)
					{
						Debug.LogException(e.Error);
					}
					// Runs once the asynchronous send ends, with or without an error, so disposal
					// happens here rather than after SendAsync returns.
					message.Dispose();
					client.Dispose();
				};

				// send email asynchronously
				client.SendAsync(message, null);
			}
			catch (global::System.Exception e)
			{
				// Catches exceptions raised while setting up or starting the send; errors during
				// delivery arrive through SendCompleted instead.
				Debug.LogException(e);
			}
		}

		/// returns recommended port number for default SMTP to use
		/// with or without SSL/TLS
		public static int DefaultPort(bool enableSsl)
		{
			return enableSsl ? 587 : 25;
		}
	}
}
