// The helpers ToolsController.CorrespondenceImport calls.
using System;
using System.Web.Mvc;

namespace MELVABEX.Controllers
{
    public partial class ToolsController
    {
        /// <summary>The value written as JSON content.</summary>
        private ContentResult ToJsonContentResult(object value)
        {
            return Content(Newtonsoft.Json.JsonConvert.SerializeObject(value), "application/json");
        }

        /// <summary>What the résumé's check asks no file says: not written.</summary>
        private bool Doing()
        {
            throw new NotSupportedException();
        }
    }
}
