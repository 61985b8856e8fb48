/*
 * Builds signed, form-encoded POST requests for a push service and sends them either to every
 * subscriber of a topic or to a single device channel. Push and PushSingleDevice start from the
 * getBaseParam dictionary and add their own fields. getRequest then joins the versioned path to
 * baseUrl, has addSign append a sign entry to that same dictionary, and encodes it as the body.
 * Each response comes back as a BPushResult, and each failure is logged and rethrown as
 * MELVABEXException.
 */
using MELVABEX.Models.Exceptions;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Text;
using System.Web;

namespace MELVABEX.Utils
{
    public class BPushApi
    {
        /// <summary>
        /// apikey secretKey
        /// </summary>
        protected const string APIKey = "YOUR_API_KEY";
        protected const string SecretKey = "YOUR_SECRET_KEY";

        /// <summary>
        /// 请求api接口URl
        /// </summary>
        protected static readonly string baseUrl = System.Configuration.ConfigurationManager.AppSettings["BPushApiUrl"] ?? "http://api.tuisong.baidu.com";

        /// <summary>
        /// 接口版本号
        /// </summary>
        protected const string ApiVersion = "3.0";

        /// <summary>
        /// 获取httpclient对象
        /// </summary>
        protected static HttpClient getClient()
        {
            var client = new HttpClientHandler();
            client.AutomaticDecompression = DecompressionMethods.GZip;

            var http = new HttpClient();
            return http;
        }

        /// <summary>
        /// 获取HttpRequestMessage对象
        /// </summary>
        protected static HttpRequestMessage getRequest(string apiUrl, HttpMethod method, Dictionary<string, string> param)
        {
            // Plain string concatenation with no separator added; for example "/push/topic"
            // becomes baseUrl followed by "3.0/push/topic".
            var url = baseUrl + getApiUrl(apiUrl);
            // addSign runs before the body is built because it adds the sign entry to param, so
            // the sign travels in the form body along with the fields it covers.
            addSign(method, url, param);
            var req = new HttpRequestMessage(method, url);
            // With Environment.Version 4.0.30319 this gives "Mozilla/5.0 (C#;<OS version string>;
            // U; CN; rv:4.0) BPushAPI", since ToString(2) keeps only major.minor.
            string ua = String.Format("Mozilla/5.0 ({0};{1}; U; CN; rv:{2}) {3}", "C#", Environment.OSVersion.VersionString, Environment.Version.ToString(2), "BPushAPI");
            req.Headers.Add("User-Agent", ua);

            if (param != null)
            {
                req.Content = new FormUrlEncodedContent(param);
            }
            req.Content.Headers.ContentType.CharSet = "UTF-8";
            return req;
        }

        protected static string getApiUrl(string url)
        {
            return ApiVersion + url;
        }

        /// <summary>
        /// 获取基础参数
        /// </summary>
        protected static Dictionary<string, string> getBaseParam(int device_type)
        {
            var dt = DateTime.UtcNow;
            // Both values are whole epoch seconds taken from one UtcNow reading, so expires is
            // always 600 more than timestamp; a timestamp of 1000 gives expires 1600.
            return new Dictionary<string, string>() { 
                {"apikey", APIKey},
                {"timestamp",getUtc(dt).ToString()},
                {"expires",getUtc(dt.AddMinutes(10)).ToString()},
                {"method","POST"},
            };
        }

        /// <summary>
        /// 获取UTC时间
        /// </summary>
        protected static long getUtc(DateTime dt)
        {
            // Subtraction ignores DateTime.Kind, so the result is only epoch seconds when dt is
            // UTC, as getBaseParam passes it. Convert.ToInt64 rounds the fractional seconds to the
            // nearest value, with ties to even, so 90.4 s gives 90 and 1.5 s gives 2.
            TimeSpan toNow = dt - new DateTime(1970, 1, 1, 0, 0, 0, 0);
            return Convert.ToInt64(toNow.TotalSeconds);
        }

        /// <summary>
        /// URLENCODE编码
        /// </summary>
        public static string UrlEncode(string str)
        {
            StringBuilder builder = new StringBuilder();
            foreach (char c in str)
            {
                // Each character is encoded on its own. For "ab/c", the letters come back
                // unchanged, "/" comes back as "%2f" and is upper-cased to "%2F", giving "ab%2Fc".
                // A multi-byte character becomes several percent triplets.
                string temp = HttpUtility.UrlEncode(c.ToString());
                if (temp == c.ToString())
                {
                    builder.Append(temp);
                }
                else
                {
                    builder.Append(temp.ToUpper());
                }
            }
            return builder.ToString();
        }

        /// <summary>
        /// 计算签名，格式要求请参考百度Push文档，进入页面： &gt Python-Server端API &gt SDK与开发包下载 &gt 签名工具。
        /// 或直接下载地址： http://developer.baidu.com/wiki/index.php?title=file:sign_demo.zip
        /// </summary>
        /// <param name="method">请求方法（即POST）</param>
        /// <param name="url">请求URL</param>
        /// <param name="param">post参数</param>
        /// <returns>Sign签名</returns>
        public static string addSign(HttpMethod method, string url, Dictionary<string, string> param)
        {
            // The signed text is the method, the full URL, each key=value pair in key order, and
            // then the secret, all joined with no separators. For example, POST to a URL U with
            // {b=2, a=1} gives "POST" + U + "a=1b=2" + secret.
            List<string> chunk = new List<string>();
            chunk.Add(method.Method);
            chunk.Add(url);
            // OrderBy on string keys uses the default culture-sensitive comparer, so the pair
            // order here decides the signature.
            var dict = param.OrderBy(m => m.Key);
            foreach (var v in dict)
            {
                chunk.Add(string.Format("{0}={1}", v.Key, v.Value));
            }
            chunk.Add(SecretKey);
            string s = string.Join("", chunk);
            string sencoded = UrlEncode(s);
            var md5 = System.Security.Cryptography.HashAlgorithm.Create("MD5");
            byte[] bytes = Encoding.UTF8.GetBytes(sencoded);
            byte[] result = md5.ComputeHash(bytes);
            // The MD5 digest is 16 bytes, which becomes a 32-character lowercase hex string once
            // BitConverter's dashes are removed.
            string sign = BitConverter.ToString(result).Replace("-", "").ToLower();
            // The sign is added only after hashing, so it never signs itself. Dictionary.Add
            // throws if a "sign" key already exists, so the same dictionary can't be signed twice.
            param.Add("sign", sign);
            return sign;
        }

        /// <summary>
        /// Push消息
        /// </summary>
        /// <param name="cmyCode">机构编号</param>
        public static BPushResult Push(string cmyCode, string content, string id = "", int t = 1)
        {

            using (var hClient = getClient())
            {
                var param = getBaseParam(3);

                param.Add("topic_code", cmyCode);

                var cCBPushMsg = new CBPushMsg { t = t, c = content, i = id };

                // custom_content carries the message type, text and id as a JSON object with
                // properties t, c and i.
                param.Add("custom_content", JsonConvert.SerializeObject(cCBPushMsg));
                var url = @"/push/topic";
                try
                {
                    var request = getRequest(url, HttpMethod.Post, param);

                    // Blocking on .Result wraps failures from sending or reading in
                    // AggregateException. A non-success HTTP status does not throw; the caller
                    // gets its status code and body in BPushResult.
                    var result = hClient.SendAsync(request).Result;
                    var json = result.Content.ReadAsStringAsync().Result;


                    return new BPushResult(result.StatusCode, json);
                }
                catch (AggregateException ex)
                {
                    MELVABEXAppContext.log.Error("Push异常:" + ex.Message, ex);
                    HttpRequestException httpEx = ex.InnerException as HttpRequestException;
                    string message;
                    // This case matches only an inner HttpRequestException whose message equals
                    // that exact text, and replaces it with the configuration message. Any other
                    // failure keeps the AggregateException message.
                    if (httpEx != null && httpEx.Message.Equals("未知错误"))
                    {
                        message = "推送Key验证出错,请检查配置文件";
                    }
                    else
                    {
                        message = ex.Message;
                    }

                    // Callers only ever see MELVABEXException. The original exception is kept only
                    // in the log.
                    throw new MELVABEXException(message);
                }
                catch (Exception ex)
                {
                    // This branch catches failures outside the awaited tasks, such as those from
                    // getRequest or addSign, and passes their message through.
                    MELVABEXAppContext.log.Error("Push异常:" + ex.Message, ex);
                    throw new MELVABEXException(ex.Message);
                }
            }
        }

        /// <summary>
        /// 推送单设备的消息 
        /// </summary>
        /// <param name="t">消息类型 1:表示消息的内容是以字符串形式存储 (RecordPostPushService)
        /// 2:以json字符串存入
        /// 3:以通知的形式</param>
        public static BPushResult PushSingleDevice(string channel_id, string content, string id = "", int t = 1)
        {
            using (var hClient = getClient())
            {
                // Same flow as Push, except that the target is one channel_id instead of a
                // topic_code.
                var param = getBaseParam(3);

                param.Add("channel_id", channel_id);

                var cCBPushMsg = new CBPushMsg { t = t, c = content, i = id };

                param.Add("custom_content", JsonConvert.SerializeObject(cCBPushMsg));
                var url = @"/push/single_device";
                try
                {
                    var request = getRequest(url, HttpMethod.Post, param);

                    // As in Push, an HTTP error status comes back inside BPushResult, and only
                    // transport or read failures reach the catch blocks.
                    var result = hClient.SendAsync(request).Result;
                    var json = result.Content.ReadAsStringAsync().Result;


                    return new BPushResult(result.StatusCode, json);
                }
                catch (AggregateException ex)
                {
                    MELVABEXAppContext.log.Error("Push异常:" + ex.Message, ex);
                    HttpRequestException httpEx = ex.InnerException as HttpRequestException;
                    string message;
                    if (httpEx != null && httpEx.Message.Equals("未知错误"))
                    {
                        message = "推送Key验证出错,请检查配置文件";
                    }
                    else
                    {
                        message = ex.Message;
                    }

                    throw new MELVABEXException(message);
                }
                catch (Exception ex)
                {
                    MELVABEXAppContext.log.Error("Push异常:" + ex.Message, ex);
                    throw new MELVABEXException(ex.Message);
                }
            }   
        }

        /// <summary>
        /// 下发全路轨迹时的推送通知
        /// </summary>
        /// <param name="channel_id">频道id</param>
        public static BPushResult PushTrackCommand(string cmyCode, string channel_id)
        {
            // A null or empty channel sends the command to the whole topic for cmyCode; otherwise
            // only that device gets it. Both paths send type 2 with empty content and id.
            if (string.IsNullOrEmpty(channel_id))
            {
                return Push(cmyCode, "", "", 2);
            }

            return PushSingleDevice(channel_id, "", "", 2);
        }
    }
}
