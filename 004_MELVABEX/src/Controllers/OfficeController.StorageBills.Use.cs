using System;
using System.Web.Mvc;

namespace MELVABEX.Controllers
{
    public partial class OfficeController
    {
        /// <summary>Runs a storage-bill action (OfficeController.StorageBills); an error it throws is answered as a failed result with its message.</summary>
        private ActionResult FormatResult(Func<ActionResult> action)
        {
            try
            {
                return action();
            }
            catch (Exception ex)
            {
                return ToJson(false, ex.Message, "", null, null);
            }
        }
    }
}
