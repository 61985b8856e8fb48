/*
 * Sends SMS messages and runs a second account call through one SOAP web service, posting
 * hand-built XML envelopes over HTTP. SendMessage and Query each fill an envelope from the
 * credential and message properties, post it with Post, pull the reply's <return> text out with
 * ReturnValue, and assign it to Code. The Code setter is the only place that derives CodeDisplay
 * and the success flag, so those read back only after a call has assigned Code. Call results are
 * reported both as the return value and through the Code, Message and Success properties.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Net;
using System.Web;

namespace MELVABEX.Utility
{
    public class SMSYifeng : ISMS
    {
        /// <summary>
        /// Read once per type from the SmsYifengUrl app setting; the built-in endpoint is used only
        /// when that key is missing.
        /// </summary>
        private static readonly string ApiUrl = System.Configuration.ConfigurationManager.AppSettings["SmsYifengUrl"] ?? "http://sdk4rptws.eucp.b2m.cn:8080/sdk/SDKService?wsdl";

        /// <summary>
        /// Backing field for Code; assigning the field directly, as the constructors do, leaves
        /// CodeDisplay and success untouched.
        /// </summary>
        private string code = "";
        /// <summary>
        /// 企业ID
        /// </summary>
        public string CompanyNumber { get; set; }
        /// <summary>
        /// 用户名
        /// </summary>
        public string UserName { get; set; }
        /// <summary>
        /// 用户密码
        /// </summary>
        public string UserPwd { get; set; }
        /// <summary>
        /// 接收手机号码列表
        /// </summary>
        public string PhoneList { get; set; }
        /// <summary>
        /// 发送内容
        /// </summary>
        public string MsgContents { get; set; }

        /// <summary>
        /// 发送内容否经过编码
        /// </summary>
        public bool Encoded { get; set; }

        /// <summary>
        /// 操作返回码
        /// </summary>
        public string Code { get { return code; } set { code = value; var arr = new Dictionary<string, string>(); arr.Add("0", "成功"); arr.Add("1019", "发送失败"); arr.Add("-2", "后台入库异常"); arr.Add("303", "序列号错误"); arr.Add("307", "目标电话号码不是11位"); arr.Add("305", "密码错误"); arr.Add("108", "序列号为空"); arr.Add("-211", "目标号码超出合理电话范围"); CodeDisplay = arr.ContainsKey(value) ? arr[value] : ""; success = code == "0"; } }
        /// <summary>
        /// 操作返回码意义，用来进行显示
        /// </summary>
        public string CodeDisplay { get; set; }
        /// <summary>
        /// 返回说明
        /// </summary>
        public string Message { get; set; }
        /// <summary>
        /// Written only by the Code setter, true exactly when the code is "0".
        /// </summary>
        private bool success;
        /// <summary>
        /// 操作否成功
        /// </summary>
        public bool Success { get { return success; } }
        public SMSYifeng()
        {
            code = "";
        }
        /// <summary>
        /// PhoneList must be non-null before SendMessage, which calls Trim on it.
        /// </summary>
        public SMSYifeng(string companyNumber, string userName, string userPwd, string phoneList, string msgContents)
        {
            CompanyNumber = companyNumber;
            UserName = userName;
            UserPwd = userPwd;
            PhoneList = phoneList;
            MsgContents = msgContents;
        }


        /// <summary>
        /// 发短信
        /// </summary>
        public bool SendMessage()
        {
            bool success = false;

            // Argument order is company number, user name, password, phone list, content. Only
            // leading and trailing commas are trimmed from the list, so
            // ",13800000000,13900000000," becomes "13800000000,13900000000". The content is
            // URL-encoded before insertion.
            string postData = string.Format(@"
            <soapenv:Envelope xmlns:soapenv=""http://schemas.xmlsoap.org/soap/envelope/""  xmlns:ws=""http://webservice.sdk.chinamobile.com/"">
              <soapenv:Body>
                 <ws:sendSMS>
                    <arg0>{0}</arg0>	
                    <arg1>{1}</arg1>
                    <arg2>{2}</arg2>	    
                    <arg3>{3}</arg3>
                    <arg4>{4}</arg4>
	             </ws:sendSMS>
              </soapenv:Body>
            </soapenv:Envelope>",
                CompanyNumber,
                this.UserName,
                this.UserPwd,
                this.PhoneList.Trim(','),
            HttpUtility.UrlEncode( this.MsgContents));

            string url = ApiUrl;
            // Post lets exceptions from the request propagate to the caller, so this check only
            // covers an empty reply body.
            string result = Post(postData, url);
            if (string.IsNullOrEmpty(result))
            {
                Message = "网络或服务器异常，请稍后重试";
                return success;
            }
            // Setting Code also fills CodeDisplay and the Success flag. The return value inside the
            // response envelope is taken as the code.
            this.Code = ReturnValue(result);
            Message = this.CodeDisplay;

            if (this.Code == "0")
            {
                success = true;
            }

            return success;
        }


        /// <summary>
        /// 查询
        /// </summary>
        public bool Query()
        {
            bool success = false;
            // Unlike SendMessage, this envelope carries only the user name and password, without
            // the company number.
            string postData = string.Format(@"
            <soapenv:Envelope xmlns:soapenv=""http://schemas.xmlsoap.org/soap/envelope/"" xmlns:ws=""http://webservice.sdk.chinamobile.com/"">
                <soapenv:Header/>
                <soapenv:Body>
                    <ws:serialPwdUpd>
                        <arg0>{0}</arg0>
                        <arg1>{1}</arg1>
                    </ws:serialPwdUpd>
                </soapenv:Body>
            </soapenv:Envelope>", this.UserName, this.UserPwd);

            string url = ApiUrl;
            string result = Post(postData, url);
            if (string.IsNullOrEmpty(result))
            {
                Message = "网络或服务器异常，请稍后重试";
                return success;
            }
            this.Code = ReturnValue(result);
            Message = this.CodeDisplay;
            if (this.Code == "0")
            {
                success = true;
            }

            return success;
        }

        /// <summary>
        /// 查询余额
        /// </summary>
        public string QueryBalance()
        {
            // Returns the fixed string "-1" without contacting the service.
            return "-1";
        }

        /// <summary>
        /// 通过POST方式请求并返回Response
        /// </summary>
        /// <param name="postData">发送内容。可有格式地址传入，无格式地址用ajax提交</param>
        /// <returns>请求返回数据</returns>
        /// <remarks>通用</remarks>
        private string Post(string postData, string url)
        {
            // ContentLength must be the UTF-8 byte count, not the character count: each Chinese
            // character in the envelope takes three bytes.
            byte[] data = Encoding.UTF8.GetBytes(postData);
            HttpWebRequest req = (HttpWebRequest)WebRequest.Create(new Uri(url));
            req.Method = "POST";
            req.ContentType = "text/xml; charset=utf-8";
            req.ContentLength = data.Length;
            using (Stream stream = req.GetRequestStream()) stream.Write(data, 0, data.Length);
            HttpWebResponse res = (HttpWebResponse)req.GetResponse();
            // The reply is always decoded as UTF-8, whatever charset the response headers declare.
            using (StreamReader sr = new StreamReader(res.GetResponseStream(), Encoding.UTF8)) return sr.ReadToEnd();
        }

        /// <summary>
        /// Returns the trimmed text between the first "&lt;return&gt;" and the following
        /// "&lt;/return&gt;". For "&lt;x&gt;&lt;return&gt; 0 &lt;/return&gt;&lt;/x&gt;", start
        /// lands just after the opening tag and the result is "0". Matching is ordinal and exact,
        /// so a prefixed or attributed tag is not found. In that case, or when the closing tag is
        /// missing, the whole trimmed body is returned.
        /// </summary>
        private static string ReturnValue(string body)
        {
            int start = body.IndexOf("<return>", StringComparison.Ordinal);
            if (start < 0) return body.Trim();
            start += "<return>".Length;
            int end = body.IndexOf("</return>", start, StringComparison.Ordinal);
            return end < 0 ? body.Trim() : body.Substring(start, end - start).Trim();
        }



        /// <summary>
        /// MD5加密
        /// </summary>
        /// <param name="str">要加密的字符串</param>
        /// <returns></returns>
        private string MD5(string str)
        {
            // The hasher is created by name through CryptoConfig rather than by a direct
            // constructor call.
            byte[] hash = ((System.Security.Cryptography.HashAlgorithm)System.Security.Cryptography.CryptoConfig.CreateFromName("MD5")).ComputeHash(Encoding.UTF8.GetBytes(str));
            StringBuilder sb = new StringBuilder(16);
            // Each of the 16 hash bytes becomes two lowercase hex digits, for example 0x0A gives
            // "0a", so the result has 32 characters. The builder grows past its initial capacity
            // of 16 to hold them.
            for (int i = 0; i < hash.Length; i++)
            {
                sb.Append(hash[i].ToString("x2", System.Globalization.CultureInfo.InvariantCulture));
            }
            return sb.ToString();
        }

    }
}
