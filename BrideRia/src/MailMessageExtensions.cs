/*
 * Turns a System.Net.Mail message into its raw MIME bytes: SmtpClient delivers it into a new
 * temporary pickup folder, and the written file is read back into memory before the folder is
 * removed.
 */
using System;
using System.IO;
using System.Net.Mail;

namespace BrideRia
{
    public static class MailMessageExtensions
    {
        /// <summary>
        /// 整封邮件的原始内容：SmtpClient 先写到临时目录，再读回
        /// </summary>
        public static MemoryStream RawMessage(this MailMessage msg)
        {
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(dir);
            try
            {
                using (SmtpClient client = new SmtpClient())
                {
                    client.DeliveryMethod = SmtpDeliveryMethod.SpecifiedPickupDirectory;
                    client.PickupDirectoryLocation = dir;
                    client.Send(msg);
                }
                // The folder is new and empty, so the file Send wrote is at index 0. Its bytes are
                // read before the finally block deletes the folder.
                return new MemoryStream(File.ReadAllBytes(Directory.GetFiles(dir)[0]));
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }
    }
}
