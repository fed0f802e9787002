/*
 * Loads the MSGReader class from the MessageProcessor assembly by name, builds it from the two
 * command-line folders and a fresh GUID string, and prints the mails it reports. Main subscribes
 * to the reader's events first. It then calls GetAllMailBoxes, GetAllFolders and GetFolderItems in
 * that order, each using the mailbox or folder that the previous call's event stored in a local.
 * The run ends when the completion handler signals a ManualResetEvent that Main waits on.
 */
using System;
using System.Threading;

using TORTEZA.Reader;
using TORTEZA.SysMessagingItems;

namespace MsgScan
{
    #region class Program
    /// <summary>
    ///  The host's part: loads the MSG reader plug-in by name, asks it for its mailbox, the mailbox's
    ///  folder and the folder's items, and prints each mail as it arrives.
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] p_strArgs)
        {
            if (p_strArgs.Length != 2)
            {
                Console.Error.WriteLine("usage: MsgScan <folder of .msg files> <destination folder>");
                // Exit code 2 marks a wrong argument count; the other return gives 0 after
                // completion.
                return 2;
            }

            // Passing true makes a missing assembly or type throw here instead of returning null.
            Type objReaderType = Type.GetType("TORTEZA.MsgEngine.MSGReader, MessageProcessor", true);
            // Activator picks a constructor taking three strings: the source folder, the
            // destination folder and the new GUID text.
            IReader objReader = (IReader)Activator.CreateInstance(objReaderType, p_strArgs[0], p_strArgs[1], Guid.NewGuid().ToString());
            ManualResetEvent objDone = new ManualResetEvent(false);
            Mailbox objMailbox = null;
            Folder objFolder = null;

            objReader.eGetMailbox += delegate (Mailbox p_objMailbox) { objMailbox = p_objMailbox; };
            objReader.eGetFolder += delegate (Folder p_objFolder) { objFolder = p_objFolder; };
            objReader.eGetMail += printMail;
            objReader.eFolderItemsCompletion += delegate (ClsFolderCompletion p_objCompletion)
            {
                Console.WriteLine("Completed: " + p_objCompletion.m_uiFolderItemsCnt + " mail(s) read.");
                objDone.Set();
            };

            objReader.GetAllMailBoxes();
            // The mailbox handler must have run during GetAllMailBoxes, or objMailbox is still
            // null and this line throws; objFolder below depends on GetAllFolders in the same way.
            objReader.GetAllFolders(objMailbox.m_objMailboxID);
            // The folder id must be a MessageId, or the cast throws InvalidCastException.
            Console.WriteLine("Folder: " + ((MessageId)objFolder.m_objFolderID).m_strFolderPath);
            objReader.GetFolderItems(objFolder.m_objFolderID);
            // The event stays signalled once set, so this also returns at once when completion was
            // raised inside GetFolderItems.
            objDone.WaitOne();
            return 0;
        }

        private static void printMail(Mail p_objMail)
        {
            // A null mail is skipped without output.
            if (p_objMail == null)
                return;
            Console.WriteLine();
            Console.WriteLine("Mail     " + p_objMail.m_objMailID.m_strMailID);
            Console.WriteLine("From     " + p_objMail.SenderName + " <" + p_objMail.SenderEmailAddress + ">");
            Console.WriteLine("To       " + p_objMail.To);
            Console.WriteLine("CC       " + p_objMail.CC);
            Console.WriteLine("BCC      " + p_objMail.BCC);
            Console.WriteLine("Subject  " + p_objMail.Subject);
            Console.WriteLine("Sent     " + p_objMail.SentOn);
            if (p_objMail.Attachments != null)
            {
                foreach (Attachment objAttachment in p_objMail.Attachments)
                {
                    Console.WriteLine("Attached " + objAttachment.FileName + " (" + objAttachment.FileSize + " bytes)"
                                      + (objAttachment.Hidden ? " hidden" : "") + (objAttachment.IsEmbeded ? " embedded mail" : ""));
                }
            }
            Console.WriteLine("EML      " + p_objMail.m_strEMLFilePath);
            Console.WriteLine("MD5      " + p_objMail.MD5);
        }
    }
    #endregion
}
