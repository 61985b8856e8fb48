/*
 * Produces licence answers without a server. Do binds the client flag, parses the submitted stream
 * with ReadSN and returns a fingerprint as UTF-8 bytes. Update needs a stream with at least three
 * qty elements and loads the certificate details into the client flag. When no PKey is stored yet,
 * it takes the request's rsakey, decrypting it first for certificate version 0, and then builds an
 * update fingerprint from the last qty1 element. Binding, unbinding and activation are not offered
 * here: two return a message and one throws.
 */
using System.IO;
using System.Xml.Linq;
using System.Text;
using MELVABEX.Utility.Cryptography;
using MELVABEX.Models.Entity;
using System.Linq;
using MELVABEX.Models.Exceptions;

namespace MELVABEX.Utils
{
    public class PELVORAAnswerOffline : PELVORAAnswerBase
    {
        public override byte[] Do(Stream sn)
        {
            ClientFlage clientFlag = BindFlage();
            var xml = ReadSN(sn);
            string fingerprint = CreateFingerprint(clientFlag, xml);
            return Encoding.UTF8.GetBytes(fingerprint);
        }

        public override byte[] Update(Stream sn = null)
        {

            //请求数不够3个序号抛出异常
            if (null == sn)
            {
                throw new LicenseException("此功能需要由VCB服务器解析处理，请与宝德客服联系!", XTypes.SN_ERROR_CODE);
            }
            XElement xml = ReadSN(sn);
            // Only direct qty children are counted, and a request with fewer than three is
            // rejected before any client state is read.
            if (xml.Elements("qty").Count() < 3)
            {
                throw new LicenseException("请求数不够3个序号，如有疑问请联系宝德客户服务人员!", XTypes.SN_ERROR_CODE);
            }

            ClientFlage clientFlag = BindFlage();
            // This fills clientFlag from its own LicenseCert, so the PKey and CertVersion read
            // below depend on this call coming first.
            getCertFlag((string)clientFlag.LicenseCert,clientFlag);
            string PRk = clientFlag.PKey;
            string rsakey = (string)xml.Element("rsakey");
            string succSNInfo = "";
            // An empty PKey leads to the registration path; when a key already exists, the request
            // only has to carry some rsakey.
            if (string.IsNullOrEmpty(PRk))
            {
                //执行更新动作
                if (string.IsNullOrEmpty(rsakey))
                {
                    throw new LicenseException("获取客户端信息失败,请联系客服人员！", XTypes.SN_ERROR_CODE);
                }
                else
                {
                    if (0 == clientFlag.CertVersion)
                    {
                        // The IV serves both as the IV and, reversed, as the key; an empty result
                        // rejects the request.
                        rsakey = DESCrypto.DESDecrypt(rsakey, IV, string.Join("", IV.Reverse()));
                        if (string.IsNullOrEmpty(rsakey))
                        {
                            throw new LicenseException("获取客户端公钥失败,请联系客服人员！", XTypes.SN_ERROR_CODE);
                        }
                    }
                    //获取每个序列好的呃成功信息
                    succSNInfo = "";
                    // succSNInfo stays empty unless SN binding is enabled, but setPRKEY still runs
                    // either way.
                    if (ConfigHelper.IsSupportSNBind())
                    {
                        succSNInfo = updateRsaKey(clientFlag, rsakey);
                    }
                    setPRKEY(clientFlag);
                }

            }
            else
            {
                if (string.IsNullOrEmpty(rsakey))
                {
                    throw new LicenseException("你已经在使用此系统,但是客户端无效，如有疑问请联系宝德客户服务人员！", XTypes.SN_ERROR_CODE);
                }
            }
            // Last() throws when the request has no qty1 element; qty and qty1 are separate
            // element names.
            var lastElement = xml.Elements("qty1").Last().Value;
            var fingerprint = CreateUpdateFingerprint(clientFlag, lastElement, succSNInfo);
            return Encoding.UTF8.GetBytes(fingerprint);
        }

        //这里是离线接口的bind操作
        public override string BindAppUser(string phone, string userName, string deviceSN)
        {
            return "当前系统不支持此功能";
        }
        //这里是离线接口的unbind操作
        public override string UnBindAppUser(string phone)
        {
            return "当前系统不支持此功能";
        }
        //这里是离线接口的激活操作
        public override PELVORAMessage ActiveByUser(string userName, string passWord)
        {
            throw new MELVABEXException("当前系统不支持此功能", "", null);
        }
    }
}
