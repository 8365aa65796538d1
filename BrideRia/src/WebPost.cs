/*
 * Sends form-encoded HTTP POST requests, returns the response body as a string, and turns errors
 * reported by the server or the transport into exceptions. The dictionary overloads build the body
 * first. They use either URL-encoded key=value pairs or, in the encrypted variant, one
 * "key#*#value" line per pair passed through SymmetryCrypt.Add_Pass into a single msg field. The
 * string overload then does the request. StringToParam parses the line format back into a
 * dictionary.
 */
using System;
using System.Collections.Generic;

using System.Text;
using System.Net;
using System.IO;

namespace BrideRia
{
    /// <summary>
    /// Thrown with the text that follows an "error:" prefix in a response body.
    /// </summary>
    public class WebPostException : ApplicationException
    {
        public string PostUrl { get; set; }

        public WebPostException(string msg)
            : base(msg)
        { }
    }

    /// <summary>
    /// WebPost  的摘要说明
    /// </summary>
    public class WebPost
    {
        /// <summary>
        /// 发送Post请求，Dictionary版
        /// </summary>
        /// <param name="postUrl"></param>
        /// <param name="dic_Param"></param>
        /// <returns></returns>
        public string PostWebRequest(string postUrl, Dictionary<string, string> dic_Param)
        {
            List<string> list = new List<string>();
            foreach (var key in dic_Param.Keys)
            {
                var val = dic_Param[key];
                // Only values are URL-encoded and keys go out as given, so keys must already be
                // form-safe. Example: key a with value "x y" becomes "a=x+y".
                list.Add(key + "=" + WebUtility.UrlEncode(val));
            }
            string paramData = string.Join("&", list);
            return PostWebRequest(postUrl, paramData);
        }


        public static string midazoUrl = "http://www.tradeserver.example/trade2/tradehandler.ashx";
        /// <summary>
        /// 加密发送Post请求，Dictionary版
        /// </summary>
        /// <param name="postUrl"></param>
        /// <param name="dic_Param"></param>
        /// <returns></returns>
        public string PostWebRequestSymmetryCrypt(string postUrl, Dictionary<string, string> dic_Param)
        {
            string paramData = ParamToString(dic_Param);
            string encryptParamData = SymmetryCrypt.Add_Pass(paramData);
            // The Add_Pass output needs no URL encoding, since it holds only Base64 letters and
            // digits, '_' and the leading 'A'.
            encryptParamData = "msg=" + encryptParamData;
            return PostWebRequest(postUrl, encryptParamData);
        }


        /// <summary>
        /// Dictioanry => String，如：key1#*#value1<br>key2#*#value2<br>
        /// </summary>
        /// <param name="dic_Param"></param>
        /// <returns></returns>
        public string ParamToString(Dictionary<string, string> dic_Param)
        {
            StringBuilder sb = new StringBuilder();
            foreach (var key in dic_Param.Keys)
            {
                var val = dic_Param[key];
                // AppendLine ends every pair with Environment.NewLine, the last one included; a
                // key or value containing a line break or "#*#" does not parse back the same way
                // in StringToParam.
                sb.AppendLine(key + "#*#" + val);
            }
            return sb.ToString();
        }

        /// <summary>
        /// String => Dictioanry，如：key1#*#value1<br>key2#*#value2<br>
        /// </summary>
        /// <param name="msg"></param>
        /// <returns></returns>
        public Dictionary<string, string> StringToParam(string msg)
        {
            try
            {
                Dictionary<string, string> dic_Param = new Dictionary<string, string>();
                string[] sep = new string[] { "#*#" };
                using (var sr = new StringReader(msg))
                {
                    string line;
                    while ((line = sr.ReadLine()) != null)
                    {
                        if (string.IsNullOrWhiteSpace(line))
                        {
                            continue;//过滤空行
                        }
                        // Text after a second separator is dropped; a line with no separator gives
                        // a one-element arr, so arr[1] throws.
                        var arr = line.Split(sep, StringSplitOptions.None);
                        // Add throws on a repeated key.
                        dic_Param.Add(arr[0].Trim(), arr[1].Trim());
                    }
                    return dic_Param;
                }
            }
            catch (Exception)
            {
                // Every parsing failure, such as a missing separator, a duplicate key or a null
                // msg, gets this same message, and the original exception is not kept.
                throw new Exception("信息格式不正确");
            }

        }

        /// <summary>
        /// 把请求发送到指定的url
        /// </summary>
        /// <param name="url">提交到的url</param>
        /// <param name="paramData">请求参数（格式：param1=value1&param2=value2...），如果没有参数则传null</param>
        /// <returns></returns>
        public string PostWebRequest(string postUrl, string paramData)
        {
            string result = string.Empty;
            //采用UTF-8字符编码
            byte[] bytes = Encoding.UTF8.GetBytes(paramData);
            //创建WebRequest
            HttpWebRequest webreq = (HttpWebRequest)WebRequest.Create(new Uri(postUrl));
            webreq.Method = "POST";
            webreq.ContentType = "application/x-www-form-urlencoded;charset=utf-8";
            // ContentLength must equal the UTF-8 byte count written below, not the character
            // count, since a char may take several bytes.
            webreq.ContentLength = bytes.Length;
            try
            {
                //把参数流写入到url端
                using (System.IO.Stream stream = webreq.GetRequestStream())
                {
                    stream.Write(bytes, 0, bytes.Length);
                    stream.Close();

                    //接收url返回的信息
                    using (HttpWebResponse webresp = (HttpWebResponse)webreq.GetResponse())
                    using (StreamReader reader = new StreamReader(webresp.GetResponseStream(), Encoding.UTF8))
                    {
                        // The body is decoded as UTF-8 whatever charset the server declares.
                        result = reader.ReadToEnd();

                        //close
                        reader.Close();
                        webresp.Close();
                    }
                    stream.Close();
                }

                // A response that arrived without a WebException but whose body starts with
                // "error:" is still a failure; the six-character prefix is cut from the message.
                if (result.StartsWith("error:"))
                {
                    string err=result.Substring(6);
                    throw new WebPostException(err);
                }
                else
                {
                    return result;
                }
            }
            catch (WebException we)
            {
                // HTTP error statuses arrive as a WebException with Response set, and its body
                // becomes the exception message; failures with no response, such as a host that
                // cannot be reached, carry only we.Message.
                HttpWebResponse response=(HttpWebResponse)we.Response;
                if (response == null)
                {
                    throw new Exception(we.Message);
                }
                Stream stream = response.GetResponseStream();
                StreamReader reader = new StreamReader(stream, Encoding.UTF8);
                string errmsg=reader.ReadToEnd();

                reader.Close();
                stream.Close();

              throw new Exception(errmsg);
                
            }
            catch (Exception e)
            {
                // Rethrows everything else, the WebPostException raised above included, so callers
                // still receive that type.
                throw e;
            }
        }

    }
}
