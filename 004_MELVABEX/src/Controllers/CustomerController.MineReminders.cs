/*
 * Three customer actions each render their default view with no model, and the two reminder
 * actions also set ViewBag.ShowSearch to true first.
 */
using System.Web;
using System.Web.Mvc;
using Brivenex.QDF.IDAL;
using MELVABEX.Models.Entity;
using MELVABEX.Utils;
using Newtonsoft.Json.Linq;
using MELVABEX.Utility;
using Newtonsoft.Json;
using System.Data.OleDb;
using System.Data.Common;
using System.Net.Mail;


namespace MELVABEX.Controllers
{
    //客户控制器
    public partial class CustomerController : BaseController
    {
        /// <summary>
        /// 我的客户
        /// </summary>
        public ActionResult Mine()
        {
            // No ShowSearch flag is set here, unlike RemindList and RemindBirth.
            return View();
        }
        public ActionResult RemindList()
        {
            ViewBag.ShowSearch = true;
            return View();
        }
        public ActionResult RemindBirth()
        {
            // Same flag as RemindList.
            ViewBag.ShowSearch = true;
            return View();
        }
    }
}
