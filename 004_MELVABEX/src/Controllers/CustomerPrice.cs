using System.Web;
using System.Web.Mvc;

using NHibernate;
using NHibernate.Criterion;

using MELVABEX.Models;
using Brivenex.QDF.Core;

namespace MELVABEX.Controllers
{
    /// <summary>
    /// 16-80销售<产品中心>泛类：存储用户报价信息
    /// </summary>
    public class CustomerPrice
    {
        /// <summary>
        /// 产品id
        /// </summary>
        public long ProductId { get; set; }

        /// <summary>
        /// 价格类型
        /// </summary>
        public int? PriceType { get; set; }

        /// <summary>
        /// 价格
        /// </summary>
        public decimal? Price { get; set; }

        /// <summary>
        /// 产品 (ProductController.PriceListExcel)
        /// </summary>
        public MELVABEX.Models.Entity.Product Product { get; set; }

        /// <summary>
        /// Whether its product's first sale price is already in the customer list (ProductController.PriceListExcel)
        /// </summary>
        public bool Handled { get; set; }
    }
}
