using System.Web;
using System.Web.Mvc;
using Brivenex.QDF.IDAL;
using Newtonsoft.Json;
using Brivenex.QDF.LinqToHqlProvider;
using MELVABEX.Models;
using System.Security.Cryptography;
using Newtonsoft.Json.Linq;
using MELVABEX.Utils.SmsVerify;


namespace MELVABEX.Utils
{
    /// <summary>
    /// A separate type, so callers can catch licence failures apart from other MELVABEXException
    /// errors.
    /// </summary>
    public class LicenseException : MELVABEX.Models.Exceptions.MELVABEXException
    {
        public LicenseException(string message) : base(message) { }

        public LicenseException(string message, string code) : base(message, code) { }

        public LicenseException(string message, string code, System.Exception inner) : base(message, code, inner) { }
    }
}
