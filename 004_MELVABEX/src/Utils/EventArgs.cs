/*
 * Event argument types that pass a repository and a query factory to initialization handlers;
 * InitArgs also carries the current routing RequestContext.
 */
using System;
using System.Web;
using System.Web.Routing;
using Brivenex.QDF.IDAL;

namespace MELVABEX.Utils
{
    public class InitArgs : EventArgs
    {
        public ITranRepository Repository { get; set; }

        public ICBCRMQueryFactory QueryFactory { get; set; }

        public RequestContext RequestContext { get; set; }
    }

    public class InitTaskArgs : EventArgs
    {
        public ITranRepository Repository { get; set; }

        public ICBCRMQueryFactory QueryFactory { get; set; }
    }
}
