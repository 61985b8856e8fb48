using System.Collections.Generic;
using System.Web;
using System.Web.Mvc;
using MELVABEX.Constants;
using MELVABEX.Models.Entity;
using MELVABEX.Models.JsonModel;
using MELVABEX.Utils;
using MELVABEX.Utility;
using MELVABEX.Utility.DRService;
using Newtonsoft.Json;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using MELVABEX.Models.ViewModel;
using Brivenex.QDF.IDAL;
using MELVABEX.Utility.Resx;
using NHibernate.Criterion;
using Brivenex.QDF.Core.Utils;
using MELVABEX.Models.Vo;
using Brivenex.QDF.LinqToExtends.Exts;
using MELVABEX.NhibernateExt;
using MELVABEX.Utility.ResumeTextAnalyse;
using System.Security.Cryptography;

namespace MELVABEX.Controllers
{
    public partial class ToolsController : BaseController
    {

        public ActionResult GetMessageTmplCategory()
        {
            ICBCRMQueryFactory factory = new MELVABEXQueryFactory();
            IList<MessageTmplCategory> lstMT = factory.Repository.FindAll<MessageTmplCategory>();
            lstMT.Each(m => factory.Repository.Delete(m));
            return Content("");
        }
    }
}
