/*
 * Builds one BravaraMailMessage with Chinese names, a reply address, a receipt flag, text and HTML
 * bodies and an optional attachment, and checks it two ways. Its LumiSoft MIME form is parsed back
 * with MimeKit field by field. BravaraSmtp sends it and a System.Net.Mail message to
 * LoopbackSmtpServer, with and without authentication.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using BrideRia;
using LumiSoft.Net.MIME;
using MimeKit;
using Xunit;

namespace Tests
{
    public class MailTests
    {
        /// <summary>
        /// With a null path no attachment is added, as the SMTP test uses it.
        /// </summary>
        static BravaraMailMessage NewMessage(string attachmentPath)
        {
            var msg = new BravaraMailMessage
            {
                From = new BrideRia.MailAddress("from@example.com", "发件人"),
                Subject = "主题 subject",
                Reply = "reply@example.com",
                IsReceipt = true,
                TxtBody = "纯文本",
                HtmlBody = "<b>网页</b>",
            };
            msg.ToList.Add(new BrideRia.MailAddress("to1@example.com", "甲"));
            msg.ToList.Add(new BrideRia.MailAddress("to2@example.com", "乙"));
            msg.CCList.Add(new BrideRia.MailAddress("cc@example.com", "丙"));
            if (attachmentPath != null)
                msg.AttachmentList.Add(new BravaraMailAttachment(attachmentPath, "附件.bin"));
            return msg;
        }

        [Fact]
        public void ToMessageWritesHeadersAlternativesAndAttachment()
        {
            string path = Path.GetTempFileName();
            // 300 bytes cover every value 0 to 255, so any lossy handling of the attachment shows
            // in the byte comparison.
            byte[] data = Enumerable.Range(0, 300).Select(i => (byte)i).ToArray();
            File.WriteAllBytes(path, data);
            var ms = new MemoryStream();
            // Headers go out as B-encoded words in UTF-8 so the Chinese subject and names can be
            // read back.
            NewMessage(path).ToMessage().ToStream(ms, new MIME_Encoding_EncodedWord(MIME_EncodedWordEncoding.B, Encoding.UTF8), Encoding.UTF8);
            File.Delete(path);
            // The message was already serialized above; with the file deleted, building it again
            // throws WebException.
            Assert.Throws<System.Net.WebException>(() => NewMessage(path).ToMessage());
            ms.Position = 0;
            var parsed = MimeMessage.Load(ms);

            Assert.Equal("主题 subject", parsed.Subject);
            Assert.Equal(new[] { "发件人", "from@example.com" }, parsed.From.Mailboxes.SelectMany(m => new[] { m.Name, m.Address }));
            Assert.Equal(new[] { "to1@example.com", "to2@example.com" }, parsed.To.Mailboxes.Select(m => m.Address));
            Assert.Equal("cc@example.com", parsed.Cc.Mailboxes.Single().Address);
            Assert.Equal("reply@example.com", parsed.ReplyTo.Mailboxes.Single().Address);
            // IsReceipt shows up as a Disposition-Notification-To header naming the Reply address.
            Assert.Contains("reply@example.com", parsed.Headers[HeaderId.DispositionNotificationTo]);
            Assert.Equal("纯文本", parsed.TextBody);
            Assert.Equal("<b>网页</b>", parsed.HtmlBody);
            var attachment = (MimePart)parsed.Attachments.Single();
            Assert.Equal("附件.bin", attachment.FileName);
            var content = new MemoryStream();
            attachment.Content.DecodeTo(content);
            Assert.Equal(data, content.ToArray());
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void SendMailDeliversBothKindsOfMessage(bool isAuth)
        {
            using (var server = new LoopbackSmtpServer())
            {
                // The last two arguments are the credentials; with IsAuth they arrive as AUTH
                // PLAIN, checked below as "\0user\0secret", and without it no AUTH is seen.
                var smtp = new BravaraSmtp("127.0.0.1", server.Port, false, "user", "secret") { IsAuth = isAuth };
                smtp.SendMail(NewMessage(null));
                var netMessage = new System.Net.Mail.MailMessage("net@example.com", "to1@example.com", "net subject", "body");
                netMessage.CC.Add("cc@example.com");
                smtp.SendMail(netMessage);

                // Two entries with different senders show that each SendMail ran its own session,
                // in send order.
                Assert.Equal(2, server.Received.Count);
                var first = server.Received[0];
                Assert.Equal(isAuth ? "\0user\0secret" : null, first.Auth);
                Assert.Equal("from@example.com", first.From);
                // CC addresses join the envelope recipients: one RCPT TO each, the To addresses
                // before the CC.
                Assert.Equal(new[] { "to1@example.com", "to2@example.com", "cc@example.com" }, first.To);
                // The server undoes dot-stuffing, so Data parses as the message that was sent.
                Assert.Equal("主题 subject", MimeMessage.Load(new MemoryStream(Encoding.UTF8.GetBytes(first.Data))).Subject);
                var second = server.Received[1];
                Assert.Equal(isAuth ? "\0user\0secret" : null, second.Auth);
                Assert.Equal("net@example.com", second.From);
                Assert.Equal(new[] { "to1@example.com", "cc@example.com" }, second.To);
                Assert.Equal("net subject", MimeMessage.Load(new MemoryStream(Encoding.UTF8.GetBytes(second.Data))).Subject);
            }
        }
    }
}
