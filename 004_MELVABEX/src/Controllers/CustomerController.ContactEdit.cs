/*
 * Serves a per-city count of customer homes for a map and the contact actions of the customer
 * controller. MapGroupCity builds raw SQL under a parent area, narrows it with the current
 * member's data-scope clause and returns the rows as JSON. The contact actions first check the
 * member's authorization. They then save the contact with its customer and optionally hand the
 * address to contactAddress. Last, they set every other contact of the same customer to the OTHER
 * relationship, so only the saved contact keeps its posted value.
 */
using MELVABEX.Models;
using MELVABEX.Models.Entity;
using MELVABEX.Utils;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.IO;
using System.Web;
using System.Web.Mvc;

namespace MELVABEX.Controllers
{
    public partial class CustomerController : BaseController
    {
        #region 地图分析
        //根据省市统计客户分布数量
        public ActionResult MapGroupCity(ICBCRMQueryFactory factory, MemberShip curr, long pid = 0)
        {
            // pid is appended straight into the where clause, so zero or negative values stop here
            // with an error.
            if (pid <= 0)
            {
                return ToJson(false, "参数错误！");
            }
            var sql = new StringBuilder();
            sql.AppendFormat(@" Select g.Id ,g.Name as Header,count(*) as ContactsNumber
                                      from GroupCity as g left join CustomerHome as h on h.TownsId=g.id where pid=" + pid);
            sql.Append(" and not exists (select * from Customer as c where c.Id=h.Id and c.With<>1) and  h.With<>1 ");
            // The exists subquery is left open here: CreateAllCustomerDataAuthQuery appends the
            // member's conditions on c, and the next Append closes the parenthesis before
            // grouping.
            sql.Append("  and exists ( select * from Customer as c where c.Id=h.Id and ");

            CreateAllCustomerDataAuthQuery(curr, sql, true);

            sql.Append(" ) group by g.Id,g.Name    Order by g.Sort   ");
            DataSet ds = factory.NRepository.Find(sql.ToString());
            IList<object> list = new List<object>();
            foreach (DataRow dr in ds.Tables[0].Rows)
            {
                // The Header column is exposed to the client as strHeader.
                list.Add(new { Id = dr["Id"], ContactsNumber = dr["ContactsNumber"], strHeader = dr["Header"] });
            }
            return ToJson(true, "", "", list);
        }

        #endregion

        #region  联系人管理
        [SysLogFilter("将联系人移至回收站")]
        [IgnoreValidateFilter]
        [HttpPost]
        public ActionResult ContactToRecycleBin(Contacts model, long? id, IList<long> ids, MemberShip curr)
        {
            // With a Belong value, the check is made against that owner and a failure throws;
            // without one, it is checked against 0 and a failure returns an error JSON.
            if (model.Belong.HasValue)
                curr.HasAuthorize(1030004L, model.Belong.Value, AuthCheckBehavior.ThrowException);
            else
                if (!curr.HasAuthorize(1030004L, 0L, AuthCheckBehavior.Return))
                    return ToJson(false, "你无权限将联系人移至回收站", "");

            // A single id moves the bound model itself, and otherwise the ids list is moved. With
            // neither, nothing moves but success is still returned.
            if (id != null)
                model.MoveToRecycleBin();
            else if (ids != null && ids.Count > 0)
                model.MoveToRecycleBin(ids);

            return ToJson(true, "操作成功", "");
        }


        [IgnoreTypeValidate("Customer")]
        [SysLogFilter("新增联系人")]
        public ActionResult SetContact(ICBCRMQueryFactory factory, Contacts model, MemberShip curr)
        {
            //是否有授权联系人
            var res = curr.HasAuthorize(1030002L, 0L, AuthCheckBehavior.Return);
            //有授权
            if (res)
            {
                // An empty relationship defaults to "0" before saving.
                if (string.IsNullOrEmpty(model.Relationship))
                {
                    model.Relationship = "0";
                }
                //处理个人客户
                if (model.Customer == null)
                {
                    // A contact posted without a customer gets a new one named from the custname
                    // form field.
                    model.Customer = new Customer { Name = Request["custname"] };
                }
                //处理编号
                if (model.Customer.Code == null)
                {
                    model.Customer.Code = "";
                }
                    
                // The customer is saved before the contact, and changes are submitted before
                // contactAddress and the message flow use the model.
                factory.Repository.SaveOrUpdate(model.Customer);
                factory.Repository.SaveOrUpdate(model);
                factory.Repository.SubmitChange();

                if (model.Address != null && model.Address != "")
                {
                    // Passes cid 0 here, whereas UpdateContact passes its route id.
                    this.contactAddress(factory, model, curr,cid:0);
                }

                var repo1 = factory.Repository;
                // Records a message flow entry for the creation by the current member.
                var flow = MessageFlow.CreateModel(curr.Current, model, "新增联系人");
                repo1.Save(flow, null, "");

                //获取当前联系人的id
                var cid = model.Id;
                //获取客户的id
                var cuid = model.Customer.Id;
                //先查询该客户的其他联系人，然后将其关系重置为"其他"
                var conList = factory.Create<Contacts>().Where(cu => cu.Customer.Id == cuid && cu.Id != cid).ToList();
                // Example: a customer has contacts 5, 7 and 9 and contact 7 is saved. Contacts 5
                // and 9 get the OTHER description, and 7 keeps its posted relationship.
                conList.ForEach(t => t.Relationship = EnumHelper.GetDescription(Relationship.OTHER));
                factory.Repository.SubmitChange();
            }
            // ToJson2 also returns model.Id, which stays at its bound value when authorization
            // fails.
            return ToJson2(res, res ? "操作成功" : "你无权修改此记录信息！", "", model.Id);
        }


        [SysLogFilter("编辑联系人")]
        public ActionResult UpdateContact(ICBCRMQueryFactory factory, Contacts model,long id, MemberShip curr)
        {
            //是否有授权联系人
            var res = curr.HasAuthorize(1030003L, model.Belong ?? 0L, AuthCheckBehavior.Return);
            //有授权
            if (res)
            {
                if (string.IsNullOrEmpty(model.Relationship))
                {
                    model.Relationship = "0";
                }
                //处理个人客户
                if (model.Customer == null)
                {
                    model.Customer = new Customer { Name = Request["custname"] };
                }

                //处理编号
                if (model.Customer.Code == null)
                {
                    model.Customer.Code = "";
                }

                // No SubmitChange runs between these updates and the relationship reset; the only
                // call comes at the end.
                factory.Repository.Update(model.Customer);
                factory.Repository.Update(model);

                if (model.Address != null && model.Address != "")
                {
                    this.contactAddress(factory, model, curr,id);
                }

                //获取当前联系人的id
                var cid = model.Id;
                //获取客户的id
                var cuid = model.Customer.Id;
                //先查询该客户的其他联系人，然后将其关系重置为"其他"
                var conList = factory.Create<Contacts>().Where(cu => cu.Customer.Id == cuid && cu.Id != cid).ToList();
                    conList.ForEach(t => t.Relationship = EnumHelper.GetDescription(Relationship.OTHER));
                factory.Repository.SubmitChange();
             }
            // Unlike SetContact, the response carries no id.
            return ToJson(res, res ? "操作成功" : "你无权修改此记录信息！");      
        }

        #endregion       
    }
}
