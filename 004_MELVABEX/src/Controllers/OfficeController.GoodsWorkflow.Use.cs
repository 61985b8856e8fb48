// What OfficeController.GoodsWorkflow's actions call on the controller: the users' names, known prices.
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;
using MELVABEX.Models.Entity;
using MELVABEX.Utils;

namespace MELVABEX.Controllers
{
    public partial class OfficeController
    {
        private static readonly Dictionary<string, decimal> HasPrices = new Dictionary<string, decimal>();

        private static string UserFullName(string userName)
        {
            return MELVABEXAppContext.GetQueryFactory().Query<User>().Where(u => u.UserName == userName).ToList().Select(u => u.FullName).FirstOrDefault();
        }
    }
}
