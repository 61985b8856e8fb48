/*
 * Builds downloadable Excel price lists for products. Each pricelistToExcel overload loads the
 * products either in full or as one page, loads the matching SpecialPrice rows once, then hooks
 * Excel events. OnCreateSheet widens the name column, and OnSetMember overrides certain cells with
 * a computed price and marks them handled. The workbook is written into a MemoryStream, and its
 * bytes are returned as a file result. The first overload prices by member grade; the second
 * prices for one customer, combining its grade rate with its own customer rate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using MELVABEX.Utility;
using MELVABEX.Utils;
using Brivenex.QDF.LinqToHqlProvider;
using Spring.Context;
using Spring.Context.Support;
using Brivenex.QDF.IDAL;
using MELVABEX.Models.Entity;
using NHibernate.Criterion;
using System.IO;
using FluentValidation.Results;
using System.Net.Mail;
namespace MELVABEX.Controllers
{
    public partial class ProductController : BaseController
    {
        protected const string NOAUTHMESSAGE = "非常抱歉，您没有此功能的权限";
        /// <summary>
        /// 产品配置
        /// </summary>
        /// <returns></returns>
        public ActionResult ProductSettings()
        {
            return ToJson(true, "", "TODO:1");
        }
        #region
        /// <summary>
        /// 导出excel
        /// </summary>
        /// <param name="factory"></param>
        /// <param name="query"></param>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <returns></returns>
        private ActionResult pricelistToExcel(ICBCRMQueryFactory factory, IQueryable<Product> query, int? pageIndex, int? pageSize)
        {
            string fname = string.Empty;
            string subject = string.Empty;
            List<MemberGrade> grades = factory.Query<MemberGrade>().OrderBy(m => m.Sort).ToList();
            List<Product> list = null;
            fname = "产品信息表";
            subject = "产品信息表";
            // Type 1 rows hold per-grade rates. They are loaded once so the per-cell handler
            // filters in memory instead of querying for each product.
            var gradepriceList = factory.Query<SpecialPrice>().Where(m => m.InRecycleBin == false && m.Type == 1).ToList();
            // Unless both paging values are given, every product is exported. Otherwise only the
            // requested page is exported, and the page number is appended to the name, so page 3
            // gives 产品信息表第3.xls.
            if (pageIndex == null || pageSize == null)
            {
                list = query.ToList();
            }
            else
            {
                fname += "第" + pageIndex;
                list = query.ToPagers(pageIndex.Value, pageSize.Value).Source.ToList();
            }
            fname += ".xls";
            Excel excel = new Excel();
            // The width is twice the longest name, clamped to 10..200, so a 30-character longest
            // name gives 60. An empty list yields 10 directly, because Max on an empty sequence
            // would throw.
            int pnameWidth = list.Count != 0 ? list.Max(l => l.Name.Length) * 2 : 10;
            pnameWidth = Math.Max(pnameWidth, 10);
            pnameWidth = Math.Min(pnameWidth, 200);
            Dictionary<string, string> maps = new Dictionary<string, string>()
            {
                {"No","产品编号"},
                {"Name","产品名称"},
                {"GeneralCustomerPrice","价格"}
            };
            // Maps each grade name to its id. Dictionary.Add throws if two grades share a name.
            Dictionary<string, long> gradenames = new Dictionary<string, long>(); grades.ForEach(g => gradenames.Add(g.Name, g.Id));
            excel.OnCreateSheet += delegate (object sender, CreateSheetArgs e)
            {
                MELVABEXAppContext.log.InfoFormat("{0} {1} {2}", "产品信息", "导出Excel表", "导出产品信息");
                // The multiplier scales the character count to the sheet's width unit, so a width
                // of 60 becomes 15360.
                e.Sheet.SetColumnWidth(1, pnameWidth * 256);//名称占一列，设置宽度
            };

            excel.OnSetMember += delegate (object sender, SetMemberArgs e)
            {
                // Only members whose name matches a grade name are overridden. The price is
                // GeneralCustomerPrice times that grade's rate for this product, or times 1 when
                // no rate exists, rounded to 2 places; for example, 100 × 0.85 gives 85.00.
                if (gradenames.ContainsKey(e.Member))
                {
                    var grade = gradepriceList.Where(m => m.ProductId == ((Product)sender).Id && m.MemberGrade == gradenames[e.Member]).Select(m => (decimal?)m.Value).FirstOrDefault();

                    decimal price = Math.Round(((Product)sender).GeneralCustomerPrice * (grade != null ? grade.Value : 1), 2);

                    e.Cell.SetCellValue((double)price);
                    e.Handled = true;
                }
            };
            // The whole workbook is buffered in memory, then ToArray copies it into the response.
            MemoryStream stream = new MemoryStream();
            excel.Write<Product>(list, maps, fname, stream, subject);
            return File(stream.ToArray(), excel.contentType, fname);
        }
        #endregion

        private ActionResult pricelistToExcel(ICBCRMQueryFactory factory, IQueryable<Product> query, int? pageIndex, int? pageSize, Customer customer, List<CustomerPrice> cpriceList)
        {
            string fname = "产品信息表";
            string subject = customer.Name + "产品报价表";
            string[] priceTypes = new string[] { "采购价", "市场价", "协议价" };
            var cid = customer.Id;
            // A customer without a member grade uses id 0. This skips the grade lookup, and Type 1
            // rows then match only if their grade is 0.
            long gradeid = customer.MemberGrade != null ? customer.MemberGrade.Value : 0;
            MemberGrade grade = null;
            if (gradeid > 0)
            {
                grade = factory.Query<MemberGrade>().Where(m => m.Id == gradeid).FirstOrDefault();
            }
            List<Product> list = null;
            if (pageIndex == null || pageSize == null)
            {
                list = query.ToList();
            }
            else
            {
                subject += "第" + pageIndex;
                list = query.ToPagers(pageIndex.Value, pageSize.Value).Source.ToList();
            }
            // One query fetches both this grade's Type 1 rates and this customer's Type 0 rates,
            // excluding rows in the recycle bin.
            var gradepriceList = factory.Query<SpecialPrice>().Where(m => m.InRecycleBin == false && ((m.Type == 1 && m.MemberGrade == gradeid) || (m.Type == 0 && m.CustomerId == cid))).ToList();
            subject += ".xls";
            Excel excel = new Excel();
            int pnameWidth = list.Count != 0 ? list.Max(l => l.Name.Length) * 2 : 10;
            pnameWidth = Math.Max(pnameWidth, 10);
            pnameWidth = Math.Min(pnameWidth, 200);
            Dictionary<string, string> maps = new Dictionary<string, string>()
            {
                {"No","产品编号"},
                {"Name","产品名称"},
                {"PriceType","价格类型"},
                {"GeneralCustomerPrice","价格"}
            };
            excel.OnCreateSheet += delegate (object sender, CreateSheetArgs e)
            {
                e.Sheet.SetColumnWidth(1, pnameWidth * 256);//名称占一列，设置宽度
            };
            excel.OnSetMember += delegate (object sender, SetMemberArgs e)
            {
                if (priceTypes.Contains(e.Member))
                {
                    decimal price = 0;
                        // Missing rates default to 1, so a price falls back to its base value.
                        var grd = gradepriceList.Where(m => m.ProductId == ((Product)sender).Id && m.Type == 1).Select(m => (decimal?)m.Value).FirstOrDefault();
                        var grade1 = grd != null ? grd.Value : 1;
                        var cpr = gradepriceList.Where(m => m.ProductId == ((Product)sender).Id && m.Type == 0).Select(m => (decimal?)m.Value).FirstOrDefault();
                        var cprice = cpr != null ? cpr.Value : 1;
                        // 采购价 is the raw GeneralCustomerPrice, and 市场价 is MarketPrice times the
                        // grade rate. 协议价 multiplies GeneralCustomerPrice by both rates, so 200 ×
                        // 0.9 × 0.95 gives 171.00.
                        switch (e.Member)
                        {
                            case "采购价":
                                price = ((Product)sender).GeneralCustomerPrice;
                                break;
                            case "市场价":
                                price = Math.Round(((Product)sender).MarketPrice.Value * grade1, 2);
                                break;
                            case "协议价":
                                price = Math.Round(((Product)sender).GeneralCustomerPrice * grade1 * cprice, 2);
                                break;
                        }
                    e.Cell.SetCellValue((double)price);
                    e.Handled = true;
                }
            };
            MemoryStream stream = new MemoryStream();
            // Here subject, carrying the customer name, any page number and the extension, goes
            // where the first overload passes the file name. It also names the download.
            excel.Write<Product>(list, maps, subject, stream, fname);
            return File(stream.ToArray(), excel.contentType, subject);
        }
    }
}
