using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;

using TORTEZA.MsgEngine;
using TORTEZA.Reader;
using TORTEZA.SysMessagingItems;
using Xunit;

// Every reader writes to the one static MessageClass.TempMailPath: readers must not run side by side.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MessageProcessor.Tests
{
    /// <summary>
    ///  Makes the test inputs (folders and Outlook .msg files) and joins a reader as its host does.
    /// </summary>
    internal static class TestMail
    {
        public static string NewFolder()
        {
            // A fresh folder with a GUID name, so tests never share files.
            string strPath = Path.Combine(Path.GetTempPath(), "MessageProcessor.Tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(strPath);
            return strPath;
        }

        /// <summary>
        ///  Writes a .msg file from Sender Name to To One, Cc One and Bcc One, with a plain body, then
        ///  lets p_objFill add to it.
        /// </summary>
        public static string WriteMsg(string p_strFolder, string p_strFileName, string p_strSubject, Action<MsgKit.Email> p_objFill = null)
        {
            string strPath = Path.Combine(p_strFolder, p_strFileName);
            using (MsgKit.Email objEmail = new MsgKit.Email(new MsgKit.Sender("sender@example.com", "Sender Name"), p_strSubject))
            {
                objEmail.Recipients.AddTo("to@example.com", "To One");
                objEmail.Recipients.AddCc("cc@example.com", "Cc One");
                objEmail.Recipients.AddBcc("bcc@example.com", "Bcc One");
                objEmail.BodyText = "Body of " + p_strSubject;
                // The fixed send time is 6 May 2024 07:08:09 UTC, inside the InMay2024 window of
                // FetchTests.
                objEmail.SentOn = new DateTime(2024, 5, 6, 7, 8, 9, DateTimeKind.Utc);
                if (p_objFill != null)
                    p_objFill(objEmail);
                objEmail.Save(strPath);
            }
            return strPath;
        }

        /// <summary>
        ///  What the reader's error log gained while p_objAction ran.
        /// </summary>
        public static string LoggedDuring(Action p_objAction)
        {
            string strLogPath = Path.Combine(AppContext.BaseDirectory, "MailAnalyser.log");
            // The log may not exist before the action, so counting starts at 0.
            long lStart = File.Exists(strLogPath) ? new FileInfo(strLogPath).Length : 0;
            p_objAction();
            // Only the bytes appended after lStart are returned. The cast to int limits this to
            // logs under 2 GB.
            return Encoding.UTF8.GetString(File.ReadAllBytes(strLogPath).Skip((int)lStart).ToArray());
        }

        public static MSGReader NewReader(string p_strFolder, string p_strDestFolder)
        {
            return new MSGReader(p_strFolder, p_strDestFolder, Guid.NewGuid().ToString());
        }

        /// <summary>
        ///  As the host: the reader's mailbox, its folder, then the folder's items read in the background.
        ///  Answers the mails raised and the count the completion carries.
        /// </summary>
        public static List<Mail> Scan(IReader p_objReader, out uint p_uiCount)
        {
            List<Mail> lstMails = new List<Mail>();
            Mailbox objMailbox = null;
            Folder objFolder = null;
            uint uiCount = 0;
            ManualResetEventSlim objDone = new ManualResetEventSlim();
            p_objReader.eGetMailbox += delegate (Mailbox p_objMailbox) { objMailbox = p_objMailbox; };
            p_objReader.eGetFolder += delegate (Folder p_objFolder) { objFolder = p_objFolder; };
            p_objReader.eGetMail += delegate (Mail p_objMail) { lstMails.Add(p_objMail); };
            // The completion comes from a background thread. objDone hands the count back to this
            // thread.
            p_objReader.eFolderItemsCompletion += delegate (ClsFolderCompletion p_objCompletion)
            {
                uiCount = p_objCompletion.m_uiFolderItemsCnt;
                objDone.Set();
            };

            // The order matters. The mailbox and folder events fire during these calls and fill
            // objMailbox and objFolder, which the next call needs.
            p_objReader.GetAllMailBoxes();
            p_objReader.GetAllFolders(objMailbox.m_objMailboxID);
            p_objReader.GetFolderItems(objFolder.m_objFolderID);
            // The wait is bounded, so a completion that never comes fails the test instead of
            // hanging it.
            Assert.True(objDone.Wait(TimeSpan.FromMinutes(1)));
            p_uiCount = uiCount;
            return lstMails;
        }
    }
}
