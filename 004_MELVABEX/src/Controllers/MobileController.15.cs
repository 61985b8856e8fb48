using System.Data.SqlClient;
using System.Net.Http;
using System.Web;
using System.Web.Http;
using System.Web.Mvc;
using System.Web.Security;
using MELVABEX.Common;
using MELVABEX.Filters;
using MELVABEX.Models;
using MELVABEX.Models.Entity;
using MELVABEX.Models.View;
using MELVABEX.Utils;
using MELVABEX.Utils.Log;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Spring.Context;
using Spring.Context.Support;
using Spring.Transaction.Support;
using Spring.Core.TypeResolution;
using utils = MELVABEX.Utils;
using MELVABEX.Services;
using MELVABEX.NhibernateExt;
using NHibernate;
using MELVABEX.Services.Impl;
using System.Net.Http.Headers;
using NPOI.HSSF.UserModel;
using NPOI.POIFS.FileSystem;
using MELVABEX.Models.Dict;

namespace MELVABEX.Controllers
{
    public partial class MobileController : BaseController
    {
    }
}
