// The action service FinancialAffairsController.AllContracts reads its look-ups from and answers through.
using System;
using System.Collections.Generic;
using System.Web;
using MELVABEX.Models.Entity;
using MELVABEX.Utils;

namespace MELVABEX.Controllers
{
    public partial class FinancialAffairsController
    {
        private readonly SysService sysService = new SysService();
    }

    public class SysService
    {
        /// <summary>The records of T outside the recycle bin.</summary>
        public List<T> LoadEntities<T>() where T : Basic<long>
        {
            return new EntityBiz<T>().FindAll();
        }

        /// <summary>Runs the action the request's JSON names: no file says what that JSON holds, and a service that read whatever entity a request names would hand any caller any table, so it answers the program's error.</summary>
        public string SysExcuteByJson(SysActionArgument argument, SysActionResult ret)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>The request an action of the action service runs for.</summary>
    public class SysActionArgument
    {
        public SysActionArgument(HttpRequestBase request)
        {
            Request = request;
        }

        public HttpRequestBase Request { get; private set; }
    }
}
