/*
 * Serves JSON endpoints for service dispose results and customer complaints. The three dispose
 * write actions persist a DisposeDetail through the factory's repository and commit. They then
 * return every DisposeDetail with the same ServeId, so the client can redraw the whole list. The
 * detail action returns the bound model as it is. All four dispose actions pass ToJson a lazily
 * created static parser wired by AttachAddByParser. The complaint actions build a filtered
 * grouping list from raw SQL, return two dictionary lists, and add a complaint in two commits.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.Mvc;
using MELVABEX.Models.Entity;
using MELVABEX.Utility;
using MELVABEX.Utils;
using System.Data;
using Newtonsoft.Json.Linq;

namespace MELVABEX.Controllers
{
    public partial class ServicesController: BaseController
    {
        #region 客户服务处理结果
        [SysLogFilter("新增客户服务处理结果")]
        [HttpPost]
        public ActionResult CServicesDisposeAdd(ICBCRMQueryFactory factory,DisposeDetail model)
        {
            model.Repository = factory.Repository;
            // Saves through the repository just assigned, and SubmitChange commits it, so the list
            // query below already sees the new row.
            model.Save();
            factory.Repository.SubmitChange();
            var List = new List<DisposeDetail>();
            // A null ServeId has no sibling records to look up, so the client gets an empty list.
            if (model.ServeId != null)
            {
                List = factory.Create<DisposeDetail>().Where(p => p.ServeId == model.ServeId).ToList();
            }
            else
            {
                List = new List<DisposeDetail>();
            }
            // The parser is created on the first call and reused for later calls, because the
            // field is static.
            if (disposeAddParser == null)
            {
                disposeAddParser = new Action<SysActionResult>(AttachAddByParser);
            }
            return ToJson(true, "", "success", List, disposeAddParser);
        }

        [SysLogFilter("编辑客户服务处理结果")]
        [HttpPost]
        public ActionResult CServicesDisposeEdit(ICBCRMQueryFactory factory, DisposeDetail model, long id)
        {
            model.Repository = factory.Repository;
            // The edit is committed before the reload, so the returned list reflects the changed
            // row.
            model.Update();
            factory.Repository.SubmitChange();
            var List = new List<DisposeDetail>();

            if (model.ServeId != null)
            {
                List = factory.Create<DisposeDetail>().Where(p => p.ServeId == model.ServeId).ToList();

            }
            else
            {
                List = new List<DisposeDetail>();
            }
            
            if (disposeEditParser == null)
            {
                disposeEditParser = new Action<SysActionResult>(AttachAddByParser);
            }
            return ToJson(true, "", "success", List, disposeEditParser);
        }

        [SysLogFilter("删除客户服务处理结果")]
        [HttpPost]
        public ActionResult CServicesDisposeDel(ICBCRMQueryFactory factory, DisposeDetail model, long id)
        {
            var List = new List<DisposeDetail>();
            // ServeId is read before the row is deleted, so the reload below uses the id the
            // request carried.
            var serveId = model.ServeId;
            model.Repository = factory.Repository;
            model.Delete();
            factory.Repository.SubmitChange();
            // Unlike add and edit, there is no null check here, so the query always runs with
            // serveId as it is.
            List = factory.Create<DisposeDetail>().Where(p => p.ServeId == serveId).ToList();
            if (disposeDeleteParser == null)
            {
                disposeDeleteParser = new Action<SysActionResult>(AttachAddByParser);
            }
            return ToJson(true, "", "success", List, disposeDeleteParser);
        }

        [SysLogFilter("查看客户服务处理结果详情")]
        [AcceptVerbs(HttpVerbs.Get | HttpVerbs.Post)]
        public ActionResult CServicesDisposeDetail(DisposeDetail model, long id)
        {
            if (disposeDetailParser == null)
            {
                disposeDetailParser = new Action<SysActionResult>(AttachAddByParser);
            }
            // No database lookup happens here; the client gets back the model-bound values, with
            // AddBy reshaped by the parser.
            return ToJson(true, "", "success", model, disposeDetailParser);
        }
        #endregion

        #region 投诉
        /// <summary>
        /// 获取投诉分组信息
        /// </summary>
        [AcceptVerbs(HttpVerbs.Get | HttpVerbs.Post)]
        public ActionResult ComplaintsGroup(ICBCRMQueryFactory factory,string eid,string key)
        {
            List<long> list = null;
            var sb = new StringBuilder();
            if (string.IsNullOrEmpty(eid))
            {
                // The leading "where 1=1" lets each optional filter below be appended as " and
                // ..." without tracking whether it is the first condition.
                sb.Append(@" select * from R_CustomerComplaintInfo where 1=1");
            }
            else
            {
                sb.Append(@"select * from R_CustomerComplaintInfo where 1=1");

                //查询当前员工绑定的客户主键
                list = CommonMethod.GetLongs(eid, ",");
                // If GetLongs yields ids 3 and 7, this appends " and customerId in ('3','7')". A
                // null or empty result adds no customer filter at all.
                if (list != null && list.Count > 0)
                {
                    sb.Append(" and customerId in ('"+string.Join("','",list)+"')");
                }
            }

            //搜索关键字
            if (!string.IsNullOrEmpty(key))
            {
                // Single quotes are doubled before splicing into the LIKE patterns, so a key of
                // O'Neil becomes O''Neil.
                var safeKey = key.Replace("'", "''");
                sb.Append(@" and ( customerName like '%" + safeKey + "%' or [EName] like '%" + safeKey + "%' or [EmployeeName] like '%" + safeKey + "%' )");
            }

            var ds = factory.NRepository.Find(sb.ToString());
            List<Object> data = new List<Object>();
            // A null result, no tables or zero rows all fall through to an empty data list rather
            // than an error.
            if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
            {
                for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
                {
                    // Id joins the customer and employee names, so CustomerName "A" with
                    // EmployeeName "B" gives "A【B】".
                    data.Add(new { Id = ds.Tables[0].Rows[i]["CustomerName"] + "【" + ds.Tables[0].Rows[i]["EmployeeName"] + "】", Name = ds.Tables[0].Rows[i]["CustomerName"], EName = ds.Tables[0].Rows[i]["EName"] });
                }
            }
            return ToJson(true, "", "success", data);
        }

        /// <summary>
        /// 获取投诉来源
        /// </summary>
        [AcceptVerbs(HttpVerbs.Get | HttpVerbs.Post)]
        public ActionResult GetComplaintsDictionary(ICBCRMQueryFactory factory)
        {
            // Both lists keep only enabled entries, filtered by two fixed dictionary ids.
            var Source = factory.Create<DictionaryData>().Where(e => e.DictionaryId == 100086L).Where(e => e.Enable == true);
            var processWay = factory.Create<DictionaryData>().Where(e => e.DictionaryId == 100091L).Where(e => e.Enable == true);
            return ToJson(true, "", "success", new { Source = Source, processWay = processWay });
        }


        /// <summary>
        /// 添加客户投诉
        /// </summary>
        [SysLogFilter("新增客户投诉")]
        [HttpPost]
        public ActionResult ComplaintsAdd(ICBCRMQueryFactory factory, Complaints model, [ModelBinder(typeof(MELVABEXMemberShipBinder))]MemberShip memberShip, long? callid)
        {
            
            // Without the right to add complaints nothing is saved.
            var isApprove = memberShip.HasAuthorize(3050002L, 0L, AuthCheckBehavior.Return);
            // The check runs before anything is written, so an unauthorised request leaves no
            // trace in the repository.
            if (!isApprove)
                return ToJson(false, MELVABEX.Models.Exceptions.MELVABEXErrorCode.NotAuthoriseMsg, "");


            model.AddBy = memberShip.Current;
            model.Repository = factory.Repository;
            model.Save();
            // Committing here comes before model.Id is copied into the dispose record and passed
            // to the call update below.
            factory.Repository.SubmitChange();


            //维护客户最近跟踪时间，跟踪类型
            model.CustomerComplaintUpdate();



            //添加处理结果
            if (model.DisposeDetail != null)
            {
                // A dispose record is kept only if it has process text or a positive EmployeeId;
                // otherwise the bound DisposeDetail is dropped.
                if (!String.IsNullOrEmpty(model.DisposeDetail.Process)
                    || (model.DisposeDetail.EmployeeId > 0 && model.DisposeDetail.EmployeeId != null))
                {
                    model.DisposeDetail.ServeId = model.Id;
                    model.DisposeDetail.TypeId = 2;
                    // This is only queued on the shared repository and is committed by the
                    // SubmitChange at the end, together with the message.
                    model.Repository.Save(model.DisposeDetail);
                }
            }

            //更新来电话转化id
            Calls.UpdateTransformId(factory.Repository, callid, model.Id);


            // The message-flow entry is built after the complaint has an Id and is saved in the
            // final commit.
            var message = MessageFlow.CreateModel(memberShip.Current, model, "投诉创建");
            factory.Repository.Save(message);
            factory.Repository.SubmitChange();

            return ToJson(isApprove, isApprove ? "添加成功！" : "添加成功，但该操作需要审批后才能入库", "success");
        }

        #endregion

        /// <summary>
        /// These are shared by every request to the controller and are assigned once by the dispose
        /// actions that use them.
        /// </summary>
        private static Action<SysActionResult> disposeAddParser, disposeEditParser, disposeDeleteParser, disposeDetailParser;

        /// <summary>处理结果列表输出时，添加人只给出账号、姓名和 Id</summary>
        private static void AttachAddByParser(SysActionResult ret)
        {
            // The handler reacts only to the AddBy property. It replaces the user with an object
            // holding UserName, FullName as DisplayVal, and Id as Val.
            ret.OnParseProp += (sender, args) =>
            {
                if (args.PropName != "AddBy")
                    return;
                var user = args.Val as User;
                if (user != null)
                {
                    args.JObject.Add(args.PropName, new JObject { { "UserName", user.UserName }, { "DisplayVal", user.FullName }, { "Val", user.Id } });
                }
                // Handled is set even when the value is not a User, so in that case this handler
                // adds nothing for AddBy.
                args.Handled = true;
            };
        }
    }
}
