/*
 * Sends SMS messages and reads the account balance through a SOAP web service client, signing each
 * call with an MD5 hash of the company number joined to the password. Callers fill the credential,
 * phone list and content properties before calling SendMessage or QueryBalance. Each reply string
 * goes through decodeRet, which looks it up in the code table built by the constructor and records
 * failure in success, Code, CodeDisplay and Message. These result fields carry over between calls,
 * because a successful decode leaves Code and CodeDisplay unchanged.
 */
using System.Collections.Generic;
using System.Text;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MELVABEX.Utility
{
    public partial class SmsEnt : ISMS
    {
        private string code;
        /// <summary>
        /// Only decodeRet sets this, so it stays false until a web service reply has been decoded.
        /// </summary>
        private bool success;
        private Dictionary<string,string> errCodes;

        private string _companyNumber;
        private string _userName;
        private string _userPwd;

        private string _phoneList;
        private string _msgContents;
        private bool _encoded;
        private string _codeDisplay;
        private string _message;

        public string CompanyNumber { get => _companyNumber; set => _companyNumber = value; }
        public string UserName { get => _userName; set => _userName = value; }
        public string UserPwd { get => _userPwd; set => _userPwd = value; }
        public string PhoneList { get => _phoneList; set => _phoneList = value; }
        public string MsgContents { get => _msgContents; set => _msgContents = value; }
        public bool Encoded { get => _encoded; set => _encoded = value; }
        public string Code { get => code; set => code = value; }
        public string CodeDisplay { get => _codeDisplay; set => _codeDisplay = value; }
        public string Message { get => _message; set => _message = value; }
        public bool Success => success;

        public bool SendMessage()
        {
            SmsEntWb.WebServiceSoapClient wsr;
            string wsWord,ret,encMc;
            wsr = new SmsEntWb.WebServiceSoapClient();

            // Plain string concatenation, so a null CompanyNumber or UserPwd adds nothing to the
            // hashed text.
            wsWord = TextHelp.Md5(CompanyNumber + UserPwd);

            // When Encoded is true the content is sent unchanged through mdgxsend; otherwise it is
            // UTF-8 URL-encoded first and sent through mdsmssend, so "a b" goes out as "a+b".
            encMc = Encoded ? MsgContents : HttpUtility.UrlEncode(MsgContents, Encoding.UTF8);
            if(Encoded)
                ret = wsr.mdgxsend(CompanyNumber, wsWord, PhoneList, encMc, null, null, null, null);
            else
                ret = wsr.mdsmssend(CompanyNumber, wsWord, PhoneList, encMc,null,null,null,null);

            // Success reports only the most recent decode, so it has to be read after this call.
            decodeRet(ret);
            if (Success)
            {
                Message = "gateway is not valid";
            }
            return Success;
        }

        public bool Query()
        {
            return true;
        }

        public string QueryBalance()
        {
            SmsEntWb.WebServiceSoapClient wsr;
            string wsWord, ret;
            int balance;

            wsr = new SmsEntWb.WebServiceSoapClient();

            wsWord = TextHelp.Md5(CompanyNumber + UserPwd);

            ret = wsr.mdgetSninfo(CompanyNumber, wsWord);

            // For example, a reply of "-2" is a listed code, so the method returns that code's
            // table text and does not parse the reply.
            decodeRet(ret);
            if (Success)
            {
                // Any reply that is not a listed failure code is parsed as a JSON object with an
                // integer "balance"; a reply that is not JSON makes JObject.Parse throw.
                var jResult = JObject.Parse(ret);
                balance = jResult["balance"].ToObject<int>();
            }
            else
            {
                // The same string return carries either the balance digits or the error text, so
                // callers have to tell the two apart by content.
                return CodeDisplay;
            }

            return balance.ToString();
        }

        private void decodeRet(string ret)
        {
            // Only an exact match on a listed code other than "0" counts as failure; any other reply,
            // including unlisted codes, sets success to true.
            if (ret != "0" && errCodes.ContainsKey(ret))
            {
                success = false;
                code = ret;
                CodeDisplay = errCodes[ret];
                Message = CodeDisplay;
            }
            else
            {
                success = true;
            }
        }

        public SmsEnt()
        {
            code = "";
            // Keys must match the reply text exactly and appear only once, since Dictionary.Add
            // throws on a duplicate key. decodeRet never treats the "0" entry as a failure.
            errCodes = new Dictionary<string, string>();
            errCodes.Add("0", "成功");
            errCodes.Add("-1", "帐户不存在");
            errCodes.Add("-2", "接口密钥不正确");
            errCodes.Add("-4", "余额不足支持本次发送");
            errCodes.Add("-5", "数据格式错误");
            errCodes.Add("-6", "参数有误");
            errCodes.Add("-7", "权限受限");
            errCodes.Add("-8", "流量控制错误");
            errCodes.Add("-9", "扩展码权限错误");
            errCodes.Add("-10", "内容长度长");
            errCodes.Add("-11", "内部数据库错误");
            errCodes.Add("-12", "序列号状态错误");
            errCodes.Add("-14", "服务器写文件失败");
            errCodes.Add("-17", "欠费停机");
            errCodes.Add("-22", "IP鉴权失败");
            errCodes.Add("-23", "服务器内部错误");
            errCodes.Add("-27", "导入号码存在非法号码");
            errCodes.Add("-28", "指定的扩展不可用");
            errCodes.Add("-29", "指定的定时时间不可用");
            errCodes.Add("-30", "相同手机号，相同内容重复提交");
            errCodes.Add("-32", "禁止同时使用多个接口地址");
            errCodes.Add("-33", "号码解析失败");
            errCodes.Add("-990", "号码错误");
            errCodes.Add("-33344444", "内容为空");
            errCodes.Add("-991", "内容错误");
            errCodes.Add("-992", "号码为空");
            errCodes.Add("-993", "账号错误");
            errCodes.Add("-994", "用户被锁定");
            errCodes.Add("-998", "动态口令验证错误");
            errCodes.Add("11", "没有提交任何有效号码");
            XmsaOaWenSy25a2N31v(this);
        }
    }
}
