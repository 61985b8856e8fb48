using System.Web;
using System.Web.Mvc;

namespace MELVABEX.Utils
{
    /// <summary>
    /// 参数未认证忽略
    /// </summary>
    public class IgnoreValidateFilter : FilterAttribute
    {
    }
}
