/*
 * Builds the chart data for a product's sales statistics: after a permission check, it makes the
 * x-axis labels for the chosen period, queries summary and trend tables through the repository,
 * and returns them all as one JSON object. The state argument picks the period (month, day, week,
 * quarter, year) and drives both the labels and the yData keys that SetDateValues receives. With
 * show false, one range (bTime–eTime) is summarised and charted as a sales and a profit series.
 * With show true, a second range (starTime–endTime) is queried the same way and each chart gets
 * two series, one per range. The query text comes from getContractOne and getSqlSignOne, which
 * take the member, product, period and range.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Runtime.CompilerServices;
using System.Web;
using System.Web.Mvc;
using MELVABEX.Utility;
using MELVABEX.Utils;
using Brivenex.QDF.IDAL;
using MELVABEX.Models;

namespace MELVABEX.Controllers
{
    public partial class ProductController : BaseController
    {
        //产品年统计
        [MethodImpl(MethodImplOptions.NoInlining)]
        [HttpPost]
        [SysLogFilter("统计时间跨度内的销售量和销售利润贡献值", 0)]
        public ActionResult ProductStat(ICBCRMQueryFactory factory, MemberShip memberShip, long? productId, int state, string bTime, string eTime, string starTime, string endTime, bool show)
        {

            // Without the 5080001 permission the call stops here and returns a failed JSON result
            // with a message key, before any query runs.
            if (!memberShip.HasAuthorize(5080001L, 0L, AuthCheckBehavior.Return))
                return ToJson(false, "Messages.NO_PERMISSION_TO_VIEW", "success", null, null);
            // xLabel holds anonymous objects with a single label property, one per x-axis point;
            // yData holds the matching period keys passed to SetDateValues, and only the week and
            // quarter cases fill it, so for the other periods it stays empty.
            List<Object> xLabel = new List<Object>();
            List<string> yData = new List<string>();
            DataSet dt = new DataSet();
            DataSet dt1 = new DataSet();
            DataSet dt2 = new DataSet();
            DataSet dt3 = new DataSet();
            DataSet dt11 = new DataSet();
            DataSet dt22 = new DataSet();
            ProductStat productStat = new ProductStat();
            ProductStat productStat1 = new ProductStat();
            ProductStat productStat2 = new ProductStat();

            List<ProductSaleGrowUpLine> productsale1 = null;
            List<ProductSaleGrowUpLine> productsale2 = null;
            List<ProductSaleGrowUpLine> productsale3 = null;
            List<ProductSaleGrowUpLine> productsale4 = null;

            switch (state)
            {
                case 0://按月  
                    // The day count comes from the clock, not from bTime: the first day of the
                    // current month is parsed from a yyyy-MM-1 string, one month is added and one
                    // day taken off, so a 30-day month gives day = 30 and labels 1日 to 30日.
                    DateTime d = System.Convert.ToDateTime(DateTime.Now.ToString("yyyy-MM") + "-1");
                    DateTime dd = d.AddMonths(1);
                    DateTime endDay = dd.AddDays(-1);
                    int day = endDay.Day;
                    for (int i = 1; i <= day; i++)
                    {
                        xLabel.Add(new { label = i + "日" });
                    }
                    break;
                case 1: //按天
                    // Twenty-four hourly labels, 0:00 through 23:00.
                    for (int i = 00; i <= 23; i++)
                    {
                        xLabel.Add(new { label = i + ":00" });
                    }
                    break;
                case 2: //按周
                    // Seven days ending on eTime, oldest first: i = 6 gives eTime minus six days
                    // and i = 0 gives eTime itself. The WeekDay text serves as both the label and
                    // the yData key, and an eTime that Convert.ToDateTime cannot parse throws
                    // here.
                    for (Int32 i = 6; i >= 0; i--)
                    {
                        //计算日期时间（日、月、年）
                        Int32 num = 0 - i;
                        DateTime time = Convert.ToDateTime(eTime);
                        DateTime dateTime = time.AddDays(num);
                        xLabel.Add(new { label = WeekDay(dateTime) });
                        yData.Add(WeekDay(dateTime));
                    }
                    break;
                case 3: //按季度
                    DateTime start3 = System.Convert.ToDateTime(bTime);
                    int month3;
                    month3 = start3.Month;
                    DateTime end = System.Convert.ToDateTime(eTime);
                    int month4;
                    month4 = end.Month;
                    int month = month4 - month3;
                    DateTime month5 = new DateTime();
                    // The middle month is only computed when eTime's month is two past bTime's,
                    // e.g. bTime in April and eTime in June gives 6 - 4 = 2 and a middle point for
                    // May; in any other case month5 keeps the default DateTime value.
                    if (month == 2)
                    {
                        DateTime start2 = System.Convert.ToDateTime(bTime);
                        month5 = start2.AddMonths(1);
                    }
                    // Labels carry a 月 suffix while the yData keys are the bare yyyy-MM strings,
                    // in the same three-point order.
                    xLabel.Add(new { label = System.Convert.ToDateTime(bTime).ToString("yyyy-MM") + "月" });
                    xLabel.Add(new { label = month5.ToString("yyyy-MM") + "月" });
                    xLabel.Add(new { label = System.Convert.ToDateTime(eTime).ToString("yyyy-MM") + "月" });
                    yData.Add(System.Convert.ToDateTime(bTime).ToString("yyyy-MM"));
                    yData.Add(month5.ToString("yyyy-MM"));
                    yData.Add(System.Convert.ToDateTime(eTime).ToString("yyyy-MM"));
                    break;
                case 4: //按年
                    // Twelve month labels, 1月 to 12月; a state outside 0–4 leaves xLabel empty.
                    for (int i = 1; i <= 12; i++)
                    {
                        xLabel.Add(new { label = i + "月" });
                    }
                    break;
            }
            //如果不是比较模式
            if (!show)
            {
                // Single-range summary for bTime–eTime from the getContractOne query.
                dt = factory.Repository.Find(getContractOne(memberShip, productId, state, bTime, eTime));

                // An empty result still yields a filled object, with every figure set to "0" and
                // the range copied in.
                if (dt.Tables[0].Rows.Count == 0)
                {
                    productStat.Numder = "0";
                    productStat.Product = "0";
                    productStat.NumSort = "0";
                    productStat.MoneySort = "0";
                    productStat.Total = "0";
                    productStat.BeinTime = bTime;
                    productStat.EedTime = eTime;
                }
                // Each row overwrites the same object, so with several rows only the last one is
                // kept. Expr2 is converted to decimal and formatted with "0", which rounds away
                // the fraction, e.g. 1234.56 becomes "1235".
                foreach (DataRow dr in dt.Tables[0].Rows)
                {
                    productStat.Numder = dr["金额"].ToString();
                    productStat.Product = dr["产品ID"].ToString();
                    productStat.NumSort = dr["客户Id"].ToString();
                    productStat.MoneySort = dr["业务类型"].ToString();
                    productStat.Total = Convert.ToDecimal(dr["Expr2"]).ToString("0");
                    productStat.BeinTime = bTime;
                    productStat.EedTime = eTime;
                }
                // This one trend table feeds both series below; they differ only in the fifth
                // argument (0 for sales, 1 for profit), the colour, the name and the final flag.
                dt1 = factory.Repository.Find(getSqlSignOne(memberShip, productId, state, bTime, eTime));

                productsale3 = new List<ProductSaleGrowUpLine>();
                ProductSaleGrowUpLine productsale3_ = new ProductSaleGrowUpLine(state);
                productsale3_.color = "FF0000";
                productsale3_.seriesname = bTime + "-" + eTime + "销量趋势";
                productsale3_.data = SetDateValues(yData, productsale3_.data, dt1.Tables[0], state, 0, bTime, eTime, starTime, endTime, show, true);
                productsale3.Add(productsale3_);

                productsale4 = new List<ProductSaleGrowUpLine>();
                ProductSaleGrowUpLine productsale4_ = new ProductSaleGrowUpLine(state);
                productsale4_.color = "06C2C2";
                productsale4_.seriesname = bTime + "-" + eTime + "利润趋势";
                productsale4_.data = SetDateValues(yData, productsale4_.data, dt1.Tables[0], state, 1, bTime, eTime, starTime, endTime, show, false);
                productsale4.Add(productsale4_);
            }
            else
            {
                // Compare mode runs the same summary query once per range, bTime–eTime into
                // productStat1 and starTime–endTime into productStat2, with the same zero-fill and
                // last-row-wins handling.
                dt11 = factory.Repository.Find(getContractOne(memberShip, productId, state, bTime, eTime));
                if (dt11.Tables[0].Rows.Count == 0)
                {
                    productStat1.Numder = "0";
                    productStat1.Product = "0";
                    productStat1.NumSort = "0";
                    productStat1.MoneySort = "0";
                    productStat1.Total = "0";
                    productStat1.BeinTime = bTime;
                    productStat1.EedTime = eTime;
                }
                foreach (DataRow dr in dt11.Tables[0].Rows)
                {
                    productStat1.Numder = dr["金额"].ToString();
                    productStat1.Product = dr["产品ID"].ToString();
                    productStat1.NumSort = dr["客户Id"].ToString();
                    productStat1.MoneySort = dr["业务类型"].ToString();
                    productStat1.Total = Convert.ToDecimal(dr["Expr2"]).ToString("0");
                    productStat1.BeinTime = bTime;
                    productStat1.EedTime = eTime;
                }
                dt22 = factory.Repository.Find(getContractOne(memberShip, productId, state, starTime, endTime));
                if (dt22.Tables[0].Rows.Count == 0)
                {
                    productStat2.Numder = "0";
                    productStat2.Product = "0";
                    productStat2.NumSort = "0";
                    productStat2.MoneySort = "0";
                    productStat2.Total = "0";
                    productStat2.BeinTime = starTime;
                    productStat2.EedTime = endTime;
                }
                foreach (DataRow dr in dt22.Tables[0].Rows)
                {
                    productStat2.Numder = dr["金额"].ToString();
                    productStat2.Product = dr["产品ID"].ToString();
                    productStat2.NumSort = dr["客户Id"].ToString();
                    productStat2.MoneySort = dr["业务类型"].ToString();
                    productStat2.Total = Convert.ToDecimal(dr["Expr2"]).ToString("0");
                    productStat2.BeinTime = starTime;
                    productStat2.EedTime = endTime;
                }
                // One trend table per range: dt2 feeds the first-range series (final flag true)
                // and dt3 the second-range ones (false). All of them still receive the yData built
                // from bTime/eTime and all four range strings.
                dt2 = factory.Repository.Find(getSqlSignOne(memberShip, productId, state, bTime, eTime));
                dt3 = factory.Repository.Find(getSqlSignOne(memberShip, productId, state, starTime, endTime));
                productsale1 = new List<ProductSaleGrowUpLine>();
                ProductSaleGrowUpLine productsale1_ = new ProductSaleGrowUpLine(state);
                // Colours are six-digit hex strings without a leading #; FF0000 marks the
                // bTime–eTime series and 06C2C2 the starTime–endTime one, in the sales (data1) and
                // profit (data2) lists alike.
                productsale1_.color = "FF0000";
                productsale1_.seriesname = bTime + "-" + eTime + "销量趋势";
                productsale1_.data = SetDateValues(yData, productsale1_.data, dt2.Tables[0], state, 0, bTime, eTime, starTime, endTime, show, true);
                productsale1.Add(productsale1_);
                ProductSaleGrowUpLine productsale1__ = new ProductSaleGrowUpLine(state);
                productsale1__.color = "06C2C2";
                productsale1__.seriesname = starTime + "-" + endTime + "销量趋势";
                productsale1__.data = SetDateValues(yData, productsale1__.data, dt3.Tables[0], state, 0, bTime, eTime, starTime, endTime, show, false);
                productsale1.Add(productsale1__);

                productsale2 = new List<ProductSaleGrowUpLine>();
                ProductSaleGrowUpLine productsale2_ = new ProductSaleGrowUpLine(state);
                productsale2_.color = "FF0000";
                productsale2_.seriesname = bTime + "-" + eTime + "利润趋势";
                productsale2_.data = SetDateValues(yData, productsale2_.data, dt2.Tables[0], state, 1, bTime, eTime, starTime, endTime, show, true);
                productsale2.Add(productsale2_);
                ProductSaleGrowUpLine productsale2__ = new ProductSaleGrowUpLine(state);
                productsale2__.color = "06C2C2";
                productsale2__.seriesname = starTime + "-" + endTime + "利润趋势";
                productsale2__.data = SetDateValues(yData, productsale2__.data, dt3.Tables[0], state, 1, bTime, eTime, starTime, endTime, show, false);
                productsale2.Add(productsale2__);

            }



            {
                // All three summaries and all four series lists are always sent. In single-range
                // mode data1 and data2 are null and b and c are default-constructed ProductStat
                // objects; in compare mode data3 and data4 are null and a stays default. ddd
                // echoes state so the caller knows which label set came back.
                var result = new { ddd = state, a = productStat, b = productStat1, c = productStat2, data1 = productsale1, data2 = productsale2, data3 = productsale3, data4 = productsale4, label = xLabel };

                return ToJson(true, "", "success", result, null);
            }

        }
    }
}
