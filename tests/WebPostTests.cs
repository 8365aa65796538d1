/*
 * Runs each WebPost call against a one-request HttpListener on a free loopback port. It checks
 * form encoding of dictionary posts, the two error forms of an answer, the encrypted post and
 * StringToParam's line format.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using BrideRia;
using Xunit;

namespace Tests
{
    public class WebPostTests
    {
        /// <summary>Answers one POST on a loopback port; the handler gets the body and sets the answer.</summary>
        static string Post(Func<string, HttpListenerResponse, string> handler, Func<string, string> post)
        {
            // Starting and stopping a TcpListener on port 0 finds a free port for the HttpListener
            // prefix, which must end with a slash.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            string url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
            probe.Stop();
            using (var listener = new HttpListener())
            {
                listener.Prefixes.Add(url);
                listener.Start();
                // The server side runs on its own task because GetContext blocks until the post
                // arrives.
                var serve = Task.Run(() =>
                {
                    var context = listener.GetContext();
                    string body = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
                    byte[] answer = Encoding.UTF8.GetBytes(handler(body, context.Response));
                    context.Response.OutputStream.Write(answer, 0, answer.Length);
                    context.Response.Close();
                });
                // Waiting in finally, for up to 5 seconds, lets the handler finish even when the
                // post throws, before the listener is disposed.
                try { return post(url); }
                finally { serve.Wait(5000); }
            }
        }

        [Fact]
        public void DictionaryPostArrivesAsFormData()
        {
            // The values hold '&', '=', '+' and a space, so they come back intact only if
            // PostWebRequest URL-encodes them.
            var param = new Dictionary<string, string> { { "a", "1&b=2" }, { "b", "二 +" } };
            string body = Post((sent, response) => sent, url => new WebPost().PostWebRequest(url, param));
            Assert.Equal(param, body.Split('&').Select(p => p.Split('=')).ToDictionary(p => p[0], p => WebUtility.UrlDecode(p[1])));
        }

        [Fact]
        public void ErrorAnswerRaisesWebPostException()
        {
            // An answer starting with "error:" becomes a WebPostException carrying the rest of the
            // text as its message.
            var e = Assert.Throws<WebPostException>(() => Post((body, response) => "error:余额不足", url => new WebPost().PostWebRequest(url, "a=1")));
            Assert.Equal("余额不足", e.Message);
        }

        [Fact]
        public void HttpErrorRaisesItsBody()
        {
            // With status 500 the exception message is the response body, not the status text.
            var e = Assert.Throws<Exception>(() => Post((body, response) => { response.StatusCode = 500; return "服务器错误"; }, url => new WebPost().PostWebRequest(url, "a=1")));
            Assert.Equal("服务器错误", e.Message);
        }

        [Fact]
        public void EncryptedPostDecodesOnTheReceivingSide()
        {
            var web = new WebPost();
            var param = new Dictionary<string, string> { { "user", "张三" }, { "amount", "10" } };
            string sent = null;
            Post((body, response) => { sent = body; return "ok"; }, url => web.PostWebRequestSymmetryCrypt(url, param));
            // The whole dictionary travels as one msg field; its value is Add_Pass text that
            // Dec_Pass turns back into lines for StringToParam.
            Assert.StartsWith("msg=", sent);
            Assert.Equal(param, web.StringToParam(SymmetryCrypt.Dec_Pass(sent.Substring(4))));
        }

        [Fact]
        public void StringToParamRejectsLineWithoutSeparator()
        {
            // Lines take the form key#*#value, one per line; a line without the separator fails
            // the whole parse.
            var e = Assert.Throws<Exception>(() => new WebPost().StringToParam("a#*#1\nno separator"));
            Assert.Equal("信息格式不正确", e.Message);
        }
    }
}
