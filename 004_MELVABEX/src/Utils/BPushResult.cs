/*
 * Wraps the HTTP response from a push service. CBPushMsg holds a short message payload: type,
 * content and name. BPushResult records whether the status was OK and parses the JSON body into
 * JRet. The RequestId, ErrorCode and ErrorMsg getters read their keys from JRet on first access
 * and cache them in private fields.
 */
using MELVABEX.Models;
using Newtonsoft.Json.Linq;
using System;
using System.Net;
using System.Web;

namespace MELVABEX.Utils
{
    [Serializable()]
    internal class CBPushMsg
    {
        /// <summary>
        /// 消息通知类型    0：PopPushMessage,1:AlertActivity;2;打开页面
        /// </summary>
        public int t { get; set; }

        /// <summary>
        /// 消息内容
        /// </summary>
        public string c { get; set; }

        /// <summary>
        /// 消息名称
        /// </summary>
        public string i { get; set; }
    }

    /// <summary>
    /// 百度推送设备结果
    /// </summary>
    public class BPushResult
    {
        /// <summary>
        /// 构造结果对象
        /// </summary>
        public BPushResult()
        {
        }
        /// <summary>
        /// 构造结果对象
        /// </summary>
        /// <param name="status">http状态码</param>
        /// <param name="jsonStr">返回的jsona数据</param>
        public BPushResult(HttpStatusCode status, string jsonStr)
        {
            // Ok is decided by the HTTP status alone, and the JSON body is not consulted, so a 200
            // response can still carry an error_code.
            Ok = status == HttpStatusCode.OK;
            Status = status;
            // JObject.Parse throws on a null body or on text that is not a JSON object, so
            // construction fails for such responses.
            JRet = (JObject)JObject.Parse(jsonStr);
        }

        /// <summary>
        /// 是否请求成功
        /// </summary>
        public bool Ok { get; set; }

        /// <summary>
        /// http状态码
        /// </summary>
        public HttpStatusCode Status { get; set; }

        /// <summary>
        /// Null after the parameterless constructor, in which case the three getters return 0, 0
        /// and null.
        /// </summary>
        public JObject JRet { get; set; }

        /// <summary>
        /// 请求唯一Id
        /// </summary>
        public long RequestId
        {
            get
            {
                JToken Value;
                // Zero stands for "not yet read", so a body whose request_id is 0, missing or
                // unparseable is looked up again on every access.
                if (request_id == 0)
                {
                    if (JRet != null)
                    {
                        if (JRet.TryGetValue("request_id", out Value))
                        {
                            // On a failed parse TryParse writes 0; for example "abc" leaves
                            // request_id at 0.
                            long.TryParse(Value.ToString(), out request_id);
                        }
                    }
                }
                return request_id;

            }
        }

        /// <summary>
        /// 错误代码
        /// </summary>
        public long ErrorCode
        {
            get
            {
                JToken Value;
                if (error_code == 0)
                {
                    if (JRet != null)
                    {
                        if (JRet.TryGetValue("error_code", out Value))
                        {
                            long.TryParse(Value.ToString(), out error_code);
                        }
                    }
                }
                return error_code;
            }
        }

        /// <summary>
        /// 错误信息
        /// </summary>
        public string ErrorMsg
        {
            get
            {
                JToken Value;
                // Null marks the message as unread, so a missing error_msg key is looked up again
                // on each call.
                if (error_msg == null)
                {
                    if (JRet != null)
                    {
                        if (JRet.TryGetValue("error_msg", out Value))
                        {
                            error_msg = Value.ToString();
                        }
                    }
                }

                return error_msg;


            }
        }
        /// <summary>
        /// Caches filled only by the getters from JRet. Nothing else in this class sets them.
        /// </summary>
        long request_id;
        long error_code;
        string error_msg;
    }
}
