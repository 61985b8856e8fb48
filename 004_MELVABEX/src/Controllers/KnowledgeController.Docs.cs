using System.Web.Mvc;
using MELVABEX.Models.Entity;
using MELVABEX.Utils;

namespace MELVABEX.Controllers
{
    /// <summary>
    /// The names `.10` (and `.9`) read that no piece of the controller held: the request's member (the session's
    /// MemberShip) and his user, the application's query factory, and its answers (`Json(ret, …)`): an answer that
    /// is a SysActionResult, whatever type it is handed as, is written as the project's result writes itself.
    /// </summary>
    public partial class KnowledgeController
    {
        private MemberShip memberShip { get { return MELVABEXSessionManager.Identity(); } }

        /// <summary>The member's user as the request's session holds it (its links load with it).</summary>
        private User CurrentUser { get { return MELVABEX.Models.DataFacade.CurrentSession.Get<User>(memberShip.Current.Id); } }

        private ICBCRMQueryFactory factory { get { return MELVABEXAppContext.GetQueryFactory(); } }

        protected override JsonResult Json(object data, string contentType, System.Text.Encoding contentEncoding, JsonRequestBehavior behavior)
        {
            var ret = data as SysActionResult;
            return ret == null ? base.Json(data, contentType, contentEncoding, behavior) : new SysActionJsonResult { Ret = ret, JsonRequestBehavior = behavior };
        }

        private class SysActionJsonResult : JsonResult
        {
            public SysActionResult Ret;

            public override void ExecuteResult(ControllerContext context)
            {
                Ret.ExecuteResult(context);
            }
        }
    }
}
