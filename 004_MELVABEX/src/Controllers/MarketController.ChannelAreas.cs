/*
 * Serves JSON endpoints that list, add, edit and delete channel-area records and delete channel
 * development entries, with each write first passing a numeric permission check on the current
 * member. Reads build a query through the injected query factory, which skips recycle-bin rows and
 * can narrow by id or parent. Writes go through the private Add, Delete and UpdateWithModel
 * helpers, each of which takes the repository and submits straight away. Area deletion is soft:
 * Delete only sets the recycle-bin flag, and UpdateWithModel then saves it.
 */
using System.Linq.Expressions;
using MELVABEX.Models.Entity;
using MELVABEX.Utils;
using FluentValidation;
using Brivenex.QDF.Core;
using Brivenex.QDF.LinqToHqlProvider;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NHibernate;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Web;
using System.Web.Mvc;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.Expressions;

namespace MELVABEX.Controllers
{
    public partial class MarketController: BaseController
    {
        /// <summary>新增一条记录并提交</summary>
        private void Add(object model, object id)
        {
            // The repository is fetched again on every call, and SubmitChange runs right after the
            // save, so each helper call commits on its own.
            var repository = MELVABEXAppContext.GetQueryFactory().Repository;
            repository.Save(model, id);
            repository.SubmitChange();
        }

        /// <summary>删除一条记录；toRecycleBin 为 true 时只放入回收站（由 UpdateWithModel 保存）</summary>
        private void Delete(Basic<long> model, bool toRecycleBin = false)
        {
            // In this branch nothing reaches the repository, so the caller must save the flagged
            // model itself, as ChannelAreaDelete does with UpdateWithModel.
            if (toRecycleBin)
            {
                model.InRecycleBin = true;
                return;
            }
            var repository = MELVABEXAppContext.GetQueryFactory().Repository;
            repository.Delete(model);
            repository.SubmitChange();
        }

        /// <summary>按表单绑定的模型更新一条记录并提交</summary>
        private void UpdateWithModel(object model)
        {
            var repository = MELVABEXAppContext.GetQueryFactory().Repository;
            repository.Update(model);
            repository.SubmitChange();
        }

        [IgnoreValidateFilter, HttpPost, SysLogFilter("删除渠道开发维护")]
        public ActionResult ChannelDevelopDel(MemberShip curr,ChannelDevAndMaint model,long id)
        {
            // The permission result is returned rather than thrown, so the action can answer with
            // NOAUTHMESSAGE as JSON.
            var auth = curr.HasAuthorize(2030204, behavior: AuthCheckBehavior.Return);
            if (auth)//验证权限
            {
                // With the default toRecycleBin of false, this is a hard delete committed at once,
                // unlike the soft delete used for areas.
                Delete(model);
            }
            return ToJson(auth, auth ? "删除成功" : NOAUTHMESSAGE);
        }

        public ActionResult ChannelOrder()
        {
            return ToJson(true, "");
        }
        /// <summary>
        /// 代理商区域
        /// </summary>
        /// <param name="curr"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        [SysLogFilter("查看代理商区域")]
        public ActionResult ChannelArea(ICBCRMQueryFactory factory, MemberShip curr,long id = 0, long? parentId = null)
        {
            IQueryable<ChannelArea> qry = factory.Create<ChannelArea>(true);
            // Parent is fetched along with each area so that the serializer below can read its Id.
            // Rows in the recycle bin never appear in the list.
            qry = qry.Where(c => c.InRecycleBin == false).Fetch(c => c.Parent);
            if (id > 0)
            {
                qry = qry.Where(c => c.Id == id);
            }
            // When parentId is null, no parent filter is applied. A positive value such as 5
            // returns the children of area 5. A value of 0 or below returns root areas, meaning
            // those whose Parent is null or has Id 0.
            if (parentId != null)
            {
                if (Convert.ToInt64(parentId) > 0 && parentId != null)
                    qry = qry.Where(c => c.Parent.Id == parentId);

                else
                    qry = qry.Where(c => c.Parent == null || c.Parent.Id == 0);
            }
            // Ordering by Sort gives the client a stable, user-defined order within each level.
            qry = qry.OrderBy(c => c.Sort);

            List<ChannelArea> list = qry.ToList();

            return ToJson(true, "", "", list, r =>
            {
                // The handler replaces navigation properties with small objects so that related
                // entities are not fully serialized. User and Parent become just {Id}, while
                // PidName becomes {Id, Name}. Setting Handled tells the serializer to skip its
                // default output for that property.
                r.OnParseProp += (sender, parm) =>
                {
                    // Null values, and values whose string form is empty, skip this branch and
                    // fall through to default handling.
                    if (parm.PropName.Equals("User") && parm.Val != null && parm.Val.ToString() != "")
                    {
                        var m = parm.Val as User;
                        JToken token = new JObject();
                        token["Id"] = m.Id;
                        parm.JObject[parm.PropName] = token;
                        parm.Handled = true;
                    }
                    if (parm.PropName.Equals("Parent") && parm.Val != null && parm.Val.ToString() != "")
                    {
                        var m = parm.Val as ChannelArea;
                        JToken token = new JObject();
                        token["Id"] = m.Id;
                        parm.JObject[parm.PropName] = token;
                        parm.Handled = true;
                    }
                    if (parm.PropName.Equals("PidName") && parm.Val != null && parm.Val.ToString() != "")
                    {
                        var m = parm.Val as ChannelArea;
                        JToken token = new JObject();
                        token["Id"] = m.Id;
                        token["Name"] = m.Name;
                        parm.JObject[parm.PropName] = token;
                        parm.Handled = true;
                    }
                };
            });
        }

        /// <summary>
        /// 方法归属于：新增
        /// 方法描述：新增代理商区域
        /// </summary>
        /// <param name="model"></param>
        /// <param name="memberShip"></param>
        /// <returns></returns>
        [HttpPost, SysLogFilter("新增代理商区域")]
        public ActionResult ChannelAreaAdd(ChannelArea model, MemberShip memberShip)
        {
            var auth = memberShip.HasAuthorize(2030402, behavior: AuthCheckBehavior.Return);
            if (!auth)//验证权限
                return ToJson(false, NOAUTHMESSAGE, data: model.Id);

            // Validation runs only after the permission check passes. Any non-empty message aborts
            // the request before anything is saved.
            var isValid = validInput(model);
            if (string.IsNullOrEmpty(isValid))
                 Add(model, null);
            else
                return ToJson(false, isValid);

            return ToJson(auth, auth ? "添加成功" : NOAUTHMESSAGE, data: model.Id);
        }
        /// <summary>
        /// 方法归属于：编辑
        /// 方法描述：修改代理商区域
        /// </summary>
        /// <param name="model"></param>
        /// <param name="memberShip"></param>
        /// <returns></returns>
        [HttpPost, SysLogFilter("编辑代理商区域")]
        public ActionResult ChannelAreaUpdate(ChannelArea model,long id,MemberShip memberShip)
        {
            var auth = memberShip.HasAuthorize(2030403, behavior: AuthCheckBehavior.Return);
            if (!auth)//验证权限
                return ToJson(false, NOAUTHMESSAGE, data: model.Id);

            var isValid = validInput(model);
            if (string.IsNullOrEmpty(isValid))
                UpdateWithModel(model);
            else
                return ToJson(false, isValid);

            return ToJson(auth, auth ? "编辑成功" : NOAUTHMESSAGE, data: model.Id);
        }

        /// <summary>
        /// Returns the first failing rule as a user-facing message: a missing name is checked
        /// first, then a missing Sort. The empty string means the input is valid.
        /// </summary>
        private string validInput(MELVABEX.Models.Entity.ChannelArea model)
        {
             // A null Name and an empty Name give the same message. A name made only of spaces
             // passes.
             if(model.Name == null)
                return "请输入名称。";
            else if((string)model.Name=="")
                return "请输入名称。";
            else if(model.Sort == null)
                return "请输入编号。";

            return "";
        }
        /// <summary>
        /// 方法归属于：删除
        /// 方法描述：删除代理商区域
        /// </summary>
        /// <param name="model"></param>
        /// <param name="memberShip"></param>
        /// <returns></returns>
        [IgnoreValidateFilter, HttpPost, SysLogFilter("删除代理商区域")]
        public ActionResult ChannelAreaDelete(ChannelArea model,long id,MemberShip memberShip)
        {
            var auth = memberShip.HasAuthorize(2030404, behavior: AuthCheckBehavior.Return);
            if (!auth)//验证权限
                return ToJson(false, NOAUTHMESSAGE);

            // Delete with toRecycleBin set to true only flags the model, and UpdateWithModel then
            // persists that flag. The row stays in the table but drops out of the ChannelArea
            // listing.
            Delete(model, true);
            UpdateWithModel(model);
          
            return ToJson(auth, auth ? "删除成功" : NOAUTHMESSAGE);
        }
    }
}
