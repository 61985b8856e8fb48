/*
 * Serves two customer list pages and builds customer spreadsheet exports. Sociall and All
 * normalise their arguments, choose a resource id and pass everything to ExecCustomerQuery.
 * ExportToExcel assembles an HQL query over person-owned customers: a data-access clause chosen by
 * resource id comes first, then the optional filters, and the query text plus its date parameters
 * go to customerQueryToExcel2. customerQueryToExcel loads customers for a query string, either all
 * of them or one page. It attaches Excel event handlers for sheet setup, row heights, cell text
 * and cell styles before calling Write, then returns the workbook as a file.
 */
using MELVABEX.Models.Entity;
using MELVABEX.Utility;
using MELVABEX.Utils;
using Brivenex.QDF.Core;
using Brivenex.QDF.IDAL;
using NPOI.HSSF.Util;
using NPOI.SS.UserModel;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Web;
using System.Web.Mvc;

namespace MELVABEX.Controllers
{
    public partial class CustomerController : BaseController
    {
        /// <param name="serviceLabel">服务标签</param>
        /// <param name="memberGrade">来往等级</param>
        /// <param name="cState">状态</param>
        /// <param name="supplierLevel">客户等级</param>
        /// <param name="ownerFrom">归属来源</param>
        [SysLogFilter("查看社会关系列表")]
        public ActionResult Sociall(string name, int? followUp, int? documentary, ShareType? share, bool? onlyMy, IList<long> groups, IList<long> posts, IList<long> users, ICBCRMQueryFactory factory, MemberShip curr, int page = 1, int? nature = null, int limit = 20, int? orderDate = 0, bool init = false, string areaId = null, DateTime? addTime1 = null, DateTime? addTime2 = null, long? subCategory = null, long? businessType = null, long? serviceLabel = null, long? memberGrade = null, int? cState = null, long? supplierLevel = null, string orderName = "", int? orderValue = null, bool exportExcel = false, CustomerOwnerFrom? ownerFrom = null, int? listType = null)
        {
            #region 基础参数
            ///最近客户设置时间
            if (orderDate == null)
            {
                // A missing orderDate becomes 0, so ExecCustomerQuery never receives null for it.
                orderDate = 0;
            }
            #endregion

            // This list always uses resource id 1020800, whereas All derives its resource id from
            // the category.
            long? resourceId = 1020800;
            var utilityType = 11170;

            // utilityType goes into the positional slot where All passes categoryId. The other
            // filters are forwarded by name.
            return ExecCustomerQuery(name, followUp, documentary, share, onlyMy, groups, posts, users, factory, curr, page, limit, orderDate, orderName, orderValue, init, resourceId.Value, utilityType, 0, nature: nature, areaId: areaId, subCategory: subCategory, businessType: businessType, addTime1: addTime1, addTime2: addTime2, serviceLabel: serviceLabel, memberGrade: memberGrade, cState: cState, supplierLevel: supplierLevel, exportExcel: exportExcel, ownerFrom: ownerFrom, listType: listType);
        }


        [SysLogFilter("查看全部客户列表")]
        public ActionResult All(string name, int? followUp, int? documentary, ShareType? share, bool? onlyMy, IList<long> groups, IList<long> posts, IList<long> users, ICBCRMQueryFactory factory, MemberShip curr, int page = 1, int? nature = null, long? categoryId = null, long? superCategory = null, int limit = 20, int? orderDate = 0, bool init = false, string areaId = null, long? subCategory = null, long? businessType = null, long? serviceLabel = null, long? memberGrade = null, int? cState = null, long? stage = null, long? supplierLevel = null, string orderName = "", int? orderValue = null, bool exportExcel = false,
                                #region 地图参数
                                string pointStart = null, string pointEnd = null, int? type = null,
                                #endregion
 DateTime? addTime1 = null, DateTime? addTime2 = null, CustomerOwnerFrom? ownerFrom = null, int? listType = null)
        {
            #region 基础参数
            ///最近客户设置时间
            if (orderDate == null)
            {
                // As in Sociall, a null orderDate is normalised to 0.
                orderDate = 0;
            }
            ///判定类别id是否为空
            if (superCategory != null && categoryId == null)
            {
                // superCategory only fills an empty categoryId and never replaces one that was
                // given. For example, superCategory 7 with categoryId null gives categoryId 7.
                categoryId = superCategory;
            }

            #endregion

            // 1020000 is the default resource id, used when there is no category or the category
            // has no entry in DictRes.
            long resourceId = 1020000L;
            // The ContainsKey check keeps an unknown category from throwing in the indexer; such a
            // category falls back to 1020000.
            if (categoryId != null && Customer.DictRes.ContainsKey(categoryId.Value))
            {
                resourceId = Customer.DictRes[categoryId.Value];
            }

            // The resolved resourceId and categoryId go in by position. The filters, paging, map
            // and export options are forwarded by name.
            return ExecCustomerQuery(name, followUp, documentary, share, onlyMy, groups, posts, users, factory, curr, page, limit, orderDate, orderName, orderValue, init, resourceId, categoryId, 0, nature: nature, areaId: areaId, subCategory: subCategory, businessType: businessType, serviceLabel: serviceLabel, memberGrade: memberGrade, cState: cState, stage: stage, supplierLevel: supplierLevel, exportExcel: exportExcel, pointStart: pointStart, pointEnd: pointEnd, addTime1: addTime1, addTime2: addTime2, type: type, ownerFrom: ownerFrom, listType: listType);

        }


        #region 导出
        /// <summary>
        /// 客户的导出功能 
        /// </summary>
        [HttpPost]
        [SysLogFilter("导出客户")]
        public ActionResult ExportToExcel(ICBCRMQueryFactory factory, MemberShip memberShip,
            long? sCat, long? cat, long? stage, int? state, long? memberGrade, decimal? cAmount1, decimal? cAmount2,
            DateTime? addTime1, DateTime? addTime2, string uids, int? pageIndex, int? pageSize, bool? setArea, bool? setBelong, string ctIds, string pIds, string cIds, string aIds)
        {
            // The HQL text is built up here. 2000 is only the builder's starting capacity.
            StringBuilder hsql = new StringBuilder(2000);
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            // "true = true" lets every later clause, including the access clause, begin with " and
            // ".
            hsql.Append("from Customer x where true = true ");
            // Only customers whose owner type equals PERSONOWNERTYPE are exported.
            hsql.AppendFormat(" and x.OwnerType={0} ", Customer.PERSONOWNERTYPE);
            // This temporary Customer exists only to carry sCat so that GetResourceId can map it
            // to a resource id.
            Customer customer = new Customer
            {
                SuperiorCategoryId = sCat
            };
            // With no sCat the default 1020000 is used. If the mapping itself yields 1020000, the
            // all-customer branch below is taken as well.
            var resourceId = sCat == null ? 1020000L : customer.GetResourceId();
            if (resourceId == 1020000L)
            {
                // The access restriction is appended before any filter, so the filters narrow the
                // set the user may already see.
                CreateAllCustomerDataAuthQuery(memberShip, hsql, false);
            }
            else
            {
                // A category-specific module restriction; the same resource id is passed in both
                // id arguments.
                CreateCustomerQueryWithModule(resourceId, customer.GetResourceId(), memberShip, hsql);
            }



            // uids is a comma-separated id list. The result may be null, which the block below
            // allows for.
            var ul = CommonMethod.GetLongs(uids, ",");

            // The uid list is applied only when setBelong is true; otherwise uids is ignored.
            if (setBelong != null && setBelong.Value)
            {
                if (ul == null)
                {
                    ul = new List<long>();
                }
                if (ul.Count == 0)
                {
                    // An empty list gets -1, so the clause reads "x.Id in (-1)" instead of an
                    // empty "in ()". The filter is then still applied rather than dropped.
                    ul.Add(-1);
                }
                // The ids are compared with the customer's own Id. For example, uids "12,15"
                // appends " and x.Id in (12,15) ".
                hsql.AppendFormat(" and x.Id in ({0}) ", string.Join(",", ul));
            }


            if (sCat != null)
            {
                // Both sCat and cat must be among the customer's categories (superior and own) when both are given.
                // The two conditions are combined with "and", not "or".
                hsql.AppendFormat(" and {0} in (x.SuperiorCategoryId, x.CategoryId) ", sCat);
            }

            if (cat != null)
            {
                // cat uses the same test as sCat. For example, cat 42 appends " and 42 in
                // (x.SuperiorCategoryId, x.CategoryId) ".
                hsql.AppendFormat(" and {0} in (x.SuperiorCategoryId, x.CategoryId) ", cat);
            }

            if (stage != null)
            {
                // Filters on the id of the related CustomerStage.
                hsql.AppendFormat(" and x.CustomerStage.Id = {0} ", stage);
            }

            if (state != null)
            {
                // For example, state 0 keeps only customers whose State is 0.
                hsql.AppendFormat(" and x.State = {0} ", state);
            }

            if (memberGrade != null)
            {
                // Filters on the id of the related MemberGrade.
                hsql.AppendFormat(" and x.MemberGrade.Id = {0} ", memberGrade);
            }

            if (cAmount1 != null)
            {
                // Both amount bounds are inclusive. Giving both yields a closed range, for example
                // 100 <= x.CAmount <= 500.
                hsql.AppendFormat(" and x.CAmount >= {0} ", cAmount1);
            }

            if (cAmount2 != null)
            {
                hsql.AppendFormat(" and x.CAmount <= {0} ", cAmount2);
            }

            if (addTime1 != null)
            {
                // The dates are bound as named parameters. The ":addTime1" placeholder matches the
                // dictionary key without its colon.
                hsql.Append(" and x.AddTime >= :addTime1 ");
                parameters["addTime1"] = addTime1.Value;
            }

            if (addTime2 != null)
            {
                hsql.Append(" and x.AddTime <= :addTime2 ");
                // The upper date bound is inclusive, like the lower one.
                parameters["addTime2"] = addTime2.Value;
            }

            // 客户地区切换
            if (setArea != null && setArea.Value)
            {
                // Each of the country, province, city and area filters applies only if its list
                // parses to at least one id.
                var ctls = CommonMethod.GetLongs(ctIds, ",");
                if (ctls != null && ctls.Count > 0)
                {
                    // Distinct drops repeated ids. For example, "3,3,5" becomes "in (3,5)".
                    hsql.AppendFormat(" and x.CustomerCountry.Id in ({0}) ", string.Join(",", ctls.Distinct().ToList()));
                }

                var pls = CommonMethod.GetLongs(pIds, ",");
                if (pls != null && pls.Count > 0)
                {
                    // The province filter follows the same rule as the country filter.
                    hsql.AppendFormat(" and x.Province.Id in ({0}) ", string.Join(",", pls.Distinct().ToList()));
                }

                var cls = CommonMethod.GetLongs(cIds, ",");
                if (cls != null && cls.Count > 0)
                {
                    // The city filter follows the same rule.
                    hsql.AppendFormat(" and x.City.Id in ({0}) ", string.Join(",", cls.Distinct().ToList()));
                }
                var als = CommonMethod.GetLongs(aIds, ",");
                if (als != null && als.Count > 0)
                {
                    // The area list is matched against the id of the related CAreaId object.
                    hsql.AppendFormat(" and x.CAreaId.Id in ({0}) ", string.Join(",", als.Distinct().ToList()));
                }
            }

            // parameters holds only the add-time bounds. Every other filter above was written
            // straight into the HQL text.
            return customerQueryToExcel2(factory, memberShip, hsql.ToString(), parameters, pageIndex, pageSize);
        }


        /// <summary>
        /// Loads the customers for an HQL string and streams them back as an .xls file named "客户",
        /// with a page suffix when paging applies.
        /// </summary>
        ActionResult customerQueryToExcel(ICBCRMQueryFactory factory, string hql, Dictionary<string, object> parameters, int? pageIndex, int? pageSize)
        {
            #region 导出
            string fileName = "客户";
            string sheetName = "客户";

            List<Customer> xList;
            // If either paging value is null, zero or negative, every matching row is exported
            // with no paging.
            if (pageIndex == null || pageSize == null || pageIndex <= 0 || pageSize <= 0)
            {
                xList = factory.NRepository.Find<Customer>(hql, parameters, null, null).ToList();
            }
            else
            {
                // The page number goes into the file name. For example, pageIndex 2 gives
                // "客户-2.xls".
                fileName += "-" + pageIndex.Value;
                xList = factory.NRepository.Find<Customer>(hql, parameters, pageIndex, pageSize).ToList();
            }
            fileName += ".xls";

            Excel management = new Excel();
            // The width is twice the longest Name, clamped to 10..200. Names of at most 3
            // characters give 10; a longest name of 40 characters gives 80.
            var pnameWidth = xList.Count == 0 ? 10 : xList.Max(i => i.Name.Length) * 2;
            pnameWidth = Math.Max(pnameWidth, 10);
            pnameWidth = Math.Min(pnameWidth, 200);
            //表头
            Dictionary<string, string> titles = new Dictionary<string, string> {
                 { "Id" , "客户id" },
                 { "Name" , "公司名称" } ,
                 { "ShortForm" , "简称" },
                 { "ShortName" , "英文简称" },
                 { "CompanyTelephone" , "固定电话" },
                 { "Email" , "Email" },
                 { "Source" , "来源" },
                 { "CompanyTel" , "企业官网" },
                 { "BusinessScope" , "经营范围" },
                 { "ArtificialPerson" , "法人" },
                 { "RegisteredCapital" , "注册资本" },
                 { "EstablishmentDate" , "成立日期" },
                 { "Category" , "客户类型" },
                 { "MemberGrade" , "客户等级" },
                 { "CreditRating" , "信用等级" },
                 { "MarketValues" , "市值" },
                 { "RevenueSales" , "销售额" },
                 { "RevenueG" , "收入增长率" },
                 { "ProfitG" , "利润增长率" },
                 { "ROE" , "ROE" },
                 { "AddTime" , "添加时间" },
                 { "Industry" , "所属行业" },
                 { "Nature" , "性质" },
                 { "Scale" , "公司规模" },
                 { "Market" , "上市状态" },
                 { "Country" , "国家" },
                 { "province_result" , "省" },
                 { "city_result" , "市" },
                 { "region_result" , "区" },
                 { "Address" , "详细地址" },
                 { "State" , "状态" },
                 { "PayCard" , "工资卡" },
                 { "MemberRequest" , "入会申请表" },
                 { "BusinessLicense" , "营业执照" },
                 { "NormalTaxpayer" , "税务登记证初印" },
                 { "SmallNSRInqProve" , "纳税情况证明" },
                 { "AIC" , "工商年审资料" },
                 { "Constitution" , "章程" },
                 { "Account" , "公户信息" }
            };

            // Runs when the helper creates the sheet; it names the sheet and fixes the column
            // widths.
            management.OnCreateSheet += (o, e) =>
            {
                var sheet = e.Sheet;
                // Renames the workbook's first sheet to the sheet name.
                e.WorkBook.SetSheetName(0, sheetName);
                sheet.DefaultColumnWidth = 18;
                // NPOI column widths are in 1/256 of a character, so 9 * 256 is nine characters
                // wide.
                sheet.SetColumnWidth(0, 9 * 256);
                sheet.SetColumnWidth(21, 20 * 256);
                sheet.SetColumnWidth(19, 24 * 256);
                sheet.SetColumnWidth(29, 28 * 256);
                // Column 25 takes the width computed from the customer names.
                sheet.SetColumnWidth(25, pnameWidth * 256);
                sheet.SetColumnWidth(31, 14 * 256);

            };
            // NPOI row heights are in twentieths of a point: the first row 32 pt, the column names
            // 30 pt and data rows 20 pt.
            management.OnSet += (o, e) => e.Row.Height = (short)(e.RowIndex == 0 ? 32 * 20 : e.RowIndex == 1 ? 30 * 20 : 20 * 20);
            // Turns each member value into display text by key and writes it into the cell itself.
            management.OnSetMember += (o, e) =>
            {
                var key = e.Member;
                var xitem = o as Customer;
                // Rows that are not Customer objects are left untouched.
                if (xitem == null) return;

                // Every branch returns a string, so each cell is written as text.
                Func<string> format = () =>
                {
                    switch (key)
                    {
                        case "Id":
                            return xitem.Id.ToString();
                        case "Name":
                        case "ShortName":
                        case "CompanyTelephone":
                        case "Email":
                        case "Source":
                        case "CompanyTel":
                        case "BusinessScope":
                        case "ArtificialPerson":
                        case "Address":
                            // Text columns are trimmed, and null becomes an empty cell.
                            return e.Val == null ? "" : e.Val.ToString().Trim();
                        case "Market":
                            // A null Market counts as not listed, the same as false.
                            return e.Val == null ? "非上市" : (bool)e.Val ? "已上市" : "非上市";
                        case "AddTime":
                            // Only the date part is shown, as "yyyy-MM-dd".
                            return e.Val == null ? "" : ((DateTime)e.Val).ToString("yyyy-MM-dd");
                        case "State":
                            // State 0 shows "正常" and any other value shows "下线".
                            return e.Val == null ? "" : ((int)e.Val) == 0 ? "正常" : "下线";
                        case "PayCard":
                        case "MemberRequest":
                        case "BusinessLicense":
                        case "NormalTaxpayer":
                        case "SmallNSRInqProve":
                        case "AIC":
                        case "Constitution":
                        case "Account":
                            // Document flags show "有" when true and "无" when false.
                            return (bool)e.Val == false ? "无" : "有";
                        case "Industry":
                        case "Nature":
                        case "MemberGrade":
                        case "CreditRating":
                            // GetPath is called twice. The first call checks that the related
                            // object exists; the second reads its DcName through the dotted path,
                            // for example "Industry.DcName".
                            return Toolkit.GetPath(xitem, key) == null ? "" : Toolkit.GetPath(xitem, key + ".DcName").ToString();
                        case "Scale":
                            return Toolkit.GetPath(xitem, key) == null ? "" : Toolkit.GetPath(xitem, key + ".ScaleName").ToString();
                        case "Country":
                            return Toolkit.GetPath(xitem, key) == null ? "" : Toolkit.GetPath(xitem, key + ".CountryName").ToString();
                        case "Category":

                            // Both queries are built each time a Category cell is formatted.
                            var dict = factory.Query<DictionaryData>(false, null);
                            var user = factory.Query<User>(false, null);
                            var sb = new StringBuilder();
                            foreach (var item in new[] { xitem.SuperiorCategoryId, xitem.CategoryId }.Where(c => c != null).Select(c => c.Value))
                            {
                                var p = dict.Where(x => x.Id == item).FirstOrDefault();
                                // A category id may also match a user. Users are matched by
                                // comparing the ids as text.
                                var u = user.Where(x => x.Id.ToString() == item.ToString()).FirstOrDefault();
                                if (p != null)
                                {
                                    sb.AppendFormat("{0},", p.Data);
                                }
                                if (u != null)
                                {
                                    sb.AppendFormat("{0},", u.Name);
                                }
                            }
                            var str = sb.ToString();
                            // Names are joined with commas and the trailing comma is dropped. For
                            // example, superior 5 → "A" and own 7 → "B" give "A,B".
                            return str.Length == 0 ? "" : str.Substring(0, str.Length - 1);
                        case "ROE":
                        case "RevenueG":
                        case "ProfitG":
                            // The stored value is divided by 100 and rounded to two places. For
                            // example, 1234 gives "12.34%".
                            return e.Val == null ? "" : Math.Round(((decimal)e.Val) / 100, 2) + "%";
                        case "RegisteredCapital":
                            // Amounts are shown in units of ten thousand. For example, 1234567 /
                            // 10000 = 123.4567 gives "123.46万". Math.Round on a decimal rounds
                            // midpoints to even.
                            return e.Val == null ? "" : Math.Round(((decimal)e.Val) / (decimal)10000, 2) + "万";
                        case "MarketValues":
                        case "RevenueSales":
                            return e.Val == null ? "" : Math.Round(((decimal)e.Val) / (decimal)10000, 2) + "万";
                        case "RegionRelation":
                            return Toolkit.GetPath(xitem, key) == null ? "" : Toolkit.GetPath(xitem, key + ".DcCode").ToString();
                        default:
                            if (Toolkit.GetPath(xitem, key) != null)
                            {

                                // Keys without their own case show the Name of the related object,
                                // or an empty cell when it is null.
                                return Toolkit.GetPath(xitem, key) == null ? "" : Toolkit.GetPath(xitem, key + ".Name").ToString();

                            }
                            return "";
                    }
                };
                // Handled is set after the text is written into the cell.
                e.Cell.SetCellValue(format());
                e.Handled = true;
            };
            // hstyle and tstyle are built once per export, on first use.
            ICellStyle hstyle = null;
            ICellStyle tstyle = null;
            // Style cache per header or data row and column, shared by every call of the handler
            // below.
            var cellStyles = new Dictionary<string, ICellStyle>();
            List<DictionaryData> dicts = factory.Query<DictionaryData>(false, null).ToList();
            List<User> users = factory.Query<User>(false, null).ToList();
            // This handler is attached after the formatting handler and styles the same cells.
            management.OnSetMember += (o, e) =>
            {
                string data = e.StrVal;
                var data2 = data == null ? "" : data.Trim();
                // One style per column for the header rows and one for the data rows, as the
                // workbook holds a limited number of styles.
                ICellStyle style;
                // The key joins the header test to the member name. For example, "TrueName" serves
                // header cells and "FalseName" serves data cells of the Name column.
                if (!cellStyles.TryGetValue((e.RowIndex <= 1) + e.Member, out style)) cellStyles[(e.RowIndex <= 1) + e.Member] = style = e.WorkBook.CreateCellStyle();
                e.Cell.CellStyle = style;
                try
                {
                    var key = e.Member;
                    // Alignment is chosen per column.
                    switch (key)
                    {
                        case "Id":
                        case "CompanyTelephone":
                        case "Email":
                        case "Source":
                        case "Address":
                        case "Country":
                            style.Alignment = HorizontalAlignment.Right;
                            style.VerticalAlignment = VerticalAlignment.Bottom;
                            break;
                        case "Name":
                        case "ShortName":
                        case "CompanyTel":
                        case "BusinessScope":
                            style.Alignment = HorizontalAlignment.Left;
                            style.VerticalAlignment = VerticalAlignment.Center;
                            break;
                        case "ArtificialPerson":
                        case "Scale":
                        case "PayCard":
                        case "MemberRequest":
                        case "BusinessLicense":
                        case "NormalTaxpayer":
                        case "SmallNSRInqProve":
                        case "Market":
                        case "State":
                        case "AIC":
                        case "Constitution":
                        case "Account":
                            style.Alignment = HorizontalAlignment.Center;
                            style.VerticalAlignment = VerticalAlignment.Center;
                            break;
                        case "EstablishmentDate":
                        case "Category":
                        case "MemberGrade":
                        case "CreditRating":
                        case "Industry":
                        case "Nature":
                            style.Alignment = HorizontalAlignment.Left;
                            style.VerticalAlignment = VerticalAlignment.Center;
                            break;
                        case "RegisteredCapital":
                        case "MarketValues":
                        case "RevenueSales":
                            style.Alignment = HorizontalAlignment.Left;
                            style.VerticalAlignment = VerticalAlignment.Center;
                            break;
                        case "ROE":
                        case "RevenueG":
                        case "ProfitG":
                        case "RegionRelation":
                        case "province_result":
                        case "city_result":
                        case "region_result":
                            style.Alignment = HorizontalAlignment.Center;
                            style.VerticalAlignment = VerticalAlignment.Center;
                            break;
                        case "AddTime":
                            style.Alignment = HorizontalAlignment.Left;
                            style.VerticalAlignment = VerticalAlignment.Top;
                            break;
                        default:
                            style.Alignment = HorizontalAlignment.Left;
                            style.VerticalAlignment = VerticalAlignment.Center;
                            break;
                    }
                }
                catch
                {
                    // If the switch throws, the style falls back to left and bottom alignment.
                    style.Alignment = HorizontalAlignment.Left;
                    style.VerticalAlignment = VerticalAlignment.Bottom;
                }
                // Rows 0 and 1 are header rows: the title row and the column names.
                if (e.RowIndex <= 1)
                {
                    // The header look is built once, on the first header cell: bold white 16-point
                    // text on a solid teal fill with borders.
                    if (hstyle == null)
                    {
                        hstyle = e.WorkBook.CreateCellStyle();
                        var hfont = e.WorkBook.CreateFont();
                        hfont.FontName = "微软雅黑";
                        hfont.FontHeightInPoints = 16;
                        hfont.Color = HSSFColor.White.Index;
                        hfont.Boldweight = (short)FontBoldWeight.Bold;
                        hstyle.SetFont(hfont);
                        hstyle.Alignment = HorizontalAlignment.Center;
                        hstyle.VerticalAlignment = VerticalAlignment.Bottom;
                        hstyle.FillForegroundColor = HSSFColor.Teal.Index;
                        hstyle.FillPattern = FillPattern.SolidForeground;
                        hstyle.BorderLeft = BorderStyle.Thin;
                        hstyle.BorderTop = BorderStyle.Thin;
                        hstyle.BorderBottom = BorderStyle.Medium;
                        hstyle.LeftBorderColor = HSSFColor.White.Index;
                        hstyle.Indention = 0;
                    }

                    // CloneStyleFrom copies the shared header look onto this column's cached
                    // style.
                    style.CloneStyleFrom(hstyle);
                }
                else
                {
                    // Data rows get their base look in the same way from tstyle.
                    if (tstyle == null)
                    {
                        tstyle = e.WorkBook.CreateCellStyle();
                        var tfont = e.WorkBook.CreateFont();
                        tfont.FontName = "微软雅黑";
                        tfont.FontHeightInPoints = 16;
                        tfont.Color = HSSFColor.White.Index;
                        tstyle.SetFont(tfont);
                        tstyle.BorderTop = BorderStyle.Medium;
                    }

                    // Copies the shared data-row look onto this column's cached style.
                    style.CloneStyleFrom(tstyle);
                }

                // These settings come after the clone, so every cell ends with wrapped text, a
                // hair right border and no indent.
                style.WrapText = true;
                style.BorderRight = BorderStyle.Hair;
                style.Indention = 0;
            };
            // The workbook is written into memory rather than to disk.
            var stream = new System.IO.MemoryStream();
            // Write fills the sheet from xList and titles, raising the events wired above.
            management.Write(xList, titles, fileName, stream, sheetName);
            // The buffer is returned as a download, with the helper's content type and the file
            // name worked out earlier.
            return File(stream.GetBuffer(), management.contentType, fileName);
            #endregion
        }
        #endregion

    }
}
