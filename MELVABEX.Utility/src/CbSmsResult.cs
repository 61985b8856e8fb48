/*
 * Wraps an HTTP status and a JSON reply body, copying the body's success, code and message fields
 * into read-only properties, while JRet keeps the whole parsed object for any other field.
 */
using System.Net;
using Newtonsoft.Json.Linq;

namespace MELVABEX.Utility
{
    public class CbSmsResult
    {
        private bool _success;
        private string _code;
        private string _message;
        private HttpStatusCode _status;

        public bool success
        {
            get { return _success; }
        }

        public string code
        {
            get { return _code; }
        }

        public string message
        {
            get { return _message; }
        }

        public HttpStatusCode Status
        {
            get { return _status; }
        }

        /// <summary>
        /// Depends only on the HTTP status, so it can be true while success is false.
        /// </summary>
        public bool StatusOk
        {
            get
            {
                return Status == HttpStatusCode.OK;
            }
        }

        public JObject JRet { get; set; }

        public CbSmsResult()
        {
        }

        public CbSmsResult(HttpStatusCode status, string jsonStr)
        {
            _status = status;
            // A malformed body or a missing field throws here and is caught below; JRet stays set
            // if parsing itself succeeded.
            try
            {
                JRet = JObject.Parse(jsonStr);
                _success = JRet["success"].ToObject<bool>();
                _code = JRet["code"].ToObject<string>();
                _message = JRet["message"].ToObject<string>();
            }
            catch (System.Exception ex)
            {
                _success = false;
                _code = "Exception";
                _message = "jsonStr解析异常:" + ex.Message;
            }
        }
    }
}
