/*
 * Checks the discovery and scan side of a reader. A reader raises one mailbox, and that mailbox
 * has one folder, the folder of .msg files. A scan raises every mail with its properties and
 * attachments, and writes the attachments and an EML copy into the destination folder. The tests
 * also check that scanning a folder that does not exist yields no mails, and that an error is
 * appended to the log as a dated, tab-separated line.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

using TORTEZA.Reader;
using TORTEZA.SysMessagingItems;
using Xunit;

using static MessageProcessor.Tests.TestMail;

namespace MessageProcessor.Tests
{
    public class FolderScanTests
    {
        [Fact]
        public void TheMailboxRaisesTheFolderOfMsgFiles_ButNotForAMissingOrEmptyId()
        {
            string strFolder = NewFolder();
            IReader objReader = NewReader(strFolder, NewFolder());
            Mailbox objMailbox = null;
            List<Folder> lstFolders = new List<Folder>();
            objReader.eGetMailbox += delegate (Mailbox p_objMailbox) { objMailbox = p_objMailbox; };
            objReader.eGetFolder += delegate (Folder p_objFolder) { lstFolders.Add(p_objFolder); };

            // The reader raises exactly one mailbox, and that mailbox's reader id is the reader's
            // GUID as a string.
            Assert.Equal(1u, objReader.GetAllMailBoxes());
            Assert.Equal(objReader.GetReaderGuid().ToString(), objMailbox.m_objMailboxID.m_strReaderID);
            // A null mailbox id raises no folder, and neither does an id whose mailbox part is
            // empty (next line). Only the mailbox's own id raises the folder.
            objReader.GetAllFolders(null);
            objReader.GetAllFolders(new MailboxID(objMailbox.m_objMailboxID.m_strReaderID, ""));
            Assert.Empty(lstFolders);

            objReader.GetAllFolders(objMailbox.m_objMailboxID);
            Assert.Equal(strFolder, ((MessageId)Assert.Single(lstFolders).m_objFolderID).m_strFolderPath);
        }

        [Fact]
        public void AScanRaisesEveryMailWithItsPropertiesAndWritesItsCopies()
        {
            string strFolder = NewFolder();
            // This destination folder does not exist yet, so the scan must create it before it
            // writes any copies.
            string strDest = Path.Combine(NewFolder(), "not yet made");
            WriteMsg(strFolder, "first.msg", "First", delegate (MsgKit.Email p_objEmail)
            {
                p_objEmail.BodyHtml = "<p>First</p>";
                p_objEmail.InternetMessageId = "<first@example.com>";
                p_objEmail.Attachments.Add(new MemoryStream(new byte[] { 1, 2, 3 }), "data.bin");
            });
            // Both mails carry an attachment named data.bin. One copy keeps that plain name and
            // the other gets a different file in the same folder. The asserts below tell them
            // apart by their bytes.
            WriteMsg(strFolder, "second.msg", "Second", delegate (MsgKit.Email p_objEmail)
            {
                p_objEmail.Attachments.Add(new MemoryStream(new byte[] { 4 }), "data.bin");
            });

            uint uiCount;
            List<Mail> lstMails = Scan(NewReader(strFolder, strDest), out uiCount);

            Assert.Equal(2u, uiCount);
            Assert.Equal(2, lstMails.Count);
            Mail objMail = lstMails.Single(p_objMail => p_objMail.Subject == "First");
            Assert.Equal("First", objMail.ConversationTopic);
            Assert.Equal("IPM.Note", objMail.IPMClass);
            // WriteMsg's mails are sent on 6 May 2024 at 07:08:09 UTC, and the reader reports
            // SentOn in local time.
            Assert.Equal(new DateTime(2024, 5, 6, 7, 8, 9, DateTimeKind.Utc).ToLocalTime(), objMail.SentOn);
            Assert.Equal("Body of First", objMail.Body.TrimEnd());
            // 3 means Html on the BodyContentType scale, because this mail has an HTML body.
            Assert.Equal(3, objMail.BodyFormat);
            Assert.Contains("<p>First</p>", objMail.HTMLBody);
            // Outlook recipients come out as the name followed directly by the address in angle
            // brackets, with no space between them.
            Assert.Equal("To One<to@example.com>", objMail.To);
            Assert.Equal("Cc One<cc@example.com>", objMail.CC);
            Assert.Equal("Bcc One<bcc@example.com>", objMail.BCC);
            Assert.Equal("Sender Name", objMail.SenderName);
            Assert.Equal("sender@example.com", objMail.SenderEmailAddress);
            Assert.Equal("SMTP", objMail.SenderEmailType);
            Assert.Equal("<first@example.com>", objMail.InternetMessageID);
            // Size is the byte length of the .msg file on disk.
            Assert.Equal(new FileInfo(Path.Combine(strFolder, "first.msg")).Length, objMail.Size);
            Assert.Equal("first.msg", objMail.m_objMailID.m_strMailID);

            Attachment objAttachment = (Attachment)Assert.Single(objMail.Attachments);
            Assert.Equal("data.bin", objAttachment.FileName);
            Attachment objSecond = (Attachment)Assert.Single(lstMails.Single(p_objMail => p_objMail.Subject == "Second").Attachments);
            Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(objAttachment.Attachment_Path));
            Assert.Equal(new byte[] { 4 }, File.ReadAllBytes(objSecond.Attachment_Path));
            Assert.Contains(Path.Combine(strDest, "data.bin"), new[] { objAttachment.Attachment_Path, objSecond.Attachment_Path });
            Assert.Equal(strDest, Path.GetDirectoryName(objSecond.Attachment_Path));

            Assert.Equal(strDest, Path.GetDirectoryName(objMail.m_strEMLFilePath));
            Assert.Contains("Subject: First", File.ReadAllText(objMail.m_strEMLFilePath));
            // The MD5 is 32 upper-case hex digits, one pair for each of its 16 bytes. The two
            // mails have different content, so their sums differ.
            Assert.Matches("^[0-9A-F]{32}$", objMail.MD5);
            Assert.NotEqual(objMail.MD5, lstMails.Single(p_objMail => p_objMail.Subject == "Second").MD5);
        }

        [Fact]
        public void AScanOfAFolderThatIsNotThereCompletesWithNone()
        {
            uint uiCount;
            List<Mail> lstMails = Scan(NewReader(Path.Combine(NewFolder(), "missing"), NewFolder()), out uiCount);

            // A missing source folder is not an error here: the scan completes with a count of 0
            // and raises no mails.
            Assert.Equal(0u, uiCount);
            Assert.Empty(lstMails);
        }

        [Fact]
        public void AnErrorIsAppendedToTheLogAsADatedLine()
        {
            string strFolder = NewFolder();
            WriteMsg(strFolder, "mail.msg", "Logged");
            uint uiCount;

            // The Aspose.Email stub's SetLicense throws for every licence, and a scan logs that
            // failure. The regex checks the line's shape: a yyyy-MM-dd HH:mm:ss timestamp, then
            // the source, the method and the message, each after a tab.
            string strAppended = LoggedDuring(delegate { Scan(NewReader(strFolder, NewFolder()), out uiCount); });

            Assert.Matches(new Regex(@"^\d{4}-\d\d-\d\d \d\d:\d\d:\d\d\tMailAnalyser\tgetMailObj\tUnable to find the licence file\.\r?$", RegexOptions.Multiline), strAppended);
        }
    }
}
