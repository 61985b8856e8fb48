// What OfficeController.34's actions call on the controller: the site's result as a JsonResult, the users' names, known prices.
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;
using MELVABEX.Models.Entity;
using MELVABEX.Utils;

namespace MELVABEX.Controllers
{
    public partial class OfficeController
    {
        private static readonly Dictionary<string, decimal> HasPrices = new Dictionary<string, decimal>();

        protected override JsonResult Json(object data, string contentType, System.Text.Encoding contentEncoding, JsonRequestBehavior behavior)
        {
            var rows = data as IEnumerable<Newtonsoft.Json.Linq.JObject>;
            if (rows != null)
                data = rows.Select(row => row.ToObject<Dictionary<string, object>>()).ToList();
            var ext = data as ExtFilteringResult;
            if (ext != null) { ext.JsonRequestBehavior = behavior; return ext; }
            var ret = data as SysActionResult;
            return ret == null ? base.Json(data, contentType, contentEncoding, behavior) : new SysJsonResult { Inner = ret, JsonRequestBehavior = behavior };
        }

        private static string UserFullName(string userName)
        {
            return MELVABEXAppContext.GetQueryFactory().Query<User>().Where(u => u.UserName == userName).ToList().Select(u => u.FullName).FirstOrDefault();
        }
    }
}
