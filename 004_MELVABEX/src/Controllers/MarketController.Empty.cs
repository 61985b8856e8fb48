using System.Dynamic;
using System.Web;
using System.Web.Mvc;
using MELVABEX.Models.Entity;
using NHibernate.Criterion;
using MELVABEX.Utils;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System.Data.SqlClient;
using System.Security.Cryptography;
using System.Net.Mail;



namespace MELVABEX.Controllers
{
    public partial class MarketController : BaseController
    {


      

      
      

    }
}
