/*
 * Sends SMS messages and checks the account by posting URL-encoded forms to an HTTP endpoint and
 * reading an XML reply. Set the credentials, phone list and message text before calling
 * SendMessage or Query, either through the four-argument constructor or the setters. Both methods
 * build a form body with the MD5-hashed password, send it through Post, then copy the reply's
 * msgid and message into Code and Message. Code "0" counts as success.
 */
using System;
using System.ServiceModel;
using System.Linq;
using System.Net;
using System.Web;
using System.Xml.Linq;
using System.IO;
using System.Text;

namespace MELVABEX.Utility
{
    /// <summary>
    /// 短信平台
    /// </summary>
    public class SMSZhihui : ISMS
    {
        /// <summary>
        /// Read once when the type is first used, from the "SmsZhihuiUrl" app setting; the built-in
        /// address is used only when that key is absent.
        /// </summary>
        private static readonly string ApiUrl = System.Configuration.ConfigurationManager.AppSettings["SmsZhihuiUrl"] ?? "http://api.zthysms.com/sendSms.do";

        public string CompanyNumber { get; set; }
        public string UserName { get; set; }
        public string UserPwd { get; set; }
        public string PhoneList { get; set; }
        public string MsgContents { get; set; }
        public bool Encoded { get; set; }
        public string Code { get; set; }
        public string CodeDisplay { get; set; }
        public string Message { get; set; }

        /// <summary>
        /// Only ever set to true, so after one successful call Success stays true for later calls
        /// on the same instance.
        /// </summary>
        private bool success;
        public bool Success { get { return success; } }

        public SMSZhihui() { }

        public SMSZhihui(string userName, string userPwd, string phoneList, string msgContents)
        {
            UserName = userName;
            UserPwd = userPwd;
            PhoneList = phoneList;
            MsgContents = msgContents;
        }

        #region 接口方法

        /// <summary>
        /// 发送短信
        /// </summary>
        /// <returns></returns>
        public bool SendMessage()
        {
            bool result = false;

            // Trim(',') strips only leading and trailing commas ("a,b," becomes "a,b"). Only the
            // message text is URL-encoded; name and mobile go in as given.
            var postData = string.Format("name={0}&pwd={1}&mobile={2}&content={3}",
                                            UserName,
                                            MD5(UserPwd),
                                            PhoneList.Trim(','),
                                            HttpUtility.UrlEncode(MsgContents));

            var response = Post(postData, ApiUrl);

            if (string.IsNullOrEmpty(response))
            {
                Message = "请求无返回";
            }
            else
            {
                // The reply must be XML whose root is returnsms, with msgid carrying the status
                // code and message its text.
                var xdoc = XDocument.Parse(response);
                var items = xdoc.Elements("returnsms").Select(c =>
                    new
                    {
                        Code = c.Element("msgid").Value,
                        Description = c.Element("message").Value
                    }).FirstOrDefault();

                if (items.Code == "0")
                {
                    result = true; // 成功
                    success = true;
                }

                // Code and Message are overwritten whether or not the code was "0".
                Code = items.Code;
                Message = items.Description;
            }

            return result;
        }

        /// <summary>
        /// 短信余额查询
        /// </summary>
        /// <returns></returns>
        public bool Query()
        {
            bool result = false;

            // action=overage selects the balance query on the same endpoint as sending; it carries
            // no mobile or content fields.
            var postData = string.Format("action=overage&name={0}&pwd={1}", UserName, MD5(UserPwd));
            var response = Post(postData, ApiUrl);

            if (string.IsNullOrEmpty(response))
            {
                Message = "请求无返回";
            }
            else
            {
                var xdoc = XDocument.Parse(response);
                var items = xdoc.Elements("returnsms").Select(c =>
                    new
                    {
                        Code = c.Element("msgid").Value,
                        Description = c.Element("message").Value
                    }).FirstOrDefault();

                if (items.Code == "0")
                {
                    result = true; // 成功查询
                    success = true;
                }

                Code = items.Code;
                Message = items.Description;
            }

            return result;
        }

        /// <summary>
        /// Returns the constant "0" without contacting the endpoint.
        /// </summary>
        public string QueryBalance()
        {
            return "0";
        }

        #endregion

        #region 公共方法
        private string Post(string postData, string url)
        {
            // The body is encoded with Encoding.Default, while the reply is read as UTF-8.
            // ContentLength is taken from the byte count, not the string length, so it stays
            // correct when characters take several bytes.
            var data = Encoding.Default.GetBytes(postData);
            //准备请求
            var myRequest = (HttpWebRequest)WebRequest.Create(new Uri(url));
            //设置请求方式
            myRequest.Method = "POST";
            //设置类型
            myRequest.ContentType = "application/x-www-form-urlencoded";
            //设置长度
            myRequest.ContentLength = data.Length;
            //开始请求
            using (var requestStream = myRequest.GetRequestStream())
            {
                requestStream.Write(data, 0, data.Length);
            }

            //接受响应
            var myResponse = (HttpWebResponse)myRequest.GetResponse();
            //提取响应数据

            using (var sr = new StreamReader(myResponse.GetResponseStream(), Encoding.UTF8))
            {
                return sr.ReadToEnd();
            }
        }

        // MD5加密算法
        private string MD5(string str)
        {
            // The input is hashed as UTF-8. The 16-byte digest becomes 32 uppercase hex
            // characters, two per byte (0x0A gives "0A"); the builder grows past its initial
            // capacity of 16.
            var data = Encoding.UTF8.GetBytes(str);//定义字节数组    
            byte[] result = ((System.Security.Cryptography.HashAlgorithm)System.Security.Cryptography.CryptoConfig.CreateFromName("MD5")).ComputeHash(data);
            var sb = new StringBuilder(16);
            for (int i = 0; i < result.Length; i++)
            {
                sb.Append(result[i].ToString("X2", System.Globalization.CultureInfo.InvariantCulture));
            }

            return sb.ToString();
        }
        #endregion
    }
}
