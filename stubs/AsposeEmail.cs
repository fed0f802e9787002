// STAND-IN for Aspose.Email, whose registry package needs a paid licence key. It holds only the
// members MSGReader calls, written from those calls, and hands the reading of Outlook .msg files
// on to the NuGet package MsgReader. It is not Aspose's code. Its licence check refuses every licence.
using System;
using System.Collections.Generic;
using System.IO;

using MsgReader.Outlook;

namespace Aspose.Email
{
    #region class License
    public class License
    {
        /// <summary>
        ///  No licence key exists for this stand-in: every licence is refused.
        /// </summary>
        public void SetLicense(string p_strLicenseFilePath)
        {
            // Aspose.Email's SetLicense applies a valid licence file, and the library then runs
            // without its evaluation limits. This stub throws for every path, valid or not, so any
            // caller that sets a licence always gets this exception.
            throw new InvalidOperationException("The Aspose.Email stand-in accepts no licence: " + p_strLicenseFilePath);
        }
    }
    #endregion
}

namespace Aspose.Email.Outlook
{
    #region Enums and tags

    /// <summary>
    ///  A message's body format, on the scale of PR_NATIVE_BODY_INFO.
    /// </summary>
    public enum BodyContentType
    {
        PlainText = 1,
        Rtf = 2,
        Html = 3
    }

    public enum MapiRecipientType
    {
        MAPI_TO = 1,
        MAPI_CC = 2,
        MAPI_BCC = 3
    }

    public static class MapiPropertyTag
    {
        public const long PR_ATTACH_CONTENT_ID = 0x3712001EL;
        public const long PR_ATTACH_CONTENT_ID_W = 0x3712001FL;
        public const long PR_ATTACH_METHOD = 0x37050003L;
    }

    #endregion

    #region class MapiPropertyCollection
    /// <summary>
    ///  The MAPI properties of a message or attachment, asked for by tag (id and type).
    /// </summary>
    public class MapiPropertyCollection
    {
        private readonly Storage m_objStorage;

        internal MapiPropertyCollection(Storage p_objStorage)
        {
            m_objStorage = p_objStorage;
        }

        public bool Contains(long p_lTag)
        {
            return Get(p_lTag) != null;
        }

        internal object Get(long p_lTag)
        {
            return m_objStorage.GetMapiProperty(((p_lTag >> 16) & 0xFFFF).ToString("X4"));
        }
    }
    #endregion

    #region class MapiMessage
    /// <summary>
    ///  An Outlook message read from a .msg file.
    /// </summary>
    public class MapiMessage
    {
        private readonly Storage.Message m_objMessage;
        private readonly MapiPropertyCollection m_objProperties;
        private MapiAttachmentCollection m_objAttachments;

        private MapiMessage(Storage.Message p_objMessage)
        {
            m_objMessage = p_objMessage;
            m_objProperties = new MapiPropertyCollection(p_objMessage);
        }

        /// <summary>
        ///  Reads an Outlook .msg file; throws for any other file.
        /// </summary>
        public static MapiMessage FromFile(string p_strFilePath)
        {
            return new MapiMessage(new Storage.Message(new MemoryStream(File.ReadAllBytes(p_strFilePath)), FileAccess.Read, false));
        }

        public string Subject { get { return m_objMessage.Subject; } }
        public string ConversationTopic { get { return m_objMessage.ConversationTopic; } }
        public string MessageClass { get { return m_objProperties.Get(0x001A001F) as string; } }
        public DateTime ClientSubmitTime { get { return toDateTime(m_objMessage.SentOn); } }
        public DateTime DeliveryTime { get { return toDateTime(m_objMessage.ReceivedOn); } }
        public string Body { get { return m_objMessage.BodyText; } }
        public string BodyHtml { get { return m_objMessage.BodyHtml; } }
        public string BodyRtf { get { return m_objMessage.BodyRtf; } }
        public string SenderEmailAddress { get { return m_objMessage.Sender == null ? null : m_objMessage.Sender.Email; } }
        public string SenderName { get { return m_objMessage.Sender == null ? null : m_objMessage.Sender.DisplayName; } }
        public string SenderAddressType { get { return m_objProperties.Get(0x0C1E001F) as string; } }
        public string InternetMessageId { get { return m_objMessage.Id; } }

        /// <summary>
        ///  The transport headers as they were received.
        /// </summary>
        public string Headers { get { return m_objMessage.TransportMessageHeaders ?? string.Empty; } }

        public DateTime? GetPropertyDateTime(long p_lTag)
        {
            object objValue = m_objProperties.Get(p_lTag);
            return objValue is DateTimeOffset ? ((DateTimeOffset)objValue).UtcDateTime : (DateTime?)null;
        }

        /// <summary>
        ///  The file's native body format where it names one, else Html or Rtf by the bodies it holds.
        /// </summary>
        public BodyContentType BodyType
        {
            get
            {
                object objNative = m_objProperties.Get(0x10160003);
                int iNative = objNative == null ? 0 : Convert.ToInt32(objNative);
                if (Enum.IsDefined(typeof(BodyContentType), iNative))
                    return (BodyContentType)iNative;
                if (m_objProperties.Contains(0x10130102))
                    return BodyContentType.Html;
                if (m_objProperties.Contains(0x10090102))
                    return BodyContentType.Rtf;
                return BodyContentType.PlainText;
            }
        }

        public MapiRecipientCollection Recipients
        {
            get
            {
                MapiRecipientCollection objRecipients = new MapiRecipientCollection();
                foreach (Storage.Recipient objRecipient in m_objMessage.Recipients)
                {
                    MapiRecipient objMapiRecipient = new MapiRecipient();
                    // MsgReader numbers To, Cc and Bcc as MAPI does.
                    objMapiRecipient.RecipientType = (MapiRecipientType)objRecipient.Type.GetValueOrDefault();
                    objMapiRecipient.EmailAddress = objRecipient.Email;
                    objMapiRecipient.DisplayName = objRecipient.DisplayName;
                    objRecipients.Add(objMapiRecipient);
                }
                return objRecipients;
            }
        }

        public MapiAttachmentCollection Attachments
        {
            get
            {
                if (m_objAttachments == null)
                {
                    m_objAttachments = new MapiAttachmentCollection();
                    foreach (object objAttachment in m_objMessage.Attachments)
                        m_objAttachments.Add(new MapiAttachment((Storage)objAttachment));
                }
                return m_objAttachments;
            }
        }

        private static DateTime toDateTime(DateTimeOffset? p_objTime)
        {
            return p_objTime.HasValue ? p_objTime.Value.UtcDateTime : DateTime.MinValue;
        }
    }
    #endregion

    #region Recipients

    public class MapiRecipient
    {
        public MapiRecipientType RecipientType { get; internal set; }
        public string EmailAddress { get; internal set; }
        public string DisplayName { get; internal set; }
    }

    public class MapiRecipientCollection : List<MapiRecipient>
    {
    }

    #endregion

    #region Attachments

    /// <summary>
    ///  A file attachment, or an attached Outlook item, which saves as a standalone .msg file.
    /// </summary>
    public class MapiAttachment
    {
        private readonly Storage m_objStorage;

        internal MapiAttachment(Storage p_objStorage)
        {
            m_objStorage = p_objStorage;
            Properties = new MapiPropertyCollection(p_objStorage);
        }

        public MapiPropertyCollection Properties { get; private set; }
        public string FileName { get { return GetPropertyString(0x3704001F); } }
        public string Extension { get { return GetPropertyString(0x3703001F); } }

        public string DisplayName
        {
            get
            {
                Storage.Message objMessage = m_objStorage as Storage.Message;
                return GetPropertyString(0x3001001F) ?? (objMessage == null ? null : objMessage.Subject);
            }
        }

        public string LongFileName
        {
            get
            {
                Storage.Attachment objAttachment = m_objStorage as Storage.Attachment;
                if (objAttachment != null)
                    return objAttachment.FileName;
                return string.Concat((DisplayName ?? "message").Split(Path.GetInvalidFileNameChars())) + ".msg";
            }
        }

        public byte[] BinaryData
        {
            get
            {
                Storage.Attachment objAttachment = m_objStorage as Storage.Attachment;
                if (objAttachment != null)
                    return objAttachment.Data;
                using (MemoryStream objStream = new MemoryStream())
                {
                    ((Storage.Message)m_objStorage).Save(objStream);
                    return objStream.ToArray();
                }
            }
        }

        public void Save(string p_strFilePath)
        {
            File.WriteAllBytes(p_strFilePath, BinaryData ?? new byte[0]);
        }

        public string GetPropertyString(long p_lTag)
        {
            return Properties.Get(p_lTag) as string;
        }

        public long? GetPropertyLong(long p_lTag)
        {
            object objValue = Properties.Get(p_lTag);
            return objValue == null ? (long?)null : Convert.ToInt64(objValue);
        }
    }

    public class MapiAttachmentCollection : List<MapiAttachment>
    {
    }

    #endregion
}
