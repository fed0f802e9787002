/*
 * Reads Outlook .msg files from one folder on disk and turns each into the shared Mail model,
 * reporting mailbox, folder, mail and completion through events. A constructor wraps the source
 * folder as one synthetic mailbox and one folder. GetAllMailBoxes and GetAllFolders hand these
 * out, and GetFolderItems walks the folder's .msg files while recording folder id to path in
 * m_ScannedFolders, so GetMail and GetAttachment can later re-parse a single file. getMailObj
 * parses with Aspose.Email, falls back to Chilkat MIME parsing when that throws, then writes an
 * .eml copy under the static MessageClass.TempMailPath. A second Chilkat path reads .eml files and
 * keeps attachment ids in m_attachmentDTObj.
 */
using System;
using System.Collections.Generic;
using System.Text;

using TORTEZA.Reader;
using TORTEZA.Reader.Reader2;
using TORTEZA.SysMessagingItems;
using TORTEZA.MailExaminerCommon;
using TORTEZA.MessagingHelper;

using Aspose.Email.Outlook;

using System.Reflection;

using System.Threading;
using TORTEZA.SysReader2Helper;
using System.Collections;
using System.IO;

using Logger; 
using System.Data;

namespace TORTEZA.MsgEngine
{
    #region class MSGReader
    /// <summary>
    /// Serves both reader interfaces over one folder of .msg files. Instance fields such as the
    /// stop flags, m_ScannedFolders and the attachment table are read and written both on the
    /// caller's thread and on thread-pool work items queued by GetFolderItems(FolderID), so several
    /// scans on one instance share this state.
    /// </summary>
    internal class MSGReader : IReader2, TORTEZA.Reader.IReader
    {
        #region Declerations

        /// <summary>
        /// Cooperative cancel flag. GetFolderItem tests it before each file and breaks out of the
        /// loop, and DeSerialize returns false while it is set. StopProcess sets it, Reset clears
        /// it, and SetProcessFlag writes any value directly.
        /// </summary>
        Boolean m_bStopProcess;
        /// <summary>
        /// Filled only by DeSerialize from the first object in the stream. It is set to null before
        /// each read, so a read that throws part way leaves it null rather than holding the
        /// previous table.
        /// </summary>
        Hashtable m_objAllMails = null;
        private string strSrcFilePath = string.Empty;
        private string strDestFolderPath = string.Empty;
        Queue m_objQMailObjToWrite = null;
        /// <summary>
        /// The single mailbox this reader exposes. init builds it from m_mailBoxId, so each
        /// constructor has to assign m_mailBoxId before calling init, or the mailbox carries a null
        /// id.
        /// </summary>
        TORTEZA.SysMessagingItems.Mailbox m_objMailbox = null;
        /// <summary>
        /// The single folder this reader exposes. Its id is a MessageId carrying a fresh GUID and
        /// the source folder path. GetAllFolders raises it, and callers pass that id back to
        /// GetFolderItems, which only scans when the id is a MessageId.
        /// </summary>
        Folder m_objFolder = null;
        int m_iPercentage;
        uint m_uiSuccessMailCnt = 0;
        uint m_uiSuccessAttachmentCnt = 0;


        /// <summary>
        ///   Optimization
        /// </summary>
        ManualResetEvent m_objQOptimizationEvent = null;

        /// <summary>
        /// Delegate types for the reader's own event set (MailboxFound through
        /// eFolderItemCompletion). Among these, the .eml scan in ScanFolderItems raises MailFound
        /// and eFolderItemCompletion. The .msg path raises the TORTEZA.Reader events declared next.
        /// </summary>
        public delegate void OnMailboxFound(TORTEZA.SysMessagingItems.Mailbox p_objMailbox);

        public delegate void OnFolderFound(Folder p_objFolder);

        public delegate void OnMailFound(TORTEZA.SysMessagingItems.Mail p_objMail);

        public delegate void OnAttachmentFound(TORTEZA.SysMessagingItems.Attachment p_objAttachment);

        public delegate void PercentageUpdate(int p_iPercent);

        public delegate void OnFolderItemCompletion(ClsFolderCompletion p_objClsFldrComp);


        /// <summary>
        /// Interface events. GetAllMailBoxes raises eGetMailbox, GetAllFolders raises eGetFolder,
        /// getMailObj and GetMailList raise eGetMail, and GetFolderItem raises
        /// eFolderItemsCompletion. Every raise is guarded by a null check, so an event with no
        /// subscriber is skipped silently. Counts that depend on it, such as GetAllMailBoxes and
        /// GetMailList, then report zero.
        /// </summary>
        public event TORTEZA.Reader.MailboxFound eGetMailbox;

        public event TORTEZA.Reader.FolderFound eGetFolder;

        public event TORTEZA.Reader.MailFound eGetMail;

        public event TORTEZA.Reader.AttachmentFound eGetAttachment;

        public event TORTEZA.Reader.UpdatePercentage eGetPercentage;

        public event TORTEZA.Reader.FolderItemsCompletion eFolderItemsCompletion;

        /// <summary>
        ///   Events Declerations
        /// </summary>
        public event OnMailboxFound MailboxFound;
        public event OnFolderFound FolderFound;
        public event OnMailFound MailFound;
        public event OnAttachmentFound AttachmentFound;
        public event PercentageUpdate eUpdatePercentage;
        public event OnFolderItemCompletion eFolderItemCompletion;

        TORTEZA.MailExaminerCommon.Mode m_Mode = TORTEZA.MailExaminerCommon.Mode.eComplitNMode;
        AttachFilterOptions m_oAttachFilter = null;

        /// <summary>
        /// Running total of .eml files that ScanFolderItems turned into mails, summed over every
        /// folder scanned by this instance. It is only ever incremented.
        /// </summary>
        int m_iEmlFound = 0;
        #endregion

        #region Declarations for converting .msg to .eml

        /// <summary>
        /// Destination folder for the .eml names built by both SetMailProperty overloads. Only the
        /// three-argument constructor assigns it. With the other constructors it stays empty, so
        /// those names start with a bare backslash, for example "\" followed by a GUID and ".eml".
        /// </summary>
        string m_DestFolderPath = string.Empty;
        /// <summary>
        /// Attachment id table read by column position: 0 mail id, 1 attachment id, 2 source path,
        /// 3 AttachmentType name, 4 Index1 and 5 Index2 (-1 for top-level items). The Select
        /// filters use the names MailId, AttachmentType, Index1 and Index2. The table must exist
        /// with these columns before any .eml method runs, since every NewRow and Select
        /// dereferences it.
        /// </summary>
        System.Data.DataTable m_attachmentDTObj = null;
        /// <summary>
        /// The member names are stored as text in column 3 and matched through ToString in the
        /// Select filters, so renaming a member stops rows already written from being found. NORMAL
        /// marks attachments, INLINE marks related items, EMBEBED marks attached messages, and
        /// EMBEBED_NORMAL and EMBEBED_INLINE mark the attachments and related items inside an
        /// attached message.
        /// </summary>
        private enum AttachmentType
        {
            NORMAL = 0,
            INLINE,
            EMBEBED,
            EMBEBED_NORMAL,
            EMBEBED_INLINE
        }
        /// <summary>
        /// When true, the FolderID overload of SetMailProperty copies each source .eml to its
        /// destination name. It starts false, so the copy is skipped unless something sets it.
        /// </summary>
        Boolean m_bCreateMsg = false;
        Logger.ExceptionLogger m_objMSGAnalyserReaderLogger = null;
        /// <summary>
        /// Source folder of the .msg files. init stores it as the folder path of m_objFolder, and
        /// that path is what GetFolderItems later scans.
        /// </summary>
        String m_strMSGFolderPathForMSG = string.Empty;
        /// <summary>
        ///  ReaderId
        /// </summary>
        private string m_ReaderID = string.Empty;
        /// <summary>
        ///  Base mailbox Id
        /// </summary>
        MailboxID m_mailBoxId;

        /// <summary>
        /// GetFolderItem clears this flag and carries on scanning. The synchronous GetFolderItems
        /// clears it and returns 0 without scanning, so a set flag cancels exactly one synchronous
        /// call.
        /// </summary>
        protected Boolean m_StopFlag;

        private System.Guid m_readerId;

        /// <summary>
        /// Parallel to m_dTblFolders. GetFolderObject takes the row index of a matching "Folder ID"
        /// and reads the same index here, so both must be appended in the same order.
        /// </summary>
        protected System.Collections.ArrayList m_FolderObj;

        /// <summary>
        /// Maps folder id to folder path. Both GetFolderItems paths add an entry the first time
        /// they see an id; a repeated id keeps its first path. ProcessMail and GetAttachment fail
        /// when the entry is absent, so a single mail can only be fetched after its folder was
        /// scanned on this instance.
        /// </summary>
        private Dictionary<string, string> m_ScannedFolders;

        /// <summary>
        /// ScanFolderItems adds one mail-id-to-.eml-path table per folder id with Dictionary.Add.
        /// Scanning the same folder id twice therefore throws, the outer catch swallows it, and
        /// that second scan raises no completion event.
        /// </summary>
        private Dictionary<string, System.Data.DataTable> m_FolderId_DTMailId_MailPath = new Dictionary<string, System.Data.DataTable>();

        protected System.Data.DataTable m_dTblFolders;

        public event TORTEZA.Reader.Reader2.CalendarFound eventCalendarFound;
        public event TORTEZA.Reader.Reader2.ContactFound eventContactFound;
        public event TORTEZA.Reader.Reader2.TaskFound eventTaskFound;
        public event TORTEZA.Reader.Reader2.NoteFound eventNoteFound;
        public event TORTEZA.Reader.Reader2.JournalFound eventJournalFound;
        public event TORTEZA.Reader.Reader2.DistributionListFound eventDistListFound;

        #endregion

        #region Properties

        public string m_strSrcFilePath
        {
            get { return strSrcFilePath; }
            set { strSrcFilePath = value; }
        }

        public string m_strDestFolderPath
        {
            get { return strDestFolderPath; }
            set { strDestFolderPath = value; }
        }

        /// <summary>
        /// Backed by m_readerId. Each parameterised constructor assigns a new GUID here, and
        /// DeSerialize overwrites it with the stored GUID.
        /// </summary>
        public System.Guid m_ReaderGuid
        {
            get { return m_readerId; }
            set { m_readerId = value; }
        }

        public MailboxID M_MailBoxId
        {
            get { return m_mailBoxId; }
            set { m_mailBoxId = value; }
        }

        #endregion


        #region Constructor

        /// <summary>
        /// Creates only the logger. init is not called, so m_ScannedFolders, m_objMailbox,
        /// m_objFolder and the folder table stay null. GetAllMailBoxes then returns 0, and a folder
        /// scan fails inside its try and is only logged.
        /// </summary>
        public MSGReader()
        {
            this.m_objAllMails = null;
            this.m_objQMailObjToWrite = null;
            m_objMSGAnalyserReaderLogger = new Logger.ExceptionLogger("MailAnalyser");
        }
        /// <summary>
        /// Builds a reader whose source folder comes from the deserialise file path field of the
        /// parameters. The id assignments must come before init, because init copies m_mailBoxId
        /// into the mailbox object.
        /// </summary>
        public MSGReader(DeSerialiseParams p_objDeSerialiseParams, string p_strkey)
        {
            this.m_objAllMails = null;
            this.m_objQMailObjToWrite = null;
            m_objMSGAnalyserReaderLogger = new Logger.ExceptionLogger("MailAnalyser");
            m_strMSGFolderPathForMSG = p_objDeSerialiseParams.m_strDeserialiseFilePath;
            m_ReaderGuid = System.Guid.NewGuid();
            m_ReaderID = m_ReaderGuid.ToString();
            this.m_mailBoxId = new MailboxID(m_ReaderID, m_ReaderID.Substring(0, 1));            
            // TempMailPath is a static member of MessageClass, shared by every reader in the
            // process. The last reader constructed decides where all readers write .eml copies and
            // saved attachments.
            MessageClass.TempMailPath = p_objDeSerialiseParams.m_strDestinationPath;
            init();
        }
        /// <summary>
        /// Same set-up as the deserialise constructor, but it also stores the destination folder
        /// used by the .eml conversion methods. It uses the full GUID text for both mailbox id
        /// arguments.
        /// </summary>
        public MSGReader(string p_strFolderPathForMSG, String p_strDestFolderPath, string p_strParentReaderGuid)
        {
            this.m_objAllMails = null;
            this.m_objQMailObjToWrite = null;
            m_objMSGAnalyserReaderLogger = new Logger.ExceptionLogger("MailAnalyser");
            m_strMSGFolderPathForMSG = p_strFolderPathForMSG;
            m_DestFolderPath = p_strDestFolderPath;
            m_ReaderGuid = System.Guid.NewGuid();
            m_ReaderID = m_ReaderGuid.ToString();
            m_mailBoxId = new MailboxID(m_ReaderID, m_ReaderID);
            MessageClass.TempMailPath = p_strDestFolderPath;            
            init();
        }

        /// <summary>
        /// Creates empty folder bookkeeping and the single mailbox and folder pair. The folder gets
        /// a new GUID each time, so two readers over the same path expose different folder ids.
        /// </summary>
        private void init()
        {
            m_dTblFolders = new System.Data.DataTable();
            if (!m_dTblFolders.Columns.Contains("Folder ID"))
                m_dTblFolders.Columns.Add("Folder ID", typeof(string));
            m_FolderObj = new System.Collections.ArrayList();
            m_ScannedFolders = new Dictionary<string, string>();
            m_objMailbox = new TORTEZA.SysMessagingItems.Mailbox { m_objMailboxID = m_mailBoxId };
            m_objFolder = new Folder { m_objFolderID = new MessageId { m_strFolderID = System.Guid.NewGuid().ToString(), m_strFolderPath = m_strMSGFolderPathForMSG } };
        }
        #endregion

        #region virtual Reader Functions
        /// <summary>
        /// Clears the stop flag so a reader that was stopped can scan again. It does not touch
        /// m_StopFlag.
        /// </summary>
        public void Reset()
        {
            this.m_bStopProcess = false;
        }

        public Boolean Scan(ScanParams p_objScanParams)
        {
            throw new NotImplementedException("Not implemented Exception.");
        }

        public System.Guid GetReaderGuid()
        {
            return m_ReaderGuid;
        }
        /// <summary>
        /// Writes the stop flag directly. Passing true has the same effect as StopProcess, but
        /// without reporting whether the flag was already set.
        /// </summary>
        public void SetProcessFlag(Boolean p_bStopProcess)
        {
            this.m_bStopProcess = p_bStopProcess;
        }
        /// <summary>
        /// Returns true only on the call that actually sets the flag. A second call while the
        /// reader is already stopped returns false, so a caller can tell whether its own call
        /// initiated the stop.
        /// </summary>
        public bool StopProcess()
        {
            if (this.m_bStopProcess)
            {
                return false;
            }
            else
            {
                this.m_bStopProcess = true;
                return true;
            }
        }
        /// <summary>
        /// Rebuilds one mail by joining the stored folder path with the mail id's file name and
        /// re-parsing that file. No eGetMail event is raised. An unknown folder id throws inside
        /// the try and is swallowed, so the result is null. Each call writes a new .eml copy under
        /// a new GUID name.
        /// </summary>
        private TORTEZA.SysMessagingItems.Mail ProcessMail(MailID p_objMailId, GetParams p_oGetParam)
        {
            TORTEZA.SysMessagingItems.Mail objMail = null;
            try
            {
                string strFolderPath = "";

                if (m_ScannedFolders.TryGetValue(p_objMailId.m_objFolderID.m_strFolderID, out strFolderPath))
                {
                    // The trims keep Path.Combine from doubling or dropping separators. For
                    // example, folder "C:\in\" and mail id "\a.msg" become "C:\in" and "a.msg",
                    // which combine to "C:\in\a.msg". Without TrimStart, a rooted second part
                    // would make Combine return just "\a.msg".
                    objMail = getMailObj(Path.Combine(strFolderPath.TrimEnd('\\'), p_objMailId.m_strMailID.TrimStart('\\')), p_objMailId.m_objFolderID.m_strFolderID, false);
                }
                else
                {
                    throw new Exception("Folder id not found.");
                }
            }
            catch (Exception)
            {
            }
            return objMail;
        }        
        
        
        /// <summary>
        /// Unfiltered lookup. It has the same result as ProcessMail, including null for a folder
        /// that was never scanned.
        /// </summary>
        public TORTEZA.SysMessagingItems.Mail GetMail(MailID p_objMailId)
        {
            return ProcessMail(p_objMailId, null);
        }
        
        

        /// <summary>
        /// Re-parses the owning .msg file and picks one attachment by position. Any failure,
        /// including an unknown folder, a mail that could not be rebuilt or a bad index, is logged,
        /// and the method returns null.
        /// </summary>
        public TORTEZA.SysMessagingItems.Attachment GetAttachment(AttachmentID p_objAttachmentId)
        {
            TORTEZA.SysMessagingItems.Mail objMail = null;
            TORTEZA.SysMessagingItems.Attachment objAttachment = null;
            try
            {
                string strFolderPath = "";

                if (m_ScannedFolders.TryGetValue(p_objAttachmentId.m_objItemID.m_objFolderID.m_strFolderID, out strFolderPath))
                {
                    // The file name here comes from the item id's m_strGenericID, whereas
                    // ProcessMail uses m_strMailID. The attachment id must therefore carry the
                    // file name in that field.
                    objMail = getMailObj(Path.Combine(strFolderPath.TrimEnd('\\'), p_objAttachmentId.m_objItemID.m_strGenericID.TrimStart('\\')), p_objAttachmentId.m_objItemID.m_objFolderID.m_strFolderID, false);
                }
                else
                {
                    throw new Exception("Folder id not found.");
                }

                // The id is parsed as Int16, so only "0" through "32767" (and negatives) parse.
                // "40000" or a non-number throws and returns null. Positions match the order
                // setMailProperty added attachments. A failed attachment is neither added nor
                // counted, so ids and positions stay aligned.
                Int32 iIndex = Int16.Parse(p_objAttachmentId.m_strAttachmentID);

                objAttachment = (TORTEZA.SysMessagingItems.Attachment)objMail.Attachments[iIndex];
            }
            catch (Exception exp)
            {
                this.m_objMSGAnalyserReaderLogger.LogError("MailAnalyser", "GetAttachment", exp.Message);
                this.m_objMSGAnalyserReaderLogger.LogError("MailAnalyser", "GetAttachment", exp.StackTrace);    
            }
            finally
            {
                objMail = null;
            }
            return objAttachment;
        }

        public uint GetMailList(MailID[] p_objMailIds)
        {
            throw new NotImplementedException("Method not implemented");
        }

        private void processFolderParams(GetParams p_oGetParams, FolderID p_objFolderId)
        {
            throw new NotImplementedException("Method not implemented");
        }

        /// <summary>
        ///  Added for threading
        /// </summary>
        /// <param name="p_objFolderId"></param>
        /// <returns></returns>
        public uint GetFolderItems(TORTEZA.SysMessagingItems.FolderID p_objFolderId)
        {            
            // Queues the scan on the thread pool and returns 0 at once. The real item count
            // arrives later through eFolderItemsCompletion, so the return value is not a count.
            // Repeated calls can run several scans of this instance at the same time.
            try
            {
                ThreadPool.QueueUserWorkItem(new WaitCallback(GetFolderItem), p_objFolderId);
            }
            catch (Exception ex)
            {
                this.m_objMSGAnalyserReaderLogger.LogError("MailAnalyser", "GetFolderItems", "Error while starting the tread due to :- " + ex.Message);
                this.m_objMSGAnalyserReaderLogger.LogError("", "", ex.StackTrace);
            }
            return 0;
        }
        /// <summary>
        ///  add the method to access the ThreadPool.
        /// </summary>
        /// <param name="p_objFolderID"></param>
        public void GetFolderItem(Object p_objFolderID)
        {
            // The thread-pool state is the FolderID that GetFolderItems queued.
            FolderID p_objFolderIds = (FolderID)p_objFolderID;
            Folder objFolder = null;
            TORTEZA.SysMessagingItems.Mail objMail = null;

            // Unlike the synchronous overload, clearing this flag does not end the scan here.
            if (m_StopFlag == true)
            {
                m_StopFlag = false;
            }
            // Counts only files for which getMailObj returned a mail object. A file that cannot
            // even be read gives null and is not counted. The synchronous overload instead counts
            // every .msg file it finds.
            uint uiItemCount = 0;
            try
            {
                // Only a MessageId carries a folder path. Any other FolderID type skips the scan,
                // and the completion event reports zero items.
                if (p_objFolderIds is TORTEZA.SysMessagingItems.MessageId)
                {

                    TORTEZA.SysMessagingItems.MessageId objEmailId = (p_objFolderIds as TORTEZA.SysMessagingItems.MessageId);

                    // Records the path so ProcessMail and GetAttachment can find this folder later
                    // by id.
                    if (!m_ScannedFolders.ContainsKey(objEmailId.m_strFolderID))
                    {
                        m_ScannedFolders.Add(objEmailId.m_strFolderID, objEmailId.m_strFolderPath);
                    }

                    string strFolderPath = objEmailId.m_strFolderPath;
                    if (System.IO.Directory.Exists(strFolderPath))
                    {
                        // Lists only the top level of the folder; subfolders are not scanned.
                        string[] strMsgFiles = System.IO.Directory.GetFiles(strFolderPath, "*.msg");                        

                        for (int iCounter = 0; iCounter < strMsgFiles.Length; iCounter++)
                        {
                            try
                            {
                                // The stop check runs before each file. Files already parsed stay
                                // reported, and the finally block still raises completion with the
                                // partial count.
                                if (this.m_bStopProcess == true)
                                {
                                    break;
                                }
                                // Raises eGetMail for each file as it is parsed, so listeners
                                // receive mails before the completion event.
                                objMail = getMailObj(strMsgFiles[iCounter], objEmailId.m_strFolderID);
                                if (null != objMail)
                                    uiItemCount++;
                                
                            }
                            catch (Exception exp)
                            {
                                this.m_objMSGAnalyserReaderLogger.LogError("MailAnalyser", "GetFolderItems=> Foreach", exp.Message);
                                this.m_objMSGAnalyserReaderLogger.LogError("MailAnalyser", "GetFolderItems", exp.StackTrace);
                            }
                        }
                    }
                }
            }
            catch (Exception exp)
            {
                this.m_objMSGAnalyserReaderLogger.LogError("MailAnalyser", "GetFolderItems", exp.Message);
                this.m_objMSGAnalyserReaderLogger.LogError("MailAnalyser", "GetFolderItems", exp.StackTrace);
            }
            finally
            {
                // Raised from finally, so it fires once per call whether the scan finished,
                // stopped early or failed, as long as a subscriber exists.
                if (eFolderItemsCompletion != null)
                {
                    ClsFolderCompletion objFolderCompletion = new ClsFolderCompletion();
                    objFolderCompletion.m_objFolderID = p_objFolderIds;
                    objFolderCompletion.m_uiFolderItemsCnt = uiItemCount;
                    eFolderItemsCompletion(objFolderCompletion);
                }
                if (null != objFolder)
                    objFolder = null;

                if (null != objMail)
                    objMail = null;
            }
        }
        /// <summary>
        ///  Added for Threading to parse mail file.
        /// </summary>
        /// <param name="objParam"></param>
        public void getMailObj(object objParam)
        {
            try
            {
                // Thread-pool entry point. The state must be a string array holding the file path
                // then the folder id. Any other shape throws and is logged. The parsed mail is
                // discarded here and reaches callers only through eGetMail.
                string[] objRecvdParam = (string[])objParam;
                string strMsgFilePath = objRecvdParam[0];
                string folderId = objRecvdParam[1];
                this.getMailObj(strMsgFilePath, folderId);                
            }
            catch (Exception exp)
            {
                this.m_objMSGAnalyserReaderLogger.LogError("MailAnalyser", "getMailObj", exp.Message);
            }                
        }

        /// <summary>
        /// Convenience overload that always raises eGetMail.
        /// </summary>
        public TORTEZA.SysMessagingItems.Mail getMailObj(String p_strMsgFilePath, String p_folderId)
        {
            return getMailObj(p_strMsgFilePath, p_folderId, true);
        }

        /// <summary>
        /// Parses one file into a Mail, adds its size, MD5 and an .eml copy, and optionally raises
        /// eGetMail. It returns null only when neither parser produced a mail object, for example
        /// when the file cannot be read at all.
        /// </summary>
        public TORTEZA.SysMessagingItems.Mail getMailObj(String p_strMsgFilePath, String p_folderId, bool p_RaiseMailFoundEvent)
        {
            TORTEZA.SysMessagingItems.Mail objMail = null;
            MapiMessage objAspMapiMail = null;            

            // The licence is applied again on every call, from a file beside the executing
            // assembly. A failure is only logged and parsing continues.
            Aspose.Email.License license = new Aspose.Email.License();
            try
            {
                license.SetLicense(System.IO.Path.Combine(System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "unis000.dat"));
            }
            catch
            {
                this.m_objMSGAnalyserReaderLogger.LogError("MailAnalyser", "getMailObj", "Unable to find the licence file.");
            }

            try
            {
                try
                {                
                    // A file that is not a MAPI message throws here and goes to the MIME fallback
                    // below.
                    objAspMapiMail = MapiMessage.FromFile(p_strMsgFilePath);                               

                    if (null != objAspMapiMail)
                    {
                        objMail = new TORTEZA.SysMessagingItems.Mail();
                        // Despite its name, this field holds the folder id. setMailProperty reads
                        // it as the folder part of the new MailID.
                        objMail.m_strFolderPath = p_folderId;
                        objMail.m_objMailID = new MailID();
                        // The mail id is the bare file name, for example "a.msg" from
                        // "C:\in\a.msg". ProcessMail later joins it back onto the folder path.
                        objMail.m_objMailID.m_strMailID = System.IO.Path.GetFileName(p_strMsgFilePath);
                        // setMailProperty does not fill this object. It swaps it, through ref, for
                        // a new Mail.
                        setMailProperty(ref objMail, objAspMapiMail);
                    }
                }
                catch (Exception ex)
                {
                    Chilkat.Email objChilkatMailObj = null;
                    try
                    {
                        // The fallback treats the file as UTF-8 MIME text, which covers files
                        // named .msg that hold plain Internet mail.
                        byte[] allBytes = System.IO.File.ReadAllBytes(p_strMsgFilePath);
                        if (allBytes != null)
                        {
                            // Character decoding is UTF-8 regardless of any charset the message
                            // declares.
                            string strTextEmail = System.Text.Encoding.UTF8.GetString(allBytes);
                            objChilkatMailObj = new Chilkat.Email();

                            objMail = new TORTEZA.SysMessagingItems.Mail();
                            objMail.m_strFolderPath = p_folderId;
                            objMail.m_objMailID = new MailID();
                            objMail.m_objMailID.m_strMailID = System.IO.Path.GetFileName(p_strMsgFilePath);
                            // The Mail object already exists at this point. If the text is not
                            // MIME, the method still returns a mail carrying only its id and
                            // folder fields.
                            if (objChilkatMailObj.SetFromMimeText(strTextEmail))
                            {
                                setMailPropertyByChilkatMail(ref objMail, objChilkatMailObj);
                            }
                        }                    
                    }
                    catch
                    {
                        // Logs the original Aspose exception, not the fallback's own failure.
                        this.m_objMSGAnalyserReaderLogger.LogError("MailAnalyser", "getMailObj", ex.Message);
                        this.m_objMSGAnalyserReaderLogger.LogError("MailAnalyser", "getMailObj", ex.StackTrace);
                    }
                    finally
                    {
                        objChilkatMailObj = null;
                    }
                }

                if (null != objMail)
                {
                    FileInfo objInfo = null;
                    try
                    {
                        objInfo = new FileInfo(p_strMsgFilePath);
                        // Size is the on-disk length of the source file, cast from long to int.
                        objMail.Size = (int)objInfo.Length;
                        if (!System.IO.Directory.Exists(TORTEZA.MessagingHelper.MessageClass.TempMailPath))
                            System.IO.Directory.CreateDirectory(TORTEZA.MessagingHelper.MessageClass.TempMailPath);
                        // Each call picks a new GUID file name, so re-parsing the same source
                        // through GetMail or GetAttachment leaves another copy rather than
                        // overwriting the first.
                        objMail.m_strEMLFilePath = Path.Combine(MessageClass.TempMailPath, Guid.NewGuid().ToString() + ".eml");
                        MailManipulator objManuplatorClass = new MailManipulator();
                        // The MD5 value is taken from the filled mail object before the .eml file
                        // is written.
                        objMail.MD5 = objManuplatorClass.GetMD5Value(objMail);
                        // Any failure in size, MD5 or conversion is swallowed by the empty catch
                        // below. The mail is still returned and raised, and its m_strEMLFilePath
                        // may then name a file that was never written.
                        objManuplatorClass.convertEmailItemToEml(ref objMail, objMail.m_strEMLFilePath, MessageClass.TempMailPath);
                    }
                    catch (Exception)
                    {
                    }
                    finally
                    {
                        objInfo = null;
                    }
                }

                // Raised even when objMail is null because both parsers failed, so subscribers
                // receive null.
                if (null != eGetMail && p_RaiseMailFoundEvent == true)
                {
                    eGetMail(objMail);
                }
            }
            catch (Exception exp)
            {
                this.m_objMSGAnalyserReaderLogger.LogError("MailAnalyser", "getMailObj", exp.Message);
                this.m_objMSGAnalyserReaderLogger.LogError("MailAnalyser", "getMailObj", exp.StackTrace);
            }

            return objMail;
        }

        private void setMailProperty(ref TORTEZA.SysMessagingItems.Mail p_MailObj, Aspose.Email.Outlook.MapiMessage p_asposeMailObj)
        {
            // A fresh Mail is built rather than filling the caller's object. Only the folder id
            // and file-name id of p_MailObj carry over, through the new MailID. At the end the
            // caller's reference is replaced.
            TORTEZA.SysMessagingItems.Mail objMail = null;
            try
            {
                if (null == objMail)
                {
                    objMail = new TORTEZA.SysMessagingItems.Mail();
                }
                
                // Arguments: reader id, mailbox id, the folder id stored in m_strFolderPath, then
                // the file name.
                objMail.m_objMailID = new MailID(this.m_ReaderID, this.m_mailBoxId.m_strMailboxID, p_MailObj.m_strFolderPath, p_MailObj.m_objMailID.m_strMailID);
                
                    
                // Each property group has its own try, so a failure reading one group leaves the
                // others filled.
                try
                {
                    objMail.Subject = p_asposeMailObj.Subject;
                    objMail.ConversationTopic = p_asposeMailObj.ConversationTopic;
                }
                catch (Exception ex)
                {
                    this.m_objMSGAnalyserReaderLogger.LogError("MailAnalyser", "getMailObj", ex.Message);
                    this.m_objMSGAnalyserReaderLogger.LogError("MailAnalyser", "getMailObj", ex.StackTrace);
                }
                try
                {
                    // Sticky notes take their sent time from a raw date property. When it is
                    // absent, .Value throws, the catch logs it, and SentOn stays at its default.
                    if (p_asposeMailObj.MessageClass == "IPM.StickyNote")
                    {
                        objMail.SentOn = p_asposeMailObj.GetPropertyDateTime(0x30070040).Value;
                    }
                    else
                    {
                        objMail.SentOn = p_asposeMailObj.ClientSubmitTime.ToLocalTime();
                        //Client sent time could be 0. 
                        //hence assigning received date for sent one.
                        
                        objMail.ReceivedDateTime = p_asposeMailObj.DeliveryTime.ToLocalTime();
                        // Year 1 means the time was not set. Received time falls back to submit
                        // time, then sent time to delivery time. Submit unset and delivery 10:05
                        // gives SentOn 10:05 and Received 10:05. If both are unset, both stay at
                        // year 1.
                        if (objMail.ReceivedDateTime.Year == 1)
                        {
                            objMail.ReceivedDateTime = p_asposeMailObj.ClientSubmitTime.ToLocalTime();
                        }
                        if (objMail.SentOn.Year == 1)
                        {
                            objMail.SentOn = p_asposeMailObj.DeliveryTime.ToLocalTime();
                        }
                    }
                }
                catch (Exception ex)
                {
                    this.m_objMSGAnalyserReaderLogger.LogError("MailAnalyser", "getMailObj", ex.Message);
                    this.m_objMSGAnalyserReaderLogger.LogError("MailAnalyser", "getMailObj", ex.StackTrace);
                }

                try
                {
                    // The raw MAPI message class text, for example "IPM.StickyNote", is kept
                    // as-is.
                    objMail.IPMClass = p_asposeMailObj.MessageClass;
                }
                catch (Exception ex)
                {
                    this.m_objMSGAnalyserReaderLogger.LogError("MailAnalyser", "getMailObj", ex.Message);
                    this.m_objMSGAnalyserReaderLogger.LogError("MailAnalyser", "getMailObj", ex.StackTrace);
                }

                try
                {
                    // BodyFormat stores the numeric value of Aspose's body type. Body is always
                    // copied. HTML or RTF text is copied only for the matching type.
                    objMail.BodyFormat = (int)p_asposeMailObj.BodyType;
                    objMail.Body = p_asposeMailObj.Body;

                    // Only one of HTMLBody and RTFBody is set, because the body type has a single
                    // value.
                    if (p_asposeMailObj.BodyType == BodyContentType.Html)
                    {
                        objMail.HTMLBody = p_asposeMailObj.BodyHtml;
                    }
                    if (p_asposeMailObj.BodyType == BodyContentType.Rtf)
                    {
                        objMail.RTFBody = p_asposeMailObj.BodyRtf;
                    }
                }
                catch (Exception ex)
                {
                    this.m_objMSGAnalyserReaderLogger.LogError("MailAnalyser", "getMailObj", ex.Message);
                    this.m_objMSGAnalyserReaderLogger.LogError("MailAnalyser", "getMailObj", ex.StackTrace);
                }

                try
                {
                    String strRecipientName = null;
                    String strRecipientAddress = null;
                    String strRecipientString = null;
                    MapiRecipientCollection oRecipientCollection = p_asposeMailObj.Recipients;
                    if (null != oRecipientCollection && oRecipientCollection.Count > 0)
                    {
                        foreach (MapiRecipient lkItem in oRecipientCollection)
                        {
                            MapiRecipientType currentMapiRecipientType;
                            // A recipient that throws while being read is skipped without logging,
                            // and the loop moves on.
                            try 
                            {
                                currentMapiRecipientType = lkItem.RecipientType;
                                strRecipientAddress = lkItem.EmailAddress;
                                strRecipientName = lkItem.DisplayName;
                                if (String.IsNullOrEmpty(strRecipientName))
                                    strRecipientString = "";
                                else
                                    strRecipientString = strRecipientName;
                                if (String.IsNullOrEmpty(strRecipientAddress))
                                    strRecipientString = strRecipientString + ",";
                                else
                                    strRecipientString = strRecipientString + "<" + strRecipientAddress + ">,";
                                // Appending to a null field works because C# string concatenation
                                // treats null as empty.
                                switch (currentMapiRecipientType)
                                {
                                    case MapiRecipientType.MAPI_TO:
                                        objMail.To += strRecipientString;
                                        break;
                                    case MapiRecipientType.MAPI_CC:
                                        objMail.CC += strRecipientString;
                                        break;
                                    case MapiRecipientType.MAPI_BCC:
                                        objMail.BCC += strRecipientString;
                                        break;
                                }
                            }
                            catch (Exception)
                            {
                            }
                            finally
                            {
                                strRecipientName = null;
                                strRecipientAddress = null;
                                strRecipientString = null;
                            }
                            
                        }
                        // TrimEnd removes every trailing comma, so a run of empty recipients at
                        // the end vanishes as well. Empty ones in the middle remain as ",,".
                        if (!string.IsNullOrEmpty(objMail.To))
                        {
                            objMail.To = objMail.To.TrimEnd(new char[] { ',' });
                        }
                        if (!string.IsNullOrEmpty(objMail.CC))
                        {
                            objMail.CC = objMail.CC.TrimEnd(new char[] { ',' });
                        }
                        if (!string.IsNullOrEmpty(objMail.BCC))
                        {
                            objMail.BCC = objMail.BCC.TrimEnd(new char[] { ',' });
                        }
                    }
                }
                catch (Exception ex)
                {
                    this.m_objMSGAnalyserReaderLogger.LogError("MailAnalyser", "getMailObj", ex.Message);
                    this.m_objMSGAnalyserReaderLogger.LogError("MailAnalyser", "getMailObj", ex.StackTrace);
                }

                try
                {
                    objMail.SenderEmailAddress = p_asposeMailObj.SenderEmailAddress;
                    objMail.SenderName = p_asposeMailObj.SenderName;
                    objMail.SenderEmailType = p_asposeMailObj.SenderAddressType;
                }
                catch (Exception ex)
                {
                    this.m_objMSGAnalyserReaderLogger.LogError("MailAnalyser", "getMailObj", ex.Message);
                    this.m_objMSGAnalyserReaderLogger.LogError("MailAnalyser", "getMailObj", ex.StackTrace);
                }

                // AttachmentCount is Aspose's count. It can exceed Attachments.Count, because
                // attachments that throw are logged and not added.
                objMail.AttachmentCount = p_asposeMailObj.Attachments.Count;
                if (null != p_asposeMailObj.Attachments)
                {
                    // iAttCount becomes each attachment id and rises only after a successful Add.
                    // Ids therefore equal positions in Attachments, which is what GetAttachment
                    // relies on.
                    int iAttCount = 0;
                    objMail.Attachments = new ArrayList();
                    MapiAttachmentCollection oAttachments = p_asposeMailObj.Attachments;
                    foreach (MapiAttachment lkAttachment in oAttachments)
                    {
                        try
                        {
                            TORTEZA.SysMessagingItems.Attachment oAttach = new TORTEZA.SysMessagingItems.Attachment();

                            // FileName and FileNameLong both come from the long file name. The
                            // short name is only used below as a source for the extension.
                            oAttach.FileName = lkAttachment.LongFileName;                          

                            oAttach.DisplayName = lkAttachment.DisplayName;
                            // With no display name, the file name without its extension is used,
                            // so "report.pdf" shows as "report".
                            if (String.IsNullOrEmpty(lkAttachment.DisplayName) && !String.IsNullOrEmpty(oAttach.FileName))
                                oAttach.DisplayName = Path.GetFileNameWithoutExtension(oAttach.FileName);

                            oAttach.AsArray = lkAttachment.BinaryData;

                            oAttach.FileNameLong = lkAttachment.LongFileName;

                            // Extension priority is Aspose's Extension, then the long file name,
                            // then the short file name, otherwise unset. Empty Extension with long
                            // name "report.pdf" gives ".pdf".
                            if (String.IsNullOrEmpty(lkAttachment.Extension))
                            {
                                if (String.IsNullOrEmpty(lkAttachment.LongFileName))
                                {
                                    if (!String.IsNullOrEmpty(lkAttachment.FileName))
                                        oAttach.Extension = System.IO.Path.GetExtension(lkAttachment.FileName);
                                    
                                }
                                else
                                    oAttach.Extension = System.IO.Path.GetExtension(lkAttachment.LongFileName);
                            }
                            else
                                oAttach.Extension = lkAttachment.Extension;

                                                        
                            // Arguments: reader GUID text, mailbox id, the caller's folder id, the
                            // mail id read from objMail.m_objMail_ID, and the position as text.
                            oAttach.Attachment_ID = new AttachmentID(m_readerId.ToString(), this.m_mailBoxId.m_strMailboxID, 
                                                                        p_MailObj.m_strFolderPath, objMail.m_objMail_ID.m_strMailID, iAttCount.ToString());
                            System.IO.Directory.CreateDirectory(MessageClass.TempMailPath);
                            // GetFileName strips any directory parts from the stored name. A
                            // missing long name gives "", so the combined path is the temp folder
                            // itself.
                            string strAttachFileName = Path.GetFileName(lkAttachment.LongFileName ?? "");
                            oAttach.Attachment_Path = System.IO.Path.Combine(MessageClass.TempMailPath, strAttachFileName);
                            // Path.Exists is true for both files and folders. An existing "a.pdf"
                            // therefore becomes "<guid>_a.pdf", and a nameless attachment (whose
                            // path is the folder) becomes "<guid>_".
                            if (Path.Exists(oAttach.Attachment_Path))
                                oAttach.Attachment_Path = System.IO.Path.Combine(MessageClass.TempMailPath, Guid.NewGuid().ToString() + "_" + strAttachFileName);
                            // The attachment is saved first because the embedded-message parse and
                            // the size below read the saved file.
                            lkAttachment.Save(oAttach.Attachment_Path);
                            // Attachments ending in .msg are parsed recursively, so nested
                            // messages go as deep as they are nested. A parse failure is
                            // swallowed, and the item stays a plain file attachment without
                            // IsEmbeded.
                            if (oAttach.Extension != null && oAttach.Extension.ToLower().Equals(".msg"))
                            {
                                TORTEZA.SysMessagingItems.Mail objInnerMail = new TORTEZA.SysMessagingItems.Mail();
                                try
                                {
                                    MapiMessage objAspMapiMail = MapiMessage.FromFile(oAttach.Attachment_Path);
                                    // The inner mail takes the outer mail's id and folder id, so
                                    // its MailID repeats the parent's file name.
                                    objInnerMail.m_objMailID = p_MailObj.m_objMailID;
                                    objInnerMail.m_strFolderPath = p_MailObj.m_strFolderPath;
                                    this.setMailProperty(ref objInnerMail, objAspMapiMail);
                                    oAttach.EmbeddedMessage = objInnerMail;
                                    oAttach.IsEmbeded = true;
                                }
                                catch (Exception)
                                {
                                }
                            }


                            // Inline attachments are hidden. Their content id comes from the
                            // wide-string property, then from the 8-bit one when that is null.
                            if (IsInlineAttachment(lkAttachment, p_asposeMailObj.BodyType))
                            {
                                oAttach.Hidden = true;
                                // For a body type IsInlineAttachment does not handle, it throws
                                // here. The attachment is then logged and neither added nor
                                // counted.
                                oAttach.ContentID = lkAttachment.GetPropertyString(MapiPropertyTag.PR_ATTACH_CONTENT_ID_W);

                                if (null == oAttach.ContentID)
                                {
                                    try
                                    {
                                        oAttach.ContentID = lkAttachment.GetPropertyString(MapiPropertyTag.PR_ATTACH_CONTENT_ID);
                                    }
                                    catch (Exception ex)
                                    {
                                        this.m_objMSGAnalyserReaderLogger.LogError("MailAnalyser", "getMailObj", ex.Message);
                                        this.m_objMSGAnalyserReaderLogger.LogError("MailAnalyser", "getMailObj", ex.StackTrace);    
                                    }
                                }

                            }

                            // FileSize is measured on the saved copy, not taken from the in-memory
                            // data.
                            oAttach.FileSize = (int)new System.IO.FileInfo(oAttach.Attachment_Path).Length;

                            // When BinaryData is null, the bytes are read back from the saved file
                            // so AsArray is always filled.
                            if (null == oAttach.AsArray)
                                oAttach.AsArray = System.IO.File.ReadAllBytes(oAttach.Attachment_Path);

                            objMail.Attachments.Add(oAttach);
                            
                            iAttCount++;
                        }
                        catch (Exception ex)
                        {
                            this.m_objMSGAnalyserReaderLogger.LogError("MailAnalyser", "getMailObj", ex.Message);
                            this.m_objMSGAnalyserReaderLogger.LogError("MailAnalyser", "getMailObj", ex.StackTrace);
                        }
                    }
                }

                try
                {
                   
                    objMail.InternetMessageID = p_asposeMailObj.InternetMessageId;                    
                    objMail.m_objIPMClassType = IPMClassType.ipmMail;

                    // The header text comes from the header collection's ToString.
                    objMail.TransportMessageHeader = p_asposeMailObj.Headers.ToString();
                }
                catch (Exception ex)
                {
                    this.m_objMSGAnalyserReaderLogger.LogError("MailAnalyser", "getMailObj", ex.Message);
                    this.m_objMSGAnalyserReaderLogger.LogError("MailAnalyser", "getMailObj", ex.StackTrace);
                }
            }
            catch (Exception ex)
            {
                this.m_objMSGAnalyserReaderLogger.LogError("MailAnalyser", "getMailObj", ex.Message);
                this.m_objMSGAnalyserReaderLogger.LogError("MailAnalyser", "getMailObj", ex.StackTrace);
            }
            
            // Runs even when the outer try failed part way, so the caller always receives an
            // object, possibly only partly filled, never null.
            p_MailObj = objMail;
        }
        /// <summary>
        /// Decides whether an attachment is inline by the parent body type. Plain text never has
        /// inline attachments, HTML checks flags, content id and a disposition string, and RTF
        /// checks the attach method. Any other body type throws.
        /// </summary>
        private bool IsInlineAttachment(Aspose.Email.Outlook.MapiAttachment att, BodyContentType messageBodyType)
        {
            // PR_ATTACH_FLAGS = 0x37140003
            // http://msdn.microsoft.com/en-us/library/ee219923(v=exchg.80).aspx
            switch (messageBodyType)
            {
                case BodyContentType.PlainText:
                    {
                        return false;   //there is no inline attachment , there hav only to check the attachment
                    }
                case BodyContentType.Html:
                    {
                        // The HTML branch first checks whether the attachment carries a flags
                        // property.
                        if (att.Properties.Contains(0x37140003L))
                        {
                            long? attachFlags = att.GetPropertyLong(0x37140003L);
                            if
                            (
                                attachFlags != null && (
                                                                ((attachFlags & 0x00000004) == 0x00000004) ||
                                                                ((attachFlags & 0x00000001) == 0x00000001)
                                                       )
                            )
                            {
                                // With either flag bit set, the attachment is inline when it has a
                                // content id in either form, or one of two other properties
                                // checked by tag. Flags 4 plus a content id gives true. Flags 1
                                // with none of these gives false.
                                if (
                                       att.Properties.Contains(MapiPropertyTag.PR_ATTACH_CONTENT_ID) ||
                                       att.Properties.Contains(MapiPropertyTag.PR_ATTACH_CONTENT_ID_W)
                                   )
                                {
                                    return true;
                                }
                                if
                                (
                                       (att.Properties.Contains(MapiPropertyTag.PR_ATTACH_CONTENT_ID)) ||
                                       (att.Properties.Contains(MapiPropertyTag.PR_ATTACH_CONTENT_ID_W))
                                )
                                {
                                    return true;
                                }
                                if
                                (
                                   att.Properties.Contains(0x3713001EL) ||
                                   att.Properties.Contains(0x3713001FL)
                                )
                                {
                                    return true;
                                }
                            }
                            else
                            {
                                // With neither flag bit set, the attachment is inline only when a
                                // string property equals exactly "inline". The comparison is
                                // case-sensitive, so "Inline" gives false.
                                if (
                                        (att.Properties.Contains(0x3716001FL) &&
                                        att.GetPropertyString(0x3716001FL) == "inline" ) ||
                                        (att.Properties.Contains(0x3716001EL) &&
                                        att.GetPropertyString(0x3716001EL) == "inline")
                                   )
                                   {
                                       return true;
                                   }
                            }
                        }
                        else
                        {
                            // Without a flags property, only the same exact "inline" string test
                            // applies.
                            if
                            (
                                   (att.Properties.Contains(0x3716001FL) &&
                                   att.GetPropertyString(0x3716001FL) == "inline"
                                   ) ||
                                   (att.Properties.Contains(0x3716001EL) &&
                                   att.GetPropertyString(0x3716001EL) == "inline")
                            )
                            {
                                return true;
                            }
                        }
                        return false;
                    }
                case BodyContentType.Rtf:
                    {
                        // RTF attachments count as inline only when the attach method property
                        // equals 6; any other value, or no property, gives false.
                        if (att.Properties.Contains(MapiPropertyTag.PR_ATTACH_METHOD))
                        {
                            long? attachMethod = att.GetPropertyLong(MapiPropertyTag.PR_ATTACH_METHOD);
                            if (attachMethod == 6)
                            {
                                return true;
                            }
                        }
                        return false;
                    }
                // Reached for any body type other than plain text, HTML or RTF. The caller's
                // per-attachment catch turns this into a skipped attachment.
                default:
                    {
                        throw new ArgumentOutOfRangeException();
                    }
            }            
        }
        /// <summary>
        /// Builds a new Mail from a Chilkat MIME object and replaces the caller's reference. Nested
        /// attached messages are handled by recursion. Attachments, related items and attached
        /// messages share one running index for their ids.
        /// </summary>
        private void setMailPropertyByChilkatMail(ref TORTEZA.SysMessagingItems.Mail p_MailObj, Chilkat.Email p_chilkatMailObj)
        {
            TORTEZA.SysMessagingItems.Mail objMail = null;
            try
            {
                // A fresh Mail is used, so the caller's fields carry over only through the MailID
                // built next.
                objMail = new TORTEZA.SysMessagingItems.Mail();
                objMail.m_objIPMClassType = IPMClassType.ipmMail;

                // The MailID repeats the caller's folder id and file-name id under this reader and
                // mailbox.
                objMail.m_objMailID = new MailID(m_ReaderID, this.m_mailBoxId.m_strMailboxID, p_MailObj.m_strFolderPath, p_MailObj.m_objMailID.m_strMailID);                                
                if (p_chilkatMailObj.HasHtmlBody())
                    objMail.HTMLBody = p_chilkatMailObj.GetHtmlBody();

                if (p_chilkatMailObj.HasPlainTextBody())
                    objMail.Body = p_chilkatMailObj.GetPlainTextBody();

                if (null != p_chilkatMailObj.Subject)
                {
                    objMail.Subject = p_chilkatMailObj.Subject;
                    objMail.ConversationTopic = p_chilkatMailObj.Subject;
                }
                else
                {
                    objMail.Subject = "";
                    objMail.ConversationTopic = "";
                }
                String strAddress = null;
                if (!String.IsNullOrEmpty(p_chilkatMailObj.FromAddress))
                {
                    // Only a non-empty From address is cleaned and stored. An empty one leaves
                    // SenderEmailAddress unset.
                    strAddress = GetValidAddress(p_chilkatMailObj.FromAddress);
                    objMail.SenderEmailAddress = strAddress;
                    
                }
                
                objMail.SenderName = p_chilkatMailObj.FromName;

                // Each address is cleaned, nulls are skipped, and the rest are joined with "; ".
                // To "a@x", "<", "b@y" gives "a@x; b@y; ", then "a@x; b@y;" after trimming spaces,
                // then "a@x; b@y". The CC and Bcc loops below do the same.
                if (p_chilkatMailObj.NumTo > 0)
                {
                    String strTo = "";
                    for (int iCntr = 0; iCntr < p_chilkatMailObj.NumTo; iCntr++)
                    {
                        strAddress = GetValidAddress(p_chilkatMailObj.GetTo(iCntr));
                        if (!string.IsNullOrEmpty(strAddress))
                            strTo += strAddress + "; ";
                        strAddress = null;
                    }
                    // Spaces go first so that the trailing ';' becomes the last character for
                    // TrimEnd.
                    strTo = strTo.Trim(new char[] { ' ' });
                    strTo = strTo.TrimEnd(new char[] { ';' });
                    objMail.To = strTo;
                }

                if (p_chilkatMailObj.NumCC > 0)
                {
                    String strCC = "";
                    for (int iCntr = 0; iCntr < p_chilkatMailObj.NumCC; iCntr++)
                    {
                        strAddress = GetValidAddress(p_chilkatMailObj.GetCC(iCntr));
                        if (!string.IsNullOrEmpty(strAddress))
                            strCC += strAddress + "; ";
                        strAddress = null;
                    }
                    strCC = strCC.Trim(new char[] { ' ' });
                    strCC = strCC.TrimEnd(new char[] { ';' });
                    objMail.CC = strCC;
                }
                if (p_chilkatMailObj.NumBcc > 0)
                {
                    String strBcc = "";
                    for (int iCntr = 0; iCntr < p_chilkatMailObj.NumBcc; iCntr++)
                    {
                        strAddress = GetValidAddress(p_chilkatMailObj.GetBcc(iCntr));
                        if (!string.IsNullOrEmpty(strAddress))
                            strBcc += strAddress + "; ";
                        strAddress = null;
                    }
                    strBcc = strBcc.Trim(new char[] { ' ' });
                    strBcc = strBcc.TrimEnd(new char[] { ';' });
                    objMail.BCC = strBcc;
                }


                // The Reply-To text is copied as Chilkat returns it, without cleaning.
                objMail.ReplyTo = p_chilkatMailObj.ReplyTo;

                // Creation, sent and received times all come from the message's single local date.
                objMail.CreationTime = p_chilkatMailObj.LocalDate;

                objMail.SentOn = p_chilkatMailObj.LocalDate;
                objMail.ReceivedDateTime = p_chilkatMailObj.LocalDate;

                #region Assigning mail properties.
                objMail.Attachments = new System.Collections.ArrayList();
                // The index runs across all three loops in the order attachments, related items,
                // attached messages. Two attachments, one related item and one attached message
                // get ids "0", "1", "2" and "3". A failed item is neither added nor counted, so
                // ids match positions.
                int iAttindex = 0;
                if (p_chilkatMailObj.NumAttachments > 0)
                {
                    TORTEZA.SysMessagingItems.Attachment objAttachment = null;
                    for (int iCounter = 0; iCounter < p_chilkatMailObj.NumAttachments; iCounter++)
                    {
                        try
                        {
                            string strAttachmentFileName = p_chilkatMailObj.GetAttachmentFilename(iCounter);
                            Byte[] bytAttachment = p_chilkatMailObj.GetAttachmentData(iCounter);
                            objAttachment = new TORTEZA.SysMessagingItems.Attachment();
                            objAttachment.FileName = strAttachmentFileName;
                            // With no file name, the extension is null.
                            objAttachment.Extension = Path.GetExtension(strAttachmentFileName);
                            objAttachment.AsArray = bytAttachment;
                            objAttachment.FileSize = bytAttachment.Length;
                            objAttachment.DisplayName = strAttachmentFileName;

                            objAttachment.ContentID = p_chilkatMailObj.GetAttachmentContentID(iCounter);
                            // Ordinary attachments are visible. Related items, which are MIME
                            // parts referenced from the HTML body, are marked hidden below.
                            objAttachment.Hidden = false;

                            objAttachment.Attachment_ID = new AttachmentID(m_readerId.ToString(), this.m_mailBoxId.m_strMailboxID,
                                                                           p_MailObj.m_strFolderPath, objMail.m_objMail_ID.m_strMailID, iAttindex.ToString());
                            objAttachment.Attachment_ID.m_objItemType = IPMClassType.ipmMail;
                            objMail.Attachments.Add(objAttachment);                                                          
                            iAttindex++;
                        }
                        catch (Exception ex)
                        {
                            this.m_objMSGAnalyserReaderLogger.LogError("MailAnalyser", "setMailPropertyByChilkatMail", ex);

                        }
                    }//end of for
                }

                if (p_chilkatMailObj.NumRelatedItems > 0)
                {
                    TORTEZA.SysMessagingItems.Attachment objAttachment = null;
                    for (int iCounter = 0; iCounter < p_chilkatMailObj.NumRelatedItems; iCounter++)
                    {
                        try
                        {
                            string strRelatedFileName = p_chilkatMailObj.GetRelatedFilename(iCounter);
                            Byte[] bytAttachment = p_chilkatMailObj.GetRelatedData(iCounter);
                            objAttachment = new TORTEZA.SysMessagingItems.Attachment();
                            objAttachment.FileName = strRelatedFileName;
                            objAttachment.Extension = Path.GetExtension(strRelatedFileName);
                            objAttachment.AsArray = bytAttachment;
                            objAttachment.DisplayName = strRelatedFileName;
                            objAttachment.FileSize = bytAttachment.Length;
                            objAttachment.ContentID = p_chilkatMailObj.GetRelatedContentID(iCounter);
                            // Related items are hidden, like inline attachments on the Aspose
                            // path.
                            objAttachment.Hidden = true;

                            objAttachment.Attachment_ID = new AttachmentID(m_readerId.ToString(), this.m_mailBoxId.m_strMailboxID,
                                                                           p_MailObj.m_strFolderPath, objMail.m_objMail_ID.m_strMailID, iAttindex.ToString());
                            objAttachment.Attachment_ID.m_objItemType = IPMClassType.ipmMail;
                            objMail.Attachments.Add(objAttachment);                                                        
                            iAttindex++;
                        }
                        catch (Exception ex)
                        {
                            this.m_objMSGAnalyserReaderLogger.LogError("MailAnalyser", "setMailPropertyByChilkatMail", ex);
                        }
                    }
                }

                // Attached messages are converted by calling this method recursively. The inner
                // Mail becomes the attachment's EmbeddedMessage.
                if (p_chilkatMailObj.NumAttachedMessages > 0)
                {
                    Chilkat.Email objChilkatEmailObj = null;
                    TORTEZA.SysMessagingItems.Mail objInnerMail = null;
                    TORTEZA.SysMessagingItems.Attachment objAttachment = null;
                    for (int iCounter = 0; iCounter < p_chilkatMailObj.NumAttachedMessages; iCounter++)
                    {
                        try
                        {
                            objChilkatEmailObj = p_chilkatMailObj.GetAttachedMessage(iCounter);
                            if (null != objChilkatEmailObj)
                            {
                                objInnerMail = new TORTEZA.SysMessagingItems.Mail();
                                objInnerMail.m_objIPMClassType = IPMClassType.ipmMail;

                                // The seed id repeats the parent's mail id. The recursive call
                                // then replaces the inner Mail with one built from this id.
                                objInnerMail.m_objMailID = new MailID(m_readerId.ToString(), this.m_mailBoxId.m_strMailboxID,
                                                                      p_MailObj.m_strFolderPath, objMail.m_objMail_ID.m_strMailID);
                                setMailPropertyByChilkatMail(ref objInnerMail, objChilkatEmailObj);

                                objAttachment = new TORTEZA.SysMessagingItems.Attachment();

                                // The attachment is named after the attached message's file name.
                                // When that yields no name, the subject is used instead, below.
                                objAttachment.FileName = p_chilkatMailObj.GetAttachedMessageFilename(iCounter);
                                objAttachment.FileNameLong = objAttachment.FileName;
                                objAttachment.DisplayName = Path.GetFileNameWithoutExtension(objAttachment.FileName);
                                objAttachment.Extension = Path.GetExtension(objAttachment.FileName);
                                objAttachment.EmbeddedMessage = objInnerMail;
                                objAttachment.IsEmbeded = true;

                                // GetFileNameWithoutExtension returns null or empty when there is
                                // no usable file name. The subject then fills the display and file
                                // names.
                                if (string.IsNullOrEmpty(objAttachment.DisplayName))
                                {
                                    objAttachment.DisplayName = objChilkatEmailObj.Subject;
                                    objAttachment.FileName = objChilkatEmailObj.Subject;
                                    objAttachment.FileNameLong = objChilkatEmailObj.Subject;
                                }


                                objAttachment.Attachment_ID = new AttachmentID(m_readerId.ToString(), this.m_mailBoxId.m_strMailboxID,
                                                                               p_MailObj.m_strFolderPath, objMail.m_objMail_ID.m_strMailID, iAttindex.ToString());
                                objAttachment.Attachment_ID.m_objItemType = IPMClassType.ipmMail;

                                objMail.Attachments.Add(objAttachment);                                
                                iAttindex++;

                            }
                        }
                        catch (Exception ex)
                        {
                            this.m_objMSGAnalyserReaderLogger.LogError("MailAnalyser", "setMailPropertyByChilkatMail", ex);
                        }
                    }
                }
                #endregion
            }
            catch (Exception ex)
            {
                this.m_objMSGAnalyserReaderLogger.LogError("MailAnalyser", "setMailPropertyByChilkatMail", ex); 
            }
            p_MailObj = objMail;
        }
        /// <summary>
        ///  Cleans up an e-mail address read from a MIME message.
        /// </summary>
        /// <param name="Email_Address"></param>
        /// <returns></returns>
        private String GetValidAddress(String Email_Address)
        {
            try
            {
                // Null or empty input is returned unchanged.
                if (string.IsNullOrEmpty(Email_Address))
                    return Email_Address;
                // A lone "<" becomes null, so the recipient loops skip it.
                if (Email_Address.Equals("<"))
                    return null;
                if (Email_Address.Contains("<<>"))
                {    
                    Email_Address = Email_Address.Replace("<<>", "");
                    return Email_Address;
                }                
            }
            catch (Exception ex)
            {
                this.m_objMSGAnalyserReaderLogger.LogError("MailAnalyser", " isValidAddress ", ex);
            }
            return Email_Address;
        }
        /// <summary>
        /// Looks up a folder by id through the m_dTblFolders and m_FolderObj pair, and returns true
        /// with the folder when found. Every other path returns false with a null folder.
        /// </summary>
        public Boolean GetFolderObject(out Folder p_FolderObj, string p_strFolderID)
        {
            p_FolderObj = null;
            try
            {
                // The branches differ: an empty table gets one blank row and the method returns
                // false without searching.
                if ((this.m_dTblFolders != null) && (this.m_dTblFolders.Rows.Count > 0))
                {
                    // Rows.Contains looks up by primary key, so the table needs one. Without it
                    // this throws, and the catch logs the failure and returns false.
                    if (this.m_dTblFolders.Rows.Contains(p_strFolderID))
                    {
                        for (int iIndex = 0; iIndex < this.m_dTblFolders.Rows.Count; iIndex++)
                        {
                            // DBNull ids, such as the blank row added on the empty-table branch,
                            // are skipped. The first matching row's index selects the folder.
                            if ((this.m_dTblFolders.Rows[iIndex]["Folder ID"] != System.DBNull.Value) && ((string)this.m_dTblFolders.Rows[iIndex]["Folder ID"] == p_strFolderID))
                            {
                                p_FolderObj = (Folder)this.m_FolderObj[iIndex];
                                return true;
                            }
                        }
                    }
                }
                else
                {
                    // The blank row has a DBNull "Folder ID". Afterwards the row count is 1, so
                    // the next call goes to the lookup branch.
                    System.Data.DataRow objDataRow = m_dTblFolders.NewRow();

                    m_dTblFolders.Rows.Add(objDataRow);
                }
            }
            catch (Exception exp)
            {
                m_objMSGAnalyserReaderLogger.LogError("MailAnalyser", "GetFolderObject", exp.Message);
                m_objMSGAnalyserReaderLogger.LogError("MailAnalyser", "GetFolderObject", exp.StackTrace);
            }
            return false;
        }        

        #region Conversion Methods

        /// <summary>
        /// Re-reads an .eml into the caller's existing Mail and rebuilds its attachments. Ids are
        /// taken from m_attachmentDTObj rows recorded earlier under the same mail id. p_objMail
        /// must be non-null with a MailID, because it is filled in place.
        /// </summary>
        private void SetMailProperty(ref TORTEZA.SysMessagingItems.Mail p_objMail, string p_strMailPath)
        {
            TORTEZA.SysMessagingItems.Mail objMail = null;
            string strEMLFilePath = "";
            Chilkat.Email objChilkatEmail = null;
            try
            {
                objChilkatEmail = new Chilkat.Email();
                // If the load fails, objMail stays null and the caller's reference is set to null
                // below.
                bool bSuccess = objChilkatEmail.LoadEml(p_strMailPath);
                if (bSuccess)
                {
                    objMail = p_objMail;
                    objMail.m_objIPMClassType = IPMClassType.ipmMail;

                    // A new GUID name is chosen on each re-read, so m_strEMLFilePath changes each
                    // time. No file is written at this name here.
                    strEMLFilePath = m_DestFolderPath + "\\" + Guid.NewGuid().ToString() + ".eml";
                    objMail.m_strEMLFilePath = strEMLFilePath;

                    objMail.Size = objChilkatEmail.Size;
                    if ((objChilkatEmail.HasHtmlBody()))
                        objMail.HTMLBody = objChilkatEmail.GetHtmlBody();
                    if ((objChilkatEmail.HasPlainTextBody()))
                        objMail.Body = objChilkatEmail.GetPlainTextBody();
                    if (null != objChilkatEmail.Subject)
                        objMail.Subject = objChilkatEmail.Subject;
                    else
                        objMail.Subject = "";
                    objMail.SenderEmailAddress = objChilkatEmail.From;
                    objMail.SenderName = objChilkatEmail.FromName;

                    if ((objChilkatEmail.NumTo > 0))
                    {
                        string strTo = "";
                        for (int iCntr = 0; iCntr < objChilkatEmail.NumTo; iCntr++)
                            strTo += objChilkatEmail.GetTo(iCntr) + ";";
                        strTo = strTo.TrimEnd(new char[] { ';' });
                        objMail.To = strTo;
                    }

                    if ((objChilkatEmail.NumCC > 0))
                    {
                        string strCC = "";
                        for (int iCntr = 0; iCntr < objChilkatEmail.NumCC; iCntr++)
                            strCC += objChilkatEmail.GetCC(iCntr) + ";";
                        strCC = strCC.TrimEnd(new char[] { ';' });
                        objMail.CC = strCC;
                    }

                    if ((objChilkatEmail.NumBcc > 0))
                    {
                        string strBCC = "";
                        for (int iCntr = 0; iCntr < objChilkatEmail.NumBcc; iCntr++)
                            strBCC += objChilkatEmail.GetBcc(iCntr) + ";";
                        strBCC = strBCC.TrimEnd(new char[] { ';' });
                        objMail.BCC = strBCC;
                    }


                    objMail.CreationTime = objChilkatEmail.LocalDate;
                    objMail.SentOn = objChilkatEmail.LocalDate;
                    objMail.ReceivedDateTime = objChilkatEmail.LocalDate;

                    // Attachments

                    objMail.Attachments = new ArrayList();
                    if (objChilkatEmail.NumAttachments > 0)
                    {
                        TORTEZA.SysMessagingItems.Attachment objAttachment = null;
                        TORTEZA.SysMessagingItems.AttachmentID objAttchmentId = null;
                        string strAttachmentFileName = "";
                        Byte[] bytAttachment = null;
                        DataRow[] drAttachment = null;

                        for (int iCounter = 0; iCounter < objChilkatEmail.NumAttachments; iCounter++)
                        {
                            strAttachmentFileName = objChilkatEmail.GetAttachmentFilename(iCounter);
                            bytAttachment = objChilkatEmail.GetAttachmentData(iCounter);
                            objAttachment = new TORTEZA.SysMessagingItems.Attachment();
                            objAttachment.FileName = strAttachmentFileName;
                            objAttachment.Extension = Path.GetExtension(strAttachmentFileName);
                            objAttachment.AsArray = bytAttachment;
                            objAttachment.FileSize = bytAttachment.Length;
                            objAttachment.DisplayName = strAttachmentFileName;

                            objAttachment.ContentID = objChilkatEmail.GetAttachmentContentID(iCounter);
                            objAttachment.Hidden = false;

                            // For mail id "m1" and position 2, the filter reads "MailId = 'm1' AND
                            // AttachmentType ='NORMAL' AND Index1=2". With no matching row, the
                            // attachment id stays null.
                            objAttchmentId = new AttachmentID();
                            // take the attachment id stored for this mail, type and index
                            drAttachment = m_attachmentDTObj.Select("MailId = '"
                                        + objMail.m_objMailID.m_strMailID
                                        + "' AND AttachmentType ='"
                                        + AttachmentType.NORMAL.ToString()
                                        + "' AND Index1=" + iCounter);
                            // Column 1 of the first matching row holds the attachment id.
                            if (drAttachment.Length > 0)
                                objAttchmentId.m_strAttachmentID = drAttachment[0][1].ToString();
                            objAttchmentId.m_objItemType = IPMClassType.ipmMail;
                            objAttchmentId.m_objItemID = objMail.m_objMailID;
                            objAttachment.Attachment_ID = objAttchmentId;

                            objMail.Attachments.Add(objAttachment);
                        }
                    }

                    if ((objChilkatEmail.NumRelatedItems > 0))
                    {
                        TORTEZA.SysMessagingItems.Attachment objAttachment = null;
                        TORTEZA.SysMessagingItems.AttachmentID objAttchmentId = null;
                        string strAttachmentFileName = "";
                        Byte[] bytAttachment = null;
                        DataRow[] drAttachment = null;

                        for (int iCounter = 0; iCounter < objChilkatEmail.NumRelatedItems; iCounter++)
                        {
                            strAttachmentFileName = objChilkatEmail.GetRelatedFilename(iCounter);
                            bytAttachment = objChilkatEmail.GetRelatedData(iCounter);
                            objAttachment = new TORTEZA.SysMessagingItems.Attachment();
                            objAttachment.FileName = strAttachmentFileName;
                            objAttachment.Extension = Path.GetExtension(strAttachmentFileName);
                            objAttachment.AsArray = bytAttachment;
                            objAttachment.FileSize = bytAttachment.Length;
                            objAttachment.DisplayName = strAttachmentFileName;
                            objAttachment.ContentID = objChilkatEmail.GetRelatedContentID(iCounter);
                            objAttachment.Hidden = true;

                            objAttchmentId = new AttachmentID();
                            drAttachment = m_attachmentDTObj.Select("MailId = '"
                                        + objMail.m_objMailID.m_strMailID
                                        + "' AND AttachmentType ='"
                                        + AttachmentType.INLINE.ToString()
                                        + "' AND Index1=" + iCounter);
                            if (drAttachment.Length > 0)
                                objAttchmentId.m_strAttachmentID = drAttachment[0][1].ToString();
                            objAttchmentId.m_objItemType = IPMClassType.ipmMail;
                            objAttchmentId.m_objItemID = objMail.m_objMailID;
                            objAttachment.Attachment_ID = objAttchmentId;

                            objMail.Attachments.Add(objAttachment);
                        }
                    }


                    // embedded emls
                    if ((objChilkatEmail.NumAttachedMessages > 0))
                    {
                        Chilkat.Email objChilkatEmailObj = null;
                        TORTEZA.SysMessagingItems.Mail objInnerMail = null;
                        MailID objMailId = null;
                        TORTEZA.SysMessagingItems.Attachment objAttachment = null;
                        TORTEZA.SysMessagingItems.AttachmentID objAttchmentId = null;
                        DataRow[] drAttachment = null;

                        for (int iCounter = 0; iCounter < objChilkatEmail.NumAttachedMessages; iCounter++)
                        {
                            try
                            {

                                objChilkatEmailObj = objChilkatEmail.GetAttachedMessage(iCounter);
                                if ((objChilkatEmailObj != null))
                                {
                                    objInnerMail = new TORTEZA.SysMessagingItems.Mail();
                                    objMailId = new MailID();
                                    // The inner mail gets a fresh GUID on every re-read, so only
                                    // the attachment ids, not inner mail ids, stay stable between
                                    // scan and re-read.
                                    objMailId.m_objFolderID = p_objMail.m_objMailID.m_objFolderID;
                                    objMailId.m_strMailID = System.Guid.NewGuid().ToString();
                                    objMailId.m_strGenericID = objMailId.m_strMailID;      
                                    objInnerMail.m_objMailID = objMailId;
                                    
                                    // Passing false makes the embedded helper look ids up without
                                    // adding new rows, so a re-read does not duplicate table
                                    // entries.
                                    SetEmbededMsgProperty(ref objInnerMail, objChilkatEmailObj, objMail.m_objMailID.m_strMailID, p_strMailPath, iCounter, false);

                                    objAttachment = new TORTEZA.SysMessagingItems.Attachment();

                                    objAttachment.EmbeddedMessage = objInnerMail;
                                    objAttachment.IsEmbeded = true;

                                    objAttchmentId = new AttachmentID();
                                    drAttachment = m_attachmentDTObj.Select("MailId = '"
                                                + objMail.m_objMailID.m_strMailID
                                                + "' AND AttachmentType ='"
                                                + AttachmentType.EMBEBED.ToString()
                                                + "' AND Index1=" + iCounter);
                                    if (drAttachment.Length > 0)
                                        objAttchmentId.m_strAttachmentID = drAttachment[0][1].ToString();
                                    objAttchmentId.m_objItemType = IPMClassType.ipmMail;
                                    objAttchmentId.m_objItemID = objMail.m_objMailID;
                                    objAttachment.Attachment_ID = objAttchmentId;

                                    objMail.Attachments.Add(objAttachment);
                                }
                            }
                            catch (Exception ex)
                            {
                                this.m_objMSGAnalyserReaderLogger.LogError("MailAnalyser", "SetMailPropertyOnDemand", ex);
                            }
                        }
                    }
                }
                // Runs after a failed load as well, so the caller's mail becomes null in that
                // case.
                p_objMail = objMail;
            }
            catch (Exception exp)
            {
                this.m_objMSGAnalyserReaderLogger.LogError("MailAnalyser", "SetMailPropertyOnDemand", exp);
            }
        }

        public uint GetAttachmentsFromAttachmentIds(AttachmentID[] p_objAttachmentIds)
        {
            throw new NotImplementedException("Method not implemented");
        }
        /// <summary>
        /// Returns 1 only when the mailbox exists and someone subscribes to eGetMailbox. Without a
        /// subscriber it returns 0, even though the mailbox exists.
        /// </summary>
        public uint GetAllMailBoxes()
        {
            if (this.m_objMailbox != null)
            {
                if (eGetMailbox != null)
                {
                    eGetMailbox(this.m_objMailbox);
                    return 1;
                }
            }
            return 0;
        }

        /// <summary>
        /// Checks only that the id and its mailbox and reader fields are present. It never compares
        /// them with this reader's own mailbox id.
        /// </summary>
        public uint GetAllFolders(MailboxID p_objMailBoxId)
        {
            if (p_objMailBoxId == null)
                return 0;
            else if (string.IsNullOrEmpty(p_objMailBoxId.m_strMailboxID))
                return 0;
            else if (string.IsNullOrEmpty(p_objMailBoxId.m_strReaderID))
                return 0;

            // Any mailbox id that passes the checks receives the same single folder through
            // eGetFolder.
            if (this.m_objFolder != null)
            {
                if (eGetFolder != null)
                {
                    eGetFolder(this.m_objFolder);
                }
            }
            // The result is always 0, whether or not a folder was raised.
            return 0;
        }

        public string GetReaderSubType()
        {
            return string.Empty;
        }

        /// <summary>
        /// Restores the mail table and reader GUID from a binary file. It returns false for an
        /// empty path, a set stop flag, a missing file or any exception. Only m_readerId changes;
        /// m_ReaderID keeps its old text.
        /// </summary>
        public bool DeSerialize(string p_strDeSerialiseFilePath)
        {
            if (String.IsNullOrEmpty(p_strDeSerialiseFilePath))
                return false;

            if (this.m_bStopProcess)
                return false;

            Stream objStream = null;
            try
            {
                if (!File.Exists(p_strDeSerialiseFilePath))
                    return false;

                this.m_objAllMails = null;

                // FileMode.Open opens an existing file and never creates one.
                objStream = File.Open(p_strDeSerialiseFilePath, FileMode.Open);

                System.Runtime.Serialization.Formatters.Binary.BinaryFormatter objBinFormatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
                // SavedStateBinder decides which types the formatter may bind to while reading the
                // stream.
                objBinFormatter.Binder = new SavedStateBinder();

                // The two objects are read in stream order, Hashtable first and then the Guid. The
                // writer must use the same order, or the casts throw and the method returns false.
                this.m_objAllMails = (Hashtable)objBinFormatter.Deserialize(objStream);
                this.m_ReaderGuid = (Guid)objBinFormatter.Deserialize(objStream);

                return true;
            }
            catch (Exception)
            {
                // Any read or cast failure gives false without logging. m_objAllMails may already
                // have been replaced with null by then.
                return false;
            }
            finally
            {
                if (objStream != null)
                    objStream.Close();
            }
        }

        public bool Serialize(string p_strSerialiseFilePath)
        {
            throw new NotImplementedException("Method not implemented");
        }

        private bool DeSerialize(DeSerialiseParams p_objDeSerialiseParams)
        {
            throw new NotImplementedException("Method not implemented");
        }
        

        public uint GetContactList(GetParams p_objGetParams, ContactID[] p_objContactIDs)
        {
            throw new NotImplementedException();
        }

        public uint GetDistributionItemsList(GetParams p_objGetParams, DistributionListID[] p_objMailId)
        {
            throw new NotImplementedException();
        }

        public uint GetCalendarList(GetParams p_objGetParams, AppointmentID[] p_objCalendarIDs)
        {
            throw new NotImplementedException();
        }

        public uint GetNoteList(GetParams p_objGetParams, NoteID[] p_objNotesIDs)
        {
            throw new NotImplementedException();
        }

        public uint GetTaskList(GetParams p_objGetParams, TaskID[] p_objTaskIDs)
        {
            throw new NotImplementedException();
        }

        public uint GetJournalList(GetParams p_objGetParams, JournalID[] p_objJournalIDs)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The count includes only mails that were found, passed the filter and were delivered to
        /// eGetMail. With no subscriber it returns 0, even when mails load. The array must not be
        /// null, because foreach would throw.
        /// </summary>
        public uint GetMailList(GetParams p_objGetParams, MailID[] p_objMailId)
        {
            uint iCountIndex = 0;
            foreach (MailID item in p_objMailId)
            {
                // A mail rejected by the filter, or in a folder never scanned, comes back null and
                // is neither raised nor counted.
                TORTEZA.SysMessagingItems.Mail objMailItem = GetMail(p_objGetParams, item);
                
                if (null != objMailItem)
                    if (null != eGetMail)
                    {
                        eGetMail(objMailItem);
                        iCountIndex++;
                    }
            }
            return iCountIndex;
        }

        public uint GetFolderItems(TORTEZA.MailExaminerCommon.GetParams p_objGetParams, TORTEZA.SysMessagingItems.FolderID p_objFolderIds)
        {
            Folder objFolder = null;
            TORTEZA.SysMessagingItems.Mail objMail = null;

            // A set m_StopFlag cancels this one call. The flag is cleared and the method returns 0
            // without listing files.
            if (m_StopFlag == true)
            {
                m_StopFlag = false;
                return 0;
            }
            uint uiItemCount = 0;
            try
            {
                if (p_objFolderIds is TORTEZA.SysMessagingItems.MessageId)
                {

                    TORTEZA.SysMessagingItems.MessageId objEmailId = (p_objFolderIds as TORTEZA.SysMessagingItems.MessageId);

                    if (!m_ScannedFolders.ContainsKey(objEmailId.m_strFolderID))
                    {
                        m_ScannedFolders.Add(objEmailId.m_strFolderID, objEmailId.m_strFolderPath);
                    }
                    
                    string strFolderPath = objEmailId.m_strFolderPath;
                    if (System.IO.Directory.Exists(strFolderPath))
                    {
                        string[] strMsgFiles = System.IO.Directory.GetFiles(strFolderPath, "*.msg");
                        // The count is taken before parsing, so it equals the number of .msg files
                        // found. If five files exist and two fail to parse, the result is still 5.
                        // Unlike GetFolderItem, this loop ignores m_bStopProcess and raises no
                        // completion event.
                        uiItemCount = (uint)strMsgFiles.Length;
                        for (int iCounter = 0; iCounter < strMsgFiles.Length; iCounter++)
                        {
                            try
                            {                               
                                // Each parse raises eGetMail, so mails reach listeners during the
                                // loop and before this method returns.
                                getMailObj(strMsgFiles[iCounter], p_objFolderIds.m_strFolderID);
                            }
                            catch (Exception exp)
                            {
                                this.m_objMSGAnalyserReaderLogger.LogError("MailAnalyser", "GetFolderItems=> Foreach", exp.Message);
                                this.m_objMSGAnalyserReaderLogger.LogError("MailAnalyser", "GetFolderItems", exp.StackTrace);
                            }
                        }
                    }
                }
            }
            catch (Exception exp)
            {
                this.m_objMSGAnalyserReaderLogger.LogError("MailAnalyser", "GetFolderItems", exp.Message);
                this.m_objMSGAnalyserReaderLogger.LogError("MailAnalyser", "GetFolderItems", exp.StackTrace);
            }
            finally
            {
                if (null != objFolder)
                    objFolder = null;

                if (null != objMail)
                    objMail = null;
            }

            return uiItemCount;
        }


        public JournalItem GetJournal(GetParams p_objGetParams, JournalID p_objJournalID)
        {
            throw new NotImplementedException();
        }

        public NoteItem GetNote(GetParams p_objGetParams, NoteID p_objNoteID)
        {
            throw new NotImplementedException();
        }

        public TaskItem GetTask(GetParams p_objGetParams, TaskID p_objTaskID)
        {
            throw new NotImplementedException();
        }

        public ContactItem GetContact(GetParams p_objGetParams, ContactID p_objContactID)
        {
            throw new NotImplementedException();
        }

        public AppointmentItem GetCalendar(GetParams p_objGetParams, AppointmentID p_objCalendarID)
        {
            throw new NotImplementedException();
        }

        public DistListItem GetDistributionList(GetParams p_objGetParams, DistributionListID p_objDistributionListID)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Fetches one mail via ProcessMail, then applies the object filter when GetParams and its
        /// ObjectFilter are both present. It returns null for a folder never scanned or for a mail
        /// the filter rejects.
        /// </summary>
        public TORTEZA.SysMessagingItems.Mail GetMail(GetParams p_objGetParams, MailID p_objMailId)
        {
            SysReader2CommanMethods objSysCommanFunctions = null;
            // Unlike the other GetMail overload, the result can still be dropped by the filter
            // below.
            TORTEZA.SysMessagingItems.Mail objOutMail = ProcessMail(p_objMailId, p_objGetParams);

            if (objOutMail != null && p_objGetParams != null && p_objGetParams.ObjectFilter != null)
            {
                #region Parameter Validation
                try
                {
                    // In scan mode, the .eml copy just written is deleted before filtering, so
                    // only the in-memory mail remains. This happens only when a filter is set.
                    if (p_objGetParams.EnumMode.Equals(TORTEZA.MailExaminerCommon.Mode.eScanMode))
                    {
                        if (File.Exists(objOutMail.m_strEMLFilePath))
                            File.Delete(objOutMail.m_strEMLFilePath);
                    }
                    objSysCommanFunctions = new SysReader2CommanMethods();
                    bool Isvalid = true;
                    // applyFilter reports the verdict through the ref flag. Any exception during
                    // filtering is swallowed, and the mail is returned unfiltered.
                    objSysCommanFunctions.applyFilter(ref Isvalid, p_objGetParams, objOutMail, TORTEZA.SysReader2Helper.MailItemType.Mail);
                    if (!Isvalid)
                        return null;
                }
                catch (Exception)
                {
                }
                #endregion 

            }
            return objOutMail;
        }
        /// <summary>
        ///  Method to access the folder wise id, to get all the mail's in that folder.
        /// </summary>
        /// <param name="p_strFolderPath"></param>
        /// <param name="p_objFolderId"></param>
        private void ScanFolderItems(string p_strFolderPath, TORTEZA.SysMessagingItems.FolderID p_objFolderId)
        {
            DataTable objDtMailId_MailPath = null;
            ClsFolderCompletion objFolderCompletion = null;

            uint iMailCount = 0;
            try
            {
                // Pairs each mail id with its source .eml path. The finished table is stored per
                // folder id.
                objDtMailId_MailPath = new DataTable();
                objDtMailId_MailPath.Columns.Add("MailId", typeof(String));
                objDtMailId_MailPath.Columns.Add("MailPath", typeof(String));

                // Lists only the top level of the folder. A missing folder throws here, the outer
                // catch swallows it, and no completion event follows.
                string[] eMls = System.IO.Directory.GetFiles(p_strFolderPath, "*.eml");

                if (eMls != null && eMls.Length > 0)
                {
                    
                        foreach (string strEmlFilePath in eMls)
                        {
                            try
                            {
                                TORTEZA.SysMessagingItems.Mail objMail = null;
                                //we're passing by reference so we can make changes in the method
                                SetMailProperty(ref objMail, p_objFolderId, strEmlFilePath);
                                if (objMail != null)
                                {
                                    DataRow objDataRow = objDtMailId_MailPath.NewRow();
                                    objDataRow[0] = objMail.m_objMailID.m_strMailID;
                                    objDataRow[1] = strEmlFilePath;
                                    objDtMailId_MailPath.Rows.Add(objDataRow);
                                    // MailFound fires per mail as it is parsed, before the
                                    // folder's completion event.
                                    if (null != MailFound)
                                    {
                                        MailFound(objMail);
                                    }
                                    iMailCount++;
                                    m_iEmlFound++;
                                }
                            }
                            catch (Exception)
                            {
                            }
                        }                    
                }
                // Add throws when this folder id was scanned before. The exception skips the
                // completion event and is swallowed by the outer catch.
                m_FolderId_DTMailId_MailPath.Add(p_objFolderId.m_strFolderID, objDtMailId_MailPath);
                // Raised only when every step above succeeded. The count is the number of mails
                // parsed in this folder.
                if (null != eFolderItemCompletion)
                {
                    objFolderCompletion = new ClsFolderCompletion();
                    objFolderCompletion.m_objFolderID = p_objFolderId;
                    objFolderCompletion.m_uiFolderItemsCnt = iMailCount;
                    eFolderItemCompletion(objFolderCompletion);                    
                }
                
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        ///   Method to get the mail item set
        /// </summary>
        /// <param name="p_objMail"></param>
        /// <param name="p_objFolderId"></param>
        /// <param name="p_strMailPath"></param>
        private void SetMailProperty(ref TORTEZA.SysMessagingItems.Mail p_objMail, TORTEZA.SysMessagingItems.FolderID p_objFolderId, string p_strMailPath)
        {
            TORTEZA.SysMessagingItems.Mail objMail = null;
            string strEMLFilePath = "";
            Chilkat.Email objChilkatEmail = null;

            try
            {
                // Parses one .eml into a new Mail with fresh GUID ids. Each attachment, related
                // item and attached message is recorded in m_attachmentDTObj so the string
                // overload can reuse the ids on a re-read.
                objChilkatEmail = new Chilkat.Email();
                bool bSuccess = objChilkatEmail.LoadEml(p_strMailPath);
                if (bSuccess)
                {
                    // The mail is new, so the caller's object is only replaced, at the end, and
                    // never filled in place.
                    objMail = new TORTEZA.SysMessagingItems.Mail();
                    objMail.m_objIPMClassType = TORTEZA.SysMessagingItems.IPMClassType.ipmMail;

                    MailID objMailId = new MailID();
                    objMailId.m_objFolderID = p_objFolderId;
                    // A new GUID per parse means the same file gets a different mail id on each
                    // scan.
                    objMailId.m_strMailID = System.Guid.NewGuid().ToString();                    
                    objMailId.m_strGenericID = objMailId.m_strMailID;
                    objMail.m_objMailID = objMailId;

                    // The name is built from m_DestFolderPath and a new GUID, so it never clashes
                    // with an existing copy.
                    strEMLFilePath = m_DestFolderPath + "\\" + Guid.NewGuid().ToString() + ".eml";
                    objMail.m_strEMLFilePath = strEMLFilePath;
                    // The copy runs only when m_bCreateMsg is set; otherwise the name is recorded
                    // but no file exists there yet.
                    if (m_bCreateMsg)
                    {
                        System.IO.File.Copy(p_strMailPath, strEMLFilePath);
                    }

                    objMail.Size = objChilkatEmail.Size;
                    if ((objChilkatEmail.HasHtmlBody()))
                        objMail.HTMLBody = objChilkatEmail.GetHtmlBody();
                    if ((objChilkatEmail.HasPlainTextBody()))
                        objMail.Body = objChilkatEmail.GetPlainTextBody();
                    if (null != objChilkatEmail.Subject)
                    {
                        objMail.Subject = objChilkatEmail.Subject;
                        objMail.ConversationTopic = objChilkatEmail.Subject;
                    }
                    else
                    {
                        objMail.Subject = "";
                        objMail.ConversationTopic = "";
                    }
                    objMail.SenderEmailAddress = objChilkatEmail.From;
                    objMail.SenderName = objChilkatEmail.FromName;

                    if ((objChilkatEmail.NumTo > 0))
                    {
                        string strTo = "";
                        // Addresses are joined with "; " as given, without cleaning: "a@x" and
                        // "b@y" give "a@x; b@y".
                        for (int iCntr = 0; iCntr < objChilkatEmail.NumTo; iCntr++)
                            strTo += objChilkatEmail.GetTo(iCntr) + "; ";
                        strTo = strTo.Trim( new char[] { ' '});
                        strTo = strTo.TrimEnd(new char[] { ';' });
                        objMail.To = strTo;
                    }

                    if ((objChilkatEmail.NumCC > 0))
                    {
                        string strCC = "";
                        for (int iCntr = 0; iCntr < objChilkatEmail.NumCC; iCntr++)
                            strCC += objChilkatEmail.GetCC(iCntr) + "; ";
                        strCC = strCC.Trim(new char[] { ' ' });
                        strCC = strCC.TrimEnd(new char[] { ';' });
                        objMail.CC = strCC;
                    }

                    if ((objChilkatEmail.NumBcc > 0))
                    {
                        string strBCC = "";
                        for (int iCntr = 0; iCntr < objChilkatEmail.NumBcc; iCntr++)
                            strBCC += objChilkatEmail.GetBcc(iCntr) + "; ";
                        strBCC = strBCC.Trim(new char[] { ' ' });
                        strBCC = strBCC.TrimEnd(new char[] { ';' });
                        objMail.BCC = strBCC;
                    }                                       
                    
                    // The three dates below share the single local date, as on the other Chilkat
                    // paths.
                    objMail.ReplyTo = objChilkatEmail.ReplyTo;

                    objMail.CreationTime = objChilkatEmail.LocalDate;
                    
                    objMail.SentOn = objChilkatEmail.LocalDate;
                    objMail.ReceivedDateTime = objChilkatEmail.LocalDate;

                    objMail.Attachments = new System.Collections.ArrayList();

                    // These loops have no per-item try. Null attachment data throws, aborts the
                    // whole method, and leaves the caller's mail unchanged, while rows already
                    // added stay in the table.
                    if ((objChilkatEmail.NumAttachments > 0))
                    {
                        TORTEZA.SysMessagingItems.Attachment objAttachment = null;
                        TORTEZA.SysMessagingItems.AttachmentID objAttchmentId = null;
                        string strAttachmentFileName = "";
                        Byte[] bytAttachment = null;

                        for (int iCounter = 0; iCounter < objChilkatEmail.NumAttachments; iCounter++)
                        {
                            strAttachmentFileName = objChilkatEmail.GetAttachmentFilename(iCounter);
                            bytAttachment = objChilkatEmail.GetAttachmentData(iCounter);
                            objAttachment = new TORTEZA.SysMessagingItems.Attachment();
                            objAttachment.FileName = strAttachmentFileName;
                            objAttachment.Extension = Path.GetExtension(strAttachmentFileName);
                            objAttachment.AsArray = bytAttachment;
                            objAttachment.FileSize = bytAttachment.Length;
                            objAttachment.DisplayName = strAttachmentFileName;

                            objAttachment.ContentID = objChilkatEmail.GetAttachmentContentID(iCounter);
                            objAttachment.Hidden = false;

                            // Attachment ids are fresh GUIDs. The table row written next is the
                            // only way to find them again on a re-read.
                            objAttchmentId = new AttachmentID();
                            objAttchmentId.m_strAttachmentID = System.Guid.NewGuid().ToString();
                            objAttchmentId.m_objItemType = TORTEZA.SysMessagingItems.IPMClassType.ipmMail;
                            objAttchmentId.m_objItemID = objMail.m_objMailID;
                            objAttachment.Attachment_ID = objAttchmentId;

                            objMail.Attachments.Add(objAttachment);
                            //
                            //Add details in datatable, which will be used to populate attachment arraylist 
                            //of inner mail
                            //
                            DataRow objDataRow = m_attachmentDTObj.NewRow();
                            // A typical row reads "m1", "<guid>", "C:\in\a.eml", "NORMAL", 0, -1.
                            // Index2 is -1 because this is a top-level item.
                            objDataRow[0] = objMail.m_objMailID.m_strMailID;
                            objDataRow[1] = objAttachment.Attachment_ID.m_strAttachmentID;
                            objDataRow[2] = p_strMailPath;
                            objDataRow[3] = AttachmentType.NORMAL.ToString();
                            objDataRow[4] = iCounter;
                            objDataRow[5] = -1;

                            m_attachmentDTObj.Rows.Add(objDataRow);
                        }
                    }

                    if ((objChilkatEmail.NumRelatedItems > 0))
                    {
                        TORTEZA.SysMessagingItems.Attachment objAttachment = null;
                        TORTEZA.SysMessagingItems.AttachmentID objAttchmentId = null;
                        string strAttachmentFileName = "";
                        Byte[] bytAttachment = null;

                        for (int iCounter = 0; iCounter < objChilkatEmail.NumRelatedItems; iCounter++)
                        {
                            strAttachmentFileName = objChilkatEmail.GetRelatedFilename(iCounter);
                            bytAttachment = objChilkatEmail.GetRelatedData(iCounter);
                            objAttachment = new TORTEZA.SysMessagingItems.Attachment();
                            objAttachment.FileName = strAttachmentFileName;
                            objAttachment.Extension = Path.GetExtension(strAttachmentFileName);
                            objAttachment.AsArray = bytAttachment;
                            objAttachment.FileSize = bytAttachment.Length;
                            objAttachment.DisplayName = strAttachmentFileName;
                            objAttachment.ContentID = objChilkatEmail.GetRelatedContentID(iCounter);
                            objAttachment.Hidden = true;

                            objAttchmentId = new AttachmentID();
                            objAttchmentId.m_strAttachmentID = System.Guid.NewGuid().ToString();
                            objAttchmentId.m_objItemType = TORTEZA.SysMessagingItems.IPMClassType.ipmMail;
                            objAttchmentId.m_objItemID = objMail.m_objMailID;
                            objAttachment.Attachment_ID = objAttchmentId;

                            objMail.Attachments.Add(objAttachment);
                            //
                            //Add details in datatable, which will be used to populate attachment arraylist 
                            //of inner mail
                            //
                            DataRow objDataRow = m_attachmentDTObj.NewRow();
                            objDataRow[0] = objMail.m_objMailID.m_strMailID;
                            objDataRow[1] = objAttachment.Attachment_ID.m_strAttachmentID; 
                            objDataRow[2] = p_strMailPath;
                            objDataRow[3] = AttachmentType.INLINE.ToString();
                            objDataRow[4] = iCounter;
                            objDataRow[5] = -1;

                            m_attachmentDTObj.Rows.Add(objDataRow);
                        }
                    }

                    // embedded emls
                    if ((objChilkatEmail.NumAttachedMessages > 0))
                    {
                        Chilkat.Email objMessageChilkatEmailObj = null;
                        TORTEZA.SysMessagingItems.Mail objInnerMail = null;
                        MailID objInnerMailId = null;
                        TORTEZA.SysMessagingItems.Attachment objAttachment = null;
                        TORTEZA.SysMessagingItems.AttachmentID objAttchmentId = null;

                        for (int iCounter = 0; iCounter < objChilkatEmail.NumAttachedMessages; iCounter++)
                        {
                            try
                            {

                                objMessageChilkatEmailObj = objChilkatEmail.GetAttachedMessage(iCounter);
                                if ((objMessageChilkatEmailObj != null))
                                {
                                    objInnerMail = new TORTEZA.SysMessagingItems.Mail();
                                    objInnerMailId = new MailID();
                                    objInnerMailId.m_objFolderID = p_objFolderId;
                                    objInnerMailId.m_strMailID = System.Guid.NewGuid().ToString();
                                    objInnerMailId.m_strGenericID = objInnerMailId.m_strMailID;
                                    objInnerMail.m_objMailID = objInnerMailId;

                                    // Passing true makes the helper record the inner message's
                                    // items as EMBEBED_NORMAL or EMBEBED_INLINE rows. Index1 is
                                    // this attached message's position and Index2 the inner item's
                                    // position.
                                    SetEmbededMsgProperty(ref objInnerMail, objMessageChilkatEmailObj, objMail.m_objMailID.m_strMailID, p_strMailPath, iCounter, true);

                                    objAttachment = new TORTEZA.SysMessagingItems.Attachment();
                                    objAttachment.EmbeddedMessage = objInnerMail;
                                    objAttachment.IsEmbeded = true;

                                    objAttchmentId = new AttachmentID();
                                    objAttchmentId.m_strAttachmentID = System.Guid.NewGuid().ToString();
                                    objAttchmentId.m_objItemType = TORTEZA.SysMessagingItems.IPMClassType.ipmMail;
                                    objAttchmentId.m_objItemID = objMail.m_objMailID;
                                    objAttachment.Attachment_ID = objAttchmentId;
                                
                                    objMail.Attachments.Add(objAttachment);

                                    //
                                    //Add details in datatable, which will be used to populate attachment arraylist 
                                    //of inner mail
                                    //
                                    DataRow objDataRow = m_attachmentDTObj.NewRow();
                                    objDataRow[0] = objMail.m_objMailID.m_strMailID;
                                    objDataRow[1] = objAttachment.Attachment_ID.m_strAttachmentID;
                                    objDataRow[2] = p_strMailPath;
                                    objDataRow[3] = AttachmentType.EMBEBED.ToString();
                                    objDataRow[4] = iCounter; // this is for attachment index
                                    objDataRow[5] = -1; // this is for attachment message index

                                    m_attachmentDTObj.Rows.Add(objDataRow);
                                }
                            }
                            catch (Exception ex)
                            {
                                this.m_objMSGAnalyserReaderLogger.LogError("MailAnalyser", "SetMailProperty", ex);
                            }
                        }
                    }
                }
                // Runs after a failed load as well, so the caller receives null in that case.
                p_objMail = objMail;
            }
            catch (Exception exp)
            {
                this.m_objMSGAnalyserReaderLogger.LogError("MailAnalyser", "SetMailProperty", exp);
            }

        }

        /// <summary>
        /// Used to set properties for embedded emails (inside emails as attachment)
        /// </summary>
        /// <param name="p_objMail"></param>
        /// <param name="p_objChilkatMail"></param>
        /// <param name="p_strParentmailId"></param>
        /// <param name="p_strMailPath"></param>
        /// <param name="p_iAttachIndex"></param>
        private void SetEmbededMsgProperty(ref TORTEZA.SysMessagingItems.Mail p_objMail, Chilkat.Email p_objChilkatMail, string p_strParentmailId, string p_strMailPath, int p_iAttachIndex, bool p_isAddToDT)
        {           

            try
            {
                // Fills the caller's inner Mail in place; the ref parameter is never reassigned.
                // The mail must already carry its MailID, which the attachment ids point back to.
                p_objMail.Size = p_objChilkatMail.Size;
                if ((p_objChilkatMail.HasHtmlBody()))
                    p_objMail.HTMLBody = p_objChilkatMail.GetHtmlBody();
                if ((p_objChilkatMail.HasPlainTextBody()))
                    p_objMail.Body = p_objChilkatMail.GetPlainTextBody();
                if (null != p_objChilkatMail.Subject)
                {
                    p_objMail.Subject = p_objChilkatMail.Subject;
                    p_objMail.ConversationTopic = p_objChilkatMail.Subject;
                }
                else
                {
                    p_objMail.Subject = "";
                    p_objMail.ConversationTopic = "";
                }
                p_objMail.SenderEmailAddress = p_objChilkatMail.From;
                p_objMail.SenderName = p_objChilkatMail.FromName;

                if ((p_objChilkatMail.NumTo > 0))
                {
                    string strTo = "";
                    for (int iCntr = 0; iCntr < p_objChilkatMail.NumTo; iCntr++)
                        strTo += p_objChilkatMail.GetTo(iCntr) + "; ";
                    strTo = strTo.Trim(new char[] { ' ' });
                    strTo = strTo.TrimEnd(new char[] { ';' });
                    p_objMail.To = strTo;
                }

                if ((p_objChilkatMail.NumCC > 0))
                {
                    string strCC = "";
                    for (int iCntr = 0; iCntr < p_objChilkatMail.NumCC; iCntr++)
                        strCC += p_objChilkatMail.GetCC(iCntr) + "; ";
                    strCC = strCC.Trim(new char[] { ' ' });
                    strCC = strCC.TrimEnd(new char[] { ';' });
                    p_objMail.CC = strCC;
                }

                if ((p_objChilkatMail.NumBcc > 0))
                {
                    string strBcc = "";
                    for (int iCntr = 0; iCntr < p_objChilkatMail.NumBcc; iCntr++)
                        strBcc += p_objChilkatMail.GetBcc(iCntr) + "; ";
                    strBcc = strBcc.Trim(new char[] { ' ' });
                    strBcc = strBcc.TrimEnd(new char[] { ';' });
                    p_objMail.BCC = strBcc;
                }

                p_objMail.ReplyTo = p_objChilkatMail.ReplyTo;
                p_objMail.CreationTime = p_objChilkatMail.LocalDate;
                p_objMail.SentOn = p_objChilkatMail.LocalDate;
                p_objMail.ReceivedDateTime = p_objChilkatMail.LocalDate;

                // The list is reset each call, so attachments from any earlier fill are discarded.
                p_objMail.Attachments = new ArrayList();

                // Each inner attachment is read inside its own try. One with null data is logged
                // and skipped, and the loop goes on with the next index.
                if ((p_objChilkatMail.NumAttachments > 0))
                {
                    TORTEZA.SysMessagingItems.Attachment objAttachment = null;
                    TORTEZA.SysMessagingItems.AttachmentID objAttchmentId = null;
                    string strAttachmentFileName = "";
                    Byte[] bytAttachment = null;
                    DataRow[] drAttachment = null;
                    for (int iCounter = 0; iCounter < p_objChilkatMail.NumAttachments; iCounter++)
                    {
                        try
                        {

                            strAttachmentFileName = p_objChilkatMail.GetAttachmentFilename(iCounter);
                            bytAttachment = p_objChilkatMail.GetAttachmentData(iCounter);
                            objAttachment = new TORTEZA.SysMessagingItems.Attachment();
                            objAttachment.FileName = strAttachmentFileName;
                            objAttachment.Extension = Path.GetExtension(strAttachmentFileName);
                            objAttachment.AsArray = bytAttachment;
                            objAttachment.FileSize = bytAttachment.Length;
                            objAttachment.DisplayName = strAttachmentFileName;

                            objAttachment.ContentID = p_objChilkatMail.GetAttachmentContentID(iCounter);
                            objAttachment.Hidden = false;

                            //
                            //Get Id From Datatable 
                            //
                            objAttchmentId = new AttachmentID();
                            //datatable has values m_mailId,m_Attachment_Id, msgpath, attachmenttype, first index, second index
                            //here we will check for mailId equal to current mail id
                            //and attachment type equal to embedded-normal
                            //and first index equal to parent attachment index
                            //and second index equal to current attachment index
                            //get Attachmentid from datatable and assign
                            //
                            drAttachment = m_attachmentDTObj.Select("MailId = '"
                                        + p_strParentmailId
                                        + "' AND AttachmentType ='"
                                        + AttachmentType.EMBEBED_NORMAL
                                        + "' AND Index1="
                                        + p_iAttachIndex 
                                        + "AND Index2 =" + iCounter); // in embedded messages, first index = attachment index and second=attachment message index
                            
                            // With no matching row, the attachment id stays null.
                            if (drAttachment.Length > 0)
                                objAttchmentId.m_strAttachmentID = drAttachment[0][1].ToString();

                            objAttchmentId.m_objItemType = TORTEZA.SysMessagingItems.IPMClassType.ipmMail;
                            objAttchmentId.m_objItemID = p_objMail.m_objMailID;
                            objAttachment.Attachment_ID = objAttchmentId;

                            p_objMail.Attachments.Add(objAttachment);
                            //
                            //Add details in datatable, which will be used to populate attachment arraylist 
                            //of inner mail
                            //
                            if (p_isAddToDT == true)
                            {
                                // Only the first scan writes rows, with the parent mail id, the
                                // attached message's position as Index1 and this item's position
                                // as Index2. A re-read passes false and writes none.
                                DataRow objDataRow = m_attachmentDTObj.NewRow();
                                objDataRow[0] = p_strParentmailId;
                                objDataRow[1] = objAttachment.Attachment_ID.m_strAttachmentID;
                                objDataRow[2] = p_strMailPath;
                                objDataRow[3] = AttachmentType.EMBEBED_NORMAL.ToString();
                                objDataRow[4] = p_iAttachIndex;
                                objDataRow[5] = iCounter;

                                m_attachmentDTObj.Rows.Add(objDataRow);
                            }
                        }
                        catch (Exception ex)
                        {
                            this.m_objMSGAnalyserReaderLogger.LogError("MailAnalyser", "SetEmbededMsgProperty", ex);
                        }
                    }
                }

                

                // Related items inside the attached message follow the same lookup and recording
                // as its attachments, typed EMBEBED_INLINE and marked hidden.
                if ((p_objChilkatMail.NumRelatedItems > 0))
                {
                    TORTEZA.SysMessagingItems.Attachment objAttachment = null;
                    TORTEZA.SysMessagingItems.AttachmentID objAttchmentId = null;
                    string strRelatedFileName = "";
                    Byte[] bytAttachment = null;
                    DataRow[] drAttachment = null;
                    for (int iCounter = 0; iCounter < p_objChilkatMail.NumRelatedItems; iCounter++)
                    {
                        try
                        {

                            strRelatedFileName = p_objChilkatMail.GetRelatedFilename(iCounter);
                            bytAttachment = p_objChilkatMail.GetRelatedData(iCounter);
                            objAttachment = new TORTEZA.SysMessagingItems.Attachment();
                            objAttachment.FileName = strRelatedFileName;
                            objAttachment.Extension = Path.GetExtension(strRelatedFileName);
                            objAttachment.AsArray = bytAttachment;
                            objAttachment.FileSize = bytAttachment.Length;
                            objAttachment.DisplayName = strRelatedFileName;
                            objAttachment.ContentID = p_objChilkatMail.GetRelatedContentID(iCounter);
                            objAttachment.Hidden = true;

                            //
                            //Get Id From Datatable 
                            //
                            objAttchmentId = new AttachmentID();
                            //datatable has values m_mailId,m_Attachment_Id, msgpath, attachmenttype, first index, second index
                            //here we will check for mailId equal to current mail id
                            //and attachment type equal to embedded-inline
                            //and first index equal to parent attachment index
                            //and second index equal to current attachment index
                            //get Attachmentid from datatable and assign
                            //
                            drAttachment = m_attachmentDTObj.Select("MailId = '"
                                        + p_strParentmailId
                                        + "' AND AttachmentType ='"
                                        + AttachmentType.EMBEBED_INLINE
                                        + "' AND Index1="
                                        + p_iAttachIndex
                                        + "AND Index2 =" + iCounter); // in embedded messages, first index = attachment index and second=attachment message index
                            
                            // A matched row supplies the stored id; otherwise the id stays null.
                            if (drAttachment.Length > 0)
                                objAttchmentId.m_strAttachmentID = drAttachment[0][1].ToString();
                            objAttchmentId.m_objItemType = TORTEZA.SysMessagingItems.IPMClassType.ipmMail;
                            objAttchmentId.m_objItemID = p_objMail.m_objMailID;
                            objAttachment.Attachment_ID = objAttchmentId;

                            p_objMail.Attachments.Add(objAttachment);
                            //
                            //Add details in datatable, which will be used to populate attachment arraylist 
                            //of inner mail
                            //
                            if (p_isAddToDT == true)
                            {
                                // The row matches the attachment row above except for its type
                                // text.
                                DataRow objDataRow = m_attachmentDTObj.NewRow();
                                objDataRow[0] = p_strParentmailId;
                                objDataRow[1] = objAttachment.Attachment_ID.m_strAttachmentID;
                                objDataRow[2] = p_strMailPath;
                                objDataRow[3] = AttachmentType.EMBEBED_INLINE.ToString();
                                objDataRow[4] = p_iAttachIndex;
                                objDataRow[5] = iCounter;

                                m_attachmentDTObj.Rows.Add(objDataRow);
                            }
                        }
                        catch (Exception ex)
                        {
                            this.m_objMSGAnalyserReaderLogger.LogError("MailAnalyser", "SetEmbededMsgProperty", ex);
                        }
                    }
                }
            }
            catch (Exception exp)
            {
                // A failure outside the per-item loops, such as reading the subject or addresses,
                // leaves the inner mail partly filled but still attached to its parent.
                this.m_objMSGAnalyserReaderLogger.LogError("MailAnalyser", "SetEmbededMsgProperty", exp);
            }
        }

        #endregion

        #endregion

    }
    #endregion
}
