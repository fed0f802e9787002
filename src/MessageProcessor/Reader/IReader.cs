/*
 * Sets the contract between a host and a reader plug-in. The Get methods hand their findings back
 * through six events: four for kinds of result, one for progress and one for folder completion. A
 * host therefore subscribes before calling them, as MsgScan's Program does with the mailbox,
 * folder, mail and completion events.
 */
using System;

using TORTEZA.SysMessagingItems;
using TORTEZA.MailExaminerCommon;

namespace TORTEZA.Reader
{
    #region Delegates

    public delegate void MailboxFound(Mailbox p_objMailbox);

    public delegate void FolderFound(Folder p_objFolder);

    public delegate void MailFound(Mail p_objMail);

    public delegate void AttachmentFound(Attachment p_objAttachment);

    public delegate void UpdatePercentage(int p_iPercent);

    public delegate void FolderItemsCompletion(ClsFolderCompletion p_objClsFldrComp);

    #endregion

    #region class ClsFolderCompletion
    /// <summary>
    ///  Raised when a reader has read every item of a folder.
    /// </summary>
    public class ClsFolderCompletion
    {
        public FolderID m_objFolderID;
        /// <summary>
        /// MsgScan prints this count as the number of mails read.
        /// </summary>
        public uint m_uiFolderItemsCnt;
    }
    #endregion

    #region interface IReader
    /// <summary>
    ///  What the host asks of every reader plug-in.
    /// </summary>
    public interface IReader
    {
        event MailboxFound eGetMailbox;
        event FolderFound eGetFolder;
        event MailFound eGetMail;
        event AttachmentFound eGetAttachment;
        event UpdatePercentage eGetPercentage;
        event FolderItemsCompletion eFolderItemsCompletion;

        void Reset();
        Boolean Scan(ScanParams p_objScanParams);
        Guid GetReaderGuid();
        void SetProcessFlag(Boolean p_bStopProcess);
        bool StopProcess();
        Mail GetMail(MailID p_objMailId);
        Attachment GetAttachment(AttachmentID p_objAttachmentId);
        uint GetMailList(MailID[] p_objMailIds);
        uint GetFolderItems(FolderID p_objFolderId);
        uint GetAttachmentsFromAttachmentIds(AttachmentID[] p_objAttachmentIds);
        /// <summary>
        /// MsgScan takes the mailbox from eGetMailbox right after this returns, and the folder from
        /// eGetFolder after GetAllFolders, so it needs those events raised before the calls return.
        /// </summary>
        uint GetAllMailBoxes();
        uint GetAllFolders(MailboxID p_objMailBoxId);
        string GetReaderSubType();
        bool DeSerialize(string p_strDeSerialiseFilePath);
        bool Serialize(string p_strSerialiseFilePath);
    }
    #endregion
}
