/*
 * Builds two .xls price-list exports with NPOI: one with a price per member-grade column, one with
 * a customer's special prices. Each action loads products through ProductService and widens the
 * first column to fit the longest product name. It then sets two callbacks on ExcelResult:
 * CreateSheetFunc for sheet layout and SetMemberFunc for per-cell styles and values. The callbacks
 * close over local lists, maps and styles that are filled after the callbacks are assigned but
 * before POIExportHelper.export runs them. When no product matches, export is skipped and the
 * result is returned with only its file name set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;

using NHibernate.Criterion;
using MELVABEX.Utility;
using MELVABEX.Models.Entity;
using MELVABEX.Models.Exceptions;
using Brivenex.QDF.LinqToHqlProvider;
using NPOI.SS.Util;
using NPOI.SS.UserModel;
using NPOI.HSSF.Util;
using System.Collections;
using NHibernate.Util;

namespace MELVABEX.Controllers
{
    public partial class ProductController : BaseController
    {
        /// <summary>
        /// Returns an .xls of the products matching name, productGroup and gradeId. The maps passed
        /// to the export start from GetZHGradeNames plus every grade name mapped to itself. A
        /// gradeId other than null or 0 narrows maps to that one grade.
        /// </summary>
        public ActionResult GetProductPriceListExcel(string name, long? productGroup, long? gradeId)
        {
            var res = new ExcelResult();
            var wb = res.GetNPOIWorkbook();

            ProductService service = new ProductService();
            ICollection<Product> goodslist = service.GetSpecialProductsForExcel(name, productGroup, gradeId);
            // Minimum first-column width in characters, widened below to the longest name plus 4;
            // for example, a 40-character name gives 44.
            int pnameWidth = 30;

            // 每种会员的价格
            List<SpecialPrice> gradepriceList = new List<SpecialPrice>();
            var maps = GetZHGradeNames();
            Dictionary<string, long> gradenames = new Dictionary<string, long>();
            // gradenames lets the cell callback turn a column key back into a grade id; its Add
            // throws ArgumentException if two grades share a name.
            gradeService.GetAllGradesList().ForEach(m =>
                {
                    maps.Add(m.Name, m.Name);
                    gradenames.Add(m.Name, m.Id);
                });
            goodslist.ForEach(p => pnameWidth = Math.Max(pnameWidth, p.Name.Length + 4));
            res.CreateSheetFunc = (sender, e) =>
                {
                    // SetColumnWidth counts 1/256 of a character, so the default 30 gives 7680;
                    // DefaultRowHeight is in twips, and 400 is 20 points.
                    e.Sheet.SetColumnWidth(0, pnameWidth * 256);
                    e.Sheet.DefaultRowHeight = 400;
                    e.Sheet.DefaultColumnWidth = 10;
                };

            // 获取excel标题栏格式
            ICellStyle hstyle = null;
            ICellStyle tstyle = null;

            // 设置装载excel中的数据
            res.SetMemberFunc = (sender, e) =>
                    {
                        // The header and title styles are created on first use and then reused, so
                        // the workbook gets only these two styles however many cells there are.
                        if (e.RowIndex == 0)
                        {
                            if (hstyle == null)
                            {
                                hstyle = e.WorkBook.CreateCellStyle();
                                hstyle.Alignment = HorizontalAlignment.Center;
                                IFont f = e.WorkBook.CreateFont();
                                f.Boldweight = 700;
                                f.FontHeightInPoints = 16;
                                hstyle.SetFont(f);
                            }
                            e.Cell.CellStyle = hstyle;
                        }
                        else if (e.RowIndex == 1)
                        {
                            if (tstyle == null)
                            {
                                tstyle = e.WorkBook.CreateCellStyle();
                                tstyle.WrapText = true;
                                IFont f = e.WorkBook.CreateFont();
                                f.Boldweight = 700;
                                f.FontHeightInPoints = 14;
                                tstyle.SetFont(f);
                            }
                            e.Cell.CellStyle = tstyle;
                        }
                        else
                        {
                            // In data rows e.Member is the column key; only keys that are grade
                            // names get a value here, and other columns are not touched by this
                            // callback.
                            string s = (string)e.Member;
                            if (gradenames.ContainsKey(s))
                            {
                                var p = (Product)sender;
                                long gid = gradenames[s];
                                // gradepriceList is read when export calls this callback, after it
                                // has been filled from the first product's PriceList. With no
                                // entry for this product and grade, or a null Prints, the cell is
                                // left unset.
                                var gradeprice = gradepriceList.Where(m =>
                                    m.ProductId == p.Id && m.MemberGrade == gid).FirstOrDefault();
                                if (gradeprice != null)
                                {
                                    var prints = gradeprice.Prints;
                                    if (prints.HasValue)
                                    {
                                        e.Cell.SetCellValue((double)gradeprice.Prints.Value);
                                        e.Handled = true;
                                    }
                                }

                            }
                        }
                    };

            // With no products the grade check below is skipped as well, so an unknown gradeId
            // does not throw in that case.
            Product fproduct = goodslist.FirstOrDefault();
            if (fproduct != null)
            {
                // A gradeId of 0 is treated like null, and every grade column stays.
                if (gradeId.HasValue && gradeId.Value != 0) {
                    MemberGrade grade = gradeService.Get(gradeId.Value);
                    if (grade == null)
                        throw new MELVABEXException(string.Format("gradeId with value{0} not found", gradeId));
                    maps.Clear();
                    maps.Add(grade.Name, grade.Name);
                }

                //直接每种会员等级列出特价
                fproduct.PriceList.ForEach(g => { 
                         // Only PriceList entries whose MemberGrade is set and resolves to an
                         // existing grade are kept for the callback to search.
                         if (g.MemberGrade == null) return;
                         var memberGrade = gradeService.Get(g.MemberGrade.Value);
                         if (memberGrade == null) return;
                         gradepriceList.Add(g);
                }
                    );


                // END每种会员的价格

                POIExportHelper.export<Product>(wb, goodslist, maps, res.SetMemberFunc, res.CreateSheetFunc);
            }
            res.FileName = "导出特价名单.xls";
            return res;
        }


        //********************* 导出客户特价产品列表 ************************//




        public ActionResult GetCustomerPrintListExcel(string name, long? productGroup, long? gradeId, long? customerId)
        {
            // Returns an .xls of a customer's special prices: rows 2 to 4 list entries of each
            // product's SpecialPrice, and later rows show a customer or grade price. Unlike the
            // first action, any gradeId with a value, 0 included, is looked up and must exist.
            var res = new ExcelResult();
            var wb = res.GetNPOIWorkbook();

            ProductService service = new ProductService();
            List<CustomerPrice> cpriceList;
            // cpriceList is returned through the out parameter alongside the products and feeds
            // their SpecialPrice lists below.
            ICollection<Product> goodslist = service.GetSpecialProductsForExcelByCustomer(name, productGroup, gradeId, customerId, out cpriceList);

            // Only the length of priceTypes is used: its 3 entries fix rows 2, 3 and 4 as the
            // special-price rows.
            var priceTypes = new[]{"第一次特价", "第二次特价", "第三次特价"};
            int pnameWidth = 30;

            // 每种会员的价格
            List<SpecialPrice> gradepriceList = new List<SpecialPrice>();
            goodslist.ForEach(p => pnameWidth = Math.Max(pnameWidth, p.Name.Length + 4));
            res.CreateSheetFunc = (sender, e) =>
            {
                e.Sheet.SetColumnWidth(0, pnameWidth * 256);
                // Columns 1 and 3 are set to 5120/256, which is 20 characters wide.
                e.Sheet.SetColumnWidth(1, 5120);
                e.Sheet.SetColumnWidth(3, 5120);
                e.Sheet.DefaultRowHeight = 400;
                e.Sheet.DefaultColumnWidth = 10;
            };
            // cps groups customer prices by product id; it is a deferred query, so the grouping is
            // evaluated again for each product in the loop.
            var cps = from c in cpriceList group c by c.ProductId;
            foreach(var p in goodslist)
            {
                var cp = (from c in cps where c.Key == p.Id select c).FirstOrDefault();
                if (cp != null)
                {
                    // First, the first SalePrice of the product behind each unhandled customer
                    // price is added, with duplicates removed by Distinct. The loop below then
                    // appends every SalePrice of each customer price's product.
                    p.SpecialPrice.AddRange((from c in cp
                                            where c.Handled == false select c.Product.SalePrice.FirstOrDefault()
                                            ).Distinct().ToList());
                    foreach (var c in cp)
                    {
                        c.Product.SalePrice.ForEach(s =>
                        {
                            // A sale price whose MemberId equals gradeId takes the customer price
                            // when one is set and otherwise keeps its own, before it is appended.
                            if (s.MemberId == gradeId)
                            {
                                s.Price = c.Price != null ? c.Price.Value : s.Price;
                            }
                            p.SpecialPrice.Add(s);
                        });
                    }

                }
            }

            // These are declared outside the callback so the styles created at row 0 are still
            // there for row 1 cells.
            ICellStyle hstyle = null;
            ICellStyle tstyle = null;
            Product fproduct = null;
            // The grade check, the callback and the export all run only when at least one product
            // matched.
            fproduct = goodslist.FirstOrDefault();
            if (fproduct != null)
            {
                var maps = GetZHGradeNames();
                MemberGrade grade = null;
                // Without a gradeId every column is kept and no grade price is looked up.
                if (gradeId.HasValue) {
                    // Get is called even for 0 here, and a missing grade throws before anything is
                    // exported.
                    grade = gradeService.Get(gradeId.Value);
                    if (grade == null)
                        throw new MELVABEXException(string.Format("gradeId with value{0} not found", gradeId));
                    maps.Clear();
                    maps.Add(grade.Name, grade.Name);
                }

                //直接每种会员等级列出特价
                fproduct.PriceList.ForEach(g =>
                {
                    if (g.MemberGrade == null) return;
                    var memberGrade = gradeService.Get(g.MemberGrade.Value);
                    if (memberGrade == null) return;
                    var gradeProduct = gradepriceList.FirstOrDefault(m => m.ProductId == g.ProductId && m.MemberGrade == memberGrade.Id);
                    if (gradeProduct == null)
                    {
                        gradepriceList.Add(g);
                    }
                }
                    );


                // END每种会员的价格

                // 设置装载excel中的数据
                res.SetMemberFunc = (sender, e) =>
                {
                    // Row 0 creates both styles, so row 1 depends on a row-0 cell having been
                    // handled first, because tstyle stays null until then. New styles and a new
                    // font are made for every row-0 cell.
                    if (e.RowIndex == 0)
                    {
                        e.Handled = true;
                        tstyle = wb.CreateCellStyle();
                        IFont f = wb.CreateFont();
                        f.Boldweight = 700;
                        f.FontHeightInPoints = 16;
                        hstyle = wb.CreateCellStyle();
                        hstyle.Alignment = HorizontalAlignment.Center;
                        hstyle.SetFont(f);
                        e.Cell.CellStyle = hstyle;
                    }
                    else if (e.RowIndex == 1)
                    {
                        // Each row-1 cell sets a fresh 14-point bold font on the shared tstyle, so
                        // the last font set applies to every cell that uses tstyle.
                        IFont f = wb.CreateFont();
                        f.Boldweight = 700;
                        f.FontHeightInPoints = 14;
                        tstyle.SetFont(f);
                        tstyle.WrapText = true;
                        e.Cell.CellStyle = tstyle;
                    }
                    else
                    {
                        var member = (Product)sender;
                        string s = (string)e.Member;
                        var ind = e.RowIndex;
                        // With 3 price types this covers rows 2 to 4; e.Member is not checked, so
                        // every column of these rows gets the value.
                        if (ind > 1 && ind < priceTypes.Length + 2)
                        {
                            // ab turns the row into a SpecialPrice index; for example, row 4 gives
                            // index 2. The cell stays empty when the list is null, has no entry at
                            // ab, or starts with a null entry.
                            var ab = e.RowIndex - 2;
                            if (member.SpecialPrice == null || ab >= member.SpecialPrice.Count || member.SpecialPrice[0] == null)
                            {
                                return;
                            }
                            // The price is written as text through ToString, not as a number, and
                            // Handled is not set.
                            e.Cell.SetCellValue(member.SpecialPrice[(int)ab].Price.ToString());
                        }
                        else if (ind >= priceTypes.Length + 2)
                        {
                            // With a grade, only its single column is filled in the price rows.
                            if (maps.ContainsKey(s))
                            {
                                // The customer's own PriceList entry is tried first: its Prints if
                                // set, otherwise the SalePrice whose MemberId matches the entry's
                                // MemberGrade.
                                var gradeprice = member.PriceList.Where(m =>
                                    m.CustomerId == customerId && m.ProductId == member.Id).FirstOrDefault();
                                if (gradeprice != null)
                                {
                                    var p = gradeprice.Prints;
                                    if (p.HasValue)
                                    {
                                        e.Cell.SetCellValue((double)p.Value);
                                        e.Handled = true;
                                    }
                                    else
                                    {
                                        var salePrice = member.SalePrice.Where(m => m.MemberId == gradeprice.MemberGrade).FirstOrDefault();
                                        if (salePrice != null)
                                        {
                                            e.Cell.SetCellValue((double)salePrice.Price);
                                            e.Handled = true;
                                        }
                                    }
                                }
                                else if (grade != null)
                                {
                                    // This is reached only with a gradeId and no customer entry:
                                    // the grade's PriceList entry is tried the same way, Prints
                                    // first and then the matching SalePrice.
                                    var gradeprice1 = member.PriceList.Where(m =>
                                        m.ProductId == member.Id && m.MemberGrade == grade.Id).FirstOrDefault();
                                    if (gradeprice1 != null)
                                    {
                                        var p = gradeprice1.Prints;
                                        if (p.HasValue)
                                        {
                                            e.Cell.SetCellValue((double)p.Value);
                                            e.Handled = true;
                                        }
                                        else
                                        {
                                            var salePrice = member.SalePrice.Where(m => m.MemberId == gradeprice1.MemberGrade).FirstOrDefault();
                                            if (salePrice != null)
                                            {
                                                e.Cell.SetCellValue((double)salePrice.Price);
                                                e.Handled = true;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // Without a grade entry, the first SalePrice whose
                                        // AreaOrMemberGrade equals the grade's Area is used; if
                                        // none matches, the cell stays unset.
                                        var prices = from spprice in member.SalePrice
                                                     where spprice.AreaOrMemberGrade == grade.Area
                                                     select spprice;
                                        if (prices != null && prices.Count() > 0)
                                        {
                                            var pp = prices.FirstOrDefault();
                                            if (pp != null)
                                            {
                                                e.Cell.SetCellValue((double)pp.Price);
                                                e.Handled = true;
                                            }
                                        }
                                    }
                                }
                            }
                        }

                    }

                };
                // The callbacks assigned above run inside this call, so maps, grade and the
                // SpecialPrice lists must be final by this point.
                POIExportHelper.export<Product>(wb, goodslist, maps, res.SetMemberFunc, res.CreateSheetFunc);
            }
            res.FileName = "导出客户特价名单.xls";
            return res;
        }
    }
}
