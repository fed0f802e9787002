// STAND-IN for Chilkat's Email class, which no registry serves. It holds only the members MSGReader
// calls, written from those calls, and hands the parsing of MIME text on to the NuGet package MimeKit.
// It is not Chilkat's code.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

using MimeKit;

namespace Chilkat
{
    #region class Email
    /// <summary>
    ///  A MIME message: its attachments are the attachment parts other than messages, its related
    ///  items the parts of a multipart/related besides its root, its attached messages the
    ///  message/rfc822 parts.
    /// </summary>
    public class Email
    {
        private MimeMessage m_objMessage = new MimeMessage();
        private int m_iSize;
        private List<MimePart> m_lstAttachments = new List<MimePart>();
        private List<MimePart> m_lstRelated = new List<MimePart>();
        private List<MessagePart> m_lstMessages = new List<MessagePart>();
        private List<string> m_lstTo = new List<string>();
        private List<string> m_lstCc = new List<string>();
        private List<string> m_lstBcc = new List<string>();

        public Email()
        {
        }

        private Email(MimeMessage p_objMessage)
        {
            using (MemoryStream objStream = new MemoryStream())
            {
                p_objMessage.WriteTo(objStream);
                load(p_objMessage, (int)objStream.Length);
            }
        }

        #region Loading

        public bool SetFromMimeText(string p_strMimeText)
        {
            try
            {
                load(MimeMessage.Load(new MemoryStream(Encoding.UTF8.GetBytes(p_strMimeText))), p_strMimeText.Length);
                return true;
            }
            catch (FormatException)
            {
                return false;
            }
        }

        public bool LoadEml(string p_strEmlFilePath)
        {
            return File.Exists(p_strEmlFilePath) && SetFromMimeText(File.ReadAllText(p_strEmlFilePath));
        }

        private void load(MimeMessage p_objMessage, int p_iSize)
        {
            m_objMessage = p_objMessage;
            // Size comes from the caller: SetFromMimeText passes the character count of the MIME
            // text, and the constructor for attached messages passes the byte length of the
            // written message. For non-ASCII text the two differ, while Chilkat's Size is the
            // email's size in bytes.
            m_iSize = p_iSize;
            m_lstAttachments.Clear();
            m_lstRelated.Clear();
            m_lstMessages.Clear();
            collect(p_objMessage.Body);
            m_lstTo = addresses(HeaderId.To);
            m_lstCc = addresses(HeaderId.Cc);
            m_lstBcc = addresses(HeaderId.Bcc);
        }

        private void collect(MimeEntity p_objEntity)
        {
            if (p_objEntity is Multipart)
            {
                MultipartRelated objRelated = p_objEntity as MultipartRelated;
                foreach (MimeEntity objChild in (Multipart)p_objEntity)
                {
                    if (objRelated != null && objChild != objRelated.Root && objChild is MimePart)
                        m_lstRelated.Add((MimePart)objChild);
                    else
                        collect(objChild);
                }
            }
            else if (p_objEntity is MessagePart)
                m_lstMessages.Add((MessagePart)p_objEntity);
            else if (p_objEntity is MimePart && p_objEntity.IsAttachment)
                m_lstAttachments.Add((MimePart)p_objEntity);
        }

        #endregion

        #region Headers and bodies

        public string Subject { get { return m_objMessage.Subject; } }
        public int Size { get { return m_iSize; } }
        public DateTime LocalDate { get { return m_objMessage.Date.LocalDateTime; } }

        public string From { get { return format(fromMailbox); } }
        public string FromName { get { return fromMailbox == null ? null : fromMailbox.Name; } }
        public string FromAddress { get { return fromMailbox == null ? null : fromMailbox.Address; } }
        private MailboxAddress fromMailbox { get { return m_objMessage.From.Mailboxes.FirstOrDefault(); } }
        public string ReplyTo { get { return string.Join(", ", m_objMessage.ReplyTo.Mailboxes.Select(format)); } }

        public int NumTo { get { return m_lstTo.Count; } }
        public int NumCC { get { return m_lstCc.Count; } }
        public int NumBcc { get { return m_lstBcc.Count; } }
        public string GetTo(int p_iIndex) { return m_lstTo[p_iIndex]; }
        public string GetCC(int p_iIndex) { return m_lstCc[p_iIndex]; }
        public string GetBcc(int p_iIndex) { return m_lstBcc[p_iIndex]; }

        public bool HasHtmlBody() { return m_objMessage.HtmlBody != null; }
        public string GetHtmlBody() { return m_objMessage.HtmlBody; }
        public bool HasPlainTextBody() { return m_objMessage.TextBody != null; }
        public string GetPlainTextBody() { return m_objMessage.TextBody; }

        /// <summary>
        ///  "Name &lt;address&gt;", or the address alone when it has no name.
        /// </summary>
        private static string format(MailboxAddress p_objAddress)
        {
            if (p_objAddress == null)
                return null;
            return string.IsNullOrEmpty(p_objAddress.Name) ? p_objAddress.Address : p_objAddress.Name + " <" + p_objAddress.Address + ">";
        }

        /// <summary>
        ///  Every address of the headers p_objHeaderId, in order, split at the commas outside double quotes:
        ///  formatted where MimeKit makes a mailbox of it, else as it was written, trimmed.
        /// </summary>
        private List<string> addresses(HeaderId p_objHeaderId)
        {
            List<string> lstAddresses = new List<string>();
            foreach (Header objHeader in m_objMessage.Headers.Where(objItem => objItem.Id == p_objHeaderId))
            {
                string strText = Encoding.UTF8.GetString(objHeader.RawValue);
                bool bQuoted = false;
                int iStart = 0;
                for (int iIndex = 0; iIndex <= strText.Length; iIndex++)
                {
                    if (iIndex < strText.Length && strText[iIndex] == '"')
                        bQuoted = !bQuoted;
                    else if (iIndex == strText.Length || (strText[iIndex] == ',' && !bQuoted))
                    {
                        string strAddress = strText.Substring(iStart, iIndex - iStart).Trim();
                        iStart = iIndex + 1;
                        MailboxAddress objMailbox;
                        if (MailboxAddress.TryParse(strAddress, out objMailbox))
                            lstAddresses.Add(format(objMailbox));
                        else if (strAddress.Length > 0)
                            lstAddresses.Add(strAddress);
                    }
                }
            }
            return lstAddresses;
        }

        #endregion

        #region Attachments, related items and attached messages

        public int NumAttachments { get { return m_lstAttachments.Count; } }
        public string GetAttachmentFilename(int p_iIndex) { return m_lstAttachments[p_iIndex].FileName; }
        public byte[] GetAttachmentData(int p_iIndex) { return decode(m_lstAttachments[p_iIndex]); }
        public string GetAttachmentContentID(int p_iIndex) { return m_lstAttachments[p_iIndex].ContentId; }

        public int NumRelatedItems { get { return m_lstRelated.Count; } }
        public string GetRelatedFilename(int p_iIndex) { return m_lstRelated[p_iIndex].FileName; }
        public byte[] GetRelatedData(int p_iIndex) { return decode(m_lstRelated[p_iIndex]); }
        public string GetRelatedContentID(int p_iIndex) { return m_lstRelated[p_iIndex].ContentId; }

        public int NumAttachedMessages { get { return m_lstMessages.Count; } }
        public Email GetAttachedMessage(int p_iIndex) { return new Email(m_lstMessages[p_iIndex].Message); }

        public string GetAttachedMessageFilename(int p_iIndex)
        {
            MessagePart objPart = m_lstMessages[p_iIndex];
            return objPart.ContentDisposition != null && objPart.ContentDisposition.FileName != null ? objPart.ContentDisposition.FileName : objPart.ContentType.Name;
        }

        private static byte[] decode(MimePart p_objPart)
        {
            using (MemoryStream objStream = new MemoryStream())
            {
                if (p_objPart.Content != null)
                    p_objPart.Content.DecodeTo(objStream);
                return objStream.ToArray();
            }
        }

        #endregion
    }
    #endregion
}
