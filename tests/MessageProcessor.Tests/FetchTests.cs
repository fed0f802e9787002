/*
 * Checks that an MSGReader can fetch mails and attachments again after a scan, in four ways: by a
 * folder's items, by one mail id, by a list of mail ids and by an attachment id. Each test builds
 * its own reader over a folder that the constructor fills with two .msg files: "First" carries a
 * three-byte attachment and "Second" carries none. A fetch by id finds only mails in folders the
 * reader has already scanned. A date filter can make a fetch return null, and scan mode returns a
 * mail without writing its EML copy.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using TORTEZA.MailExaminerCommon;
using TORTEZA.MsgEngine;
using TORTEZA.Reader;
using TORTEZA.Reader.Reader2;
using TORTEZA.SysMessagingItems;
using Xunit;

using static MessageProcessor.Tests.TestMail;

namespace MessageProcessor.Tests
{
    public class FetchTests
    {
        /// <summary>
        /// xUnit creates a new FetchTests instance for each test, so every test gets a fresh folder
        /// and freshly written files.
        /// </summary>
        private readonly string m_strFolder = NewFolder();

        public FetchTests()
        {
            WriteMsg(m_strFolder, "first.msg", "First", delegate (MsgKit.Email p_objEmail)
            {
                p_objEmail.Attachments.Add(new MemoryStream(new byte[] { 1, 2, 3 }), "data.bin");
            });
            WriteMsg(m_strFolder, "second.msg", "Second");
        }

        /// <summary>
        /// The filter runs from midnight on 1 May to midnight on 1 June 2024. WriteMsg's mails are
        /// sent on 6 May 2024 (FolderScanTests asserts this), so they fall inside it.
        /// </summary>
        private static GetParams InMay2024(Mode p_objMode)
        {
            return new GetParams { EnumMode = p_objMode, ObjectFilter = new ObjectFilter { StartDate = new DateTime(2024, 5, 1), EndDate = new DateTime(2024, 6, 1) } };
        }

        [Fact]
        public void AScanOnTheCallersThreadAnswersTheFileCount_AndItsMailsCanBeFetchedAgain()
        {
            MSGReader objReader = NewReader(m_strFolder, NewFolder());
            List<Mail> lstMails = new List<Mail>();
            ((IReader)objReader).eGetMail += delegate (Mail p_objMail) { lstMails.Add(p_objMail); };
            MessageId objFolderId = new MessageId { m_strFolderID = "folder", m_strFolderPath = m_strFolder };

            // The answer 2 is the number of files. eGetMail is raised for each mail before
            // GetFolderItems returns, so lstMails is already full on the next line.
            Assert.Equal(2u, ((IReader2)objReader).GetFolderItems(new GetParams(), objFolderId));

            Assert.Equal(new[] { "First", "Second" }, lstMails.Select(p_objMail => p_objMail.Subject).OrderBy(p_strSubject => p_strSubject));
            Assert.Equal("First", ((IReader)objReader).GetMail(lstMails.Single(p_objMail => p_objMail.Subject == "First").m_objMailID).Subject);
        }

        [Fact]
        public void AMailIsFetchedAgainById_UnlessTheFilterExcludesItOrItsFolderWasNeverScanned()
        {
            MSGReader objReader = NewReader(m_strFolder, NewFolder());
            uint uiCount;
            MailID objMailId = Scan(objReader, out uiCount).Single(p_objMail => p_objMail.Subject == "First").m_objMailID;

            Mail objMail = ((IReader)objReader).GetMail(objMailId);
            Assert.Equal("First", objMail.Subject);
            Assert.Equal("data.bin", ((Attachment)Assert.Single(objMail.Attachments)).FileName);

            GetParams objOutside = InMay2024(Mode.eComplitNMode);
            objOutside.ObjectFilter.StartDate = new DateTime(2024, 5, 7);
            // Moving the start to 7 May leaves the 6 May mail outside the filter, so the fetch
            // gives null instead of the mail.
            Assert.Null(((IReader2)objReader).GetMail(objOutside, objMailId));

            Mail objScanned = ((IReader2)objReader).GetMail(InMay2024(Mode.eScanMode), objMailId);
            Assert.Equal("First", objScanned.Subject);
            // In eScanMode the mail comes back without its EML copy being written to disk. The
            // eComplitNMode fetch on the next line does write it.
            Assert.False(File.Exists(objScanned.m_strEMLFilePath));
            Assert.True(File.Exists(((IReader2)objReader).GetMail(InMay2024(Mode.eComplitNMode), objMailId).m_strEMLFilePath));

            // No scan has seen the folder id "never scanned", so this lookup gives null even
            // though first.msg exists on disk.
            Assert.Null(((IReader)objReader).GetMail(new MailID("reader", "mailbox", "never scanned", "first.msg")));
        }

        [Fact]
        public void AListOfMailIdsRaisesAndCountsEachMail()
        {
            MSGReader objReader = NewReader(m_strFolder, NewFolder());
            uint uiCount;
            MailID[] objMailIds = Scan(objReader, out uiCount).Select(p_objMail => p_objMail.m_objMailID).ToArray();
            List<Mail> lstMails = new List<Mail>();
            ((IReader)objReader).eGetMail += delegate (Mail p_objMail) { lstMails.Add(p_objMail); };

            // Each id is fetched and raised through eGetMail. The return value counts the mails
            // raised, here both of them.
            Assert.Equal(2u, ((IReader2)objReader).GetMailList(new GetParams(), objMailIds));
            Assert.Equal(2, lstMails.Count);
        }

        [Fact]
        public void AnAttachmentIsFetchedById_AndAnIdOfAFolderNeverScannedIsLogged()
        {
            MSGReader objReader = NewReader(m_strFolder, NewFolder());
            uint uiCount;
            Mail objMail = Scan(objReader, out uiCount).Single(p_objMail => p_objMail.Subject == "First");
            AttachmentID objAttachmentId = ((Attachment)objMail.Attachments[0]).Attachment_ID;

            Attachment objAttachment = ((IReader)objReader).GetAttachment(objAttachmentId);
            Assert.Equal("data.bin", objAttachment.FileName);
            Assert.Equal(new byte[] { 1, 2, 3 }, objAttachment.AsArray);

            Attachment objNotFound = objAttachment;
            // LoggedDuring returns the text appended to the log while the delegate runs. The
            // expected line is tab-separated, with the method name before the message.
            string strLogged = LoggedDuring(delegate { objNotFound = ((IReader)objReader).GetAttachment(new AttachmentID("reader", "mailbox", "never scanned", "first.msg", "0")); });
            Assert.Null(objNotFound);
            Assert.Contains("\tGetAttachment\tFolder id not found.", strLogged);
        }
    }
}
