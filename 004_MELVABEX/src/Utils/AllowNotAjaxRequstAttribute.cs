using System;
using System.Web;
using System.Web.Mvc;
using System.Web.UI;

namespace MELVABEX.Utils
{
    //
    // 摘要:
    //     允许非ajax请求方式请求接口（有些app会存在ajax和form Post请求方式）.
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = false, Inherited = true)]
    public class AllowNotAjaxRequstAttribute : FilterAttribute
    {
    }
}
