/*
 * A minimal SMTP server on loopback for the mail tests (netDumbster, under Mono, drops every multipart
 * message): offers AUTH PLAIN and keeps what each session sent.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace Tests
{
    /// <summary>
    /// Accepts connections one at a time on a background task and answers each with a fixed script
    /// of replies. Each connection fills one ReceivedMail with the decoded AUTH PLAIN text, the
    /// envelope sender, the recipients and the dot-unstuffed DATA. That mail is added to Received
    /// when DATA ends. Stopping the listener ends the accept loop through the SocketException it
    /// raises.
    /// </summary>
    public class ReceivedMail
    {
        public string Auth, From, Data;
        public List<string> To = new List<string>();
    }

    public class LoopbackSmtpServer : IDisposable
    {
        /// <summary>
        /// Port 0 lets the system pick a free port; Port reads it back once the listener has
        /// started.
        /// </summary>
        readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        /// <summary>
        /// A mail is added before its "250 queued" reply is written, so a client that waited for
        /// that reply finds it here.
        /// </summary>
        public readonly List<ReceivedMail> Received = new List<ReceivedMail>();
        public int Port => ((IPEndPoint)listener.LocalEndpoint).Port;

        public LoopbackSmtpServer()
        {
            listener.Start();
            // Clients are served one after another on this single task; Dispose's Stop makes
            // AcceptTcpClient throw SocketException, which ends the loop quietly.
            Task.Run(() => { try { while (true) Serve(listener.AcceptTcpClient()); } catch (SocketException) { } });
        }

        void Serve(TcpClient client)
        {
            using (client)
            {
                var reader = new StreamReader(client.GetStream(), Encoding.UTF8);
                var writer = new StreamWriter(client.GetStream()) { AutoFlush = true, NewLine = "\r\n" };
                var mail = new ReceivedMail();
                writer.WriteLine("220 loopback");
                for (string line; (line = reader.ReadLine()) != null && !line.StartsWith("QUIT");)
                {
                    if (line.StartsWith("EHLO"))
                        writer.WriteLine("250-loopback\r\n250 AUTH PLAIN");
                    else if (line.StartsWith("AUTH PLAIN "))
                        mail.Auth = Encoding.UTF8.GetString(Convert.FromBase64String(line.Substring(11)));
                    else if (line.StartsWith("MAIL FROM:"))
                        mail.From = line.Substring(10).Trim('<', '>');
                    else if (line.StartsWith("RCPT TO:"))
                        mail.To.Add(line.Substring(8).Trim('<', '>'));
                    else if (line == "DATA")
                    {
                        writer.WriteLine("354 go on");
                        var data = new StringBuilder();
                        for (string part; (part = reader.ReadLine()) != ".";)
                            data.Append(part.StartsWith(".") ? part.Substring(1) : part).Append("\r\n");
                        mail.Data = data.ToString();
                        lock (Received) Received.Add(mail);
                    }
                    // EHLO already got its reply above; each other command gets one status line:
                    // 235 for AUTH, "250 queued" after DATA, else "250 ok".
                    if (!line.StartsWith("EHLO"))
                        writer.WriteLine(line.StartsWith("AUTH") ? "235 ok" : line == "DATA" ? "250 queued" : "250 ok");
                }
                writer.WriteLine("221 bye");
            }
        }

        public void Dispose()
        {
            listener.Stop();
        }
    }
}
