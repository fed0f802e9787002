/*
 * Checks when a reader restores its state and when it reads at all. A reader restores only from a
 * file in its own saved form: a BinaryFormatter Hashtable of mails followed by a GUID, holding
 * only types that SavedStateBinder allows. StopProcess halts all reading until Reset is called,
 * and a stopped reader also refuses to restore.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

using TORTEZA.MailExaminerCommon;
using TORTEZA.MsgEngine;
using TORTEZA.Reader;
using TORTEZA.SysMessagingItems;
using Xunit;

using static MessageProcessor.Tests.TestMail;

namespace MessageProcessor.Tests
{
    public class StateTests
    {
        [Fact]
        public void ASavedReaderIsRestoredWithItsGuid_AndNothingElseIs()
        {
            string strFolder = NewFolder();
            string strStatePath = Path.Combine(strFolder, "reader.state");
            Guid objGuid = Guid.NewGuid();
            Hashtable objMails = new Hashtable();
            objMails["first.msg"] = new Mail { Subject = "Saved", m_objMailID = new MailID("reader", "mailbox", "folder", "first.msg"),
                                               Attachments = new ArrayList { new Attachment { AsArray = new byte[] { 1 }, Attachment_ID = new AttachmentID() } } };
            // Writes the mails table and then the GUID into one stream, one after the other. This
            // is the layout DeSerialize reads back.
            Action<string, Hashtable> objSave = delegate (string p_strPath, Hashtable p_objMails)
            {
                using (FileStream objStream = File.Create(p_strPath))
                {
                    BinaryFormatter objFormatter = new BinaryFormatter();
                    objFormatter.Serialize(objStream, p_objMails);
                    objFormatter.Serialize(objStream, objGuid);
                }
            };
            objSave(strStatePath, objMails);
            string strOtherPath = Path.Combine(strFolder, "other.state");
            File.WriteAllText(strOtherPath, "not a saved reader");
            string strNoMailsPath = Path.Combine(strFolder, "nomails.state");
            // Version is not among the types SavedStateBinder lets through: it allows Hashtable,
            // ArrayList, Guid and the types in Mail's namespace. So reading this file fails.
            objSave(strNoMailsPath, new Hashtable { { "first.msg", new Version(1, 2) } });
            IReader objReader = new MSGReader(new DeSerialiseParams { m_strDeserialiseFilePath = strStatePath, m_strDestinationPath = NewFolder() }, "");

            Assert.True(objReader.DeSerialize(strStatePath));
            Assert.Equal(objGuid, objReader.GetReaderGuid());

            // An empty path, a missing file, plain text and a file holding a disallowed type each
            // give false. None of them throws out of DeSerialize.
            Assert.False(objReader.DeSerialize(""));
            Assert.False(objReader.DeSerialize(Path.Combine(strFolder, "missing.state")));
            Assert.False(objReader.DeSerialize(strOtherPath));
            Assert.False(objReader.DeSerialize(strNoMailsPath));
            // Once the reader is stopped, even the valid state file that restored a moment ago is
            // refused.
            objReader.StopProcess();
            Assert.False(objReader.DeSerialize(strStatePath));
        }

        [Fact]
        public void AStoppedReaderReadsNothingUntilItIsReset()
        {
            string strFolder = NewFolder();
            WriteMsg(strFolder, "first.msg", "First");
            WriteMsg(strFolder, "second.msg", "Second");
            IReader objReader = NewReader(strFolder, NewFolder());
            uint uiCount;

            Assert.True(objReader.StopProcess());
            // The first StopProcess answers true. The second answers false because the reader is
            // already stopped.
            Assert.False(objReader.StopProcess());
            List<Mail> lstMails = Scan(objReader, out uiCount);
            Assert.Equal(0u, uiCount);
            Assert.Empty(lstMails);

            // Reset clears the stop, so the next scan reads and counts both files.
            objReader.Reset();
            lstMails = Scan(objReader, out uiCount);
            Assert.Equal(2u, uiCount);
            Assert.Equal(2, lstMails.Count);
        }
    }
}
