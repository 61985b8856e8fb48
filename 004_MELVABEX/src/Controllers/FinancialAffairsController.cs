/*
 * Serves a finance dashboard. Index and Settings return a bare ToJson result, while Accounting
 * builds all the data. Accounting calls a series of stored procedures through
 * factory.NRepository.Find, plus one entity query for assets, and turns each result into an
 * anonymous object or list. The sections run one after another and share only the factory and the
 * reused ds variable. The final ToJson call packs them into a single object.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using MELVABEX.Utils;
using MELVABEX.Models.Entity;
using System.Linq.Expressions;
using MELVABEX.Utility;

namespace MELVABEX.Controllers
{
    public partial class FinancialAffairsController : BaseController
    {

        [AcceptVerbs(HttpVerbs.Get | HttpVerbs.Post)]
        [SysLogFilter("查看财务工作台")]
        public ActionResult Index()
        {
            // No data is loaded here; the reply is just true and two empty strings.
            return ToJson(true, "", "");
        }

        [AcceptVerbs(HttpVerbs.Get | HttpVerbs.Post)]
        public ActionResult Accounting(ICBCRMQueryFactory factory)
        {
            #region 财务详情统计
            // Every local is declared null up front and assigned in its section below; ds is
            // reused by the category query and then the account query.
            DataSet ds = null;
            object typecount = null;
            DataTable typeList = null;
            List<Assets> assetsList = null;
            object accountcount = null;
            DataTable accountList = null;
            string time = null;
            DataSet setline = null;
            DataSet setline2 = null;
            DataSet setarap = null;
            DataSet setapw = null;
            List<SaleGrowUpLine> saleGrowUpList = null;
            SaleGrowUpLine sline = null;
            SaleGrowUpLine sline2 = null;
            List<object> listar = null;//应收账款
            DataTable artable = null;
            List<object> listap2 = null;//应付账款
            DataTable aptable = null;
            #endregion

            /***当日账户消费统计***/
            ds = factory.NRepository.Find("stsp_GetFinanceStatTypeOfMaxPay"); //商品类别统计
            // typecount starts as an empty object, so TypeList is still non-null when the
            // procedure returns no DataSet or no tables.
            typecount = new object();
            if (ds != null && ds.Tables.Count > 0)
            {
                typeList = ds.Tables[0];
                // Only the first row of the first table is read, and its three columns are renamed
                // A, B and C.
                typecount = new
                {
                    A = typeList.Rows[0]["GoodsTypeCount"], //使用商品类别统计
                    B = typeList.Rows[0]["MaxPayNum"],
                    C = typeList.Rows[0]["MaxPayType"]
                };
            }

            /***资产统计***/
            assetsList = factory.Query<Assets>(false, null)
                    .Where(p => p.InRecycleBin == false && (p.Hide == false || p.Hide == null)).ToList();

            // Reassigning ds here leaves the earlier category table reachable only through
            // typeList.
            ds = factory.NRepository.Find("stsp_GetFinanceStatAccount"); //财务统计
            accountcount = new object();
            if (ds != null && ds.Tables.Count > 0)
            {
                accountList = ds.Tables[0];
                // A to F map the six account columns of the first row, in the order listed.
                accountcount = new
                {
                    A = accountList.Rows[0]["AccountCount"],
                    B = accountList.Rows[0]["TotalAmount"],
                    C = accountList.Rows[0]["InAmount"],
                    D = accountList.Rows[0]["OutAmount"],
                    E = accountList.Rows[0]["MaxAccount"],
                    F = accountList.Rows[0]["MaxAmount"]
                };
            }

            /***账户概况***/
            time = DateTime.Now.ToString("yyyy/MM/dd");
            // time holds today's date as yyyy/MM/dd and becomes the prefix of both series names
            // below.
            setline = factory.NRepository.Find("stsp_GetFinanceStatAccountOfToweek");//查询最新资产
            setline2 = factory.NRepository.Find("stsp_GetFinanceAssetsStatistics");//查询账面价值
            saleGrowUpList = new List<SaleGrowUpLine>();

            // The second seriesname assignment replaces the first, so the label is the date string
            // followed by 今日.
            sline = new SaleGrowUpLine();
            sline.seriesname = "今日";
            sline.seriesname = time + "今日";
            // SetValues is given the series' current data and the first result table, and its
            // return value replaces data.
            sline.data = CommonMethod.SetValues(sline.data, setline.Tables[0]);
            saleGrowUpList.Add(sline);

            sline2 = new SaleGrowUpLine();
            sline2.seriesname = "账面价值";
            sline2.seriesname = time + "账面价值";
            sline2.data = CommonMethod.SetValues(sline2.data, setline2.Tables[0]);
            // The list keeps insertion order, so the today series always comes before the
            // book-value series.
            saleGrowUpList.Add(sline2);

            /***应收账款统计***/
            setarap = factory.NRepository.Find("stsp_GetFinanceStatARAP 1,'应付账款'"); //查询应收账款统计
            // Each row becomes a {name, y} pair with both key and value converted to strings, in
            // table row order; an empty or missing table yields an empty list.
            listar = new List<object>();
            if (setarap != null && setarap.Tables.Count > 0)
            {
                artable = setarap.Tables[0];
                for (int i = 0; i < artable.Rows.Count; i++)
                {
                    listar.Add(new { name = artable.Rows[i]["key"].ToString(), y = artable.Rows[i]["value"].ToString() });
                }
            }

            /***核销统计***/
            setapw = factory.NRepository.Find("stsp_GetFinanceStatWriteOff 1,'应付账款'");
            // Write-off rows get the same {name, y} shape as the receivables list above.
            listap2 = new List<object>();
            if (setapw != null && setapw.Tables.Count > 0)
            {
                aptable = setapw.Tables[0];
                for (int i = 0; i < aptable.Rows.Count; i++)
                {
                    listap2.Add(new { name = aptable.Rows[i]["key"].ToString(), y = aptable.Rows[i]["value"].ToString() });
                }
            }

            // The payload holds the six sections.
            return ToJson(true, "", "", new
            {
                TypeList = typecount,  //使用商品类别统计
                ASSETS = assetsList,    //资产列表
                GetFinanceStatAccount = accountcount, //财务统计
                SaleGrowUp = saleGrowUpList, //账户概况
                GetFinanceStatARAP = listar, //应收账款统计
                GetFinanceStatWriteOff = listap2 //核销统计
            });
        }

        /// <summary>
        /// Settings returns the same bare result as Index and loads no data.
        /// </summary>
        [AcceptVerbs(HttpVerbs.Get | HttpVerbs.Post)]
        public ActionResult Settings()
        {
            return ToJson(true, "", "");
        }

    }
}
