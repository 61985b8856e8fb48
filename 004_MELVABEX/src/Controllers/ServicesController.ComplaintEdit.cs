/*
 * Handles editing, soft-deleting and viewing customer complaints, and adding and editing their
 * dispose-detail records, always answering with JSON. Edit and delete first check a permission
 * code; only when it passes is the bound model attached to the factory's repository, updated, run
 * through CustomerComplaintUpdateBySql and committed with SubmitChange. The detail action loads
 * the complaint, its dispose details and the linked customer's contacts before serializing. Every
 * JSON response hooks OnParseProp so the "factory" property is skipped and "AddBy" is replaced by
 * an object carrying CreateUserCode and CreateUserName.
 */
using MELVABEX.Models.Entity;
using MELVABEX.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Linq.Expressions;
using Newtonsoft.Json.Linq;

namespace MELVABEX.Controllers
{

    /// <summary>
    /// 服务管理
    /// </summary>
    public partial class ServicesController : BaseController
    {
        #region 客户投诉

        /// <summary>
        /// 编辑客户投诉
        /// </summary>
        /// <returns></returns>
        [HttpPost()]
        [SysLogFilter("编辑客户投诉")]
        public ActionResult ComplaintsEdit(ICBCRMQueryFactory factory, Complaints model, MemberShip memberShip, long id)
        {
            // Permission 3050003 is checked with owner id 0; the same bool decides both whether
            // anything is written and which message is returned.
            bool result = memberShip.HasAuthorize(3050003, 0L, AuthCheckBehavior.Return);
            if (result)
            {
                // The repository is set before Update so the changes land in the repository that
                // SubmitChange commits afterwards.
                model.Repository = factory.Repository;
                model.Update();
                // This runs after Update and before SubmitChange, so both updates are committed
                // together.
                model.CustomerComplaintUpdateBySql(null);
                factory.Repository.SubmitChange();
            }

            return ToJson(result, result ? "保存成功！" : "保存失败！");
        }

        /// <summary>
        /// 删除客户投诉
        /// </summary>
        /// <returns></returns>
        [IgnoreValidateFilter()]
        [HttpPost()]
        [SysLogFilter("删除客户投诉")]
        public ActionResult ComplaintsDel(ICBCRMQueryFactory factory, Complaints model, MemberShip memberShip, long id)
        {
            bool result = memberShip.HasAuthorize(3050004, 0L, AuthCheckBehavior.Return);
            if (result)
            {
                // Deletion is a soft delete: only IsDelete is set and saved through the same
                // update path, and ComplaintsDetail then refuses records with IsDelete set.
                model.IsDelete = true;
                model.Repository = factory.Repository;
                model.Update();
                model.CustomerComplaintUpdateBySql(null);
                factory.Repository.SubmitChange();
            }

            return ToJson(result, result ? "删除成功！" : "删除失败！");
        }

        /// <summary>
        /// 查看客户投诉详情
        /// </summary>
        /// <returns></returns>
        [AcceptVerbs(HttpVerbs.Get | HttpVerbs.Post)]
        [SysLogFilter("查看客户投诉详情")]
        public ActionResult ComplaintsDetail(ICBCRMQueryFactory factory, MemberShip memberShip, long id)
        {
            var model = factory.Create<Complaints>().FirstOrDefault(m => m.Id == id);
            // A missing record, a soft-deleted record and a failed permission check all give the
            // same answer; the owner id passed is AddBy.Id, or 0 when AddBy is null.
            if (model == null || model.IsDelete || !memberShip.HasAuthorize(3050001L, model.AddBy == null ? 0L : model.AddBy.Id, AuthCheckBehavior.Return))
            {
                return ToJson(false, "未授权访问！");
            }

            // Every DisposeDetail whose ServeId equals this complaint's Id is appended to
            // DetailList.
            model.DetailList.AddRange(factory.Create<DisposeDetail>().Where(m => m.ServeId == model.Id));

            long? customerId = model.CustomerId;
            // Contacts are loaded only for a positive customer id, so a null or 0 CustomerId
            // leaves children unchanged.
            if (customerId.HasValue && customerId.Value > 0)
            {
                var cusModel = factory.Create<Customer>().FirstOrDefault(m => m.Id == customerId);
                if (cusModel != null)
                {
                    model.children.AddRange(cusModel.Contacts);
                    // Customer, AddBy and ShareTo are cleared on every entry in children, so the
                    // serialized contacts carry none of these linked objects.
                    for (int i = 0; i < model.children.Count(); i++)
                    {
                        model.children[i].Customer = null;
                        model.children[i].AddBy = null;
                        model.children[i].ShareTo = null;
                    }
                }
            }

            return ToJson(true, "", "ok", model, ret =>
            {
                ret.OnParseProp += (sender, args) =>
                {
                    // When the sender is not a User, jsonData stays empty and AddBy is written as
                    // an empty object.
                    var detail = sender as User;
                    Newtonsoft.Json.Linq.JObject jsonData = new Newtonsoft.Json.Linq.JObject();
                    if (detail != null)
                    {
                        jsonData.Add("CreateUserCode", detail.Id);
                        jsonData.Add("CreateUserName", detail.UserName);
                    }

                    // Marking "factory" handled without writing anything leaves it out of the JSON
                    // entirely.
                    if (args.PropName == "factory")
                    {
                        args.Handled = true;
                    }
                    else if (args.PropName == "AddBy")
                    {
                        args.JObject.Add(args.PropName, jsonData);
                        args.Handled = true;
                    }
                };
            });
        }

        #endregion

        #region 客户投诉处理结果

        /// <summary>
        /// 新增客户投诉处理结果
        /// </summary>
        /// <returns></returns>
        [HttpPost()]
        [SysLogFilter("新增客户投诉处理结果")]
        public ActionResult ComplaintsDisposeAdd(ICBCRMQueryFactory factory, DisposeDetail model)
        {
            model.Repository = factory.Repository;
            // The new row is saved and committed before the query below, so the returned list
            // already includes it.
            model.Save(null);
            factory.Repository.SubmitChange();
            List<DisposeDetail> list = new List<DisposeDetail>();

            // With no ServeId the response carries an empty list instead of querying.
            if (model.ServeId != null)
            {
                list = factory.Create<DisposeDetail>().Where(m => m.ServeId == model.ServeId).ToList();
            }

            // The list holds all dispose details for the same complaint, not just the one added.
            return ToJson(true, "", "ok", list, ret =>
            {
                ret.OnParseProp += (sender, args) =>
                {
                    // Same hook as in ComplaintsDetail: "factory" is dropped and "AddBy" becomes a
                    // small user object.
                    var user = sender as User;
                    Newtonsoft.Json.Linq.JObject jsonData = new Newtonsoft.Json.Linq.JObject();
                    if (user != null)
                    {
                        jsonData.Add("CreateUserCode", user.Id);
                        jsonData.Add("CreateUserName", user.UserName);
                    }

                    if (args.PropName == "factory")
                    {
                        args.Handled = true;
                    }
                    else if (args.PropName == "AddBy")
                    {
                        args.JObject.Add(args.PropName, jsonData);
                        args.Handled = true;
                    }
                };
            });
        }

        /// <summary>
        /// 编辑客户投诉处理结果
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [SysLogFilter("编辑客户投诉处理结果")]
        public ActionResult ComplaintsDisposeEdit(ICBCRMQueryFactory factory, DisposeDetail model, long id)
        {
            model.Repository = factory.Repository;
            model.Update();
            // The update is committed before re-querying, so the list reflects the edited values.
            factory.Repository.SubmitChange();

            List<DisposeDetail> detailList = new List<DisposeDetail>();
            // A null ServeId returns an empty list; otherwise all dispose details of that
            // complaint are returned.
            if (model.ServeId != null)
            {
                detailList = factory.Create<DisposeDetail>().Where(m => m.ServeId == model.ServeId).ToList();
            }

            return ToJson(true, "ok", "ok", detailList, ret =>
            {
                ret.OnParseProp += (sender, args) =>
                {
                    var user = sender as User;
                    JObject jsonData = new JObject();
                    if (user != null)
                    {
                        jsonData.Add("CreateUserCode", user.Id);
                        jsonData.Add("CreateUserName", user.UserName);
                    }

                    if (args.PropName == "factory")
                    {
                        args.Handled = true;
                    }
                    else if (args.PropName == "AddBy")
                    {
                        args.JObject.Add(args.PropName, jsonData);
                        args.Handled = true;
                    }
                };
            });
        }

        #endregion
    }
}
