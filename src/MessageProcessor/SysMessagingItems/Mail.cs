/*
 * Holds the serializable data that readers hand to the host. A Mail carries its ids, headers,
 * three bodies and an untyped list of attachments; an Attachment carries its bytes and possibly a
 * nested Mail. Mailbox and Folder wrap their ids. MailManipulator hashes and exports these fields,
 * and MsgScan prints them.
 */
using System;
using System.Collections;

namespace TORTEZA.SysMessagingItems
{
    #region enum IPMClassType
    public enum IPMClassType
    {
        ipmMail
    }
    #endregion

    #region class Mail
    /// <summary>
    ///  A mail as a reader raises it to the host.
    /// </summary>
    [Serializable]
    public class Mail
    {
        public MailID m_objMailID;
        public string m_strFolderPath;
        public string m_strEMLFilePath;
        public IPMClassType m_objIPMClassType;

        public string Subject;
        public string ConversationTopic;
        public string IPMClass;
        public string Body;
        public string HTMLBody;
        public string RTFBody;
        public int BodyFormat;
        public string To;
        public string CC;
        public string BCC;
        public string ReplyTo;
        public string SenderEmailAddress;
        public string SenderName;
        public string SenderEmailType;
        /// <summary>
        /// Left at its default, Year is 1 and MailManipulator writes no Date header.
        /// </summary>
        public DateTime SentOn;
        public DateTime ReceivedDateTime;
        public DateTime CreationTime;
        public int Size;
        public int AttachmentCount;
        /// <summary>
        /// The list is untyped, but Program and MailManipulator cast each element to Attachment in
        /// foreach, so any other element type throws there.
        /// </summary>
        public ArrayList Attachments;
        public string InternetMessageID;
        public string TransportMessageHeader;
        public string MD5;

        /// <summary>
        ///  The mail's id under its second name: the same stored value as m_objMailID.
        /// </summary>
        public MailID m_objMail_ID
        {
            get { return m_objMailID; }
            set { m_objMailID = value; }
        }
    }
    #endregion

    #region class Attachment
    /// <summary>
    ///  An attachment of a mail; an attached mail is held in EmbeddedMessage.
    /// </summary>
    [Serializable]
    public class Attachment
    {
        public string FileName;
        public string FileNameLong;
        public string DisplayName;
        public string Extension;
        public string ContentID;
        public string Attachment_Path;
        /// <summary>
        /// Null bytes leave the attachment out of the hash and, unless it is an embedded mail, out
        /// of the EML export.
        /// </summary>
        public byte[] AsArray;
        public int FileSize;
        /// <summary>
        /// With an HTML body, hidden attachments are exported as related resources under ContentID.
        /// </summary>
        public bool Hidden;
        public bool IsEmbeded;
        public Mail EmbeddedMessage;
        public AttachmentID Attachment_ID;
    }
    #endregion

    #region class Mailbox
    [Serializable]
    public class Mailbox
    {
        public MailboxID m_objMailboxID;
    }
    #endregion

    #region class Folder
    [Serializable]
    public class Folder
    {
        public FolderID m_objFolderID;
    }
    #endregion
}
