using System;


namespace MELVABEX.Utils.SmsVerify
{
    public class ISmsVerifyFactory
    {
        /// <summary>
        /// QFactory defaults to null and is passed on unchecked to the provider.
        /// </summary>
        public static ISmsVerify Create(SmsVerifyChannel channel, SmsDevice Device=SmsDevice.BS,ICBCRMQueryFactory QFactory=null)
        {
            switch (channel)
            {
                case SmsVerifyChannel.Pelvora:
                    SmsVerifyPelvora iPelvora = new SmsVerifyPelvora();
                    iPelvora.Device = Device;
                    iPelvora.QFfactory = QFactory;
                    return iPelvora;
                case SmsVerifyChannel.Mob:
                    SmsVerifyMob iMob = new SmsVerifyMob();
                    iMob.Device = Device;
                    iMob.QFfactory = QFactory;
                    return iMob;

            }
            // Any channel other than Pelvora or Mob ends up here, so adding a channel to
            // SmsVerifyChannel needs a new case.
            throw new Exception("不支持的验证创建："+channel);
        }
    }
}
