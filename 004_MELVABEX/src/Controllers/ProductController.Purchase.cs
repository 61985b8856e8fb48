using System.Web.Mvc;
using MELVABEX.Utils;

namespace MELVABEX.Controllers
{
    /// <summary>The request's member, query factory, purchasing business object and answers `.PurchaseEnquiries` reads (menu key 5051000 chosen here).</summary>
    public partial class ProductController
    {
        private static readonly long[] AssociatedMenuKeys = { 5051000L };

        private MemberShip memberShip { get { return MELVABEXSessionManager.Identity(); } }

        private ProductQueryFactory requestFactory;

        private ProductQueryFactory factory
        {
            get
            {
                if (requestFactory == null)
                {
                    requestFactory = new ProductQueryFactory(MELVABEXAppContext.GetQueryFactory());
                    requestFactory.ControllerContext = ControllerContext;
                    requestFactory.MemberShip = memberShip;
                }
                return requestFactory;
            }
        }

        private ProductBll bllproduct { get { return new ProductBll(this, factory); } }

        private ProductBll bll { get { return bllproduct; } }

        private readonly GcRegex regMe = new GcRegex();

        private readonly StatementRegistry reg = new StatementRegistry();

        private readonly DebugTimer debugTimer = new DebugTimer();
    }
}
