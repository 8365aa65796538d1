/*
 * Mail, compression and table-file helpers. ToMessage turns a BravaraMailMessage into a
 * multipart/mixed MIME tree. BravaraSmtp then opens an SMTP session, gives the envelope sender and
 * recipients, and streams the serialized message; a System.Net.Mail message takes the same path
 * through RawMessage. BravaraZip binary-serializes an object, and CustomZipClass packs it as a
 * one-entry zip whose entry name records the original length. BravaraTableFile.GetNew picks a
 * reader and writer by file extension to move data between a DataTable and text, CSV or Excel
 * files, the Excel ones through OLE DB. MtaPayCode derives a numeric code from a phone number.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Net;
using System.Net.Mail;
using System.Net.Mime;
using LumiSoft.Net.SMTP.Client;
using LumiSoft.Net;
using LumiSoft.Net.AUTH;
using LumiSoft.Net.Mail;
using LumiSoft.Net.MIME;
using System.Data;
using System.Runtime.Serialization.Formatters.Binary;
using ICSharpCode.SharpZipLib.Zip;
using LumenWorks.Framework.IO;
using LumenWorks.Framework.IO.Csv;
using System.Data.OleDb;

namespace BrideRia {
    /// <summary>
    /// Source and shown name of an attachment. ToMessage fetches FileFullPathName with
    /// WebClient.DownloadData, so it may be anything WebClient resolves, such as an http address or
    /// a file path. FileName is the name the recipient sees.
    /// </summary>
    public class BravaraMailAttachment {

        /// <summary>
        /// 文件全部路径名称
        /// </summary>
        public string FileFullPathName { get; set; }

        /// <summary>
        /// 附件显示名称
        /// </summary>
        public string FileName { get; set; }

        public BravaraMailAttachment() { }
        public BravaraMailAttachment(string fileFullPathName, string fileName) {
            this.FileFullPathName = fileFullPathName;
            this.FileName = fileName;
        }
    }

    /// <summary>
    /// This class is declared in namespace BrideRia, so inside that namespace the name wins over
    /// the imported System.Net.Mail.MailAddress. That is why the second SendMail overload spells
    /// out the framework type in full.
    /// </summary>
    public class MailAddress {

        /// <summary>
        /// 邮箱地址
        /// </summary>
        public string Address { get; set; }

        /// <summary>
        /// 邮箱显示名称
        /// </summary>
        public string DisplayName { get; set; }

        public MailAddress() { }
        public MailAddress(string address, string displayName) {
            this.Address = address;
            this.DisplayName = displayName;
        }
    }

    /// <summary>
    /// Plain mail model. ToMessage builds the headers from it, and BravaraSmtp.SendMail reads From,
    /// ToList and CCList a second time for the SMTP envelope, so headers and actual recipients come
    /// from the same lists.
    /// </summary>
    public class BravaraMailMessage {

        public MailAddress From { get; set; }
        public List<MailAddress> ToList { get; set; }
        public List<MailAddress> CCList { get; set; }
        /// <summary>
        /// A bare address rather than a MailAddress. ToMessage uses it as both display name and
        /// address, for Reply-To and for the read-receipt target. A blank or whitespace value means
        /// no Reply-To header.
        /// </summary>
        public string Reply { get; set; }
        public List<BravaraMailAttachment> AttachmentList { get; set; }

        public string Subject { get; set; }
        public string HtmlBody { get; set; }
        public string TxtBody { get; set; }
        /// <summary>
        /// When true, ToMessage adds a Disposition-Notification-To header aimed at Reply if it is
        /// set, otherwise at From.
        /// </summary>
        public bool IsReceipt { get; set; }

        /// <summary>
        /// The lists start empty rather than null, so the loops in ToMessage and SendMail work on a
        /// fresh object. From starts as an empty MailAddress whose Address is null and must be
        /// filled before sending.
        /// </summary>
        public BravaraMailMessage() {
            From = new MailAddress();
            ToList = new List<MailAddress>();
            CCList = new List<MailAddress>();
            AttachmentList = new List<BravaraMailAttachment>();
            IsReceipt = false;
        }

        /// <summary>
        /// 转成Mail_Message
        /// </summary>
        public Mail_Message ToMessage() {
            // Builds multipart/mixed. Its first part is multipart/alternative holding text/plain
            // and then text/html, followed by one part per attachment in AttachmentList order.
            // Attachments are downloaded here, so a failed download throws out of this method and
            // no message is returned.
            Mail_Message msg = new Mail_Message();
            msg.MimeVersion = "1.0";
            msg.MessageID = MIME_Utils.CreateMessageID();
            // Local time of the call; each call also gets a new Message-ID.
            msg.Date = DateTime.Now;
            msg.Subject = this.Subject;
            msg.From = new Mail_t_MailboxList();
            msg.From.Add(new Mail_t_Mailbox(From.DisplayName, From.Address));

            msg.To = new Mail_t_AddressList();
            foreach (MailAddress addr in this.ToList) {
                Mail_t_Mailbox mailbox = new Mail_t_Mailbox(addr.DisplayName, addr.Address);
                msg.To.Add(mailbox);
            }

            msg.Cc = new Mail_t_AddressList();
            foreach (MailAddress addr in this.CCList) {
                Mail_t_Mailbox mailbox = new Mail_t_Mailbox(addr.DisplayName, addr.Address);
                msg.Cc.Add(mailbox);
            }
            if (!string.IsNullOrWhiteSpace(Reply)) {
                msg.ReplyTo = new Mail_t_AddressList();
                Mail_t_Mailbox mailbox = new Mail_t_Mailbox(Reply, Reply);
                msg.ReplyTo.Add(mailbox);
            }
            if (IsReceipt) {
                msg.DispositionNotificationTo = new Mail_t_MailboxList();
                if (!string.IsNullOrWhiteSpace(Reply))
                    msg.DispositionNotificationTo.Add(new Mail_t_Mailbox(Reply, Reply));
                else
                    msg.DispositionNotificationTo.Add(new Mail_t_Mailbox(From.DisplayName, From.Address));
            }
            MIME_h_ContentType mt1 = new MIME_h_ContentType(MIME_MediaTypes.Multipart.mixed);
            // Each boundary is a fresh GUID string with its four dashes turned into dots. The
            // mixed and alternative parts therefore get different boundaries that are unlikely to
            // occur in body text.
            mt1.Param_Boundary = Guid.NewGuid().ToString().Replace('-', '.');
            MIME_b_MultipartMixed body1 = new MIME_b_MultipartMixed(mt1);
            msg.Body = body1;

            MIME_Entity entity0 = new MIME_Entity();
            MIME_h_ContentType mt2 = new MIME_h_ContentType(MIME_MediaTypes.Multipart.alternative);
            mt2.Param_Boundary = Guid.NewGuid().ToString().Replace('-', '.');
            MIME_b_MultipartAlternative alternative = new MIME_b_MultipartAlternative(mt2);
            entity0.Body = alternative;
            // Added before any attachment, so the readable body is the first part of the mixed
            // message.
            body1.BodyParts.Add(entity0);

            MIME_Entity entity1 = new MIME_Entity();
            MIME_b_Text body2 = new MIME_b_Text(MIME_MediaTypes.Text.plain);
            entity1.Body = body2;
            // Fallback plain-text part, used whenever TxtBody is null or empty: a fixed notice
            // telling the reader that the mail is HTML and needs an HTML-capable client.
            string txtBody = "由星河邮件软件代发，此邮件是Html格式，请使用支持Html格式的邮件客户端软件查看。";
            if (!string.IsNullOrEmpty(this.TxtBody)) {
                txtBody = this.TxtBody;
            }
            body2.SetText(MIME_TransferEncodings.QuotedPrintable, Encoding.UTF8, txtBody);
            alternative.BodyParts.Add(entity1);

            MIME_Entity entity2 = new MIME_Entity();
            MIME_b_Text body2_1 = new MIME_b_Text(MIME_MediaTypes.Text.html);
            entity2.Body = body2_1;
            // HtmlBody is passed on unchanged, even when it is null.
            body2_1.SetText(MIME_TransferEncodings.QuotedPrintable, Encoding.UTF8, HtmlBody);
            alternative.BodyParts.Add(entity2);

            // One WebClient serves every download, and each file is held whole in memory before it
            // becomes a part.
            using (WebClient downloader = new WebClient()) {
                foreach (BravaraMailAttachment attach in AttachmentList) {
                    byte[] data = downloader.DownloadData(attach.FileFullPathName);
                    using (MemoryStream ms = new MemoryStream(data)) {
                        body1.BodyParts.Add(Mail_Message.CreateAttachment(ms, attach.FileName));
                    }
                }
            }
            return msg;
        }
    }

    /// <summary>
    /// Holds connection settings. Both SendMail overloads run the same session: connect, EHLO, AUTH
    /// PLAIN when IsAuth is true, MAIL FROM, one RCPT TO per To and CC address, then the message
    /// data and a disconnect.
    /// </summary>
    public class BravaraSmtp {

        /// <summary>
        /// SMTP服务器
        /// </summary>
        public string SmtpServer { get; set; }

        /// <summary>
        /// SMTP服务器端口，一般为25
        /// </summary>
        public int SmtpPort { get; set; }

        /// <summary>
        /// 是否进行身份验证
        /// </summary>
        public bool IsAuth = true;

        /// <summary>
        /// 是否使用ssl
        /// </summary>
        public bool UseSsl { get; set; }

        /// <summary>
        /// 用户名
        /// </summary>
        public string UserName { get; set; }

        /// <summary>
        /// 密码
        /// </summary>
        public string Password { get; set; }

        public BravaraSmtp(string smtpServer, int smtpPort, bool useSsl, string userName, string password) {
            SmtpServer = smtpServer;
            SmtpPort = smtpPort;
            UseSsl = useSsl;
            UserName = userName;
            Password = password;
        }

        /// <summary>
        /// 发送邮箱，使用Mail_Message
        /// </summary>
        public void SendMail(BravaraMailMessage msg) {
            using (SMTP_Client mailClient = new SMTP_Client()) {
                mailClient.Connect(SmtpServer, SmtpPort, UseSsl);

                // The same SmtpServer string is also given as the host name in the greeting.
                mailClient.EhloHelo(SmtpServer);

                AUTH_SASL_Client_Plain auth = new AUTH_SASL_Client_Plain(UserName, Password);
                if (IsAuth)
                    mailClient.Auth(auth);
                // The envelope sender is From.Address only; the display name appears only in the
                // message header.
                mailClient.MailFrom(msg.From.Address, -1);
                // Envelope recipients are To and then CC. Reply and the receipt target get no
                // RCPT, and an address in both lists is given to the server twice.
                foreach (MailAddress addr in msg.ToList) {
                    mailClient.RcptTo(addr.Address);
                }
                foreach (MailAddress addr in msg.CCList) {
                    mailClient.RcptTo(addr.Address);
                }
                using (MemoryStream ms = new MemoryStream()) {
                    // The whole message, attachments included, is built and serialized into memory
                    // before any data is sent. Headers use base64 (B) encoded words in UTF-8, so
                    // non-ASCII subjects and names keep their characters.
                    Mail_Message mm = msg.ToMessage();
                    mm.ToStream(ms, new MIME_Encoding_EncodedWord(MIME_EncodedWordEncoding.B, Encoding.UTF8), Encoding.UTF8);
                    // Writing leaves the position at the end, so without this rewind SendMessage
                    // would read nothing.
                    ms.Position = 0;
                    try {
                        mailClient.SendMessage(ms);
                    } catch (Exception e) {
                        throw e;
                    } finally {
                        // Errors from disconnecting or disposing are swallowed, so they cannot
                        // replace an exception thrown by SendMessage.
                        try {
                            mailClient.Disconnect();
                            if (mm != null) {
                                mm.Dispose();
                            }
                        } catch {

                        }
                    }
                }
            }
        }

        /// <summary>
        /// 发送邮件，使用MailMessage
        /// </summary>
        public void SendMail(System.Net.Mail.MailMessage msg) {
            using (SMTP_Client mailClient = new SMTP_Client()) {
                mailClient.Connect(SmtpServer, SmtpPort, UseSsl);

                mailClient.EhloHelo(SmtpServer);

                AUTH_SASL_Client_Plain auth = new AUTH_SASL_Client_Plain(UserName, Password);
                if (IsAuth)
                    mailClient.Auth(auth);
                mailClient.MailFrom(msg.From.Address, -1);
                foreach (System.Net.Mail.MailAddress msgTo in msg.To) {
                    mailClient.RcptTo(msgTo.Address);
                }
                foreach (System.Net.Mail.MailAddress msgCc in msg.CC) {
                    mailClient.RcptTo(msgCc.Address);
                }
                // RawMessage builds its stream from a byte array, so it already starts at position
                // 0; the reset below keeps both overloads alike.
                using (MemoryStream ms = msg.RawMessage()) {
                    ms.Position = 0;
                    try {
                        mailClient.SendMessage(ms);
                    } catch (Exception e) {
                        throw e;
                    } finally {
                        try {
                            mailClient.Disconnect();
                        } catch {

                        }
                    }
                }
            }
        }
    }
    /// <summary>
    /// Wraps bytes in a one-entry zip whose entry name is the uncompressed length in decimal; for
    /// example, 1234 input bytes give an entry named 1234. UnZipToBytes needs that name to size its
    /// buffer, so it only reads archives made here.
    /// </summary>
    public class CustomZipClass {
        public byte[] ZipToBytes(byte[] inputBytes, int level) {
            MemoryStream memory = new MemoryStream();
            ZipOutputStream zipstream = new ZipOutputStream(memory);
            ZipEntry entry = new ZipEntry(inputBytes.Length.ToString());
            zipstream.PutNextEntry(entry);
            // BravaraZip passes 1, the fastest level that still compresses on SharpZipLib's 0 to 9
            // scale.
            zipstream.SetLevel(level);  //压缩质量和压缩速度的平衡点
            zipstream.Write(inputBytes, 0, inputBytes.Length);
            // Finish writes the end of the entry and the zip central directory without closing the
            // MemoryStream. Without it, ToArray would return an incomplete archive.
            zipstream.Finish();
            return memory.ToArray();
        }

        public byte[] UnZipToBytes(byte[] inputBytes) {
            MemoryStream instream = new MemoryStream(inputBytes);
            ZipInputStream zipstream = new ZipInputStream(instream);
            // The entry name must parse as an int, so a zip made elsewhere fails here. An archive
            // with no entry makes GetNextEntry return null, and reading Name then throws.
            int length = int.Parse(zipstream.GetNextEntry().Name);
            byte[] bytes = new byte[length];
            length = zipstream.Read(bytes, 0, length);
            return bytes;
        }
    }

    /// <summary>
    /// Zip工具类
    /// </summary>
    public class BravaraZip<T> where T : class {

        /// <summary>
        /// BinaryFormatter requires T and everything it references to be marked Serializable; the
        /// result is then compressed at level 1.
        /// </summary>
        public byte[] Zip(T t) {
            MemoryStream memory = new MemoryStream();
            BinaryFormatter b = new BinaryFormatter();
            b.Serialize(memory, t);
            CustomZipClass zipTool = new CustomZipClass();
            byte[] data = zipTool.ZipToBytes(memory.ToArray(), 1);
            return data;
        }

        public T UnZip(byte[] buffers) {
            CustomZipClass zipTool = new CustomZipClass();
            MemoryStream memory = new MemoryStream(zipTool.UnZipToBytes(buffers));
            BinaryFormatter b = new BinaryFormatter();
            // The as cast gives null, instead of throwing, when the stored object is not a T.
            return b.Deserialize(memory) as T;
        }
    }

    public class MtaPayCode {
        /// <summary>
        /// 获取已知手机的短信口令
        /// </summary>
        /// <param name="phone">手机号</param>
        public string GetPhoneCode(string phone) {
            // Sums the UTF-16 code of every character, cubes the sum and divides by 3 in int
            // arithmetic. For "12": 49+50=99, and 99*99*99=970299, /3 gives 323433. Sums above
            // 1290 overflow, because 1291 cubed passes int.MaxValue, and the result wraps unless
            // overflow checking is enabled; an 11-digit number sums to at most 627. A null phone
            // throws, and an empty one gives "0".
            int tmp = 0;
            string strPhone = phone;
            for (int i = 0; i < strPhone.Length; i++) {
                char c = strPhone[i];
                tmp += c;
            }
            tmp = (tmp * tmp * tmp) / 3;
            return tmp.ToString();
        }
    }

    /// <summary>
    /// 表格文件工具类
    /// </summary>
    public abstract class BravaraTableFile {

        /// <summary>
        /// Full path of the table file. GetTable reads the file into a DataTable, and WriteToFile
        /// overwrites it from one; hasColumn says whether the first line or row holds column names.
        /// </summary>
        public string TableFile { get; set; }

        public abstract DataTable GetTable(bool hasColumn);

        public abstract void WriteToFile(DataTable dt, bool hasColumn);

        /// <summary>
        /// Picks the subclass by extension, ignoring case and surrounding spaces; for example,
        /// Data.XLSX gives BravaraXlsxFile, and any other extension gives null. FileInfo does not
        /// need the file to exist, so this also prepares a file for writing, and TableFile receives
        /// the absolute path.
        /// </summary>
        public static BravaraTableFile GetNew(string tableFile) {
            FileInfo file = new FileInfo(tableFile);
            BravaraTableFile target = null;
            string extension = file.Extension.Trim().ToLower();
            //txt
            if (extension == ".txt")
                target = new BravaraTxtFile();
            //CSV
            else if (extension == ".csv")
                target = new BravaraCsvFile();
            //Excel
            else if (extension == ".xls")
                target = new BravaraXlsFile();
            //Excelx
            else if (extension == ".xlsx")
                target = new BravaraXlsxFile();
            else
                return null;
            target.TableFile = file.FullName;
            return target;
        }


    }

    /// <summary>
    /// A one-column table with one line per row.
    /// </summary>
    public class BravaraTxtFile : BravaraTableFile {
        public override DataTable GetTable(bool hasColumn) {
            DataTable dt = new DataTable();
            // Encoding.Default is the system code page on .NET Framework. WriteToFile uses the
            // same encoding, so a file written here reads back alike.
            List<string> lines = System.IO.File.ReadAllLines(TableFile, Encoding.Default).ToList();
            // An empty file gives null. A file holding only a header line, read with hasColumn,
            // gives a table with one column and no rows.
            if (lines.Count == 0)
                return null;
            IEnumerator<string> enumerator = lines.GetEnumerator();
            if (hasColumn) {
                enumerator.MoveNext();
                dt.Columns.Add(enumerator.Current.Trim());
            } else
                dt.Columns.Add("c0");
            while (enumerator.MoveNext()) {
                DataRow row = dt.NewRow();
                // Every remaining line, blank ones included, becomes a row holding its trimmed
                // text.
                row[0] = enumerator.Current.Trim();
                dt.Rows.Add(row);
            }
            return dt;
        }

        /// <summary>
        /// Writes only the first column, trimmed, and replaces any existing file; DBNull cells come
        /// out as empty lines.
        /// </summary>
        public override void WriteToFile(DataTable dt, bool hasColumn) {
            using (StreamWriter sw = new StreamWriter(TableFile, false, Encoding.Default)) {
                if (hasColumn) {
                    sw.WriteLine(dt.Columns[0].ColumnName.Trim());
                }
                foreach (DataRow row in dt.Rows) {
                    sw.WriteLine(row[0].ToString().Trim());
                }
                sw.Close();
            }
        }
    }
    public class BravaraCsvFile : BravaraTableFile {
        /// <summary>
        /// 从Csv内容中获取表格
        /// </summary>
        /// <param name="content">Csv内容</param>
        /// <param name="hasColumn">首行是否为列名</param>
        public DataTable GetTable(string content, bool hasColumn) {
            // Parses CSV held in a string, the same way the file overload reads it.
            using (StringReader sr = new StringReader(content)) {
                return getTable(sr, hasColumn);
            }
        }
        public override DataTable GetTable(bool hasColumn) {
            // The final true lets a byte order mark override Encoding.Default, so UTF-8 or UTF-16
            // files that start with a BOM are decoded by it.
            using (StreamReader sr = new StreamReader(TableFile, Encoding.Default, true)) {
                return getTable(sr, hasColumn);
            }
        }
        private DataTable getTable(TextReader reader, bool hasColumn) {
            DataTable dt = new DataTable();
            using (CsvReader csv = new CsvReader(reader, hasColumn)) {
                // The column count comes from the first line; empty input gives 0 and the method
                // returns null.
                int count = csv.FieldCount;
                if (count == 0)
                    return null;
                if (hasColumn) {
                    string[] headers = csv.GetFieldHeaders();
                    foreach (string hdr in headers) {
                        // Header names are trimmed; a name that repeats an earlier one makes
                        // Columns.Add throw DuplicateNameException.
                        dt.Columns.Add(hdr.Trim());
                    }
                } else {
                    for (int i = 0; i < count; i++) {
                        // Without a header line, columns are named c0, c1 and so on by position.
                        string columnName = "c" + i;
                        dt.Columns.Add(columnName);
                    }
                }
                while (csv.ReadNextRecord()) {
                    DataRow row = dt.NewRow();
                    for (int i = 0; i < count; i++) {
                        // Only the first count fields of each record are copied, and any further
                        // fields are dropped.
                        row[i] = csv[i];
                    }
                    dt.Rows.Add(row);
                }
            }
            return dt;
        }

        /// <summary>
        /// Writes every column, with a header line first when hasColumn is true. Each value is
        /// trimmed before escaping, so leading and trailing spaces are lost, and the existing file
        /// is overwritten.
        /// </summary>
        public override void WriteToFile(DataTable dt, bool hasColumn) {
            using (StreamWriter sw = new StreamWriter(TableFile, false, Encoding.Default)) {
                if (hasColumn) {
                    List<string> collections = new List<string>();
                    for (int i = 0; i < dt.Columns.Count; i++) {
                        string val = dt.Columns[i].ColumnName.Trim();
                        val = EscapeCsvValue(val);
                        collections.Add(val);
                    }
                    sw.WriteLine(string.Join(",", collections));
                }
                foreach (DataRow row in dt.Rows) {
                    List<string> rowValue = new List<string>();
                    for (int i = 0; i < dt.Columns.Count; i++) {
                        string val = row[i].ToString().Trim();
                        val = EscapeCsvValue(val);
                        rowValue.Add(val);
                    }
                    sw.WriteLine(string.Join(",", rowValue));
                }
                sw.Close();
            }
        }

        /// <summary>
        /// 转换Csv特殊字符
        /// </summary>
        /// <param name="value">原始值</param>
        /// <returns>转换后的值</returns>
        public string EscapeCsvValue(string value) {
            /*规则：
             * 1. 把所有双引号变成两个双引号
             * 2. 如果内容中包含","、双引号或换行，则整个包在双引号里面*/
            value = value.Replace("\"", "\"\"");
            // For example, a,"b" first becomes a,""b"", and because it holds a comma and quotes it
            // is then wrapped as "a,""b""".
            if (value.IndexOf(',') >= 0 || value.IndexOf('"') >= 0 || value.IndexOf('\n') >= 0)
                value = ("\"" + value + "\"");
            return value;
        }
    }

    /// <summary>
    /// Excel表格文件
    /// </summary>
    public abstract class BravaraExcelFile : BravaraTableFile {


        /// <summary>
        /// Subclasses supply the OLE DB connection strings. Reading always uses HDR=NO so the
        /// header row arrives as data, while writing passes HDR=YES or NO according to hasColumn.
        /// </summary>
        public abstract string GetReadConnectString();

        public abstract  string GetWriteConnectString(string HDR);


        public override DataTable GetTable(bool hasColumn) {
            DataSet ds = new DataSet();
            string connectString = GetReadConnectString();
            using (OleDbConnection myConn = new OleDbConnection()) {
                myConn.ConnectionString = connectString;
                myConn.Open();
                // The schema table lists the workbook's sheets. Only the first listed sheet is
                // read, and a workbook with none gives null.
                DataTable dt = myConn.GetOleDbSchemaTable(OleDbSchemaGuid.Tables, null);
                if (dt.Rows.Count == 0)
                    return null;
                string sheetName = dt.Rows[0]["TABLE_NAME"].ToString();
                // Sheet names such as Sheet1$ are bracketed so the dollar sign is accepted in the
                // SQL.
                string sql = @"select * from ["+ sheetName + "]";
                OleDbCommand myCommand = new OleDbCommand(sql, myConn);
                // CommandTimeout is measured in seconds.
                myCommand.CommandTimeout = 100000;
                OleDbDataAdapter myAdapter = new OleDbDataAdapter(myCommand);
                myAdapter.Fill(ds);
                // A sheet with no cells gives null. Under hasColumn, a sheet holding only the
                // header row passes these checks and returns a table with no rows once the header
                // is removed.
                if (ds.Tables[0].Columns.Count == 0)
                    return null;
                if (ds.Tables[0].Rows.Count == 0)
                    return null;
                if (hasColumn) {
                    for (int i = 0; i < ds.Tables[0].Columns.Count; i++) {
                        // Row 0 supplies the column names. A blank cell throws, and a name equal
                        // to an earlier one throws DuplicateNameException when it is assigned.
                        var val = ds.Tables[0].Rows[0][i].ToString();
                        if (string.IsNullOrWhiteSpace(val))
                            throw new Exception("列名不能为空.");
                        ds.Tables[0].Columns[i].ColumnName = val.Trim();
                    }
                    ds.Tables[0].Rows.RemoveAt(0);//删除首行
                }
            }

            // The DataSet was filled while the connection was open, so the table stays usable
            // after the connection closes.
            return ds.Tables[0];
        }

        /// <summary>
        /// 去掉名称中的逗号和方括号，以便放在方括号中使用
        /// </summary>
        private static string GetSafeName(string name) {
            // For example, " a,[b] " becomes "a，b", with the comma turned into a full-width comma.
            // Two names that differ only in these characters end up the same.
            return name.Trim().Replace(",", "，").Replace("[", "").Replace("]", "");
        }

        /// <summary>
        /// Writes the whole DataTable as one new sheet. The file is deleted, CREATE TABLE through
        /// the provider creates the workbook and the sheet with every column as VarChar, and then
        /// one INSERT runs per row.
        /// </summary>
        public override void WriteToFile(DataTable dt, bool hasColumn) {
            string HDR = "YES";
            if (!hasColumn)
                HDR = "NO";
            string connectString = GetWriteConnectString(HDR);
            //必须先删除原有文件，因为有残留
            if (System.IO.File.Exists(TableFile))
                System.IO.File.Delete(TableFile);
            using (OleDbConnection myConn = new OleDbConnection()) {
                myConn.ConnectionString = connectString;
                myConn.Open();
                string tableName = "sheet1";
                // A DataTable created without a name has an empty TableName, which gives sheet1.
                if (!string.IsNullOrWhiteSpace(dt.TableName))
                    tableName = GetSafeName(dt.TableName);
                StringBuilder sbCreator = new StringBuilder();
                sbCreator.Append("CREATE TABLE ");
                sbCreator.Append("[" + tableName + "]  (");
                List<string> list = new List<string>();
                foreach (DataColumn column in dt.Columns) {
                    var cname = GetSafeName(column.ColumnName);
                    var str = "[" + cname + "] VarChar";
                    list.Add(str);
                }

                string strHeader = string.Join(",", list);
                sbCreator.Append(strHeader);
                sbCreator.Append(")");
                string sql = sbCreator.ToString();
                var cmdCreate = new OleDbCommand(sql, myConn);
                cmdCreate.CommandTimeout = 60000;
                cmdCreate.ExecuteNonQuery();

                list = new List<string>();
                List<string> paramSignList = new List<string>();
                foreach (DataColumn column in dt.Columns) {
                    list.Add("[" + GetSafeName(column.ColumnName) + "]");
                    paramSignList.Add("?");
                }
                string columnNames = string.Join(",", list);
                string paramSigns = string.Join(",", paramSignList);
                // Values bind by position, because OLE DB fills ? placeholders in order; the
                // parameter names c0, c1 and so on only label them.
                sql = "insert into [" + tableName + "] (" + columnNames + ") values(" + paramSigns + ")";
                cmdCreate.CommandText = sql;

                List<OleDbParameter> paramList = null;
                foreach (DataRow row in dt.Rows) {
                    paramList = new List<OleDbParameter>();
                    for (int i = 0; i < dt.Columns.Count; i++) {
                        // Every value goes in as trimmed text, with DBNull as an empty string, so
                        // numbers and dates are stored as strings.
                        var val = row[i].ToString().Trim();
                        OleDbParameter param = new OleDbParameter("c" + i, val);
                        paramList.Add(param);
                    }
                    // The same command is reused for every row; clearing first keeps exactly one
                    // row's values bound.
                    cmdCreate.Parameters.Clear();
                    cmdCreate.Parameters.AddRange(paramList.ToArray());
                    cmdCreate.ExecuteNonQuery();
                }
                myConn.Close();
            }
        }
    }

    public class BravaraXlsFile : BravaraExcelFile {

        /// <summary>
        /// Jet 4.0 with Excel 8.0 handles the .xls format and is available only to 32-bit
        /// processes. IMEX=1 makes mixed-type columns read as text.
        /// </summary>
        public override string GetReadConnectString() {
            return "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + TableFile + ";;Extended Properties=\"Excel 8.0;HDR=NO;IMEX=1\"";
        }
        public override string GetWriteConnectString(string HDR) {
            return "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + TableFile + ";;Extended Properties=\"Excel 8.0;HDR=" + HDR + ";IMEX=1\"";
        }
    }
    public class BravaraXlsxFile : BravaraExcelFile {

        /// <summary>
        /// ACE 12.0 handles .xlsx and must be installed on the machine, or Open fails.
        /// </summary>
        public override string GetReadConnectString() {
            return "Provider=Microsoft.ACE.OLEDB.12.0;Data Source=" + TableFile + ";Extended Properties=\"Excel 12.0;HDR=NO;IMEX=1\"";
        }
        public override string GetWriteConnectString(string HDR) {
            return "Provider=Microsoft.ACE.OLEDB.12.0;Data Source=" + TableFile + ";Extended Properties=\"Excel 12.0;HDR=" + HDR + ";IMEX=1\"";
        }

    }

}
