using System.Web;
using System.Web.Mvc;
using MELVABEX.Models.Entity;
using Newtonsoft.Json.Linq;
using MELVABEX.Utils;
using Newtonsoft.Json;
using MELVABEX.Utility;
namespace MELVABEX.Controllers
{
    /// <summary>
    /// 营销管理
    /// </summary>
    public partial class MarketController : BaseController
    {

        /// <summary>
        /// 编辑公司
        /// </summary>
        /// <returns></returns>
        public ActionResult Compedit()
        {
            // View() with no name looks up the view named after the action under the Market
            // folder, so renaming any of these actions means renaming its view file too. No model
            // is passed, so the page gets none from this action.
            return View();
        }
        /// <summary>
        /// 编辑市场活动
        /// </summary>
        /// <returns></returns>
        public ActionResult Active_cpedit()
        {
            // BaseController's [Authorize] runs before the action, so only signed-in staff reach this page.
            return View();
        }
        /// <summary>
        /// 编辑竞价公告
        /// </summary>
        /// <returns></returns>
        public ActionResult BiddingAdvertisementbpedit()
        {
            return View();
        }
        /// <summary>
        /// 编辑市场联系人
        /// </summary>
        /// <returns></returns>
        public ActionResult Conpedit()
        {
            return View();
        }

        /// <summary>
        /// 编辑代办事项
        /// </summary>
        /// <returns></returns>
        public ActionResult Bustodopedit()
        {
            return View();
        }
        /// <summary>
        /// 编辑销售机会
        /// </summary>
        /// <returns></returns>
        public ActionResult Saloppoedit()
        {
            return View();
        }
        /// <summary>
        /// 编辑销售联系人
        /// </summary>
        /// <returns></returns>
        public ActionResult Saloppoconedit()
        {
            return View();
        }

        /// <summary>
        /// 编辑市场代理信息
        /// </summary>
        /// <returns></returns>
        public ActionResult MarketProxyEdit()
        {
            return View();
        }

        /// <summary>
        /// This action also returns the view matching its own name, with no model.
        /// </summary>
        public ActionResult ZbtEdit()
        {
            return View();
        }
    }
}
