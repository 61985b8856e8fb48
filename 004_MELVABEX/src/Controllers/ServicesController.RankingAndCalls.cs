/*
 * Serves ranking, dictionary, call-detail and call-creation requests and returns every result
 * through ToJson. TopTables puts five ranking queries into one SQL batch, runs it with a single
 * Find, and maps the returned tables by position. CallsDetail loads a call and copies the linked
 * customer's contacts into it. CallsAdd checks the caller's authorization and rejects a phone
 * number that already exists. It then fills a new Customer, saves the call, writes MessageFlow
 * logs, and commits everything with one SubmitChange at the end.
 */
using MELVABEX.Models;
using MELVABEX.Models.Entity;
using MELVABEX.Utils;
using Brivenex.QDF.IDAL;
using NHibernate.Criterion;
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Web.Mvc;

namespace MELVABEX.Controllers
{
    public partial class ServicesController : BaseController
    {
        /// <summary>
        /// 排行榜
        /// </summary>
        /// <param name="top">条数</param>
        [AcceptVerbs(HttpVerbs.Get | HttpVerbs.Post)]
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ActionResult TopTables(ICBCRMQueryFactory factory,MemberShip memberShip,int top=5)
        {
            var sqlGeneral = new StringBuilder(); //今日来电量领先排行
            // DateDiff(Day,...,getdate())=0 keeps only rows dated today by the database server's
            // clock.
            sqlGeneral.Append("SELECT TOP " + top + " EmployeeName,COUNT(*) CallNumber FROM Calls  WHERE DateDiff(Day,CallTime,getdate())=0");
            // Each statement passes its own code to GetAuthSql, so each ranking is filtered
            // separately. The returned text sits after the WHERE condition and before GROUP BY.
            sqlGeneral.Append(" " + GetAuthSql(memberShip, 3030000L) + " GROUP BY EmployeeName ORDER BY CallNumber DESC;");
            sqlGeneral.Append("SELECT TOP " + top + " EmployeeName,COUNT(*) FollowNumber  FROM [dbo].[ServicesMessage] WHERE DateDiff(Day,CreateTime,getdate())=0");
            sqlGeneral.Append(" " + GetAuthSql(memberShip, 3050000L) + " GROUP BY EmployeeName ORDER BY FollowNumber DESC;");
            sqlGeneral.Append("SELECT TOP " + top + " EmployeeName,COUNT(*) SalmonNumber  FROM [dbo].[Customer] WHERE Status=100142  AND DateDiff(Day,UpdateDate,getdate())=0");
            sqlGeneral.Append(" " + GetAuthSql(memberShip, 3030000L) + " GROUP BY EmployeeName ORDER BY SalmonNumber DESC;");
            sqlGeneral.Append("SELECT TOP " + top + " EmployeeName,COUNT(*) CustomerNumber  FROM [dbo].[Customer] WHERE  DateDiff(Day,CreateTime,getdate())=0");
            sqlGeneral.Append(" " + GetAuthSql(memberShip, 3040000L) + " GROUP BY EmployeeName ORDER BY CustomerNumber DESC;");
            sqlGeneral.Append("SELECT TOP " + top + " EmployeeName,COUNT(*) ClinchNumber FROM [dbo].[Customer] WHERE  DateDiff(Day,SignTime,getdate())=0");
            sqlGeneral.Append(" " + GetAuthSql(memberShip, 3020000L) + " GROUP BY EmployeeName ORDER BY ClinchNumber DESC");
            // The whole batch goes to Find as one string, and the result's Tables follow the
            // statement order.
            var gettable = factory.NRepository.Find(new string[] { sqlGeneral.ToString() }); //执行查询
            // newtradeList reads the CreateTime ranking and orderList reads the SignTime ranking.
            // Reordering the statements above would silently swap these lists.
            return ToJson(true,"","",new
            {
                callList = DataTableToListForSeriesDesk(gettable.Tables[0]),
                followupList = DataTableToListForSeriesDesk(gettable.Tables[1]),
                salmonList = DataTableToListForSeriesDesk(gettable.Tables[2]),
                newtradeList = DataTableToListForSeriesDesk(gettable.Tables[3]),
                orderList = DataTableToListForSeriesDesk(gettable.Tables[4])
            });
        }

        /// <summary>
        /// 获取来电字典
        /// </summary>
        [AcceptVerbs(HttpVerbs.Get | HttpVerbs.Post)]
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ActionResult GetCallsDictionary(ICBCRMQueryFactory factory)
        {
            // The three lists differ only in DictionaryId, and disabled entries are left out of
            // each.
            var incall = factory.Create<DictionaryData>().Where(d => d.DictionaryId == 100082L && d.Enable == true);
            var outcall = factory.Create<DictionaryData>().Where(d => d.DictionaryId == 100083L && d.Enable == true);
            var eval = factory.Create<DictionaryData>().Where(d => d.DictionaryId == 100009L && d.Enable == true);
            return ToJson(true, "", "", new
            {
                incallList = incall,
                outcallList = outcall,
                evalList = eval,
            });
        }

        /// <summary>
        /// 来电详情页
        /// </summary>
        [AcceptVerbs(HttpVerbs.Get | HttpVerbs.Post)]
        [MethodImpl(MethodImplOptions.NoInlining)]
        [SysLogFilter("查看来电详情")]
        public ActionResult CallsDetail(ICBCRMQueryFactory factory, long id)
        {
            // The anonymous wrapper keeps the id beside the loaded call, but only model.model is
            // serialised. It is null when no call has that id.
            var model = new
            {
                id,
                model = factory.Create<Calls>(false).Where(p => p.Id == id).FirstOrDefault(),
            };

            // Cid is nullable, so contacts are attached only when the call is linked to a positive
            // customer id.
            if (model.model != null && model.model.Cid != null && model.model.Cid > 0)
            {
                var customer = factory.Create<Customer>(false).Where(p => p.Id == model.model.Cid.Value).FirstOrDefault();
                if (customer != null)
                {
                    // A customer with null Contacts adds an empty sequence, so the call still
                    // serialises with only its existing children.
                    model.model.children.AddRange(customer.Contacts ?? Enumerable.Empty<Contacts>());
                    if (model.model.children != null)
                    {
                        foreach (var temp in model.model.children)
                        {
                            // Customer, AddBy and ShareTo are cleared on every attached contact,
                            // so the JSON carries the contact fields without those nested objects.
                            temp.Customer = null;
                            temp.AddBy = null;
                            temp.ShareTo = null;
                        }
                    }
                }
            }
            // AttachAddByParser is handed to ToJson together with the call.
            return ToJson(true, "", "", model.model, AttachAddByParser);
        }



        /// <summary>
        /// 新增来电
        /// </summary>
        [HttpPost]
        [MethodImpl(MethodImplOptions.NoInlining)]
        [SysLogFilter("新增来电")]
        public ActionResult CallsAdd(ICBCRMQueryFactory factory, Calls model, MemberShip memberShip)
        {
            bool result = memberShip.HasAuthorize(3020002L, 0L, AuthCheckBehavior.Return);
            if (result)
            {
                // A true result from OperationIsNotExist is treated as the number already
                // existing, and the request is rejected before anything is written.
                if (model.HasValue() && OperationIsNotExist(factory.NRepository, model.CallNum))
                {
                    return ToJson(false, "新增失败,联系电话已经存在", "", null, null);
                }
                // Names longer than 20 characters keep only their first 20; a 25-character name
                // loses its last five.
                if (model.Name != null && model.Name.Length > 20)
                {
                    model.Name = model.Name.Substring(0, 20);
                }

                Customer customer = new Customer();
                customer.Type = 0;
                CompanyInfo info;
                // If no CompanyInfo row exists, the customer's company location fields keep their
                // defaults.
                if ((info = factory.Query<CompanyInfo>(false).FirstOrDefault()) != null)
                {
                    customer.CompanyCountryId = info.CountryId;
                    customer.CompanyProvinceId = info.ProvinceId;
                    customer.CompanyCityId = info.CityId;
                    customer.CompanyAreaId = info.AreaId;
                }
                // EmployeeId is assigned before FillCustomer runs, and EmployeeName after it.
                // isLoseCustomer is cleared before saving.
                model.EmployeeId = memberShip.Current.Id;
                FillCustomer(factory, model, customer);
                model.EmployeeName = memberShip.Current.FullName;
                model.isLoseCustomer = null;
                SaveModel(factory, model);

                MessageFlow callsFlow = MessageFlow.CreateModel(memberShip.Current, model, "来电");
                OperationLog(factory.Repository, callsFlow);

                //客户归属生成客户跟进记录
                if (model.HasValue())
                {
                    // A null or non-positive Cid skips the customer and contact logs.
                    long? mid = model.Cid;
                    if (mid > 0)
                    {
                        var oldCustomer = factory.Query<Customer>(false).Where(p => p.Id == mid).FirstOrDefault();
                        if (oldCustomer != null)
                        {
                            MessageFlow customerFlow = MessageFlow.CreateModel(memberShip.Current, oldCustomer, "来电");
                            OperationLog(factory.Repository, customerFlow);

                            //判断是不是已有联系人
                            mid = model.ContactsId;
                            // mid now holds ContactsId, so this lookup looks for the contact
                            // chosen on the call.
                            var contacts = factory.Query<Contacts>(false).Where(p => p.Id == mid).FirstOrDefault();
                            if (contacts != null)
                            {
                                MessageFlow contactsFlow = MessageFlow.CreateModel(memberShip.Current, customer, "来电");
                                OperationLog(factory.Repository, contactsFlow);
                            }
                        }
                    }
                }
                // SubmitChange commits the saved call and all the logs together, and only in the
                // authorized branch.
                factory.Repository.SubmitChange();
            }
            
            // The same result flag sets both the success value and the choice between the two
            // messages.
            return ToJson(result, result==true?"新增成功":"已超过每日上限", "", null, null);
        }

    }
}
