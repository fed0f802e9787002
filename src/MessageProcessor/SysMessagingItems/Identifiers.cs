using System;

namespace TORTEZA.SysMessagingItems
{
    #region class MailboxID
    [Serializable]
    public class MailboxID
    {
        public string m_strReaderID;
        public string m_strMailboxID;

        public MailboxID(string p_strReaderID, string p_strMailboxID)
        {
            m_strReaderID = p_strReaderID;
            m_strMailboxID = p_strMailboxID;
        }
    }
    #endregion

    #region class FolderID
    [Serializable]
    public class FolderID
    {
        public string m_strFolderID;
    }
    #endregion

    #region class MessageId
    /// <summary>
    ///  The id of a folder of message files on disk: the folder to read is m_strFolderPath.
    /// </summary>
    [Serializable]
    public class MessageId : FolderID
    {
        public string m_strFolderPath;
    }
    #endregion

    #region class MailID
    [Serializable]
    public class MailID
    {
        public FolderID m_objFolderID;
        public string m_strMailID;
        public string m_strGenericID;

        public MailID()
        {
        }

        /// <summary>
        ///  The id of a mail of a reader's mailbox and folder: the folder is looked up by its id,
        ///  the mail by m_strMailID, which m_strGenericID repeats.
        /// </summary>
        public MailID(string p_strReaderID, string p_strMailboxID, string p_strFolderID, string p_strMailID)
        {
            m_objFolderID = new FolderID();
            m_objFolderID.m_strFolderID = p_strFolderID;
            m_strMailID = p_strMailID;
            m_strGenericID = p_strMailID;
        }
    }
    #endregion

    #region class AttachmentID
    [Serializable]
    public class AttachmentID
    {
        public string m_strAttachmentID;
        public IPMClassType m_objItemType;
        public MailID m_objItemID;

        public AttachmentID()
        {
        }

        /// <summary>
        ///  The id of the attachment at index p_strAttachmentID of a mail.
        /// </summary>
        public AttachmentID(string p_strReaderID, string p_strMailboxID, string p_strFolderID, string p_strMailID, string p_strAttachmentID)
        {
            m_objItemID = new MailID(p_strReaderID, p_strMailboxID, p_strFolderID, p_strMailID);
            m_strAttachmentID = p_strAttachmentID;
        }
    }
    #endregion
}
