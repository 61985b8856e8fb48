using System;
using System.Web;
using System.Web.Mvc;

namespace MELVABEX.Utils
{
    //
    // 摘要:
    //     忽略设备版本检测(AllowWebServiceAuthorizer).
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = false, Inherited = true)]
    public class IgnoreMinVersionAttribute : FilterAttribute
    {
    }
}
