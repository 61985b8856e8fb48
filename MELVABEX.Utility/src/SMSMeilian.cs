/*
 * Sends SMS messages and queries account status through an HTTP gateway whose base URL comes from
 * application settings. Each public operation builds a form-style string of credentials and
 * parameters, escaping values with EncodeValue, and posts it with Post to the base URL plus an
 * action query string. The raw reply is parsed by decodeResult or QueryBalance, which store the
 * reply status through the Code setter. That setter also fills CodeDisplay and the success flag,
 * so Success, Code, CodeDisplay and Message describe the most recent call on the instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Security.Cryptography;
using System.Net;


namespace MELVABEX.Utility
{
    public class SMSMeilian : ISMS
    {
        /// <summary>
        /// Read once per process; when the "SmsMeilianUrl" setting is absent the built-in address
        /// is used.
        /// </summary>
        private static readonly String ApiUrl = System.Configuration.ConfigurationManager.AppSettings["SmsMeilianUrl"] ?? "http://203.0.113.10:9000/sms.aspx";
        /// <summary>
        /// Backing fields that only the Code setter changes, so code and success always agree.
        /// </summary>
        private string code = "";     //接口执行结果代码
        private bool success;    //发送成功标识(true：成功，false：失败)

        /// <summary>
        /// Leaves every property null; SendMessage needs PhoneList set because it calls Trim on it.
        /// </summary>
        public SMSMeilian()
        {
            code = "";
        }

        /// <summary>
        /// 短信发送构造函数
        /// </summary>
        /// <param name="apikey">账号(13个9开头的数字)</param>
        /// <param name="userName">用户名(长度1-32字节)</param>
        /// <param name="userPwd">密码(长度为1-32字节)</param>
        /// <param name="phoneList">被叫号码串(最多1000个，号码之间用半角逗号分隔，不能以逗号开头或结尾)</param>
        /// <param name="msgContents">短信内容串（长度1-500字节 以UTF8编码计算，中文是3个字节）</param>
        public SMSMeilian(string apikey, string userName, string userPwd, string phoneList, string msgContents)
        {
            CompanyNumber = apikey;
            UserName = userName;
            UserPwd = userPwd;
            PhoneList = phoneList;
            MsgContents = msgContents;
        }

        //属性成员
        public string CompanyNumber { get; set; }
        public string UserName { get; set; }
        public string UserPwd { get; set; }
        public string PhoneList { get; set; }
        public string MsgContents { get; set; }
        public bool Encoded { get; set; }
        public string Code 
        { 
            get
            {
                return code;
            }
            set 
            {
                // Maps a status code to display text; the map is rebuilt on every assignment.
                Dictionary<string, string> codeMap = new Dictionary<string, string>();
                codeMap.Add("1", "发送成功!");
                codeMap.Add("0", "内容不支持!");
                codeMap.Add("510", "数据包格式错误。");
                codeMap.Add("507", "用户名和密码错误。");
                codeMap.Add("508", "服务桢中的用户名错误。");
                codeMap.Add("502", "用户名错长度不符合规定。");
                codeMap.Add("505", "密码错。");
                codeMap.Add("512", "IP被锁定。");
                codeMap.Add("2007", "信息不能超过500字符。");
                codeMap.Add("2008", "整条短信，含通道签名、指令号，不能超过500字符。");
                codeMap.Add("500", "客户信息格式有错误。");
                codeMap.Add("6", "号码中含有非数字字符。");
                codeMap.Add("7", "号码含有非数字字符。");
                code = value;
                // Any code not in the map, including compound values such as "507:x", falls back
                // to the text for "0".
                CodeDisplay = codeMap.ContainsKey(value) ? codeMap[value] : codeMap["0"];
                // Only the exact value "1" counts as success.
                success = code == "1" ? true : false;
            }
        }

        /// <summary>
        /// Read-only; it changes only when Code is assigned.
        /// </summary>
        public bool Success
        {
            get
            {
                return success;
            }
        }

        public string CodeDisplay { get; set; }

        public string Message { get; set; }

        /// <summary>
        /// 发送接口
        /// </summary>
        /// <returns></returns>
        public bool SendMessage()
        {
            string postData = "";
            string url = "";
            string result;
            // Trim(',') removes leading and trailing commas from the number list, so
            // ",13800000000,13900000000," is sent as "13800000000,13900000000".
            postData = string.Format("userid={0}&account={1}&password={2}&mobile={3}&content={4}", EncodeValue(this.CompanyNumber), EncodeValue(this.UserName), EncodeValue(this.UserPwd), EncodeValue(this.PhoneList.Trim(',')), EncodeValue(this.MsgContents));
            url = ApiUrl + "?action=sendmessage";
            // Network or HTTP errors thrown by Post propagate, so decodeResult and the status
            // properties are not updated in that case.
            result = Post(postData, url);
            decodeResult(result);
            return Success;
        }

        /// <summary>
        /// 余额查询接口
        /// </summary>
        /// <returns></returns>
        public bool Query()
        {
            string queryStr = "";
            string url = "";
            string result;
            // Sends the same credentials as QueryBalance but with action=query, and judges success
            // only by decodeResult.
            queryStr = string.Format("account={0}&password={1}&userid={2}", EncodeValue(UserName), EncodeValue(UserPwd), EncodeValue(CompanyNumber));
            url = ApiUrl + "?action=query";
            result = Post(queryStr, url);
            decodeResult(result);
            return Success;
        }

        /// <summary>
        /// 余额查询接口
        /// </summary>
        /// <returns></returns>
        public String QueryBalance()
        {
            String result = "";
            string[] pairs;
            String queryStr;
            queryStr = String.Format("account={0}&password={1}&userid={2}", EncodeValue(UserName), EncodeValue(UserPwd), EncodeValue(CompanyNumber));
            String url = ApiUrl + "?action=querybalance";
            result = Post(queryStr, url);
            // An empty reply is reported as code "0" and an empty string is returned.
            if (String.IsNullOrEmpty(result))
            {
                Code = "0";
                result = "";
            }
            else if (result.IndexOf('/') < 0)
            {
                // A reply without '/' is treated as a status reply and parsed like the other
                // actions.
                decodeResult(result);
                result = "";
            }
            else
            {
                // A reply containing '/' counts as success even if its parts do not parse as
                // numbers.
                Code = "1";
                int intConsume = 0;
                int intBalance = 0;
                pairs = result.Split('/');
                if (Int32.TryParse(pairs[0], out intBalance))
                {
                    if (pairs.Length > 1 && Int32.TryParse(pairs[1], out intConsume))
                    {
                        // Rebuilds "balance/consumed" from the parsed integers, so " 1200/35" is
                        // returned as "1200/35"; if either part fails to parse, the raw reply is
                        // returned unchanged.
                        result = intBalance + "/" + intConsume;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// 解析Http响应报文
        /// </summary>
        /// <param name="result"></param>
        private void decodeResult(string result)
        {
            string[] pairs;
            if (String.IsNullOrEmpty(result))
            {
                // An empty reply sets Code "0", which makes Success false.
                Code = "0";
                Message = "发生内部错误。";
            }
            else
            {
                // The reply is read as colon-separated fields: status, detail, then optional extra
                // text.
                pairs = result.Split(':');
                if (pairs[0] == "1")
                {
                    Code = pairs[0];
                    Message = "发送成功!";
                }
                else
                {
                    // For "507:x:y" Code becomes "507:x", Message starts as the CodeDisplay that
                    // assignment produced, and ":y" is appended below.
                    Code = pairs.Length >= 2 ? pairs[0] + ":" + pairs[1] : pairs[0];
                    Message = CodeDisplay;
                    if (pairs.Length > 2)
                    {
                        Message = Message + ":" + pairs[2];
                    }
                }
            }
        }

        /// <summary>
        /// 通过Post方式进行数据交互
        /// </summary>
        /// <param name="postData"></param>
        /// <param name="url"></param>
        /// <returns></returns>
        private string Post(string postData, string url)
        {
            HttpWebRequest httpWebRequest;
            Stream requestStream;
            HttpWebResponse httpWebResponse;
            StreamReader reader;
            byte[] data;

            // The request body is encoded as GBK, while the reply is read as UTF-8 further down.
            data = Encoding.GetEncoding("GBK").GetBytes(postData);
            httpWebRequest = (HttpWebRequest)WebRequest.Create(new Uri(url));
            httpWebRequest.Method = "POST";
            // The body is sent as text/plain rather than as a URL-encoded form.
            httpWebRequest.ContentType = "text/plain";
            httpWebRequest.ContentLength = data.Length;

            // The request stream is disposed in finally so the body is completed before
            // GetResponse is called.
            requestStream = httpWebRequest.GetRequestStream();
            try
            {
                requestStream.Write(data, 0, data.Length);
            }
            finally
            {
                if (requestStream != null)
                {
                    requestStream.Dispose();
                }
            }
            // GetResponse throws WebException for non-success HTTP statuses, so callers receive
            // the exception rather than a status code.
            httpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse();
            reader = new StreamReader(httpWebResponse.GetResponseStream(), Encoding.UTF8);
            try
            {
                return reader.ReadToEnd();
            }
            finally
            {
                if (reader != null)
                {
                    reader.Dispose();
                }
            }
        }

        /// <summary>
        /// 对表单参数值中的分隔字符进行百分号编码
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private static string EncodeValue(string value)
        {
            if (value == null)
            {
                return "";
            }
            StringBuilder sb = new StringBuilder(value.Length);
            foreach (char c in value)
            {
                // Escapes only the characters that would split or alter a name=value pair; for
                // "a&b=1" the result is "a%26b%3D1", and all other characters, including spaces
                // and non-ASCII text, pass through unchanged.
                if (c == '%' || c == '&' || c == '=' || c == '+' || c == '#')
                {
                    sb.Append(Uri.HexEscape(c));
                }
                else
                {
                    sb.Append(c);
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// 计算字符串的MD5值
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        private string MD5(string str)
        {
            // Produces the 32-character lowercase hex form of the MD5 hash of the UTF-8 bytes of
            // str.
            byte[] data = ((HashAlgorithm)CryptoConfig.CreateFromName("MD5")).ComputeHash(Encoding.UTF8.GetBytes(str));
            StringBuilder sb = new System.Text.StringBuilder(16);
            for (int i = 0; i < data.Length; i++)
            {
                sb.Append(data[i].ToString("x2", System.Globalization.CultureInfo.InvariantCulture));
            }
            return sb.ToString();
        }
    }
}
