/*
 * Sends SMS messages and queries the account balance through an HTTP form-post API, as an ISMS
 * implementation. Each public operation builds a form dictionary with the account credentials,
 * posts it through SendData, and copies the reply into Success, Code, Message and CodeDisplay via
 * decodeResult. Those properties therefore describe the last completed call. Credentials must be
 * set before any call, either by the constructor or by the properties.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net.Http.Headers;
using System.Net.Http;
using System.IO;
using System.Security.Cryptography;
using Newtonsoft.Json.Linq;

namespace MELVABEX.Utility
{
	public class SMSCb : ISMS
    {
        /// <summary>
        /// Both constructors set this to an empty string, and decodeResult replaces it after each
        /// reply.
        /// </summary>
        private string code;
        /// <summary>
        /// Only decodeResult writes this, so it stays false until a reply has been decoded.
        /// </summary>
        private bool success;

        public SMSCb() 
        {
            code = "";
        }

        public SMSCb(string apikey, string userName, string userPwd, string phoneList, string msgContents)
        {
            code = "";
            CompanyNumber = apikey;
            UserName = userName;
            UserPwd = userPwd;
            PhoneList = phoneList;
            MsgContents = msgContents;
        }

		public string CompanyNumber { get; set; }
		public string UserName { get; set; }
		public string UserPwd { get; set; }
		public string PhoneList { get; set; }
		public string MsgContents { get; set; }
		public bool Encoded { get; set; }
		public string Code { get { return code; } set { code = value; } }
        public bool Success { get { return success; } }
        public string CodeDisplay { get; set; }
        public string Message { get; set; }
        public bool SendMessage()
        {
			Dictionary<string, string> postdata;

			postdata = new Dictionary<string, string>();
			postdata.Add("cpno", CompanyNumber);
			postdata.Add("username", UserName);
			postdata.Add("pass", UserPwd);
			// Trim removes only leading and trailing commas, so ",0912,0933," becomes "0912,0933"
			// and the inner commas stay as separators.
			postdata.Add("phones", PhoneList.Trim(','));
			postdata.Add("message", MsgContents);

			var send = SendData("SMSPoint.aspx", postdata);
            decodeResult(send);

            return Success;
        }

        public bool Query()
        {
            Dictionary<string, string> postdata;
			string action;
			postdata = new Dictionary<string, string>();
			postdata.Add("cpno", CompanyNumber);
			postdata.Add("username", UserName);
			postdata.Add("pass", UserPwd);
            // Query posts to the same endpoint as QueryBalance but reports only success and does
            // not read the balance.
            action = "QueryBalance";
			var send = SendData(action, postdata);
            decodeResult(send);

            return Success;
        }

        public string QueryBalance()
        {
            Dictionary<string, string> postdata;
			string action;
			var number = "";
			postdata = new Dictionary<string, string>();
			postdata.Add("cpno", CompanyNumber);
			postdata.Add("username", UserName);
			postdata.Add("pass", UserPwd);
            action = "QueryBalance";
			var send = SendData(action, postdata);
            decodeResult(send);

			// decodeResult has already run, so on failure the properties hold the server's message
			// and the caller gets an empty string.
			if(!send.success)
			{
				return number;
			}

			// Reads the sms and standard counts from the reply's balance object as integers and
			// formats them into one display string.
			JToken jo = (JToken)send.JRet["balance"];
			int sms = jo["sms"].ToObject<int>();
			int standard = jo["standard"].ToObject<int>();

			number = String.Format("標準簡訊：{0} , 短網址簡訊：{1}", sms, standard);

			return number;
        }

        private void decodeResult(CbSmsResult ret)
        {
            success = ret.success;
            CodeDisplay = ret.message;
            Message = ret.message;
            code = ret.code;

        }

        private CbSmsResult SendData(string action, Dictionary<string, string> data, HttpMethod method = null)
        {
            using (var client = new HttpClient())
            {
                // The base address comes from the SmsCbUrl app setting, with a fixed API root as
                // the fallback. Its trailing slash lets a relative action such as SMSPoint.aspx
                // resolve under that path.
                client.BaseAddress = new Uri(System.Configuration.ConfigurationManager.AppSettings["SmsCbUrl"] ?? "https://www.supersms.tw/api/");
                if (method == null)
                      method = HttpMethod.Post; // default

                var request = new HttpRequestMessage(method, action);
                if (data != null)
                {
                    request.Content = new FormUrlEncodedContent(data);
                }

                // .Result blocks the caller until the response arrives. Both the status code and
                // the body are passed on, whatever the status.
                var response = client.SendAsync(request).Result;
                string jsonstring = response.Content.ReadAsStringAsync().Result;
                return new CbSmsResult(response.StatusCode, jsonstring);
            }
        }

        /// <summary>
        /// Hashes the UTF-8 bytes of str and writes each of the 16 digest bytes as two lowercase
        /// hex digits, giving 32 characters.
        /// </summary>
        String MD5(String str)
        {
            var hashAlg = (HashAlgorithm)(HashAlgorithm.Create("MD5"));
            byte[] hashResult = hashAlg.ComputeHash(Encoding.UTF8.GetBytes(str));
            var sb = new StringBuilder(16);
            for (var i = 0; i < hashResult.Length; i++)
                sb.Append(hashResult[i].ToString("x2", System.Globalization.CultureInfo.InvariantCulture));
            return sb.ToString();
        }

    }
}
