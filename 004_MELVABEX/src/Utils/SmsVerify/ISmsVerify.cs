using MELVABEX.Controllers;
using MELVABEX.Utils;
using Brivenex.QDF.IDAL;

namespace MELVABEX.Utils.SmsVerify
{
    /// <summary>
    /// Pelvora and Mob are the two ways a verification code can reach the user.
    /// </summary>
    public enum SmsVerifyChannel
    {
        /// <summary>
        /// 通过微信公众平台接口进行
        /// </summary>
        Pelvora,

        /// <summary>
        /// 通过手机号进行            
        /// 1.先保存生成一个验证码进入数据库
        /// 2.发送调用发送短信接口发送带验证码的短信
        /// </summary>
        Mob
    }

    /// <summary>
    /// Has the same members in the same order as ClientModelType, so a cast between the two maps
    /// each value to the matching name.
    /// </summary>
    public enum SmsDevice
    {
        BS,
        Android,
        IOS,
        Windows,
    }

    /// <summary>
    /// Verify and SendCode return success as a bool and give the message to show through the out
    /// parameter.
    /// </summary>
    public interface ISmsVerify
    {
        /// <summary>
        /// 验证
        /// </summary>
        /// <param name="phone"></param>
        /// <param name="code"></param>
        /// <param name="verifyMsg"></param>
        /// <returns></returns>
        bool Verify(string phone, string code, out string verifyMsg);

        /// <summary>
        /// 发送验证请求
        /// </summary>
        /// <param name="phone"></param>
        /// <param name="sendMsg"></param>
        /// <returns></returns>
        bool SendCode(string phone, out string sendMsg);

        SmsVerifyChannel Channel { get; }

        /// <summary>
        /// 移动端设备类型
        /// </summary>
        SmsDevice Device { get; set; }

        ICBCRMQueryFactory QFfactory { get; set; }
    }
}
