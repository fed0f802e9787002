/*
 * Checks how a scanned mail's attachment kinds and body formats come out. An inline image in an
 * HTML mail is hidden and keeps its content id. An attached .msg file becomes an embedded message
 * with its own fields. An RTF body is kept as it was written. A MIME message saved under a .msg
 * name is still read with all its parts. Each test writes a single file into a fresh folder and
 * scans it through ScanOne.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

using MimeKit;
using TORTEZA.SysMessagingItems;
using Xunit;

using static MessageProcessor.Tests.TestMail;

namespace MessageProcessor.Tests
{
    public class MailContentTests
    {
        private static Mail ScanOne(string p_strFolder)
        {
            uint uiCount;
            // Assert.Single fails the test unless the scan raised exactly one mail.
            return Assert.Single(Scan(NewReader(p_strFolder, NewFolder()), out uiCount));
        }

        private static void AddInlineImage(MsgKit.Email p_objEmail)
        {
            // Adds a two-byte image named image.png, marked inline with the content id image1.
            p_objEmail.Attachments.Add(new MemoryStream(new byte[] { 4, 5 }), "image.png", -1, true, "image1");
        }

        [Fact]
        public void AnInlineImageOfAnHtmlMailIsHidden_AndAnAttachedMsgIsEmbedded()
        {
            string strInner = WriteMsg(NewFolder(), "inner.msg", "Inner");
            string strFolder = NewFolder();
            WriteMsg(strFolder, "outer.msg", "Outer", delegate (MsgKit.Email p_objEmail)
            {
                p_objEmail.BodyHtml = "<p><img src=\"cid:image1\"></p>";
                p_objEmail.Attachments.Add(new MemoryStream(new byte[] { 1, 2, 3 }), "data.bin");
                AddInlineImage(p_objEmail);
                // Adding a .msg file's path attaches an Outlook item, not a plain file.
                p_objEmail.Attachments.Add(strInner);
            });

            List<Attachment> lstAttachments = ScanOne(strFolder).Attachments.Cast<Attachment>().ToList();

            // The attachments keep the order in which they were added to the mail.
            Assert.Equal(new[] { "data.bin", "image.png", "inner.msg" }, lstAttachments.Select(p_objAttachment => p_objAttachment.FileName));
            Assert.False(lstAttachments[0].Hidden);
            // The image is hidden because the HTML body refers to it through cid:image1.
            Assert.True(lstAttachments[1].Hidden);
            Assert.Equal("image1", lstAttachments[1].ContentID);
            Assert.True(lstAttachments[2].IsEmbeded);
            Assert.Equal("Inner", lstAttachments[2].EmbeddedMessage.Subject);
            // The embedded message is read as a full mail, with WriteMsg's default recipients.
            Assert.Equal("To One<to@example.com>", lstAttachments[2].EmbeddedMessage.To);
        }

        [Fact]
        public void NoAttachmentOfAPlainTextMailIsHidden()
        {
            string strFolder = NewFolder();
            // The same inline image, added to a mail without an HTML body, is reported as an
            // ordinary visible attachment with no content id.
            WriteMsg(strFolder, "plain.msg", "Plain", AddInlineImage);

            Attachment objAttachment = (Attachment)Assert.Single(ScanOne(strFolder).Attachments);

            Assert.False(objAttachment.Hidden);
            Assert.Null(objAttachment.ContentID);
        }

        [Fact]
        public void AnRtfMailIsReadWithItsRtfBody()
        {
            string strFolder = NewFolder();
            WriteMsg(strFolder, "rtf.msg", "Rtf", delegate (MsgKit.Email p_objEmail) { p_objEmail.BodyRtf = @"{\rtf1\ansi Rich}"; });

            Mail objMail = ScanOne(strFolder);

            // 2 means Rtf on the body format scale. This mail has no HTML body, so HTMLBody stays
            // null.
            Assert.Equal(2, objMail.BodyFormat);
            Assert.Equal(@"{\rtf1\ansi Rich}", objMail.RTFBody);
            Assert.Null(objMail.HTMLBody);
        }

        [Fact]
        public void AMimeMessageSavedAsMsgIsReadWithItsPartsAndAttachedMessages()
        {
            MimeMessage objInner = new MimeMessage();
            objInner.From.Add(new MailboxAddress("Inner Sender", "inner@example.com"));
            objInner.Subject = "Forwarded";
            objInner.Body = new TextPart("plain") { Text = "Forwarded body" };

            MimeMessage objMessage = new MimeMessage();
            objMessage.From.Add(new MailboxAddress("Mime Sender", "mime@example.com"));
            objMessage.To.Add(new MailboxAddress("To One", "to@example.com"));
            objMessage.To.Add(new MailboxAddress("", "two@example.com"));
            objMessage.Cc.Add(new MailboxAddress("Cc One", "cc@example.com"));
            objMessage.Headers.Add(HeaderId.Cc, "<<>kim@example.io");
            objMessage.Subject = "Mime subject";
            objMessage.Date = new DateTimeOffset(2023, 3, 4, 5, 6, 7, TimeSpan.FromHours(2));
            BodyBuilder objBuilder = new BodyBuilder { TextBody = "Mime text", HtmlBody = "<p>Mime <img src=\"cid:logo\"></p>" };
            objBuilder.LinkedResources.Add("logo.png", new byte[] { 7, 8 }).ContentId = "logo";
            objBuilder.Attachments.Add("notes.txt", Encoding.UTF8.GetBytes("notes"));
            objBuilder.Attachments.Add(new MessagePart { Message = objInner });
            objMessage.Body = objBuilder.ToMessageBody();
            string strFolder = NewFolder();
            // The file holds MIME text, not an Outlook compound file, even though its name ends in
            // .msg.
            objMessage.WriteTo(Path.Combine(strFolder, "mime.msg"));

            Mail objMail = ScanOne(strFolder);

            Assert.Equal("Mime subject", objMail.Subject);
            Assert.Equal("Mime Sender", objMail.SenderName);
            Assert.Equal("mime@example.com", objMail.SenderEmailAddress);
            // Recipients of a MIME mail are joined by "; ". A named recipient gets a space before
            // the bracketed address, unlike the Outlook form, and a bare address stands alone.
            Assert.Equal("To One <to@example.com>; two@example.com", objMail.To);
            Assert.Equal("Cc One <cc@example.com>; kim@example.io", objMail.CC);
            // The date 05:06:07 at +02:00 is 03:06:07 UTC, and the reader reports it in local
            // time.
            Assert.Equal(objMessage.Date.LocalDateTime, objMail.SentOn);
            Assert.Equal("Mime text", objMail.Body.TrimEnd());
            Assert.Contains("cid:logo", objMail.HTMLBody);
            List<Attachment> lstAttachments = objMail.Attachments.Cast<Attachment>().ToList();
            // The expected order is notes.txt, then logo.png, then the attached message. The logo
            // was added to the builder first, yet it comes second.
            Assert.Equal(3, lstAttachments.Count);
            Assert.Equal("notes.txt", lstAttachments[0].FileName);
            Assert.Equal(Encoding.UTF8.GetBytes("notes"), lstAttachments[0].AsArray);
            Assert.False(lstAttachments[0].Hidden);
            Assert.Equal("logo.png", lstAttachments[1].FileName);
            Assert.True(lstAttachments[1].Hidden);
            Assert.Equal("logo", lstAttachments[1].ContentID);
            Assert.True(lstAttachments[2].IsEmbeded);
            Assert.Equal("Forwarded", lstAttachments[2].EmbeddedMessage.Subject);
            Assert.Equal("Forwarded body", lstAttachments[2].EmbeddedMessage.Body.TrimEnd());
        }
    }
}
