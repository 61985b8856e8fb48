using System.Data.SqlClient;
using System.Net.Http;
using System.Web;
using System.Web.Http;
using System.Web.Mvc;
using System.Web.Security;
using MELVABEX.Common;
using MELVABEX.Models;
using MELVABEX.Models.Entity;
using MELVABEX.Utils;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Spring.Context;
using Spring.Context.Support;
using utils = MELVABEX.Utils;
using NHibernate;
using System.Net.Http.Headers;
using NPOI.HSSF.UserModel;
using NPOI.POIFS.FileSystem;

namespace MELVABEX.Controllers
{
    public partial class MobileController : BaseController
    {
    }
}
