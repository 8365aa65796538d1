/*
 * Runs the server and the console client as separate Mono processes. It checks through the
 * server's captured standard output that lines typed into the client, including Chinese text, are
 * printed by the server.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using Xunit;

namespace Tests
{
    public class ChatTests
    {
        /// <summary>
        /// Output lines arrive on a reader thread, so every access to the list takes its lock.
        /// </summary>
        static Process StartMono(string exe, List<string> output)
        {
            var info = new ProcessStartInfo("mono", exe)
            {
                WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory,
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                StandardOutputEncoding = Encoding.UTF8,
            };
            var process = new Process { StartInfo = info };
            process.OutputDataReceived += (s, e) => { if (e.Data != null) lock (output) output.Add(e.Data); };
            process.Start();
            process.BeginOutputReadLine();
            return process;
        }

        /// <summary>
        /// Polls every 100 ms for up to 300 tries, about 30 seconds, and returns false if fewer
        /// than count lines ever arrive.
        /// </summary>
        static bool WaitFor(List<string> output, int count)
        {
            for (int i = 0; i < 300; i++)
            {
                lock (output) if (output.Count >= count) return true;
                Thread.Sleep(100);
            }
            return false;
        }

        [Fact]
        public void EachLineTypedInTheClientIsPrintedByTheServer()
        {
            var serverOutput = new List<string>();
            var server = StartMono("Server.exe", serverOutput);
            try
            {
                // The server's first output line is the ready signal, so the client starts only
                // after it; the typed lines are expected right after it, at indexes 1 and 2.
                Assert.True(WaitFor(serverOutput, 1));
                var client = StartMono("ConsoleClient.exe", new List<string>());
                // Writing UTF-8 bytes to the base stream bypasses the writer's own encoding;
                // closing input afterwards ends the client's stream.
                byte[] input = Encoding.UTF8.GetBytes("hello\n你好\nexit\n");
                client.StandardInput.BaseStream.Write(input, 0, input.Length);
                client.StandardInput.Close();
                Assert.True(client.WaitForExit(30000));
                Assert.True(WaitFor(serverOutput, 3));
                Assert.Equal(new[] { "hello", "你好" }, serverOutput.GetRange(1, 2));
            }
            finally
            {
                // Runs in finally so the server is stopped even when an assertion fails.
                Process.GetProcessById(server.Id).Kill();
            }
        }
    }
}
