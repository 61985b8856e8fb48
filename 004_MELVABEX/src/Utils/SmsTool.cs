/*
 * Sends SMS through an ISMS sender configured from a MessageInterface record. Each constructor
 * calls loadConfig, which picks the default record or the one matching a channel, creates the
 * sender through SMSFactory and copies the account details onto it. IsReady is set only when that
 * succeeds. Send refuses to run until then, and Message keeps the latest status or error text.
 */
using MELVABEX.Models.Entity;
using MELVABEX.Utility;
using Common.Logging;
using System;
using System.Linq;
using System.Web;

namespace MELVABEX.Utils
{
    /// <summary>
    /// 短信工具类，封装短信发送工作
    /// 用于取代CBCRM.Utility.Msg
    /// </summary>
    public class SmsTool
    {
        #region 私有变量        
        private ICBCRMQueryFactory factory;

        /// <summary>
        /// Set after the first query even when no record was found. Later loadConfig calls then
        /// return early unless reload is true.
        /// </summary>
        private bool hasGetConfig;
        private MessageInterface mconfig;        
        private ISMS sms;
        private bool isReady;
        #endregion
        #region 属性
        public string Message { get; set; }
        
        public SmsTool(ICBCRMQueryFactory factory)
        {
            this.factory = factory;
            loadConfig();
        }

        public SmsTool(ICBCRMQueryFactory factory,int channel)
        {
            this.factory = factory;
            loadConfig(channel);
        }

        #region 公开属性
        public bool IsReady
        {
            get{
                return isReady;
            }
        }

        public int Channel
        {
            get
            {
                // A value of -1 means no record was found. Send puts this number into its error
                // text.
                if (mconfig == null)
                {
                    return -1;
                }

                return mconfig.Channel;
            }
        }

        public bool Encoded
        {
            // This reads straight through to the sender, so it needs loadConfig to have created
            // one.
            get { return sms.Encoded; }
            set { sms.Encoded = value; }
        }


        public ISMS Sms
        {
            get {
                return sms;
            }
        }
        #endregion
        #endregion

        /// <summary>
        /// 加载短信配置
        /// </summary>
        /// <param name="reload"></param>
        /// <returns></returns>
        public void loadConfig(int? channel=null,bool reload = false)
        {
            if (hasGetConfig && !reload)
            {
                return;
            }
            if (channel == null)
            {
                // If several records are marked default, FirstOrDefault keeps whichever the query
                // returns first.
                mconfig = factory.Query<MessageInterface>().Where(m => m.IsDefault == true).FirstOrDefault();
            }
            else
            {
                mconfig = factory.Query<MessageInterface>().Where(m => m.Channel == channel).FirstOrDefault();
            }
            
            hasGetConfig = true;
            if (mconfig != null)
            {
                try
                {
                    sms = SMSFactory.Create(mconfig.Channel);
                    sms.UserName = mconfig.Account;
                    sms.UserPwd = mconfig.Password;
                    sms.CompanyNumber = mconfig.CompanyNumber;
                    // Reached only after creation and every credential assignment succeed. If
                    // SMSFactory.Create throws, the exception text goes to Message instead.
                    isReady = true;
                }
                catch (Exception ex)
                {
                    isReady = false;
                    Message = ex.Message;
                }
            }
            else
            {
                isReady = false;
                Message = "未找到默认短信接口";
            }
        }

        /// <summary>
        /// 发送消息
        /// </summary>
        /// <param name="phone"></param>
        /// <param name="content"></param>
        /// <returns></returns>
        public bool Send(string phone, string content)
        {
            
            if (!isReady)
            {
                
                // The error text includes Channel, which shows -1 when no configuration was
                // loaded.
                Message = "短信服务未加载或加载失败,优先级："+Channel;
                return false;
            }
            try
            {
                sms.PhoneList = phone;                
                sms.MsgContents = content;
                var re = sms.SendMessage();
               // Copies the sender's own status text whether the send succeeded or not.
               Message = sms.Message;
                return re;

            }
            catch (Exception ex)
            {
                Message = ex.Message;
                // The exception is logged and turned into a false result rather than rethrown.
                MELVABEXAppContext.log.Error(ex.Message, ex);
                return false;
            }
            
        }
    }
}
