using System.Dynamic;
using System.Web;
using System.Web.Mvc;
using MELVABEX.Models.APIModel;
using MELVABEX.Models.Entity;
using NHibernate.Criterion;
using Brivenex.QDF.HqlNode;
using MELVABEX.Common;
using MELVABEX.Utils;
using MELVABEX.Utility.WebMethod;
using MELVABEX.Service;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System.Data.SqlClient;
using MELVABEX.Common.Utils;
using System.Security.Cryptography;
using System.Net.Mail;



namespace MELVABEX.Controllers
{
    public partial class MarketController : BaseController
    {


      

      
      

    }
}
