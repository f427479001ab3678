using System.Collections.Generic;
using System.IO;
using System.Net.Mail;

namespace UT
{
	/// <summary>
	/// Conversions between mail messages and the plain values the native composer takes.
	/// </summary>
	public static class MailUtil
	{
		/// <summary>
		/// One "Name <address>" string per recipient (just the address when there is no name).
		/// </summary>
		public static string[] MailAddressCollectionToStrings(MailAddressCollection addresses)
		{
			string[] result = new string[addresses.Count];
			for (int i = 0; i < addresses.Count; i++)
			{
				result[i] = addresses[i].ToString();
			}
			return result;
		}

		/// <summary>
		/// The file path of each attachment that was made from a file; others are left out.
		/// </summary>
		public static string[] AttachmentsToFilePaths(AttachmentCollection attachments)
		{
			List<string> result = new List<string>();
			foreach (Attachment attachment in attachments)
			{
				FileStream file = attachment.ContentStream as FileStream;
				if (file != null)
				{
					result.Add(file.Name);
				}
			}
			return result.ToArray();
		}

		/// <summary>
		/// A new message with the same addresses, subject, body and file attachments, so that it can
		/// be changed and disposed without touching the original.
		/// </summary>
		public static MailMessage Copy(MailMessage message)
		{
			MailMessage copy = new MailMessage();
			copy.From = message.From;
			copy.Sender = message.Sender;
			foreach (MailAddress address in message.To)
			{
				copy.To.Add(address);
			}
			foreach (MailAddress address in message.CC)
			{
				copy.CC.Add(address);
			}
			foreach (MailAddress address in message.Bcc)
			{
				copy.Bcc.Add(address);
			}
			foreach (MailAddress address in message.ReplyToList)
			{
				copy.ReplyToList.Add(address);
			}
			copy.Subject = message.Subject;
			copy.SubjectEncoding = message.SubjectEncoding;
			copy.Body = message.Body;
			copy.BodyEncoding = message.BodyEncoding;
			copy.IsBodyHtml = message.IsBodyHtml;
			copy.Priority = message.Priority;
			foreach (string path in AttachmentsToFilePaths(message.Attachments))
			{
				copy.Attachments.Add(new Attachment(path));
			}
			return copy;
		}
	}
}
