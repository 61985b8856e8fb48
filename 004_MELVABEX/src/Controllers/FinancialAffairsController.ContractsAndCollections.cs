/*
 * Serves JSON endpoints for contracts, receipt bills, projects, quotations and contract staff.
 * They save posted entities into the current NHibernate session, page filtered queries, toggle
 * enabled flags, and build string tables for export. QueryContract, QueryReceiptsBill and
 * QueryPagedProjects hand a request with no filters to sessionop.SysPaging over a criteria. When
 * filters are given, they and the other query methods compose a LINQ query, set pager.TotalRows
 * from the full filtered count, take one page and serialize each entity with
 * sessionop.QueryObjectToJson. Permission results from memberShip.HasAuthorize with
 * AuthCheckBehavior.Return are added to rows as extra fields. The two receipt exports load every
 * matching bill, run extra lookups per row and pass a header row plus data rows to
 * ExportJsonResult.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using System.Security.Cryptography;
using System.Web;
using System.Web.Mvc;
using System.Web.UI.WebControls;
using MELVABEX.Models.Entity;
using MELVABEX.Utils;
using Newtonsoft.Json.Linq;
using NHibernate;
using NHibernate.Criterion;
using NHibernate.SqlCommand;
using NHibernate.Transform;
using Brivenex.QDF.Core;
using System.Transactions;
using NPOI.SS.UserModel;

namespace MELVABEX.Controllers
{
    public partial class FinancialAffairsController : BaseController
    {
        #region 合同信息
        /// <summary>
        /// 保存新合同信息
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public JsonResult CreateContract(MELVABEX.Models.Entity.Contract model, MELVABEX.Utils.MemberShip memberShip)
        {
            // The value HasAuthorize returns is discarded here, unlike the
            // AuthCheckBehavior.Return calls below that write it into the JSON; the save is
            // reached only after this call returns.
            memberShip.HasAuthorize(7020001);
            // The posted model is saved as bound from the request, and each call stores whatever
            // it receives, so posting the same data twice saves it twice.
            sessionFactory.CurrentSession.Save(model); return JsonMessage(true, "创建成功");
        }

        /// <summary>
        /// 合同信息查询
        /// </summary>
        /// <param name="customerid">背景过滤客户ID</param>
        /// <param name="type">合同类型</param>
        /// <param name="keyword">关键词</param>
        /// <param name="pager"></param>
        /// <returns></returns>
        public JsonResult QueryContract(long? customerid, int? type, int? status, string keyword, Pager pager, MemberShip memberShip)
        {
            // Clearing the session first drops any entities already tracked in it, so the rows
            // serialized below are loaded fresh from the database.
            table.CurrentSession.Clear();
            // The keyword is compared with null, not with IsNullOrEmpty, so an empty-string
            // keyword skips this fast path; the LINQ branch then adds no keyword filter and simply
            // pages all contracts.
            if (customerid.HasValue == false && type.HasValue == false && keyword == null && status.HasValue == false)
            {
                // The parse handlers are attached to the result object that SysPaging returns, so
                // they take effect only where that object raises its events after this point.
                var ret0 = sessionop.SysPaging(pager, table.CreateCriteria<MELVABEX.Models.Entity.Contract>());
                ret0.OnParseEntity += (sender, args) =>
                {
                    // Each entity gets four extra fields holding the HasAuthorize results for this
                    // member; the filtered branch below adds the same four, so both paths return
                    // the same shape.
                    args.JObject.Add("Interest",
                        (memberShip.HasAuthorize(7040302, 0, AuthCheckBehavior.Return)));
                    args.JObject.Add("PaymentCriteria",
                        (memberShip.HasAuthorize(7040304, 0, AuthCheckBehavior.Return)));
                    args.JObject.Add("Cost",
                        (memberShip.HasAuthorize(7040303, 0, AuthCheckBehavior.Return)));
                    args.JObject.Add("ContractAttachments",
                       (memberShip.HasAuthorize(7020001, 0, AuthCheckBehavior.Return)));
                    // Only Interest, PaymentCriteria and Cost are marked handled when the event
                    // names them; ContractAttachments is added as a field but is not part of this
                    // check.
                    if (args.PropName.Equals("Interest") || args.PropName.Equals("PaymentCriteria") || args.PropName.Equals("Cost"))
                    {
                        args.Handled = true;
                    }
                };
                return ret0;
            }
            var ret = sessionop.ParseQuery(true, false);

            // The Where calls below only compose the IQueryable; nothing runs until Count and the
            // foreach, so the order in which the filters are added does not change the result.
            var contracts = from co in table.CurrentSession.Query<MELVABEX.Models.Entity.Contract>() select co;
            if (customerid.HasValue)
            {
                contracts = contracts.Where(x => x.Customer.Id == customerid);
            }

            if (type.HasValue)
            {
                contracts = contracts.Where(x => x.Type == type);
            }

            if (status.HasValue)
            {
                // State is compared with the nullable status, so only contracts whose State equals
                // the given value are kept.
                contracts = contracts.Where(x => x.State == status);
            }

            if (string.IsNullOrEmpty(keyword) == false)
            {
                int IntKey = 0;
                // A numeric keyword also matches the contract amount exactly. For example, "500"
                // keeps contracts whose ContractNum or Code contains "500" or whose Amount equals
                // 500, while "A12" matches only the two text fields.
                if (int.TryParse(keyword, out IntKey))
                {
                    contracts = contracts.Where(x => x.ContractNum.Contains(keyword)||x.Code.Contains(keyword)||x.Amount==IntKey);
                }
                else
                {
                    contracts = contracts.Where(x => x.ContractNum.Contains(keyword) || x.Code.Contains(keyword));
                }

            }

            // The count runs before Skip/Take, so TotalRows covers the whole filtered set. With
            // Index 2 and Size 20, 40 rows are skipped and rows 41 to 60 come back. No OrderBy is
            // applied, so row order follows the database.
            pager.TotalRows = contracts.Count();
            contracts = contracts.Skip(pager.Index * pager.Size).Take(pager.Size);

            var jarr = new JArray();
            // Enumerating the query executes it. Each contract is then serialized and given the
            // same four permission fields as in the fast path.
            foreach (var v in contracts)
            {
                var item = sessionop.QueryObjectToJson(v);
                item.Add("Interest",
                        (memberShip.HasAuthorize(7040302, 0, AuthCheckBehavior.Return)));
                item.Add("PaymentCriteria",
                    (memberShip.HasAuthorize(7040304, 0, AuthCheckBehavior.Return)));
                item.Add("Cost",
                    (memberShip.HasAuthorize(7040303, 0, AuthCheckBehavior.Return)));
                item.Add("ContractAttachments",
                    (memberShip.HasAuthorize(7020001, 0, AuthCheckBehavior.Return)));
                jarr.Add(item);
            }

            return QueryJsonResult(jarr, pager);
        }


        /// <summary>
        /// 得到合同对应的项目
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public JsonResult GetContractProject(long? id, MemberShip memberShip)
        {
            // The projects come from the receipt bills that point at this contract, not from the
            // contract itself. Distinct removes repeats when several bills share a project, and a
            // contract without bills gives an empty list.
            var project = sessionFactory.CurrentSession.Query<ReceiptsBill>().Where(A => A.Contract.Id == id).Select(A => A.Project).Distinct().ToList();
            // The list is formatted through FmtJsonResult with the ParseTransforms.Auth transform
            // built for this member.
            return QueryJsonResult(project.FmtJsonResult(SessionOperator.ParseTransforms.Auth(memberShip)));
        }


        #endregion

        #region 回款单据信息管理

        /// <summary>
        /// 保存回款单据信息
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public JsonResult CreateReceiptsBill(MELVABEX.Models.Entity.ReceiptsBill model,
            MELVABEX.Utils.MemberShip memberShip)
        {
            // As in CreateContract, the HasAuthorize result is discarded, and the save runs only
            // once the call has returned.
            memberShip.HasAuthorize(7020003);
            sessionFactory.CurrentSession.Save(model);
            return JsonMessage(true, "保存成功");
        }


        /// <summary>
        /// 查询回款信息
        /// </summary>
        /// <param name="customerid">回款客户条件</param>
        /// <param name="contractid">回款合同ID条件</param>
        /// <param name="begindate">回款时间条件</param>
        /// <param name="enddate">回款时间条件</param>
        /// <param name="keyword">回款单编号关键词</param>
        /// <param name="pager"></param>
        /// <param name="memberShip"></param>
        /// <param name="assetsid">资产ID</param>
        /// <returns></returns>
        public JsonResult QueryReceiptsBill(long? customerid, long? contractid, DateTime? begindate,
            DateTime? enddate, string keyword, Pager pager, MELVABEX.Utils.MemberShip memberShip, long? assetsid)
        {

            // The keyword is tested against null here as well, so an empty string leaves the fast
            // path and becomes a No.Contains filter in the LINQ branch.
            if ((customerid.HasValue == false) && keyword == null && contractid == null && begindate == null &&
                enddate == null && assetsid == null)
            {
                var ret0 = sessionop.SysPaging(pager, table.CreateCriteria<MELVABEX.Models.Entity.ReceiptsBill>());
                // The property named Budget is marked handled during property parsing, and each
                // entity then gets a Budget field added from HasAuthorize.
                ret0.OnParseProp += (sender, args) =>
                {
                    if (((string)args.PropName).Equals("Budget"))
                    {
                        args.Handled = true;
                    }
                };
                ret0.OnParseEntity += (sender, args) =>
                {
                    args.JObject.Add("Budget", memberShip.HasAuthorize(7020004, 0, AuthCheckBehavior.Return));
                };
                return ret0;
            }
            var receipts = from q in sessionFactory.CurrentSession.Query<MELVABEX.Models.Entity.ReceiptsBill>()
                           select q;
            if (customerid.HasValue)
            {
                // Customers are matched through the bill's CustomerID column, whereas contracts
                // are matched below through the Contract reference.
                receipts = receipts.Where(x => x.CustomerID == customerid);
            }

            if (contractid.HasValue)
            {
                receipts = receipts.Where(x => x.Contract.Id.Equals(contractid));
            }

            if (begindate.HasValue)
            {
                // The begin date is inclusive: bills with ReceiptDate equal to it are kept.
                receipts = receipts.Where(x => x.ReceiptDate >= begindate);
            }

            if (assetsid.HasValue)
            {
                // A bill passes when any asset in its Assets collection has the given id, so bills
                // linked to several assets appear under each of them.
                receipts =
                    receipts.Where(
                        x => x.Assets.Any(a => a.Id.Equals(assetsid)));
            }

            if (enddate.HasValue)
            {
                // The end date is compared as given, so a midnight value excludes receipts timed
                // later on that same day.
                receipts = receipts.Where(x => x.ReceiptDate <= enddate);
            }

            if (keyword != null)
            {
                receipts = receipts.Where(x => x.No.Contains(keyword));
            }

            // Counting happens before ordering and paging. The page then holds the bills with the
            // newest AddTime first.
            pager.TotalRows = receipts.Count();
            receipts = (from v in receipts
                        orderby v.AddTime descending
                        select v).Skip(pager.Index * pager.Size).Take(pager.Size);

            var jarr = new JArray();
            foreach (var v in receipts)
            {
                var item = sessionop.QueryObjectToJson(v);
                // The Budget field added here matches the one the fast path adds through
                // OnParseEntity.
                item.Add("Budget", memberShip.HasAuthorize(7020004, 0, AuthCheckBehavior.Return));
                jarr.Add(item);
            }

            return QueryJsonResult(jarr, pager);
        }

        /// <summary>
        /// 查询回款信息
        /// </summary>
        /// <param name="customerid">回款客户条件</param>
        /// <param name="contractid">回款合同ID条件</param>
        /// <param name="begindate">回款时间条件</param>
        /// <param name="enddate">回款时间条件</param>
        /// <param name="keyword">回款单编号</param>
        /// <param name="category"></param>
        /// <param name="memberShip"></param>
        /// <param name="assetsid">资产ID</param>
        /// <returns></returns>
        public JsonResult Export(long? customerid, long? contractid, DateTime? begindate,
            DateTime? enddate, string keyword, string category, MELVABEX.Utils.MemberShip memberShip, long? assetsid)
        {
            // Every matching bill is loaded with no paging, and the same customer, contract,
            // begin-date and asset filters as QueryReceiptsBill are applied.
            var receipts = from q in sessionFactory.CurrentSession.Query<MELVABEX.Models.Entity.ReceiptsBill>()
                           select q;
            if (customerid.HasValue)
            {
                receipts = receipts.Where(x => x.CustomerID == customerid);
            }

            if (contractid.HasValue)
            {
                receipts = receipts.Where(x => x.Contract.Id.Equals(contractid));
            }

            if (begindate.HasValue)
            {
                receipts = receipts.Where(x => x.ReceiptDate >= begindate);
            }

            if (assetsid.HasValue)
            {
                receipts =
                    receipts.Where(
                        x => x.Assets.Any(a => a.Id.Equals(assetsid)));
            }

            if (enddate.HasValue)
            {
                // Adding one day widens the window. An end date given as midnight keeps receipts
                // from any time on that day, up to and including midnight of the next day.
                receipts = receipts.Where(x => x.ReceiptDate <= enddate.Value.AddDays(1));
            }

            // The category codes are tested with separate exact-string checks, so any other value
            // leaves the query unfiltered by category.
            if (string.IsNullOrEmpty(category) == false)
            {
                if (category.Equals("sjqz"))
                {
                    receipts = receipts.Where(x => x.ReceiptAmount == 0);
                }
                if (category.Equals("sjxz"))
                {
                    receipts = receipts.Where(x => x.ReceiptAmount > 0);
                }
                if (category.Equals("sjjn") || category.Equals("yfyj"))
                {

                    // The ids of the receipts matched so far are loaded into a list, and Bill rows
                    // whose ReceiptsBill id is in that list are then queried.
                    var list = receipts.Select(x => x.Id).ToList();
                    var billlist = sessionFactory.CurrentSession.Query<MELVABEX.Models.Entity.Bill>().Where(x => list.Contains(x.ReceiptsBill.Id));
                    // The bill amount's sign picks the set: positive for sjjn and negative for
                    // yfyj, so a zero-amount bill fits neither.
                    if (category.Equals("sjjn"))
                    {
                        billlist = billlist.Where(x => x.BillAmount > 0);
                    }
                    if (category.Equals("yfyj"))
                    {
                        billlist = billlist.Where(x => x.BillAmount < 0);
                    }
                    // ToList materializes the receipts, so this Where runs in memory. Because
                    // billlist stays an IQueryable inside the lambda, its Select/Contains is
                    // executed against the session for each receipt checked. A receipt is kept
                    // when at least one selected bill points to it.
                    receipts = receipts.Distinct().ToList().Where(x => billlist.Select(y => y.ReceiptsBill.Id).Contains(x.Id)).AsQueryable();
                }
            }

            // After the in-memory branch this ordering runs on the wrapped list; otherwise it
            // becomes part of the database query. Either way the newest AddTime comes first.
            receipts = receipts.OrderByDescending(x => x.AddTime);

            var jarr = new JArray();
            foreach (var v in receipts)
            {
                // Each bill is serialized to a JObject, and the cells below read fields back from
                // these objects by name.
                var item = sessionop.QueryObjectToJson(v);
                item.Add("Budget", memberShip.HasAuthorize(7020004, 0, AuthCheckBehavior.Return));
                jarr.Add(item);
            }

            // The header fixes 16 columns, and each data row below appends exactly 16 values in
            // the same order, so adding a column means changing both places together.
            var lt = new List<List<string>>() { new List<string>() { "回款单", "签收人", "回款日期", "回款金额", "回款合同金额", "回款客户", "销售负责人", "合同编码", "A类编码", "清算类型", "编码类型",
            "合同甲方", "合同乙方", "合同汇总", "已回款", "未回款"} };
            var sqlpars = new List<string>();
            // The dictionary KeyValues for ClearAccountsType are read once per export and reused
            // as the parameter list of the per-row name query.
            var result = table.CurrentSession.CreateSQLQuery("select KeyValue from T_DDict where type='ClearAccountsType'").List();
            if (result.Count > 0)
            {
                // The foreach casts each returned value to string, so this loop relies on KeyValue
                // coming back as text.
                foreach (string s in result)
                {
                    sqlpars.Add(s);
                }
            }
            foreach (var it in jarr)
            {
                var list = new List<string>();
                list.Add(GetValue(it, "BillingNo"));
                list.Add(GetValue(it, "SignatoryName"));
                // Only the part before 'T' is kept, so a value shaped like "yyyy-MM-ddTHH:mm:ss"
                // becomes "yyyy-MM-dd"; a missing date gives an empty cell.
                if (it.Value<string>("ReceiptDate") != null)
                    list.Add(it.Value<string>("ReceiptDate").Split('T')[0]);
                else
                    list.Add("");
                // The amount is formatted with two decimals, so 1500 becomes "1500.00".
                list.Add(it.Value<decimal>("ReceiptAmount").ToString("0.00"));
                list.Add(GetValue(it, "ReceiptAmount"));
                list.Add(GetValue(it, "CustomerName"));
                list.Add(GetValue(it, "SalesManName"));
                // Four separate one-row lookups are keyed by the row's ContractID. The code is
                // read through any ReceiptsBill on that contract, and the next three fields come
                // from Contract. Because of FirstOrDefault, a missing match gives null for the
                // strings and 0 for the decimals.
                QueryBuilder<string> table1 = sessionFactory.CreateQuery().From<MELVABEX.Models.Entity.ReceiptsBill>().Where((Term)"Contract.Id", QueryOperator.Eq, it.Value<long>("ContractID")).Take(1)
                                                .SelectProperty(x => x.Contract.Code); ;
                string contractcode = table1.List().FirstOrDefault();
                list.Add(contractcode);
                QueryBuilder<string> table2 = sessionFactory.CreateQuery().From<MELVABEX.Models.Entity.Contract>().Where((Term)"Id", QueryOperator.Eq, it.Value<long>("ContractID")).Take(1)
                                                .SelectProperty(x => x.AClassSortCode); ;
                string aclasscode = table2.List().FirstOrDefault();
                list.Add(aclasscode);
                QueryBuilder<decimal> table3 = sessionFactory.CreateQuery().From<MELVABEX.Models.Entity.Contract>().Where((Term)"Id", QueryOperator.Eq, it.Value<long>("ContractID")).Take(1)
                                                .SelectProperty(x => x.ClearAccountsType); ;
                // ClearAccountsType is read as a decimal and later cast to int to pick a
                // dictionary entry.
                decimal contracttype = table3.List().FirstOrDefault();
                QueryBuilder<decimal> table4 = sessionFactory.CreateQuery().From<MELVABEX.Models.Entity.Contract>().Where((Term)"Id", QueryOperator.Eq, it.Value<long>("ContractID")).Take(1)
                                                .SelectProperty(x => x.Type); ;
                decimal type = table4.List().FirstOrDefault();
                // When the dictionary has no ClearAccountsType entries, the clearing-type cell is
                // left empty.
                if (sqlpars.Count != 0)
                {
                    // The name list is queried again for every row, ordered by KeyValue, and the
                    // contract's ClearAccountsType acts as a 1-based position in it. For example,
                    // type 2 reads result1[1], the second name in KeyValue order.
                    var result1 = table.CurrentSession.CreateSQLQuery("select KeyName from T_DDict where type='ClearAccountsType' and KeyValue in (:keyvalues) order by KeyValue")
                        .SetParameterList("keyvalues", sqlpars)
                        .SetResultTransformer(new NHibernate.Transform.AliasToEntityMapResultTransformer()).List<Hashtable>();
                    list.Add(result1[(int)contracttype - 1]["KeyName"].ToString());
                }
                else
                    list.Add("");
                // The result of ParseConHelper.ParseHelper for the contract Type fills the 编码类型
                // column.
                list.Add(ParseConHelper.ParseHelper(type));
                list.Add(GetValue(it, "LeftParty"));
                list.Add(GetValue(it, "RightParty"));
                list.Add(GetValue(it, "ContractAmount"));
                if (it.Value<string>("HHKTotal") == null)
                {
                    // A missing HHKTotal is written as "0.00".
                    list.Add((0).ToString("0.00"));
                }
                else
                {
                    // The decimal is rounded through double to two places and formatted, so
                    // 1234.567 becomes "1234.57".
                    list.Add(((decimal)(Math.Round((double)it.Value<decimal>("HHKTotal"), 2))).ToString("0.00"));
                }
                // The last column uses WHHUnpaid when present, falls back to ReceiptAmount, and
                // otherwise writes "0.00".
                if (it.Value<string>("WHHUnpaid") != null)
                {
                    list.Add(((decimal)(Math.Round((double)it.Value<decimal>("WHHUnpaid"), 2))).ToString("0.00"));
                }
                else if (it.Value<string>("ReceiptAmount") != null)
                {
                    list.Add((it.Value<decimal>("ReceiptAmount")).ToString("0.00"));
                }
                else {
                    list.Add((0).ToString("0.00"));
                }

                lt.Add(list);
            }

            // The header row and all data rows go to ExportJsonResult together with the name
            // passed as its second argument.
            return ExportJsonResult(lt, "回款单类型");
        }
        /// <summary>
        /// 查询回款信息
        /// </summary>
        /// <param name="customerid">回款客户条件</param>
        /// <param name="contractid">回款合同ID条件</param>
        /// <param name="begindate">回款时间条件</param>
        /// <param name="enddate">回款时间条件</param>
        /// <param name="keyword">回款单编号</param>
        /// <param name="category"></param>
        /// <param name="memberShip"></param>
        /// <param name="assetsid">资产ID</param>
        /// <returns></returns>
        public JsonResult ExportList(long? customerid, long? contractid, DateTime? begindate,
            DateTime? enddate, string keyword, string category, MELVABEX.Utils.MemberShip memberShip, long? assetsid)
        {
            // The query and filters are the same as in Export, and this export also loads every
            // matching bill without paging.
            var receipts = from q in sessionFactory.CurrentSession.Query<MELVABEX.Models.Entity.ReceiptsBill>()
                           select q;
            if (customerid.HasValue)
            {
                receipts = receipts.Where(x => x.CustomerID == customerid);
            }

            if (contractid.HasValue)
            {
                receipts = receipts.Where(x => x.Contract.Id.Equals(contractid));
            }

            if (begindate.HasValue)
            {
                receipts = receipts.Where(x => x.ReceiptDate >= begindate);
            }

            if (assetsid.HasValue)
            {
                receipts =
                    receipts.Where(
                        x => x.Assets.Any(a => a.Id.Equals(assetsid)));
            }

            if (enddate.HasValue)
            {
                // Unlike Export, no day is added here, so the end date is compared exactly as
                // given.
                receipts = receipts.Where(x => x.ReceiptDate <= enddate);
            }

            // The category filtering repeats Export. sjqz keeps zero-amount receipts and sjxz
            // keeps positive ones. sjjn and yfyj keep receipts that have at least one positive or
            // negative bill, checked in memory after ToList.
            if (string.IsNullOrEmpty(category) == false)
            {

                if (category.Equals("sjqz"))
                {
                    receipts = receipts.Where(x => x.ReceiptAmount == 0);
                }
                if (category.Equals("sjxz"))
                {
                    receipts = receipts.Where(x => x.ReceiptAmount > 0);
                }
                if (category.Equals("sjjn") || category.Equals("yfyj"))
                {

                    var list = receipts.Select(x => x.Id).ToList();
                    var billlist = sessionFactory.CurrentSession.Query<MELVABEX.Models.Entity.Bill>().Where(x => list.Contains(x.ReceiptsBill.Id));
                    if (category.Equals("sjjn"))
                    {
                        billlist = billlist.Where(x => x.BillAmount > 0);
                    }
                    if (category.Equals("yfyj"))
                    {
                        billlist = billlist.Where(x => x.BillAmount < 0);
                    }
                    receipts = receipts.Distinct().ToList().Where(x => billlist.Select(y => y.ReceiptsBill.Id).Contains(x.Id)).AsQueryable();
                }
            }

            receipts = receipts.OrderByDescending(x => x.AddTime);

            var jarr = new JArray();
            foreach (var v in receipts)
            {
                var item = sessionop.QueryObjectToJson(v);
                item.Add("Budget", memberShip.HasAuthorize(7020004, 0, AuthCheckBehavior.Return));
                jarr.Add(item);
            }

            // This header has 18 columns, the two type and flag columns after the first plus the
            // 16 of Export, and each row below fills them in that order.
            var lt = new List<List<string>>() { new List<string>() {"回款单", "回款单类型", "异常标记", "签收人", "回款时间", "回款金额", "回款合同金额", "回款客户", "销售负责人", "合同编码", "A类编码", "清算类型", "编码类型","合同甲方", "合同乙方", "合同汇总", "已回款", "未回款"} };
            var sqlpars = new List<string>();
            // As in Export, the ClearAccountsType values are loaded once and used as the IN list
            // for the per-row name lookup.
            var result = table.CurrentSession.CreateSQLQuery("select KeyValue from T_DDict where type='ClearAccountsType'").List();
            if (result.Count > 0)
            {
                foreach (string s in result)
                {
                    sqlpars.Add(s);
                }
            }
            foreach (var it in jarr)
            {
                var list = new List<string>();
                list.Add(GetValue(it, "BillingNo"));
                // Type 1 and 2 map to the two fixed labels, and any other value leaves the cell
                // empty.
                if (it.Value<int>("Type") == 1)
                {
                    list.Add("回款信息");
                }
                else if (it.Value<int>("Type") == 2)
                {
                    list.Add("开票信息");
                }
                else
                {
                    list.Add("");
                }
                // Only an Exceptional value of 1 writes "是"; every other value leaves the cell
                // blank.
                if (it.Value<int>("Exceptional")==1)
                {
                    list.Add("是");
                }
                else
                {
                    list.Add("");
                }
                list.Add(GetValue(it, "SignatoryName"));
                if (it.Value<string>("ReceiptDate") != null)
                    list.Add(it.Value<string>("ReceiptDate").Split('T')[0]);
                else
                    list.Add("");
                list.Add(it.Value<decimal>("ReceiptAmount").ToString("0.00"));
                list.Add(GetValue(it, "ReceiptAmount"));
                list.Add(GetValue(it, "CustomerName"));
                list.Add(GetValue(it, "SalesManName"));
                QueryBuilder<string> table1 = sessionFactory.CreateQuery().From<MELVABEX.Models.Entity.ReceiptsBill>().Where((Term)"Contract.Id", QueryOperator.Eq, it.Value<long>("ContractID")).Take(1)
                                                .SelectProperty(x => x.Contract.Code); ;
                string contractcode = table1.List().FirstOrDefault();
                list.Add(contractcode);
                QueryBuilder<string> table2 = sessionFactory.CreateQuery().From<MELVABEX.Models.Entity.Contract>().Where((Term)"Id", QueryOperator.Eq, it.Value<long>("ContractID")).Take(1)
                                                .SelectProperty(x => x.AClassSortCode); ;
                string aclasscode = table2.List().FirstOrDefault();
                list.Add(aclasscode);
                QueryBuilder<decimal> table3 = sessionFactory.CreateQuery().From<MELVABEX.Models.Entity.Contract>().Where((Term)"Id", QueryOperator.Eq, it.Value<long>("ContractID")).Take(1)
                                                .SelectProperty(x => x.ClearAccountsType); ;
                decimal contracttype = table3.List().FirstOrDefault();
                QueryBuilder<decimal> table4 = sessionFactory.CreateQuery().From<MELVABEX.Models.Entity.Contract>().Where((Term)"Id", QueryOperator.Eq, it.Value<long>("ContractID")).Take(1)
                                                .SelectProperty(x => x.Type); ;
                decimal type = table4.List().FirstOrDefault();
                if (sqlpars.Count != 0)
                {
                    var result1 = table.CurrentSession.CreateSQLQuery("select KeyName from T_DDict where type='ClearAccountsType' and KeyValue in (:keyvalues) order by KeyValue")
                        .SetParameterList("keyvalues", sqlpars)
                        .SetResultTransformer(new NHibernate.Transform.AliasToEntityMapResultTransformer()).List<Hashtable>();
                    // As in Export, ClearAccountsType is a 1-based position into the names ordered
                    // by KeyValue, so 1 reads result1[0].
                    list.Add(result1[(int)contracttype - 1]["KeyName"].ToString());
                }
                else
                    list.Add("");
                list.Add(ParseConHelper.ParseHelper(type));
                list.Add(GetValue(it, "LeftParty"));
                list.Add(GetValue(it, "RightParty"));
                list.Add(GetValue(it, "ContractAmount"));
                if (it.Value<string>("HHKTotal") == null)
                {
                    list.Add((0).ToString("0.00"));
                }
                else
                {
                    list.Add(((decimal)(Math.Round((double)it.Value<decimal>("HHKTotal"), 2))).ToString("0.00"));
                }
                // The unpaid column falls back from WHHUnpaid to ReceiptAmount and then to "0.00".
                if (it.Value<string>("WHHUnpaid") != null)
                {
                    list.Add(((decimal)(Math.Round((double)it.Value<decimal>("WHHUnpaid"), 2))).ToString("0.00"));
                }
                else if (it.Value<string>("ReceiptAmount") != null)
                {
                    list.Add((it.Value<decimal>("ReceiptAmount")).ToString("0.00"));
                }
                else {
                    list.Add((0).ToString("0.00"));
                }

                lt.Add(list);
            }

            return ExportJsonResult(lt, "回款单");
        }
        
        /// <summary>
        /// 查询回款导入模板
        /// </summary>
        /// <param name="memberShip"></param>
        /// <returns></returns>
        public JsonResult ExportModel(MELVABEX.Utils.MemberShip memberShip)
        {
            // The template is a single header row of three columns with no data rows.
            var lt = new List<List<string>>() {
                new List<string>(){
                    "回款单编号", 
                    "回款金额", 
                    "回款时间", 
                }
            };
            return ExportJsonResult(lt, "回款单导入模板");
        }

        #endregion

        #region 项目信息管理
        /// <summary>
        /// 查询项目分页
        /// </summary>
        /// <param name="keyword">关键字</param>
        /// <param name="begindate">起始时间</param>
        /// <param name="enddate">结束时间</param>
        /// <param name="pager">分页器</param>
        /// <returns></returns>
        public JsonResult QueryPagedProjects(string keyword, DateTime? begindate, DateTime? enddate, Pager pager, MELVABEX.Utils.MemberShip memberShip, long? coefficientid, long? scaleid, long? dictid, int? projectBelong)
        {
            // With no keyword and every filter absent, the whole Project table is paged through
            // SysPaging.
            if (string.IsNullOrEmpty(keyword) && begindate == null && enddate == null && coefficientid == null && scaleid == null && dictid == null && projectBelong == null)
            {
                var ret = sessionop.SysPaging(pager, table.CreateCriteria<Project>());
                return ret;
            }
            // The branches split first on the keyword and then on which other filters are present.
            // Every LINQ path ends the same way: count, order by Id descending, take one page and
            // add the HasValue permission field.
            if (string.IsNullOrEmpty(keyword))
            {
                if (begindate != null || enddate != null || coefficientid != null || scaleid != null || dictid != null || projectBelong != null)
                {
                    var ret = sessionop.ParseQuery(true, false);
                    var query = from v in sessionFactory.CurrentSession.Query<Project>() select v;
                    if (projectBelong != null)
                    {
                        // ProjectBelong.公司 keeps projects with that ProjectBelong value.
                        // ProjectBelong.个人 also requires the current member as ProjectUser. Any
                        // other number adds no filter.
                        if (projectBelong == (int)MELVABEX.Utils.ProjectBelong.公司)
                        {
                            query = from v in query where v.ProjectBelong == projectBelong select v;
                        }
                        if (projectBelong == (int)MELVABEX.Utils.ProjectBelong.个人)
                        {
                            query = from v in query where v.ProjectBelong == projectBelong && v.ProjectUser.Id == memberShip.Current.Id select v;
                        }
                    }
                    if (begindate != null)
                    {
                        // Both StartTime bounds are inclusive, and either one can be given alone.
                        query = from v in query where v.StartTime >= begindate select v;
                    }
                    if (enddate != null)
                    {
                        query = from v in query where v.StartTime <= enddate select v;
                    }
                    if (coefficientid != null)
                    {
                        query = from v in query where v.CoefficientLevel.Id == coefficientid select v;
                    }
                    if (dictid != null)
                    {
                        query = from v in query where v.DataDictionary.Id == dictid select v;
                    }
                    if (scaleid != null)
                    {
                        query = from v in query where v.ProjectScaleLevel.Id == scaleid select v;
                    }
                    // TotalRows is counted before the descending Id order and Skip/Take, so it
                    // reflects all matching projects.
                    pager.TotalRows = query.Count();
                    query = (from v in query orderby v.Id descending select v).Skip(pager.Index * pager.Size).Take(pager.Size);
                    var jarr = new JArray();
                    foreach (var v in query)
                    {
                        var item = sessionop.QueryObjectToJson(v);
                        // Each project gets a HasValue field holding this member's HasAuthorize
                        // result, added on every branch.
                        item.Add("HasValue", memberShip.HasAuthorize(7010305, 0, AuthCheckBehavior.Return));
                        jarr.Add(item);
                    }
                    return QueryJsonResult(jarr, pager);
                }
                else
                {
                    var ret = sessionop.ParseQuery(true, false);
                    var query = from v in sessionFactory.CurrentSession.Query<Project>() select v;
                    if (projectBelong != null)
                    {
                        if (projectBelong == (int)MELVABEX.Utils.ProjectBelong.公司)
                        {
                            query = from v in query where v.ProjectBelong == projectBelong select v;
                        }
                        if (projectBelong == (int)MELVABEX.Utils.ProjectBelong.个人)
                        {
                            query = from v in query where v.ProjectBelong == projectBelong && v.ProjectUser.Id == memberShip.Current.Id select v;
                        }
                    }
                    pager.TotalRows = query.Count();
                    query = (from v in query orderby v.Id descending select v).Skip(pager.Index * pager.Size).Take(pager.Size);
                    var jarr = new JArray();
                    foreach (var v in query)
                    {
                        var item = sessionop.QueryObjectToJson(v);
                        item.Add("HasValue", memberShip.HasAuthorize(7010305, 0, AuthCheckBehavior.Return));
                        jarr.Add(item);
                    }
                    return QueryJsonResult(jarr, pager);

                }
            }
            else
            {
                // This sub-branch is taken when the keyword is the only criterion, and the
                // name/code match is the whole filter.
                if (begindate == null && enddate == null && coefficientid == null && scaleid == null && dictid == null && projectBelong==null)
                {
                    var ret = sessionop.ParseQuery(true, false);
                    // Non-empty keywords match either the project name or its code as substrings.
                    var query = from v in sessionFactory.CurrentSession.Query<Project>() where (v.Name.Contains(keyword) || v.Code.Contains(keyword)) select v;
                    if (projectBelong != null)
                    {
                        if (projectBelong == (int)MELVABEX.Utils.ProjectBelong.公司)
                        {
                            query = from v in query where v.ProjectBelong == projectBelong select v;
                        }
                        if (projectBelong == (int)MELVABEX.Utils.ProjectBelong.个人)
                        {
                            query = from v in query where v.ProjectBelong == projectBelong && v.ProjectUser.Id == memberShip.Current.Id select v;
                        }
                    }
                    pager.TotalRows = query.Count();
                    query = (from v in query orderby v.Id descending select v).Skip(pager.Index * pager.Size).Take(pager.Size);
                    var jarr = new JArray();
                    foreach (var v in query)
                    {
                        var item = sessionop.QueryObjectToJson(v);
                        item.Add("HasValue", memberShip.HasAuthorize(7010305, 0, AuthCheckBehavior.Return));
                        jarr.Add(item);
                    }
                    return QueryJsonResult(jarr, pager);
                }
                else if (begindate == null && enddate == null && coefficientid == null && scaleid == null && dictid == null && projectBelong!=null)
                {
                    var ret = sessionop.ParseQuery(true, false);
                    var query = from v in sessionFactory.CurrentSession.Query<Project>() where (v.Name.Contains(keyword) || v.Code.Contains(keyword)) select v;
                    if (projectBelong != null)
                    {
                        if (projectBelong == (int)MELVABEX.Utils.ProjectBelong.公司)
                        {
                            query = from v in query where v.ProjectBelong == projectBelong select v;
                        }
                        if (projectBelong == (int)MELVABEX.Utils.ProjectBelong.个人)
                        {
                            query = from v in query where v.ProjectBelong == projectBelong && v.ProjectUser.Id == memberShip.Current.Id select v;
                        }
                    }
                    pager.TotalRows = query.Count();
                    query = (from v in query orderby v.Id descending select v).Skip(pager.Index * pager.Size).Take(pager.Size);
                    var jarr = new JArray();
                    foreach (var v in query)
                    {
                        var item = sessionop.QueryObjectToJson(v);
                        item.Add("HasValue", memberShip.HasAuthorize(7010305, 0, AuthCheckBehavior.Return));
                        jarr.Add(item);
                    }
                    return QueryJsonResult(jarr, pager);
                }
                else
                {
                    // Here the keyword is combined with any date or level filter, and every given
                    // criterion is applied together.
                    var ret = sessionop.ParseQuery(true, false);
                    var query = from v in sessionFactory.CurrentSession.Query<Project>() where (v.Name.Contains(keyword) || v.Code.Contains(keyword)) select v;
                    if (projectBelong != null)
                    {
                        if (projectBelong == (int)MELVABEX.Utils.ProjectBelong.公司)
                        {
                            query = from v in query where v.ProjectBelong == projectBelong select v;
                        }
                        if (projectBelong == (int)MELVABEX.Utils.ProjectBelong.个人)
                        {
                            query = from v in query where v.ProjectBelong == projectBelong && v.ProjectUser.Id == memberShip.Current.Id select v;
                        }
                    }
                    if (begindate != null)
                    {
                        query = from v in query where v.StartTime >= begindate select v;
                    }
                    if (enddate != null)
                    {
                        query = from v in query where v.StartTime <= enddate select v;
                    }
                    if (coefficientid != null)
                    {
                        query = from v in query where v.CoefficientLevel.Id == coefficientid select v;
                    }
                    if (dictid != null)
                    {
                        query = from v in query where v.DataDictionary.Id == dictid select v;
                    }
                    if (scaleid != null)
                    {
                        query = from v in query where v.ProjectScaleLevel.Id == scaleid select v;
                    }
                    pager.TotalRows = query.Count();
                    query = (from v in query orderby v.Id descending select v).Skip(pager.Index * pager.Size).Take(pager.Size);
                    var jarr = new JArray();
                    foreach (var v in query)
                    {
                        var item = sessionop.QueryObjectToJson(v);
                        item.Add("HasValue", memberShip.HasAuthorize(7010305, 0, AuthCheckBehavior.Return));
                        jarr.Add(item);
                    }
                    return QueryJsonResult(jarr, pager);
                }
            }
        }

        /// <summary>
        /// 查询报价单
        /// </summary>
        /// <param name="keyword">关键字</param>
        /// <param name="page">分页器</param>
        /// <param name="id">项目Id</param>
        /// <returns></returns>
        public JsonResult QueryAllQuotations(Pager page, string keyword, long? id, int? projectBelong, MemberShip memberShip)
        {
            // There is no fast path for quotations; every request goes through the LINQ query and
            // its paging.
            var query = from vv in sessionFactory.CurrentSession.Query<Quotation>() select vv;

            if (id != null)
            {
                query = from mm in query where mm.Project.Id == id select mm;
            }
            if (projectBelong != null)
            {
                if (projectBelong == (int)MELVABEX.Utils.ProjectBelong.公司)
                {
                    // The quotation's HasValue is compared with the projectBelong number. For
                    // ProjectBelong.个人 the QuotationUser must also be the current member. The
                    // orderby here is replaced by the one applied after counting.
                    query = from v in query where v.HasValue == projectBelong orderby v.Id descending select v;
                }
                if (projectBelong == (int)MELVABEX.Utils.ProjectBelong.个人)
                {
                    query = from v in query where v.HasValue == projectBelong && v.QuotationUser.Id == memberShip.Current.Id orderby v.Id descending select v;
                }
            }
            if (!string.IsNullOrEmpty(keyword))
            {
                // The keyword matches the quotation number or the code of the linked project.
                query = from m in query where m.QuotationNo.Contains(keyword) || m.Project.Code.Contains(keyword) select m;
            }

            page.TotalRows = query.Count();
            // Paging follows the count, and the newest Id comes first.
            query = (from v in query orderby v.Id descending select v).Skip(page.Index * page.Size).Take(page.Size);

            var jarr = new JArray();
            foreach (var v in query)
            {
                var pv = sessionop.QueryObjectToJson(v);
                jarr.Add(pv);
            }

            return QueryJsonResult(jarr, page);
        }

        /// <summary>
        /// 保存报价单
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public JsonResult SaveQuotation(MELVABEX.Models.Entity.Quotation model, MELVABEX.Utils.MemberShip memberShip)
        {
            memberShip.HasAuthorize(7010201);
            sessionFactory.CurrentSession.Save(model);
            // The project is loaded by HQL with one positional parameter bound to the saved
            // quotation's project id.
            string sql = @"select p from Projects p where  p.ID =?";
            var param = sessionFactory.CurrentSession.CreateParam("1", model.Project.Id);
            // First throws when no project matches, and by that point the quotation has already
            // been handed to Save.
            var project = table.Query<Project>(sql, param).First();
            // No further Save call follows; the change is carried by the project entity the
            // session loaded.
            project.QuotationSate = true;

            return JsonMessage(true, "保存成功");
        }

        /// <summary>
        /// 删除报价单
        /// </summary>
        /// <param name="ids">id列表</param>
        /// <returns></returns>
        public JsonResult DelectQuotation(List<long> ids, MELVABEX.Utils.MemberShip memberShip)
        {
            // Ids are handled in list order. Those before a quotation that Faithful rows still
            // reference through QuotationLonger have already gone to DeleteObject when the loop
            // returns, and ids after it are not processed.
            foreach (long id in ids)
            {
                var query = sessionFactory.CurrentSession.Query<MELVABEX.Models.Entity.Faithful>()
                    .Where(A => A.QuotationLonger.Id == id).Count();
                if (query > 0)
                {
                    return JsonMessage(false, "报价单已挂载忠诚客户！");
                }
                sessionop.DeleteObject<Quotation>(id);
            }
            return JsonMessage(true, "删除成功");
        }
        /// <summary>
        /// 禁用合同
        /// </summary>
        /// <param name="ids">id列表</param>
        /// <returns></returns>
        public JsonResult DisableContract(List<long> ids)
        {
            // Each id runs its own bulk HQL update: a true HasValue becomes false and any other
            // value becomes true, so calling twice with the same ids restores the original state.
            // An id with no row changes nothing.
            foreach (long id in ids)
            {
                //启用并禁用合同
                string hql = @"UPDATE Contract SET HasValue = case when true=HasValue then false else true end where ID=:id";
                var query = sessionFactory.CurrentSession.CreateQuery(hql);
                query.SetParameter("id", id);
                query.ExecuteUpdate();
            }
            return JsonMessage(true, "处理完成");
        }

        /// <summary>
        /// 禁用报价单
        /// </summary>
        /// <param name="ids">id列表</param>
        /// <returns></returns>
        public JsonResult DisableQuo(List<long> ids)
        {
            // Quotations are toggled the same way as contracts, one update per id, flipping
            // HasValue between true and false.
            foreach (long id in ids)
            {
                //启用并禁用报价
                string hql = @"UPDATE Quotation SET HasValue = case when true=HasValue then false else true end where ID=:id";
                var query = sessionFactory.CurrentSession.CreateQuery(hql);
                query.SetParameter("id", id);
                query.ExecuteUpdate();
            }
            return JsonMessage(true, "处理完成");
        }

        /// <summary>
        /// 查询合同
        /// </summary>
        /// <param name="keyword">关键字</param>
        /// <param name="page">分页器</param>
        /// <param name="id">项目Id</param>
        /// <returns></returns>
        public JsonResult QueryAllContracts(Pager page, string keyword, long? id, int? projectBelong, MemberShip memberShip, long? status)
        {
            var query = from vv in sessionFactory.CurrentSession.Query<Contract>() select vv;
            if (id != null)
            {
                // The project filter reaches the contract through its Quotation, so contracts
                // without a quotation on that project are excluded.
                query = from mm in query where mm.Quotation.Project.Id == id select mm;
            }
            if (projectBelong != null)
            {
                if (projectBelong == (int)MELVABEX.Utils.ProjectBelong.公司)
                {
                    // As with quotations, the contract's HasValue is compared with the
                    // projectBelong number. For ProjectBelong.个人 the ContractUser must also be the
                    // current member.
                    query = from v in query where v.HasValue == projectBelong orderby v.Id descending select v;
                }
                if (projectBelong == (int)MELVABEX.Utils.ProjectBelong.个人)
                {
                    query = from v in query where v.HasValue == projectBelong && v.ContractUser.Id == memberShip.Current.Id orderby v.Id descending select v;
                }
            }
            if (status != null)
            {
                query = from v in query where v.State == status select v;
            }
            if (!string.IsNullOrEmpty(keyword))
            {
                // The keyword matches the contract number or the project code reached through the
                // quotation.
                query = from m in query where m.ContractNum.Contains(keyword) || m.Quotation.Project.Code.Contains(keyword) select m;
            }

            page.TotalRows = query.Count();
            // Contracts are counted first, then ordered by descending Id and paged with Index
            // times Size as the offset.
            query = (from v in query orderby v.Id descending select v).Skip(page.Index * page.Size).Take(page.Size);

            var jarr = new JArray();
            foreach (var v in query)
            {
                var pv = sessionop.QueryObjectToJson(v);
                jarr.Add(pv);
            }

            return QueryJsonResult(jarr, page);
        }

        /// <summary>
        /// 查询工资绩效
        /// </summary>
        /// <param name="keyword">关键字</param>
        /// <param name="page">分页器</param>
        /// <param name="id">项目Id</param>
        /// <returns></returns>
        public JsonResult QueryAllContractUsers(long? id, Pager page, string keyword)
        {
            var query = from vv in sessionFactory.CurrentSession.Query<ContractUser>() select vv;

            if (id != null)
            {
                // Rows are limited to the given contract when an id is passed; otherwise contract
                // users from all contracts are paged.
                query = from mm in query where mm.Contract.Id == id select mm;
            }
            if (		!string.IsNullOrEmpty(keyword))
            {
                // The keyword is matched as a substring of the linked user's FullName.
                query = from m in query where m.User.FullName.Contains(keyword) select m;
            }

            page.TotalRows = query.Count();
            // TotalRows is taken before paging, and the page holds the newest Id first.
            query = (from v in query orderby v.Id descending select v).Skip(page.Index * page.Size).Take(page.Size);

            var jarr = new JArray();
            foreach (var v in query)
            {
                var pv = sessionop.QueryObjectToJson(v);
                jarr.Add(pv);
            }

            return QueryJsonResult(jarr, page);
        }

        #endregion
    }
}
