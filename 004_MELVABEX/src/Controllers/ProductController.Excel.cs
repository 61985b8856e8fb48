using System.Collections.Generic;

namespace MELVABEX.Controllers
{
    public partial class ProductController
    {
        /// <summary>The member grades of the special-price lists (.PriceListExcel).</summary>
        private readonly MemberGradeService gradeService = new MemberGradeService();

        /// <summary>The product columns of the special-price lists (.PriceListExcel) with their Chinese names, as .cs's price list names them.</summary>
        private Dictionary<string, string> GetZHGradeNames()
        {
            return new Dictionary<string, string>
            {
                {"No","产品编号"},
                {"Name","产品名称"},
                {"GeneralCustomerPrice","价格"}
            };
        }
    }
}
