using System.Web.Mvc;
using MELVABEX.Models.Entity;
using MELVABEX.Utils;

namespace MELVABEX.Controllers
{
    /// <summary>
    /// The names `.DocumentApi` (and `.FormJson`) read that no piece of the controller held: the request's member (the session's
    /// MemberShip) and his user, and the application's query factory.
    /// </summary>
    public partial class KnowledgeController
    {
        private MemberShip memberShip { get { return MELVABEXSessionManager.Identity(); } }

        /// <summary>The member's user as the request's session holds it (its links load with it).</summary>
        private User CurrentUser { get { return MELVABEX.Models.DataFacade.CurrentSession.Get<User>(memberShip.Current.Id); } }

        private ICBCRMQueryFactory factory { get { return MELVABEXAppContext.GetQueryFactory(); } }
    }
}
