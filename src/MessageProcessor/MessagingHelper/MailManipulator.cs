/*
 * Turns a Mail into a content fingerprint or an RFC 822 file. GetMD5Value hashes nine text fields
 * and the raw attachment bytes. convertEmailItemToEml relies on toMimeMessage, which maps headers,
 * bodies and attachments onto a MimeKit message and recurses for attached mails. Recipient strings
 * are parsed by addAddresses.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

using MimeKit;

using TORTEZA.SysMessagingItems;

namespace TORTEZA.MessagingHelper
{
    #region class MailManipulator
    public class MailManipulator
    {
        /// <summary>
        ///  The MD5, as hex, of the mail's sender, recipients, subject, sent time, bodies and attachments.
        /// </summary>
        public string GetMD5Value(Mail p_objMail)
        {
            using (MemoryStream objStream = new MemoryStream())
            {
                // string.Join writes null fields as empty, so a null field and an empty field give
                // the same hash; SentOn uses the round-trip "o" form, so both its ticks and its
                // Kind count.
                string strText = string.Join("\n", p_objMail.SenderEmailAddress, p_objMail.To, p_objMail.CC, p_objMail.BCC,
                                             p_objMail.Subject, p_objMail.SentOn.ToString("o"), p_objMail.Body, p_objMail.HTMLBody, p_objMail.RTFBody);
                byte[] bytText = Encoding.UTF8.GetBytes(strText);
                objStream.Write(bytText, 0, bytText.Length);
                if (p_objMail.Attachments != null)
                {
                    foreach (Attachment objAttachment in p_objMail.Attachments)
                    {
                        // Attachment bytes are appended with no separator and without names, so
                        // only their content and order count; attachments without bytes, such as
                        // mails held only in EmbeddedMessage, add nothing.
                        if (objAttachment.AsArray != null)
                            objStream.Write(objAttachment.AsArray, 0, objAttachment.AsArray.Length);
                    }
                }
                // The result is 32 uppercase hex digits.
                return Convert.ToHexString(MD5.HashData(objStream.ToArray()));
            }
        }

        /// <summary>
        ///  Writes the mail as an RFC 822 message to p_strEmlFilePath.
        /// </summary>
        public void convertEmailItemToEml(ref Mail p_objMail, string p_strEmlFilePath, string p_strTempFolderPath)
        {
            toMimeMessage(p_objMail).WriteTo(p_strEmlFilePath);
        }

        private MimeMessage toMimeMessage(Mail p_objMail)
        {
            MimeMessage objMessage = new MimeMessage();
            // A sender name without an address gives no From header.
            if (!string.IsNullOrEmpty(p_objMail.SenderEmailAddress))
                objMessage.From.Add(new MailboxAddress(p_objMail.SenderName, p_objMail.SenderEmailAddress));
            addAddresses(objMessage.To, p_objMail.To);
            addAddresses(objMessage.Cc, p_objMail.CC);
            addAddresses(objMessage.Bcc, p_objMail.BCC);
            objMessage.Subject = p_objMail.Subject ?? string.Empty;
            // Year 1 means SentOn was left at its default, so no Date is set from it.
            if (p_objMail.SentOn.Year > 1)
                objMessage.Date = p_objMail.SentOn;
            if (!string.IsNullOrEmpty(p_objMail.InternetMessageID))
                objMessage.MessageId = p_objMail.InternetMessageID.Trim('<', '>');

            BodyBuilder objBuilder = new BodyBuilder();
            objBuilder.TextBody = p_objMail.Body;
            objBuilder.HtmlBody = p_objMail.HTMLBody;
            if (p_objMail.Attachments != null)
            {
                foreach (Attachment objAttachment in p_objMail.Attachments)
                {
                    // An attached mail becomes a message/rfc822 part; one flagged embedded but
                    // with no EmbeddedMessage falls through to the byte case.
                    if (objAttachment.IsEmbeded && objAttachment.EmbeddedMessage != null)
                    {
                        objBuilder.Attachments.Add(new MessagePart { Message = toMimeMessage(objAttachment.EmbeddedMessage) });
                    }
                    else if (objAttachment.AsArray != null)
                    {
                        string strFileName = objAttachment.FileName ?? objAttachment.DisplayName ?? "attachment";
                        // Hidden attachments become related resources, reachable by their
                        // ContentID from the HTML body, only when that body exists; otherwise they
                        // are ordinary attachments. Attachments with neither bytes nor an embedded
                        // mail are dropped.
                        if (objAttachment.Hidden && p_objMail.HTMLBody != null)
                            objBuilder.LinkedResources.Add(strFileName, objAttachment.AsArray).ContentId = objAttachment.ContentID;
                        else
                            objBuilder.Attachments.Add(strFileName, objAttachment.AsArray);
                    }
                }
            }
            objMessage.Body = objBuilder.ToMessageBody();
            return objMessage;
        }

        /// <summary>
        ///  Adds each address of a list such as "Name&lt;address&gt;,Other&lt;address&gt;" that parses.
        /// </summary>
        private void addAddresses(InternetAddressList p_objList, string p_strAddresses)
        {
            if (string.IsNullOrEmpty(p_strAddresses))
                return;
            // Both ',' and ';' separate entries, so a quoted display name containing a comma is
            // cut apart, and each piece is kept only if it parses on its own.
            foreach (string strAddress in p_strAddresses.Split(',', ';'))
            {
                InternetAddress objAddress;
                if (InternetAddress.TryParse(strAddress.Trim(), out objAddress))
                    p_objList.Add(objAddress);
            }
        }
    }
    #endregion
}
