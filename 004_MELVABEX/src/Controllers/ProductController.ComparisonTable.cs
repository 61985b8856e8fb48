/*
 * Builds rows of an enquiry price comparison table, where columns 0 and 1 hold the product name
 * and standard and each later column lines up by position with an enquiry id in deleteIds.
 * AddDetailPriceRow fills each column with that enquiry's unit price for one product, while
 * AddEnquiryPropertyRow fills it with one enquiry-level field chosen by the row's negative Id.
 * deleteIds needs at least as many entries as there are columns after the first two, or the
 * indexing throws.
 */
using MELVABEX.Models;
using MELVABEX.Models.Entity;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Data;

namespace MELVABEX.Controllers
{
    #region 产品管理
    public partial class ProductController : BaseController
    {
        #region 询价比价表数据填充
        /// <summary>
        /// 按产品添加一行各询价单的单价
        /// </summary>
        /// <param name="c">产品</param>
        /// <param name="dt">比价表</param>
        /// <param name="deleteIds">询价单Id，依次对应第3列起的各列</param>
        /// <param name="plist">询价明细</param>
        private void AddDetailPriceRow(ProductList c, DataTable dt, long[] deleteIds, List<PurchaseDetail> plist)
        {
            DataRow dr = dt.NewRow();
            dr["Name"] = c.Name;
            dr["Standard"] = c.Standard;

            // Column b maps to deleteIds[b - 2], so column 4 reads the third enquiry id.
            var b = 2;
            for (; b < dt.Columns.Count; ++b)
            {
                var id = deleteIds[b - 2];
                // A detail counts only when the enquiry, product name and product id all match,
                // and the first match is used if several exist.
                var d = plist.Where(p => p.enquiryId == id && p.productName == c.Name && p.productId == c.Id).FirstOrDefault();

                // The default is set before the null check, so a product with no detail in an
                // enquiry still shows 0.00 rather than an empty cell.
                dr[b] = "0.00";

                if (d == null)
                    continue;

                // A zero price keeps the default, and 12.5 is written as "12.50".
                if (d.price != 0)
                    dr[b] = d.price.ToString("0.00");
            }
            //添加参数集合
            dt.Rows.Add(dr);
        }

        /// <summary>
        /// 按汇总项添加一行各询价单的合计、税率、税额、优惠、总金额或备注
        /// </summary>
        /// <param name="c">汇总项（Id为-6到-1）</param>
        /// <param name="propertyDt">汇总表</param>
        /// <param name="deleteIds">询价单Id，依次对应第3列起的各列</param>
        /// <param name="list">询价单</param>
        private void AddEnquiryPropertyRow(ProductList c, DataTable propertyDt, long[] deleteIds, List<PurchaseEnquirys> list)
        {
            DataRow dr = propertyDt.NewRow();
            dr["Name"] = c.Name;
            dr["Standard"] = c.Standard;

            var b = 2;
            for (; b < propertyDt.Columns.Count; ++b)
            {
                var id = deleteIds[b - 2];
                var d = list.Where(p => p.Id == id).FirstOrDefault();

                // An enquiry id that has no entry in list leaves the cell empty.
                dr[b] = "";

                if (d == null)
                    continue;

                // The Id picks the field: -6 Remarks, -5 TotalMoney, -4 Preferential, -3
                // TaxPosition, -2 TaxRate with a percent sign, and -1 Total. Any other Id leaves
                // the cell empty.
                switch (c.Id)
                {
                    case -6:
                        dr[b] = d.Remarks;
                        break;
                    case -5:
                        // A zero value shows as a bare "0.00" with no unit, while 150 becomes
                        // "150.00元".
                        dr[b] = "0.00";
                        if (d.TotalMoney != 0)
                            dr[b] = d.TotalMoney.ToString("0.00") + "元";
                        break;
                    case -4:
                        dr[b] = "0.00";
                        if (d.Preferential != 0)
                            dr[b] = d.Preferential.ToString("0.00") + "元";
                        break;
                    case -3:
                        dr[b] = "0.00";
                        if (d.TaxPosition != 0)
                            dr[b] = d.TaxPosition.ToString("0.00") + "元";
                        break;
                    case -2:
                        dr[b] = "0.00";
                        if (d.TaxRate != 0)
                            dr[b] = d.TaxRate.ToString("0.00") + "%";
                        break;
                    case -1:
                        dr[b] = "0.00";
                        if (d.Total != 0)
                            dr[b] = d.Total.ToString("0.00") + "元";
                        break;
                }
            }
            //添加参数集合
            propertyDt.Rows.Add(dr);
        }
        #endregion
    }
    #endregion
}
