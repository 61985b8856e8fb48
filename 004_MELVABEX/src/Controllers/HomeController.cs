/*
 * Serves the desk start page, an error page, and the JSON data behind the desk's counters
 * (MyCounts), charts (MyCharts) and lists (MyTables). Each data action builds SQL text in a
 * StringBuilder and runs it through factory.NRepository.Find, then reads the first table, or the
 * first two, of the returned DataSet. That SQL is filtered either by a clause on the current
 * user's id when onlyMe is set, or by a permission clause from GetSqlIn or GetCustomerSqlWhere.
 * MyCharts hands both its left and right slots to SelectChart, which maps a numeric id to one pie
 * or line builder. HomeController declares no fields, so every request builds its queries and
 * results afresh.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using MELVABEX.Models.Entity;
using MELVABEX.Utils;
using System.Collections.Concurrent;
using MELVABEX.Utility;
using Brivenex.QDF.IDAL;
using System.Data;
using System.Text;
namespace MELVABEX.Controllers
{
    /// <summary>
    /// Calls ToJson, ToJson2 and GetSqlIn, which are not declared in this class. Every chart and
    /// counter method here receives the query factory and the current MemberShip as parameters
    /// rather than holding them.
    /// </summary>
    public class HomeController : BaseController
    {
        /// <summary>
        /// The desk, the site's start page. AllowAnonymous lets the licence check answer first; the
        /// action's own Authorize then sends a visitor without a session to the login page
        /// (BaseController.ActionExecutingHandler).
        /// </summary>
        [AllowAnonymous]
        [Authorize]
        [AllowNotAjaxRequst]
        public ActionResult Index(MemberShip memberShip)
        {
            // The MemberShip bound for the request is passed to the view unchanged as its model.
            return View(memberShip);
        }

        /// <summary>
        /// Shows a message page. msg may carry several lines joined by '|', and close is passed to
        /// the view as a flag. For example, msg "A|B" gives ViewBag.Msg = ["A", "B"].
        /// </summary>
        [AllowAnonymous]
        [AllowNotAjaxRequst]
        public ActionResult Error(string title, string msg, bool close=false)
        {
            // A null or empty title falls back to the default heading, so the view always has one
            // to show.
            if (string.IsNullOrEmpty(title))
            {
                title = "报错";
            }
            // Starting from an empty list means ViewBag.Msg is never null, even when msg is null
            // or empty.
            var array = new List<string>();
            if (!string.IsNullOrEmpty(msg))
            {
                // Split keeps empty parts, so "A||B" yields three entries, and the middle one is
                // an empty string.
                array = msg.Split('|').ToList();
            }
            ViewBag.Title = title;
            ViewBag.Msg = array;
            ViewBag.Close = close;

            // The view name is given explicitly, so the "Error" view renders whichever action name
            // routed here.
            return View("Error");
        }

        /// <summary>
        /// 工作台信息接口
        /// </summary>
        /// <returns></returns>
        /// 
        [HttpGet]
        public ActionResult MyCounts(ICBCRMQueryFactory factory, MemberShip memberShip, string mids, bool onlyMe = false)
        {
            // mids holds the requested counter ids joined by '|'. When GetLongs returns null or an
            // empty list, the action skips all queries and answers with the failure JSON in the
            // else branch.
            var mCollections = CommonMethod.GetLongs(mids, "|");
            if (mCollections != null && mCollections.Count > 0)
            {
                // aid is used only by the onlyMe clauses. Without onlyMe, each filter comes from
                // the user's permissions.
                var aid = memberShip.Current.Id;
                // Each filter is chosen once, before the loop, so every counter id that shares a
                // module reuses the same clause. With onlyMe the clause compares a column with the
                // user id. Otherwise GetSqlIn builds it from a permission code and a column name.
                // The customer filter with onlyMe also has Customer.PERSONOWNERTYPE appended.
                var customerSql = onlyMe ? onlyMeSql(aid, "", false) + "" + Customer.PERSONOWNERTYPE : GetCustomerSqlWhere(memberShip, Customer.PERSONOWNERTYPE);
                var appointSql = onlyMe ? onlyMeSql(aid, "", false) : GetSqlIn(memberShip, 2020401L, "", "", false);
                var actionSql = onlyMe ? onlyMeSql(aid, "Proposer", false) : GetSqlIn(memberShip, 2020601L, "Proposer", "", false);
                // This is the only filter built with isString true, in both branches. The same
                // pairing is used by the financial charts.
                var costSql = onlyMe ? onlyMeSql(aid, "OwnerName", true) : GetSqlIn(memberShip, 7020001L, "OwnerName", "", true);
                var contractSql = onlyMe ? onlyMeSql(aid, "OwnerName", false) : GetSqlIn(memberShip, 3020000L, "OwnerName", "", false);
                var caseSql = onlyMe ? onlyMeSql(aid, "", false) : GetSqlIn(memberShip, 3030000L, "", "", false);
                var serviceSql = onlyMe ? onlyMeSql(aid, "", false) : GetSqlIn(memberShip, 3050000L, "", "", false);
                // The meeting filter ignores onlyMe and always comes from GetSqlIn. Counters 2004
                // and 2005 therefore follow permissions even when onlyMe is requested.
                var meetingSql = GetSqlIn(memberShip, 2020501L, "", "", false);
                var name = string.Empty;
                var result = new List<object>();
                var builder = new StringBuilder();
                // 获取本月第一天第一秒
                var dtStart = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);
                // 获取本月最后一天最后一秒
                var dtEnd = dtStart.AddMonths(1).AddSeconds(-1);
                // oneMonth is the first second of the previous month. For a request in May it is 1
                // April 00:00:00. Together with oneMonthEnd it gives the previous-month window.
                var oneMonth = dtStart.AddMonths(-1);
                // oneMonthEnd is the last second before dtStart. For a request in
                // May, dtEnd is 31 May 23:59:59 and oneMonthEnd becomes 30 April 23:59:59.
                var oneMonthEnd = dtStart.AddSeconds(-1);
                // The current-month bounds are passed as format arguments to monthSql, and the
                // previous-month bounds to lastMonthSql. Both fragments are added to the query for
                // every counter id.
                var monthSql = string.Format("", dtStart, dtEnd);
                var lastMonthSql = string.Format("", oneMonth, oneMonthEnd);
                // One query runs per requested id. The same builder is reused each time and is
                // emptied at the end of the loop body.
                foreach (var mid in mCollections)
                {
                    builder.Append("");
                    builder.Append(monthSql);
                    builder.Append(lastMonthSql);
                    // The id selects which module filter is appended, twice per id. For an id not
                    // listed, only the shared fragments are added, and name keeps whatever value
                    // the previous id set.
                    switch (mid)
                    {
                        case 1001:
                            builder.AppendFormat("", customerSql);
                            builder.AppendFormat("", customerSql);
                            name = "";
                            break;
                        case 1002:
                            builder.AppendFormat("", customerSql);
                            builder.AppendFormat("", customerSql);
                            name = "";
                            break;
                        case 1003:
                            builder.AppendFormat("", customerSql);
                            builder.AppendFormat("", customerSql);
                            name = "";
                            break;
                        case 1004:
                            // This filter is built inside the case because only id 1004 uses it.
                            // It is therefore computed only when that id is requested.
                            var handlerSql = onlyMe ? onlyMeSql(aid, "", false) : GetSqlIn(memberShip, 1030001L, "", "", false);
                            builder.AppendFormat("", handlerSql);
                            builder.AppendFormat("", handlerSql);
                            name = "";
                            break;
                        case 2001:
                            builder.AppendFormat("", appointSql);
                            builder.AppendFormat("", appointSql);
                            name = "";
                            break;
                        case 2002:
                            builder.AppendFormat("", actionSql);
                            builder.AppendFormat("", actionSql);
                            name = "";
                            break;
                        case 2003:
                            builder.AppendFormat("", actionSql);
                            builder.AppendFormat("", actionSql);
                            name = "";
                            break;
                        case 2004:
                            builder.AppendFormat("", meetingSql);
                            builder.AppendFormat("", meetingSql);
                            name = "";
                            break;
                        case 2005:
                            builder.AppendFormat("", meetingSql);
                            builder.AppendFormat("", meetingSql);
                            name = "";
                            break;
                        case 3001:
                            builder.AppendFormat("", costSql);
                            builder.AppendFormat("", costSql);
                            name = "";
                            break;
                        case 3002:
                            builder.AppendFormat("", costSql);
                            builder.AppendFormat("", costSql);
                            name = "";
                            break;
                        case 4001:
                            builder.AppendFormat("", contractSql);
                            builder.AppendFormat("", contractSql);
                            name = "";
                            break;
                        case 4002:
                            builder.AppendFormat("", caseSql);
                            builder.AppendFormat("", caseSql);
                            name = "";
                            break;
                        case 4003:
                            builder.AppendFormat("", serviceSql);
                            builder.AppendFormat("", serviceSql);
                            name = "";
                            break;
                        case 4004:
                            builder.AppendFormat("", contractSql);
                            builder.AppendFormat("", contractSql);
                            name = "";
                            break;
                        case 5001:
                            // As with 1004, this filter is computed only when id 5001 is present
                            // in mids.
                            var ownerSql = onlyMe ? onlyMeSql(aid, "", false) : GetSqlIn(memberShip, 4030000L, "", "", false);
                            builder.AppendFormat("", ownerSql);
                            builder.AppendFormat("", ownerSql);
                            name = "";
                            break;
                        default:
                            break;
                    }
                    builder.Append("");
                    builder.Append("");
                    // Find receives the whole built text as a single-element command array.
                    DataSet dataSet = factory.NRepository.Find(new string[] { builder.ToString() });
                    // When the result is null or has no tables, this id adds nothing to result.
                    // The response can therefore hold fewer entries than mids had ids.
                    if (dataSet != null && dataSet.Tables.Count > 0)
                    {
                        DataTable table = dataSet.Tables[0];
                        var trend = 0;
                        // The sign of rate gives trend: 0 when rate is zero, 1 when it is
                        // positive, 2 when it is negative. For example, a rate of -3.5 gives trend
                        // 2.
                        var rate = Convert.ToDecimal(table.Rows[0][""]);
                        var lastValue = Convert.ToDecimal(table.Rows[0][""]);
                        if (rate != 0)
                        {
                            trend = rate > 0 ? 1 : 2;
                        }
                        result.Add(new
                        {
                            id = mid,
                            name = name,
                            trend = trend,
                            lastValue = lastValue,
                            value = Convert.ToDecimal(table.Rows[0][""]),
                            rate = rate
                        });
                    }
                    // The builder is cleared so that the next id's query does not carry this id's
                    // SQL.
                    builder.Clear();
                }

                // Each entry in result carries the id, its name, trend, lastValue, value and rate,
                // in the order of the ids in mids.
                return ToJson(true, "", "", result);
            }
            else
            {
                return ToJson(false, "用户信息丢失！", "");
            }
        }

        #region 抽取SQL
        /// <summary>
        /// Builds an equality clause of field and user id. For example, ("OwnerName", 42) returns
        /// "OwnerName=42". When filed is omitted it defaults to AddBy.
        /// </summary>
        private string onlyMeSql(long uid, string filed = "AddBy",bool isString=false)
        {
            return string.Format("{0}={1}", filed, uid);
        }
        /// <summary>
        /// 获取条件查询SQL
        /// </summary>
        /// <param name="memberShip"></param>
        /// <param name="ownerType"></param>
        /// <returns></returns>
        protected string GetCustomerSqlWhere(MemberShip memberShip, int ownerType)
        {
            // A super admin gets only the owner-type text back, with no permission clauses, so
            // their counts cover every customer of that owner type.
            if (memberShip.IsSuperAdmin)
            {
                return "" + ownerType + "";
            }
            // Other users get a clause that starts with a where 1=1 base. Each permission fragment
            // after it can then be appended the same way, regardless of which fragments come
            // first.
            var dict = new StringBuilder();
            #region 几种情况下的统计

            dict.Append(@" where 1=1 ");
            // There are eight permission codes, and each fragment pairs ownerType with the
            // GetSqlIn clause for one code. All eight are appended in this fixed order.
            dict.AppendFormat("" + ownerType + "", GetSqlIn(memberShip, 1020100L, "", "", false));
            dict.AppendFormat("" + ownerType + "", GetSqlIn(memberShip, 1020200L, "", "", false));
            dict.AppendFormat("" + ownerType + "", GetSqlIn(memberShip, 1020300L, "", "", false));
            dict.AppendFormat("" + ownerType + "", GetSqlIn(memberShip, 1020400L, "", "", false));
            dict.AppendFormat("" + ownerType + "", GetSqlIn(memberShip, 1020500L, "", "", false));
            dict.AppendFormat("" + ownerType + "", GetSqlIn(memberShip, 1020600L, "", "", false));
            dict.AppendFormat("" + ownerType + "", GetSqlIn(memberShip, 1020700L, "", "", false));
            dict.AppendFormat("" + ownerType + "", GetSqlIn(memberShip, 1020800L, "", "", false));
            dict.Append("");

            #endregion

            return dict.ToString();
        }
        #endregion

        //工作台表格      
        [HttpGet]
        public ActionResult MyCharts(ICBCRMQueryFactory factory, MemberShip memberShip, int leftId, int rightId)
        {
            // The left and right charts are built independently, and each runs its own queries.
            // The same id in both slots therefore runs the same queries twice.
            return ToJson(true, "", "", new
            {
                left = SelectChart(factory, memberShip, leftId),
                right = SelectChart(factory, memberShip, rightId),
            });
        }

        /// <summary>
        /// Ids come in groups of four per module. Ids ending in 1 and 3 build the pie and line over
        /// permitted users, and ids ending in 2 and 4 build the same charts with onlyMe. For
        /// example, 2003 gives ChartMarketLine for all permitted users, and 2004 gives the same
        /// chart for the current user only. Any other id returns an empty object.
        /// </summary>
        private object SelectChart(ICBCRMQueryFactory factory, MemberShip memberShip, int id)
        {
            object obj;
            switch (id)
            {
                case 1001:
                    obj = ChartCustomerPie(factory, memberShip);
                    break;
                case 1002:
                    obj = ChartCustomerPie(factory, memberShip, true);
                    break;
                case 1003:
                    obj = ChartCustomerLine(factory, memberShip);
                    break;
                case 1004:
                    obj = ChartCustomerLine(factory, memberShip, true);
                    break;
                case 2001:
                    obj = ChartMarketPie(factory, memberShip);
                    break;
                case 2002:
                    obj = ChartMarketPie(factory, memberShip, true);
                    break;
                case 2003:
                    obj = ChartMarketLine(factory, memberShip);
                    break;
                case 2004:
                    obj = ChartMarketLine(factory, memberShip, true);
                    break;
                case 3001:
                    obj = ChartServicePie(factory, memberShip);
                    break;
                case 3002:
                    obj = ChartServicePie(factory, memberShip, true);
                    break;
                case 3003:
                    obj = ChartServiceLine(factory, memberShip);
                    break;
                case 3004:
                    obj = ChartServiceLine(factory, memberShip, true);
                    break;
                case 4001:
                    obj = ChartFinancialPie(factory, memberShip);
                    break;
                case 4002:
                    obj = ChartFinancialPie(factory, memberShip, true);
                    break;
                case 4003:
                    obj = ChartFinancialLine(factory, memberShip);
                    break;
                case 4004:
                    obj = ChartFinancialLine(factory, memberShip, true);
                    break;
                default:
                    obj = new object();
                    break;
            }
            return obj;
        }

        /// <summary>
        /// Returns the four-digit current year followed by 年, for use as a prefix on chart titles.
        /// </summary>
        private string getYearStr()
        {
            return DateTime.Now.Year.ToString() + "年";
        }

        private object ChartCustomerPie(ICBCRMQueryFactory factory, MemberShip memberShip, bool onlyMe = false)
        {
            //客户管理分布图
            long uid = memberShip.Current.Id;
            // whereStr is used only when onlyMe is set. Otherwise the permission-based customer
            // clause for person owners takes its place.
            string whereStr = "" + uid;
            StringBuilder builder = new StringBuilder();
            builder.Append("");
            builder.Append("");
            builder.AppendFormat("", onlyMe ? whereStr : GetCustomerSqlWhere(memberShip, Customer.PERSONOWNERTYPE));
            builder.Append("");
            builder.Append("");
            DataSet dataSet = factory.NRepository.Find(new string[]{builder.ToString()});

            List<object> listResult = new List<object>();
            if (dataSet != null && dataSet.Tables.Count > 0)
            {
                DataTable table = dataSet.Tables[0];
                // Every row becomes one pie slice, with label taken from the ID column and value
                // from the REMARK column, both turned into strings.
                for (int i = 0; i < table.Rows.Count; i++)
                {
                    listResult.Add(new
                    {
                        label = table.Rows[i]["ID"].ToString(),
                        value = table.Rows[i]["REMARK"].ToString()
                    });
                }
            }
            // The chart object has an x block holding the year-prefixed title and an empty unit,
            // then the slices, then a fixed colour.
            return new
            {
                x = new
                {
                    title = getYearStr() + "客户管理分布图",
                    unit = ""
                },
                legenddata = listResult,
                color = "#8ed9ec"
            };
        }

        private object ChartCustomerLine(ICBCRMQueryFactory factory, MemberShip memberShip, bool onlyMe = false)
        {
            long uid = memberShip.Current.Id;
            StringBuilder builder = new StringBuilder();
            // stat is the code passed both to GetAuthUsers and to SqlBulider, so the user list and
            // the query are built for the same code.
            long stat = 10107L;
            List<long> ml = null;
            // With onlyMe the user list holds only the current user. Otherwise it holds the users
            // that GetAuthUsers returns for stat.
            if (onlyMe)
            {
                ml = new List<long>();
                ml.Add(uid);
            }
            else
            {
                ml = memberShip.GetAuthUsers(stat);
            }
            // The two SqlBulider calls, with 0 and 1, are joined into one command. The two series
            // are then read from Tables[0] and Tables[1] of the same DataSet.
            builder.Append(CommonMethod.SqlBulider(stat, ml, 0));
            builder.Append(CommonMethod.SqlBulider(stat, ml, 1));
            DataSet dataSet = factory.NRepository.Find(new string[] { builder.ToString() });
            List<SaleGrowUpLine> line = new List<SaleGrowUpLine>();
            if (dataSet != null && dataSet.Tables.Count > 0)
            {
                DataTable table = dataSet.Tables[0];
                DataTable table2 = dataSet.Tables[1];
                SaleGrowUpLine saleGrowUpLine = new SaleGrowUpLine();
                saleGrowUpLine.color = "red";
                saleGrowUpLine.seriesname = "已跟踪客户";
                // data is cast to List<object> and handed to CommonMethod.SetValues. That method
                // fills it from the table, and its result is stored back into data.
                saleGrowUpLine.data = CommonMethod.SetValues((List<object>)saleGrowUpLine.data, table);
                line.Add(saleGrowUpLine);
                SaleGrowUpLine saleGrowUpLine2 = new SaleGrowUpLine();
                saleGrowUpLine2.color = "#a7bb16";
                saleGrowUpLine2.seriesname = "成交客户";
                saleGrowUpLine2.data = CommonMethod.SetValues((List<object>)saleGrowUpLine2.data, table2);
                line.Add(saleGrowUpLine2);
            }

            return new
            {
                x = new
                {
                    title = getYearStr() + "客户量折线图"
                },
                line = line
            };
        }

        private object ChartMarketPie(ICBCRMQueryFactory factory, MemberShip memberShip, bool onlyMe = false)
        {
            // filend is the permission clause on the Proposer column. It is built even when onlyMe
            // is set, and in that case it is added alongside the user clause.
            string filend = GetSqlIn(memberShip, 2020600L, "Proposer", "", false);
            string fileMe = "" + memberShip.Current.Id.ToString();
            StringBuilder builder;
            builder = new StringBuilder();
            //市场拓展分布图
            builder.Append("");
            builder.Append("");
            builder.Append("");
            // A non-empty clause is appended without its first four characters. An empty clause
            // adds nothing here.
            if (filend != string.Empty)
            {
                builder.Append("" + filend.Substring(4));
            }
            // The current user's id clause is added only for onlyMe requests.
            if (onlyMe)
            {
                builder.Append(fileMe);
            }
            builder.Append("");
            builder.Append("");
            DataSet dataSet = factory.NRepository.Find(new string[] { builder.ToString() });
            List<object> listResult = new List<object>();
            if (dataSet != null && dataSet.Tables.Count > 0)
            {
                DataTable table = dataSet.Tables[0];
                for (int i = 0; i < table.Rows.Count; i++)
                {
                    listResult.Add(new
                    {
                        label = table.Rows[i]["ID"].ToString(),
                        value = table.Rows[i]["REMARK"].ToString()
                    });
                }
            }
            return new
            {
                x = new
                {
                    title = getYearStr() + "市场拓展分布图",
                    unit = ""
                },
                legenddata = listResult,
                color = "#8ed9ec"
            };
        }
        /// <summary>
        /// 市场拓展曲线图
        /// </summary>
        /// <param name="factory"></param>
        /// <param name="memberShip"></param>
        /// <param name="onlyMe"></param>
        /// <returns></returns>
        private object ChartMarketLine(ICBCRMQueryFactory factory, MemberShip memberShip, bool onlyMe = false)
        {
            // The same filter, permission or current user, is formatted into both halves of one
            // command, so the two result tables cover the same users.
            string fileNotAuth = GetSqlIn(memberShip, 2020600L, "Proposer", "", false);
            string fileMe = "" + memberShip.Current.Id.ToString();
            StringBuilder builder;
            builder = new StringBuilder();
            builder.Append("");
            builder.AppendFormat("", !onlyMe ? fileNotAuth : fileMe);
            builder.Append("");
            builder.Append("");
            builder.AppendFormat("", !onlyMe ? fileNotAuth : fileMe);
            builder.Append("");
            //市场拓展折线图
            DataSet dataSet = factory.NRepository.Find(new string[] { builder.ToString() });
            List<SaleGrowUpLine> line = new List<SaleGrowUpLine>();
            if (dataSet != null && dataSet.Tables.Count > 0)
            {
                SaleGrowUpLine saleGrowUpLine = new SaleGrowUpLine();
                saleGrowUpLine.color = "#f2c803";
                // Series names use the format "yyyy-01-01", which gives the first day of the
                // current year for Tables[0] and of the previous year for Tables[1].
                saleGrowUpLine.seriesname = DateTime.Now.ToString("yyyy-01-01");
                // This chart uses the class's own SetValues rather than CommonMethod.SetValues.
                // NowTime in each row therefore picks the slot to fill.
                saleGrowUpLine.data = SetValues((List<object>)saleGrowUpLine.data, dataSet.Tables[0]);
                line.Add(saleGrowUpLine);
                SaleGrowUpLine saleGrowUpLine2 = new SaleGrowUpLine();
                saleGrowUpLine2.color = "#00c0ef";
                saleGrowUpLine2.seriesname = DateTime.Now.AddYears(-1).ToString("yyyy-01-01");
                saleGrowUpLine2.data = SetValues((List<object>)saleGrowUpLine2.data, dataSet.Tables[1]);
                line.Add(saleGrowUpLine2);
            }

            return new
            {
                x = new
                {
                    title = "市场拓展曲线图"
                },
                line = line
            };

        }

        //服务质量分布图-节点服务占比 VIP管理分布图
        private object ChartServicePie(ICBCRMQueryFactory factory, MemberShip memberShip, bool onlyMe = false)
        {
            // The permission clause uses a different code from ChartServiceLine, but the same
            // OwnerName column.
            var filed = GetSqlIn(memberShip, 3020000L, "OwnerName", "", false);
            string wherestr = "" + memberShip.Current.Id;
            StringBuilder builder = new StringBuilder();
            builder.Append("");
            builder.Append("");
            // Only one filter is used, chosen by onlyMe. The user-id clause replaces the
            // permission clause rather than being added to it.
            builder.AppendFormat("", !onlyMe ? filed : wherestr);
            builder.Append("");
            DataSet dataSet = factory.NRepository.Find(new string[] { builder.ToString() });
            // CommonMethod.SetList converts the DataSet into the slice list. Unlike the other pie
            // builders, this one does no row loop of its own.
            List<object> listResult = CommonMethod.SetList(dataSet);
            return new
            {
                x = new
                {
                    title = "VIP管理分布图",
                    unit = ""
                },
                legenddata = listResult,
                color = "#8ed9ec"
            };

        }

        private object ChartServiceLine(ICBCRMQueryFactory factory, MemberShip memberShip, bool onlyMe = false)
        {
            // One filter, permission or current user, is reused by all four queries of this chart.
            string fileNotAuth = GetSqlIn(memberShip, 3040000L, "OwnerName", "", false);
            string fileMe = "" + memberShip.Current.Id;
            StringBuilder builder = new StringBuilder();
            List<SaleGrowUpLine> line = new List<SaleGrowUpLine>();
            //节点服务折线图VIP管理折线图
            builder.Append("");
            builder.Append("");
            builder.AppendFormat("", !onlyMe ? fileNotAuth : fileMe);
            builder.Append("");
            // The first series comes from the command built in the builder. The other three each
            // come from a separate Find call on text from SqlBuliderMyServices.
            DataSet dataSet = factory.NRepository.Find(new string[] { builder.ToString() });
            SaleGrowUpLine saleGrowUpLine = new SaleGrowUpLine();
            saleGrowUpLine.color = "A0F2D6";
            saleGrowUpLine.seriesname = "";
            // Each series reads only Tables[0] of its own DataSet. The four results are added to
            // line in query order.
            saleGrowUpLine.data = CommonMethod.SetValues((List<object>)saleGrowUpLine.data, dataSet.Tables[0]);
            line.Add(saleGrowUpLine);

            // The second, third and fourth queries are built with the same arguments, and each is
            // run separately.
            DataSet dataSet2 = factory.NRepository.Find(new string[] { CommonMethod.SqlBuliderMyServices("", !onlyMe ? fileNotAuth : fileMe) });
            SaleGrowUpLine saleGrowUpLine2 = new SaleGrowUpLine();
            saleGrowUpLine2.color = "#cdaa7d";
            saleGrowUpLine2.seriesname = "";
            saleGrowUpLine2.data = CommonMethod.SetValues((List<object>)saleGrowUpLine2.data, dataSet2.Tables[0]);
            line.Add(saleGrowUpLine2);

            DataSet dataSet3 = factory.NRepository.Find(new string[] { CommonMethod.SqlBuliderMyServices("", !onlyMe ? fileNotAuth : fileMe) });
            SaleGrowUpLine saleGrowUpLine3 = new SaleGrowUpLine();
            saleGrowUpLine3.color = "A0F2D6";
            saleGrowUpLine3.seriesname = "已完成个人节点数";
            saleGrowUpLine3.data = CommonMethod.SetValues((List<object>)saleGrowUpLine3.data, dataSet3.Tables[0]);
            line.Add(saleGrowUpLine3);

            DataSet dataSet4 = factory.NRepository.Find(new string[] { CommonMethod.SqlBuliderMyServices("", !onlyMe ? fileNotAuth : fileMe) });
            SaleGrowUpLine saleGrowUpLine4 = new SaleGrowUpLine();
            saleGrowUpLine4.color = "#cdaa7d";
            saleGrowUpLine4.seriesname = "已完成企业节点数";
            saleGrowUpLine4.data = CommonMethod.SetValues((List<object>)saleGrowUpLine4.data, dataSet4.Tables[0]);
            line.Add(saleGrowUpLine4);

            return new
            {
                x = new
                {
                    title = getYearStr() + "节点服务折线图"
                },
                line = line
            };

        }

        private object ChartFinancialPie(ICBCRMQueryFactory factory, MemberShip memberShip, bool onlyMe = false)
        {
            // uid is assigned only on the onlyMe path. The other path does not read the user id.
            long uid;
            string whereStrY = string.Empty;
            if (onlyMe)
            {
                uid = memberShip.Current.Id;
                // Both branches pass isString true, matching the cost filter used by MyCounts.
                whereStrY = onlyMeSql(uid, "OwnerName", true);
            }
            else
            {
                whereStrY = GetSqlIn(memberShip, 7020001L, "OwnerName", "", true);
            }
            StringBuilder builder = new StringBuilder();
            builder.Append("");
            builder.AppendFormat("", whereStrY);
            builder.Append("");
            DataSet dataSet = factory.NRepository.Find(new string[] { builder.ToString() });
            List<object> listResult = new List<object>();
            if (dataSet != null && dataSet.Tables.Count > 0)
            {
                DataTable table = dataSet.Tables[0];
                for (int i = 0; i < table.Rows.Count; i++)
                {
                    // The value is stored as the raw cell object rather than as a string, unlike
                    // the other pie builders.
                    listResult.Add(new
                    {
                        label = table.Rows[i][""].ToString(),
                        value = table.Rows[i][""]
                    });
                }
            }
            return new
            {
                x = new
                {
                    title = "财务分析分布图",
                    unit = "",
                    subunit = ""
                },
                legenddata = listResult,
                color = "#8ed9ec"
            };

        }

        private object ChartFinancialLine(ICBCRMQueryFactory factory, MemberShip memberShip, bool onlyMe = false)
        {
            long uid;
            string filed = string.Empty;
            string year = string.Empty;
            if (onlyMe)
            {
                uid = memberShip.Current.Id;
                filed = onlyMeSql(uid, "OwnerName", true);
            }
            else
            {
                // The same permission code and column are used as in ChartFinancialPie, so the pie
                // and the line cover the same users.
                filed = GetSqlIn(memberShip, 7020001L, "OwnerName", "", true);
            }
            var now = DateTime.Now;
            // year is the first day of the current year in yyyy-01-01 form, and it prefixes both
            // series names.
            year = now.ToString("yyyy-01-01");

            // Both series come from SqlBuliderLine with the same arguments. Each is run as its own
            // query, and only its Tables[0] is read.
            DataSet dataSet = factory.NRepository.Find(new string[] { CommonMethod.SqlBuliderLine("", filed) });
            DataSet dataSet2 = factory.NRepository.Find(new string[] { CommonMethod.SqlBuliderLine("", filed) });
            List<SaleGrowUpLine> line = new List<SaleGrowUpLine>();
            SaleGrowUpLine saleGrowUpLine = new SaleGrowUpLine();
            saleGrowUpLine.color = "#ff6e3e";
            saleGrowUpLine.seriesname = year + "付款金额";
            saleGrowUpLine.data = CommonMethod.SetValues((List<object>)saleGrowUpLine.data, dataSet.Tables[0]);
            line.Add(saleGrowUpLine);
            SaleGrowUpLine saleGrowUpLine2 = new SaleGrowUpLine();
            saleGrowUpLine2.color = "#e16885";
            saleGrowUpLine2.seriesname = year + "创收金额";
            saleGrowUpLine2.data = CommonMethod.SetValues((List<object>)saleGrowUpLine2.data, dataSet2.Tables[0]);
            line.Add(saleGrowUpLine2);
            return new
            {
                x = new
                {
                    title = getYearStr() + "财务分析折线图"
                },
                line = line
            };
        }

        #region 工作台列表
        [HttpGet]
        public ActionResult MyTables(ICBCRMQueryFactory factory, MemberShip memberShip, List<int> array)
        {
            // One builder is reused for every list and cleared after each query.
            var sb = new StringBuilder();
            // All three filters are built once, before the loop. Every requested list of the same
            // module then shares its clause.
            var appointSql = GetSqlIn(memberShip, 6050100L, "", "", false);
            var projectSql = GetSqlIn(memberShip, 3030001L, "", "", false);
            var customerSql = GetCustomerSqlWhere(memberShip, Customer.PERSONOWNERTYPE);
            var tables = new List<HomeDeskData>();
            // Lists are produced in the order of the ids in array, one query and one HomeDeskData
            // per id.
            foreach (var i in array)
            {
                var table = new HomeDeskData();

                switch (i)
                {
                    // Each case writes the query text and then calls init with the entity name,
                    // the id, the list title and one further value.
                    case 1001:
                        sb.Append("" + 5 + "");
                        sb.Append("");
                        sb.Append("" + customerSql + "");
                        table.init("Customer", i, "超期成交客户", null);
                        break;
                    case 1002:
                        sb.Append("" + 5 + "");
                        sb.Append("");
                        sb.Append("" + customerSql + "");
                        table.init("Customer", i, "待分配客户", null);
                        break;
                    case 1003:
                        sb.Append("" + 5 + "");
                        sb.Append("");
                        sb.Append("");
                        // This customer list is queried without the customer permission clause,
                        // and init gets an empty string as its last argument rather than null.
                        table.init("Customer", i, "超期跟进客户", "");
                        break;
                    case 1004:
                        sb.Append("" + 5 + "");
                        sb.Append("");
                        sb.Append("" + customerSql + "");
                        table.init("Customer", i, "", null);
                        break;
                    case 1005:
                        sb.Append("" + 5 + "");
                        sb.Append("");
                        sb.Append("" + customerSql + "");
                        table.init("Customer", i, "", null);
                        break;
                    case 1006:
                        sb.Append("" + 5 + "");
                        sb.Append("");
                        // This list applies the customer clause for Customer.COMPANYTYPE instead
                        // of the person owner type used by the other customer lists.
                        sb.Append("" + GetCustomerSqlWhere(memberShip, Customer.COMPANYTYPE) + "");
                        table.init("Customer", i, "", "");
                        break;
                    case 2001:
                        sb.Append("" + 5 + "");
                        sb.Append("" + appointSql + "");
                        table.init("Appoint", i, "已取消约谈", null);
                        break;
                    case 2002:
                        sb.Append("" + 5 + "");
                        sb.Append("" + appointSql + "");
                        table.init("Appoint", i, "确认约谈", null);
                        break;
                    case 2003:
                        sb.Append("" + 5 + "");
                        sb.Append("" + appointSql + "");
                        table.init("Appoint", i, "取消约谈", null);
                        break;
                    case 2004:
                        sb.Append("" + 5 + "");
                        sb.Append("" + appointSql + "");
                        table.init("Appoint", i, "会议延期", null);
                        break;
                    case 2005:
                        sb.Append("" + 5 + "");
                        sb.Append("" + appointSql + "");
                        table.init("Appoint", i, "已过约谈时间", null);
                        break;
                    case 2006:
                        sb.Append("" + 5 + "");
                        sb.Append("" + appointSql + "");
                        table.init("Appoint", i, "超期未填写约谈状态", null);
                        break;
                    case 2007:
                        sb.Append("" + 5 + "");
                        sb.Append("" + appointSql + "");
                        table.init("Appoint", i, "合同到期未跟进", null);
                        break;
                    case 2008:
                        sb.Append("" + 5 + "");
                        sb.Append("" + appointSql + "");
                        table.init("Appoint", i, "客户信息不完整", null);
                        break;
                    case 2009:
                        sb.Append("" + 5 + "");
                        sb.Append("" + appointSql + "");
                        table.init("Appoint", i, "月新增客户", null);
                        break;
                    case 3001:
                        sb.Append("" + 5 + "");
                        // The current time, formatted with an empty format string, is placed
                        // between the fixed text and the project filter.
                        sb.Append("" + DateTime.Now.ToString("") + "" + projectSql + "");
                        table.init("Project", i, "异常项目", null);
                        break;
                    case 4001:
                        {
                            // The window runs from today at midnight to one millisecond before
                            // midnight eight days later. A request on day 0 therefore covers days
                            // 0 to 7 inclusive, with the end at day 7 23:59:59.999.
                            var start = DateTime.Now.Date;
                            var end = start.AddDays(8).AddMilliseconds(-1);
                            sb.Append("" + 5 + "");
                            sb.AppendFormat("", start, end);
                            sb.AppendFormat("");
                            table.init("", i, "待签项目", null);
                            break;
                        }
                }
                // Each list runs as its own query. Only the first table of the result is converted
                // into the list's Rows.
                var dataSet = factory.NRepository.Find(new string[] { sb.ToString() });
                table.Rows = MELVABEX.Utility.Extensions.ToList<object>(dataSet.Tables[0]);
                tables.Add(table);
                sb.Clear();
            }

            // Lists are returned through ToJson2 rather than ToJson, unlike the counter and chart
            // actions.
            return ToJson2(true, "", "", tables);
        }
        #endregion

        /// <summary>
        /// Fills datas in place and returns the same list instance. Each row's NowTime column is a
        /// 1-based slot index, and the ID column gives the value. For example, a row with NowTime 3
        /// and ID 12.5 sets datas[2] to { value = 12.5 }.
        /// </summary>
        public List<object> SetValues(List<object> datas, DataTable dt)
        {
            // datas must already have at least as many entries as the largest NowTime, or the
            // indexer throws. Slots with no row keep their previous contents. When two rows share
            // a NowTime, the later row wins.
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                var nowtime = Convert.ToInt32(dt.Rows[i]["NowTime"]);

                var avg = Convert.ToDecimal(dt.Rows[i]["ID"]);
                datas[nowtime - 1] = new { value = avg };
            }
            return datas;
        }


    }

}
