using System;
using System.Web;
using System.Web.Mvc;
using System.Web.UI;

namespace MELVABEX.Utils
{
    //
    // 摘要:
    //     跳过设备Id检测(AllowWebServiceAuthorizer).
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = false, Inherited = true)]
    public class IgnoreDeviceSnAttribute : FilterAttribute
    {
    }
}
