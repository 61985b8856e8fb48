using System.Linq;
using System.Reflection;
using System.Web.Mvc;

namespace MELVABEX.Utils
{
    /// <summary>
    /// Lets an action answer a request only when one of the given fields is posted (or in the query),
    /// so that actions of one name that read different forms are told apart by what their form sends.
    /// </summary>
    public class PostedAttribute : ActionMethodSelectorAttribute
    {
        private readonly string[] fields;

        public PostedAttribute(params string[] fields)
        {
            this.fields = fields;
        }

        public override bool IsValidForRequest(ControllerContext controllerContext, MethodInfo methodInfo)
        {
            var request = controllerContext.HttpContext.Request;
            return fields.Any(f => request.Form[f] != null || request.QueryString[f] != null);
        }
    }
}
