/*
 * Stand-in for the LumiSoft.Net library, which no package registry serves: only the members that
 * BrideRia calls. The MIME tree becomes a MimeKit message; SMTP_Client hands on to MailKit.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using LumiSoft.Net.AUTH;
using LumiSoft.Net.MIME;
using MimeKit;

namespace LumiSoft.Net.MIME
{
    public static class MIME_Utils
    {
        public static string CreateMessageID()
        {
            return MimeKit.Utils.MimeUtils.GenerateMessageId();
        }
    }

    public static class MIME_MediaTypes
    {
        public static class Multipart
        {
            public const string mixed = "multipart/mixed";
            public const string alternative = "multipart/alternative";
        }

        public static class Text
        {
            public const string plain = "text/plain";
            public const string html = "text/html";
        }
    }

    public static class MIME_TransferEncodings
    {
        public const string QuotedPrintable = "quoted-printable";
    }

    public enum MIME_EncodedWordEncoding { Q, B }

    /// <summary>Header words are encoded by MimeKit, which picks the encoded-word form itself.</summary>
    public class MIME_Encoding_EncodedWord
    {
        public MIME_Encoding_EncodedWord(MIME_EncodedWordEncoding encoding, Encoding charset) { }
    }

    public class MIME_h_ContentType
    {
        internal string TypeWithSubtype { get; }
        public string Param_Boundary { get; set; }

        public MIME_h_ContentType(string mediaType)
        {
            TypeWithSubtype = mediaType;
        }
    }

    public class MIME_Entity
    {
        public MIME_b Body { get; set; }
    }

    public abstract class MIME_b
    {
        internal abstract MimeEntity ToMime();
    }

    public abstract class MIME_b_Multipart : MIME_b
    {
        private readonly MIME_h_ContentType contentType;

        public List<MIME_Entity> BodyParts { get; } = new List<MIME_Entity>();

        protected MIME_b_Multipart(MIME_h_ContentType contentType)
        {
            this.contentType = contentType;
        }

        internal override MimeEntity ToMime()
        {
            var multipart = new Multipart(ContentType.Parse(contentType.TypeWithSubtype).MediaSubtype);
            if (contentType.Param_Boundary != null)
                multipart.Boundary = contentType.Param_Boundary;
            foreach (MIME_Entity entity in BodyParts)
                multipart.Add(entity.Body.ToMime());
            return multipart;
        }
    }

    public class MIME_b_MultipartMixed : MIME_b_Multipart
    {
        public MIME_b_MultipartMixed(MIME_h_ContentType contentType) : base(contentType) { }
    }

    public class MIME_b_MultipartAlternative : MIME_b_Multipart
    {
        public MIME_b_MultipartAlternative(MIME_h_ContentType contentType) : base(contentType) { }
    }

    public class MIME_b_Text : MIME_b
    {
        private readonly TextPart part;

        public MIME_b_Text(string mediaType)
        {
            part = new TextPart(ContentType.Parse(mediaType).MediaSubtype);
        }

        public void SetText(string transferEncoding, Encoding charset, string text)
        {
            part.ContentTransferEncoding = MimeKit.Utils.MimeUtils.TryParse(transferEncoding, out ContentEncoding encoding) ? encoding : ContentEncoding.Default;
            part.SetText(charset, text ?? "");
        }

        internal override MimeEntity ToMime()
        {
            return part;
        }
    }

    internal class MIME_b_Attachment : MIME_b
    {
        private readonly byte[] data;
        private readonly string fileName;

        internal MIME_b_Attachment(byte[] data, string fileName)
        {
            this.data = data;
            this.fileName = fileName;
        }

        internal override MimeEntity ToMime()
        {
            return new MimePart("application", "octet-stream")
            {
                Content = new MimeContent(new MemoryStream(data)),
                ContentDisposition = new ContentDisposition(ContentDisposition.Attachment),
                ContentTransferEncoding = ContentEncoding.Base64,
                FileName = fileName
            };
        }
    }
}

namespace LumiSoft.Net.Mail
{
    public class Mail_t_Mailbox
    {
        internal string DisplayName { get; }
        internal string Address { get; }

        public Mail_t_Mailbox(string displayName, string address)
        {
            DisplayName = displayName;
            Address = address;
        }
    }

    public class Mail_t_AddressList : List<Mail_t_Mailbox> { }

    public class Mail_t_MailboxList : List<Mail_t_Mailbox> { }

    public class Mail_Message : IDisposable
    {
        public string MimeVersion { get; set; }
        public string MessageID { get; set; }
        public DateTime Date { get; set; }
        public string Subject { get; set; }
        public Mail_t_MailboxList From { get; set; }
        public Mail_t_AddressList To { get; set; }
        public Mail_t_AddressList Cc { get; set; }
        public Mail_t_AddressList ReplyTo { get; set; }
        public Mail_t_MailboxList DispositionNotificationTo { get; set; }
        public MIME_b Body { get; set; }

        /// <summary>The stream is disposed by the caller right after, so the bytes are copied.</summary>
        public static MIME_Entity CreateAttachment(Stream stream, string fileName)
        {
            var copy = new MemoryStream();
            stream.CopyTo(copy);
            return new MIME_Entity { Body = new MIME_b_Attachment(copy.ToArray(), fileName) };
        }

        public void ToStream(Stream stream, MIME_Encoding_EncodedWord headerWordEncoder, Encoding headerParmetersCharset)
        {
            var message = new MimeMessage();
            if (MimeVersion != null)
                message.MimeVersion = new Version(MimeVersion);
            message.MessageId = MessageID;
            message.Date = Date;
            message.Subject = Subject ?? "";
            AddAll(message.From, From);
            AddAll(message.To, To);
            AddAll(message.Cc, Cc);
            AddAll(message.ReplyTo, ReplyTo);
            if (DispositionNotificationTo != null)
            {
                var list = new InternetAddressList();
                AddAll(list, DispositionNotificationTo);
                message.Headers.Add(HeaderId.DispositionNotificationTo, list.ToString(true));
            }
            message.Body = Body.ToMime();
            message.WriteTo(stream);
        }

        private static void AddAll(InternetAddressList target, IEnumerable<Mail_t_Mailbox> mailboxes)
        {
            if (mailboxes != null)
                target.AddRange(mailboxes.Select(m => new MailboxAddress(m.DisplayName, m.Address)));
        }

        public void Dispose() { }
    }
}

namespace LumiSoft.Net.AUTH
{
    public abstract class AUTH_SASL_Client
    {
        internal abstract MailKit.Security.SaslMechanism ToMechanism();
    }

    public class AUTH_SASL_Client_Plain : AUTH_SASL_Client
    {
        private readonly string userName;
        private readonly string password;

        public AUTH_SASL_Client_Plain(string userName, string password)
        {
            this.userName = userName;
            this.password = password;
        }

        internal override MailKit.Security.SaslMechanism ToMechanism()
        {
            return new MailKit.Security.SaslMechanismPlain(userName, password);
        }
    }
}

namespace LumiSoft.Net.SMTP.Client
{
    public class SMTP_Client : IDisposable
    {
        private readonly MailKit.Net.Smtp.SmtpClient client = new MailKit.Net.Smtp.SmtpClient();
        private MailboxAddress sender;
        private readonly List<MailboxAddress> recipients = new List<MailboxAddress>();

        /// <summary>MailKit greets the server with EHLO (or HELO) as it connects.</summary>
        public void Connect(string host, int port, bool ssl)
        {
            client.Connect(host, port, ssl ? MailKit.Security.SecureSocketOptions.SslOnConnect : MailKit.Security.SecureSocketOptions.None);
        }

        /// <summary>
        /// Sends nothing and ignores hostName. In LumiSoft this call itself issues EHLO, falling
        /// back to HELO.
        /// </summary>
        public void EhloHelo(string hostName) { }

        public void Auth(AUTH_SASL_Client sasl)
        {
            client.Authenticate(sasl.ToMechanism());
        }

        /// <summary>
        /// Only stores the sender and ignores messageSize. LumiSoft sends MAIL FROM at once, so a
        /// refused sender fails on this call there, but only at SendMessage in this stub.
        /// </summary>
        public void MailFrom(string from, long messageSize)
        {
            sender = MailboxAddress.Parse(from);
        }

        /// <summary>
        /// Only queues the address, and an unparsable one throws here. LumiSoft sends RCPT TO
        /// immediately and fails on a rejected recipient, while this stub reports rejections at
        /// SendMessage.
        /// </summary>
        public void RcptTo(string to)
        {
            recipients.Add(MailboxAddress.Parse(to));
        }

        /// <summary>
        /// The stream is parsed into a MimeMessage and re-serialized by MailKit, rather than sent
        /// byte for byte as LumiSoft does.
        /// </summary>
        public void SendMessage(Stream message)
        {
            client.Send(MimeMessage.Load(message), sender, recipients);
        }

        public void Disconnect()
        {
            client.Disconnect(true);
        }

        public void Dispose()
        {
            client.Dispose();
        }
    }
}
