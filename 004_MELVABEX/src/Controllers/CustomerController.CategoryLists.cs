/*
 * Serves two kinds of customer data: a three-point contribution chart and a family of filtered
 * customer list pages. GetDetailData runs one aggregate SQL query per date (two years ago, one
 * year ago, today), built by CreateQuerySQL and read by GetItem, and returns the three results as
 * JSON. The list actions (Latent, Official, Collaborate, Channel, Supply, Advertising, Competitor)
 * only turn a null orderDate into 0. Each then forwards its filters to ExecCustomerQuery along
 * with its own fixed pair of numeric codes, so that shared method does all the querying and
 * paging.
 */
using MELVABEX.Models;
using MELVABEX.Models.Entity;
using MELVABEX.Utils;
using Brivenex.QDF.IDAL;
using NHibernate;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Web.Mvc;

namespace MELVABEX.Controllers
{
    public partial class CustomerController : BaseController
    {
        /// <summary>
        /// 客户&客户贡献图统计
        /// </summary>
        [SysLogFilter("查看客户贡献图", 0)]
        [HttpGet]
        public ActionResult GetDetailData(ICBCRMQueryFactory factory, long id)
        {
            // The order of items in arr is the chart's order: index 0 is two years ago, index 1
            // one year ago and index 2 today.
            List<object> arr;
            string sSql;
            arr = new List<object>();
            DateTime currentdate = DateTime.Now;
            DateTime twoyear = currentdate.AddYears(-2);
            // The date is written as yyyy/MM/dd with the invariant culture and no time part, so the
            // text handed to the query matches the style 111 text it is compared with.
            sSql = CreateQuerySQL(twoyear.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture), id);
            // Each date is a separate database round trip, and Find's DataSet goes straight to
            // GetItem, which reduces it to one object.
            arr.Add(GetItem(factory.NRepository.Find(sSql)));
            sSql = CreateQuerySQL(DateTime.Now.AddYears(-1).ToString("yyyy/MM/dd", CultureInfo.InvariantCulture), id);
            arr.Add(GetItem(factory.NRepository.Find(sSql)));
            sSql = CreateQuerySQL(DateTime.Now.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture), id);
            arr.Add(GetItem(factory.NRepository.Find(sSql)));
            // The three objects are handed to ToJson under the name DataInfo. Because GetItem
            // never returns null, the array always has three entries.
            return ToJson(true, "", "DataInfo", arr);
        }

        /// <summary>
        /// Returns an empty anonymous object when the DataSet is null, has no tables or has no
        /// rows, so a date with no data still fills its slot. Otherwise only the first row is read.
        /// ToString on a DBNull column gives an empty string, so NULLs from the outer joins arrive
        /// as "".
        /// </summary>
        private object GetItem(DataSet dataset)
        {
            if (dataset == null || dataset.Tables.Count <= 0 || dataset.Tables[0].Rows.Count <= 0) return new { };
            var row = dataset.Tables[0].Rows[0];
            return new
            {
                Potential = row["Potential"].ToString(),
                Occupancy = row["Occupancy"].ToString(),
                Sales = row["Sales"].ToString()
            };
        }

        /// <summary>
        /// Despite its name, year carries a full yyyy/MM/dd date string, and id is the customer
        /// key. The SQL is built as plain text by string formatting. T_BD_CUSTOMER is left-joined
        /// to two grouped subqueries on T_BD_C_SERVICESORT (c_1 and c_2), and their result is then
        /// left-joined to V_BD_SUP_CUS.
        /// </summary>
        private string CreateQuerySQL(string year, long id)
        {
            var procedure = new StringBuilder();
            // Each value is cast to decimal(18,2) and then converted to varchar, so the client
            // receives text with two decimals. For example, a sum of 1234.5 comes back as
            // "1234.50". Sales is c_1's annual purchase sum minus c_2's.
            procedure.Append("SELECT CONVERT (varchar, CAST (t1.PotentialCollect AS decimal(18, 2))) AS Potential, CONVERT (varchar, CAST (t2.OccPer AS decimal(18,2))) AS Occupancy , CONVERT(VARCHAR,CAST(t1.SalesMax - t1.SalesMin AS DECIMAL(18,2))) AS Sales ");
            // DISTINCT removes repeated (potential, max, min) triples that the joins can produce.
            procedure.Append("FROM ( SELECT DISTINCT c_0.【108-潜在消费总额】 AS PotentialCollect, c_1.【107-年度采购金额】 AS SalesMax , c_2.【107-年度采购金额】 AS SalesMin ");
            procedure.Append("FROM T_BD_CUSTOMER c_0 ");
            procedure.Append("LEFT JOIN ( ");
            // {0} is the customer id and {1} the date text. CONVERT style 111 renders FCheckDate
            // as yyyy/mm/dd with no time part, so only rows checked on exactly that day are
            // summed. F19, F20 and FVersion are totalled per customer.
            procedure.AppendFormat("SELECT T_BD_C_SERVICESORT.fmumCCustomerid, SUM (T_BD_C_SERVICESORT.F19) AS 【105-比价服务已做金额】, SUM (T_BD_C_SERVICESORT.F19) AS 【106-实际已做金额】, SUM (T_BD_C_SERVICESORT.F20) AS 【107-年度采购金额】, SUM (T_BD_C_SERVICESORT.FVersion) AS 【108-潜在消费总额】 FROM T_BD_C_SERVICESORT WHERE T_BD_C_SERVICESORT.fmumCCustomerid = {0} AND CONVERT(VARCHAR, T_BD_C_SERVICESORT.FCheckDate, 111) = '{1}' GROUP BY T_BD_C_SERVICESORT.fmumCCustomerid", id.ToString(), year);
            procedure.Append(") ");
            procedure.Append("c_1 ON c_0.id = c_1.fmumCCustomerid LEFT JOIN ( ");
            // This subquery is built from the same format and the same id and date as c_1, so
            // c_2's columns come from identically filtered sums.
            procedure.AppendFormat("SELECT T_BD_C_SERVICESORT.fmumCCustomerid, SUM (T_BD_C_SERVICESORT.F19) AS 【105-比价服务已做金额】, SUM (T_BD_C_SERVICESORT.F19) AS 【106-实际已做金额】, SUM (T_BD_C_SERVICESORT.F20) AS 【107-年度采购金额】, SUM (T_BD_C_SERVICESORT.FVersion) AS 【108-潜在消费总额】 FROM T_BD_C_SERVICESORT WHERE T_BD_C_SERVICESORT.fmumCCustomerid = {0} AND CONVERT(VARCHAR, T_BD_C_SERVICESORT.FCheckDate, 111) = '{1}' GROUP BY T_BD_C_SERVICESORT.fmumCCustomerid", id.ToString(), year);
            procedure.Append(") ");
            // Occupancy comes from V_BD_SUP_CUS rows whose SumPriceOut equals the potential total.
            // It is a left join, so a missing match leaves Occupancy NULL rather than dropping the
            // row.
            procedure.AppendFormat("c_2 ON c_0.id = c_2.fmumCCustomerid WHERE 1 = 1) t1 LEFT JOIN V_BD_SUP_CUS t2 ON t1.【108-潜在消费总额】 = t2.SumPriceOut", year);
            return procedure.ToString();
        }


        /// <summary>
        /// Unlike the other list actions, this one forwards no category-specific filters:
        /// subCategory through supplierLevel are passed as null and exportExcel as false. It also
        /// omits ownerFrom and listType.
        /// </summary>
        [SysLogFilter("查看潜在客户列表", 0)]
        public ActionResult Latent(
            string name,
            int? followUp,
            int? documentary,
            ShareType? share, bool? onlyMy,
            IList<long> groups, IList<long> posts, IList<long> users,
            ICBCRMQueryFactory factory, MemberShip curr,
            int page = 1, DateTime? addTime1 = null, DateTime? addTime2 = null,
            int limit = 20, int? orderDate = 0, bool init = false, string areaId = null, int? nature = null,string orderName="",int? orderValue=null)
        {
            // orderDate defaults to 0, but a request can still bind it to null. ExecCustomerQuery
            // is given orderDate.Value, which would throw on null, so it is normalised here.
            if (!orderDate.HasValue)
            {
                orderDate = 0;
            }

            // The arguments are positional, so their order must match ExecCustomerQuery's
            // parameter list exactly. The codes 1020200 and 10103 are this list's own pair. Each
            // list action passes a different pair, and that pair is all that separates their calls
            // apart from the filters they carry.
            return ExecCustomerQuery(name, followUp, documentary, share, onlyMy, groups, posts, users, factory,
                curr, page,limit, orderDate.Value, orderName, orderValue,init,
                1020200,10103, 0, null, areaId, nature, null, null, null, null, null, null, null, null, false
                ,null,null,addTime1,addTime2);
        }

        /// <summary>
        /// Forwards the full filter set, including subCategory, businessType, serviceLabel,
        /// memberGrade, cState, supplierLevel, export, ownerFrom and listType, under the code pair
        /// 1020100 and 10107.
        /// </summary>
        [SysLogFilter("查看终端客户列表", 0)]
        public ActionResult Official(
            string name,
            int? followUp,
            int? documentary,
            ShareType? share, bool? onlyMy,
            IList<long> groups, IList<long> posts, IList<long> users,
            ICBCRMQueryFactory factory, MemberShip curr,
            int page = 1, DateTime? addTime1 = null, DateTime? addTime2 = null,
            int limit = 20, int? orderDate = 0, bool init = false,
            string areaId = null, int? nature = null, long? subCategory = null, long? businessType = null,long? serviceLabel = null,long? memberGrade = null,int? cState = null,long? supplierLevel = null,
            string orderName= "", int? orderValue = null, bool exportExcel = false, CustomerOwnerFrom? ownerFrom = null,int? listType = null)
        {
            // Same null-to-zero normalisation as in Latent, required before .Value is read below.
            if (!orderDate.HasValue)
            {
                orderDate = 0;
            }
            return ExecCustomerQuery(name, followUp, documentary, share, onlyMy, groups, posts, users, factory,
              curr, page,limit, orderDate.Value, orderName, orderValue, init,
              1020100, 10107, 0, null, areaId, nature, subCategory, businessType, serviceLabel, memberGrade, cState, null, supplierLevel, null,exportExcel,null,null
              ,addTime1,addTime2,null,ownerFrom,listType);
        }


        /// <summary>
        /// Forwards the same filter set as Official, in the same argument positions; only the code
        /// pair changes, to 1020300 and 10131.
        /// </summary>
        [SysLogFilter("查看合作伙伴列表", 0)]
        public ActionResult Collaborate(
            string name,
            int? followUp,
            int? documentary,
            ShareType? share, bool? onlyMy,
            IList<long> groups, IList<long> posts, IList<long> users,
            ICBCRMQueryFactory factory, MemberShip curr,
            int page = 1, DateTime? addTime1 = null, DateTime? addTime2 = null,
            int limit = 20, int? orderDate = 0, bool init = false, string areaId = null, int? nature = null,
            long? subCategory = null, long? businessType = null, long? serviceLabel = null, long? memberGrade = null, int? cState = null, long? supplierLevel = null,
            string orderName = "", int? orderValue = null,bool exportExcel = false, CustomerOwnerFrom? ownerFrom = null,int? listType =null)
        {
            // Normalises a null orderDate to 0 so that the .Value passed to ExecCustomerQuery
            // cannot throw.
            if (!orderDate.HasValue)
            {
                orderDate = 0;
            }
            return ExecCustomerQuery(name, followUp, documentary, share, onlyMy, groups, posts, users, factory,
              curr, page,limit, orderDate.Value, orderName, orderValue, init,
                1020300,10131, 0, null, areaId, nature, subCategory, businessType, serviceLabel, memberGrade, cState, null, supplierLevel, null,exportExcel,null,null
                ,addTime1,addTime2,null, ownerFrom,listType);
        }


        /// <summary>
        /// The only list here that accepts channelArea. It goes in the argument slot after
        /// supplierLevel, which the other actions fill with null. The code pair is 1020400 and
        /// 10132.
        /// </summary>
        [SysLogFilter("查看渠道代理商列表", 0)]
        public ActionResult Channel(
            string name,
            int? followUp,
            int? documentary,
            ShareType? share, bool? onlyMy,
            IList<long> groups, IList<long> posts, IList<long> users,
            ICBCRMQueryFactory factory, MemberShip curr,
            int page = 1, DateTime? addTime1 = null, DateTime? addTime2 = null,
            int limit = 20, int? orderDate = 0, bool init = false, string areaId = null, int? nature = null,
            long? subCategory = null, long? businessType = null, long? serviceLabel = null, long? memberGrade = null, int? cState = null, long? supplierLevel = null, long? channelArea = null,
            string orderName = "", int? orderValue = null,bool exportExcel = false, CustomerOwnerFrom? ownerFrom = null,int? listType = null)
        {
            // Normalises a null orderDate to 0 before .Value is read.
            if (!orderDate.HasValue)
            {
                orderDate = 0;
            }
            return ExecCustomerQuery(name, followUp, documentary, share, onlyMy, groups, posts, users, factory,
              curr, page,limit, orderDate.Value, orderName, orderValue,init,
                1020400,10132, 0, null, areaId, nature, subCategory, businessType, serviceLabel, memberGrade, cState, null, supplierLevel, channelArea,exportExcel,null,null
                ,addTime1,addTime2,null,ownerFrom,listType);
        }

        /// <summary>
        /// Same filters as Official and Collaborate, sent under the code pair 1020500 and 10133.
        /// </summary>
        [SysLogFilter("查看供应商列表", 0)]
        public ActionResult Supply(
            string name,
            int? followUp,
            int? documentary,
            ShareType? share, bool? onlyMy,
            IList<long> groups, IList<long> posts, IList<long> users,
            ICBCRMQueryFactory factory, MemberShip curr,
            int page = 1, DateTime? addTime1 = null, DateTime? addTime2 = null,
            int limit = 20, int? orderDate = 0, bool init = false, string areaId = null, int? nature = null,
            long? subCategory = null, long? businessType = null, long? serviceLabel = null, long? memberGrade = null, int? cState = null, long? supplierLevel = null,
            string orderName = "", int? orderValue = null,bool exportExcel = false, CustomerOwnerFrom? ownerFrom = null, int? listType = null)
        {
            // Normalises a null orderDate to 0 before .Value is read.
            if (!orderDate.HasValue)
            {
                orderDate = 0;
            }
            return ExecCustomerQuery(name, followUp, documentary, share, onlyMy, groups, posts, users, factory,
              curr, page,limit, orderDate.Value, orderName, orderValue, init,
                1020500,10133, 0, null, areaId, nature, subCategory, businessType, serviceLabel, memberGrade, cState, null, supplierLevel, null, exportExcel,null,null
                ,addTime1,addTime2,null, ownerFrom,listType);
        }


        /// <summary>
        /// The parameters are declared in a different order from the earlier actions: nature comes
        /// before limit, and the add-time range comes after areaId. MVC binds request values by
        /// name, so requests are unaffected. Direct C# callers passing positional arguments would
        /// be affected. The code pair is 1020600 and 10134.
        /// </summary>
        [SysLogFilter("查看媒体资源列表", 0)]
        public ActionResult Advertising(
            string name,
            int? followUp,
            int? documentary,
            ShareType? share, bool? onlyMy,
            IList<long> groups, IList<long> posts, IList<long> users,
            ICBCRMQueryFactory factory, MemberShip curr, int page = 1,
            int? nature = null,
            int limit = 20, int? orderDate = 0, bool init = false, string areaId = null,
            DateTime? addTime1 = null, DateTime? addTime2 = null, long? subCategory = null, long? businessType = null, long? serviceLabel = null, long? memberGrade = null, int? cState = null, long? supplierLevel = null,
            string orderName = "", int? orderValue = null,bool exportExcel = false, CustomerOwnerFrom? ownerFrom = null, int? listType = null)
        {
            // Normalises a null orderDate to 0 before .Value is read.
            if (!orderDate.HasValue)
            {
                orderDate = 0;
            }
            return ExecCustomerQuery(name, followUp, documentary, share, onlyMy, groups, posts, users, factory,
              curr, page,limit, orderDate.Value, orderName, orderValue, init,
                1020600,10134, 0, null, areaId, nature, subCategory, businessType, serviceLabel, memberGrade, cState, null,
                supplierLevel, null, exportExcel,null,null,addTime1,addTime2,null, ownerFrom,listType);
        }


        /// <summary>
        /// Shares Advertising's parameter order and forwarding pattern, with the code pair 1020700
        /// and 10135.
        /// </summary>
        [SysLogFilter("查看竞争对手列表", 0)]
        public ActionResult Competitor(
            string name,
            int? followUp,
            int? documentary,
            ShareType? share, bool? onlyMy,
            IList<long> groups, IList<long> posts, IList<long> users,
            ICBCRMQueryFactory factory, MemberShip curr, int page = 1,
            int? nature = null,
            int limit = 20, int? orderDate = 0, bool init = false, string areaId = null,
            DateTime? addTime1 = null, DateTime? addTime2 = null, long? subCategory = null, long? businessType = null, long? serviceLabel = null, long? memberGrade = null, int? cState = null, long? supplierLevel = null,
            string orderName = "", int? orderValue = null,bool exportExcel = false, CustomerOwnerFrom? ownerFrom = null, int? listType = null)
        {
            // Normalises a null orderDate to 0 before .Value is read.
            if (!orderDate.HasValue)
            {
                orderDate = 0;
            }
            // The argument layout matches Advertising's call, so any change to ExecCustomerQuery's
            // parameters has to be mirrored in every list action in this file.
            return ExecCustomerQuery(name, followUp, documentary, share, onlyMy, groups, posts, users, factory,
              curr, page,limit, orderDate.Value, orderName, orderValue, init,
                1020700,10135, 0, null, areaId, nature, subCategory, businessType, serviceLabel, memberGrade, cState, null,
                supplierLevel, null, exportExcel,null,null,addTime1,addTime2,null, ownerFrom,listType);
        }
    }
}
