/*
 * Removes every MessageTmplCategory entity through the query factory's repository and replies with
 * empty content.
 */
using System.Collections.Generic;
using System.Web;
using System.Web.Mvc;
using MELVABEX.Models.Entity;
using MELVABEX.Utils;
using MELVABEX.Utility;
using Newtonsoft.Json;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using Brivenex.QDF.IDAL;
using NHibernate.Criterion;
using MELVABEX.Utility.ResumeTextAnalyse;
using System.Security.Cryptography;

namespace MELVABEX.Controllers
{
    public partial class ToolsController : BaseController
    {

        public ActionResult GetMessageTmplCategory()
        {
            ICBCRMQueryFactory factory = new MELVABEXQueryFactory();
            // The query is read into a list first, so the deletes below run over a fixed set
            // instead of during enumeration.
            List<MessageTmplCategory> lstMT = System.Linq.Enumerable.ToList(factory.Repository.Queryable<MessageTmplCategory>());
            lstMT.ForEach(m => factory.Repository.Delete(m));
            // Empty content is returned whether zero or many categories were removed.
            return Content("");
        }
    }
}
