/*
 * Handles call records and customer lookups for a call-centre screen, with every action answering
 * through ToJson as a success flag, a message and optional data. Creating, editing and deleting a
 * call each first check a numeric permission through memberShip.HasAuthorize and return a "no
 * permission" JSON without touching data when it fails. Creation also writes MessageFlow entries
 * through OperationLog on factory.Repository before committing. The two grouping actions build SQL
 * text against tb_customers, run it through factory.NRepository.Find and return the first table's
 * rows.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using System.Web.Mvc;
using MELVABEX.Models;
using MELVABEX.Models.Entity;
using MELVABEX.Utility;
using MELVABEX.Utils;
using Newtonsoft.Json.Linq;

namespace MELVABEX.Controllers
{
    /// <summary>
    /// 服务相关
    /// </summary>
    public partial class ServicesController : BaseController
    {
        #region 电话中心

        /// <summary>
        /// 添加来电
        /// </summary>
        /// <param name="factory"></param>
        /// <param name="model"></param>
        /// <returns></returns>
        [HttpPost]
        [SysLogFilter("快增来电")]
        [IgnoreTypeValidate("Customer")]
        public ActionResult CallCenterAdd(ICBCRMQueryFactory factory, Calls model, Customer customer, MemberShip memberShip)
        {
            // 3020002 is the create permission; AuthCheckBehavior.Return makes the check report
            // false instead of stopping the request, so the method can answer with its own JSON.
            bool HasAuthorize = memberShip.HasAuthorize(3020002L, 0, AuthCheckBehavior.Return);//是否有新建权限
            if (!HasAuthorize)
            {
                return ToJson(false, "没有操作权限", "", null, null);
            }
            if (model.HasValue())
            {
                // The phone-number check runs only when the model has a value; when
                // OperationIsNotExist returns true the call is rejected as an already-existing
                // mobile number.
                if (OperationIsNotExist(factory.NRepository, model.CallNum))
                {
                    return ToJson(false, "此手机号已存在", "", null, null);
                }
            }
            // The call is stamped with the current employee before FillCustomer and SaveModel, so
            // both see the owner.
            model.EmployeeId = memberShip.Current.Id;
            FillCustomer(factory, model, customer);
            SaveModel(factory, model);
            //向CRM系统推送来电
            MessageFlow messageFlow = MessageFlow.CreateModel(memberShip.Current, model, "新增来电");
            OperationLog(factory.Repository, messageFlow);
            // Extra visit logs are written only when a customer id above zero was set on the call
            // and that customer row is found; a null Cid compares false with 0 and skips the
            // block.
            if (model.HasValue())
            {
                long? mid = model.Cid;
                if (mid > 0)
                {
                    Customer customerModel = factory.Query<Customer>(false, null).FirstOrDefault(p => p.Id == mid);
                    if (customerModel != null)
                    {
                        MessageFlow customerFlow = MessageFlow.CreateModel(memberShip.Current, customerModel, "新增拜访");
                        OperationLog(factory.Repository, customerFlow);

                        // mid is reused to look up the contact, so the contact log depends on the
                        // customer having been found first.
                        mid = model.ContactsId;
                        Contacts contactsModel = factory.Query<Contacts>(false, null).FirstOrDefault(p => p.Id == mid);
                        if (contactsModel != null)
                        {
                            MessageFlow contactsFlow = MessageFlow.CreateModel(memberShip.Current, customerModel, "新增拜访");
                            OperationLog(factory.Repository, contactsFlow);
                        }
                    }
                }
            }
            // All OperationLog calls above go through factory.Repository, and SubmitChange on it
            // comes after them; the returned id, cid and ContactsId are read from the model after
            // saving.
            factory.Repository.SubmitChange();
            return ToJson(true, "操作成功", "", new
            {
                id = model.Id,
                cid = model.Cid,
                ContactsId = model.ContactsId
            }, null);
        }

        #endregion 电话中心

        #region 来电
        /// <summary>
        /// 来电分组
        /// 需要权限
        /// </summary>
        /// <returns></returns>
        [AcceptVerbs(HttpVerbs.Get | HttpVerbs.Post)]
        public ActionResult CallsGroup(ICBCRMQueryFactory factory, string id, string key)
        {
            List<long> ids;
            List<object> result;
            StringBuilder sbSql;
            System.Data.DataSet ds;

            result = new List<object>();
            // The id parameter is a comma-separated list, for example "5,3,5", which Distinct
            // below turns into 5 and 3.
            ids = CommonMethod.GetLongs(id, ",");

            sbSql = new StringBuilder();

            sbSql.Append("select a.cid,a.name,a.mobile1 ");
            sbSql.Append("from tb_customers a ");
            sbSql.Append("where a.fenpei_flag = 1 ");

            if (ids != null && ids.Count > 0)
            {
                ids = ids.Distinct().ToList();
                // The literal id "0" adds the no-op condition "1 = 1", so every assigned customer
                // (fenpei_flag = 1) is returned; any other list becomes "and a.cid in (5,3)".
                if (id == "0")
                {
                    sbSql.Append("and 1 = 1 ");
                }
                else
                {
                    sbSql.Append("and a.cid in (" + string.Join(",", ids) + ") ");
                }
            }
            if (!string.IsNullOrEmpty(key))
            {
                // Doubling single quotes keeps a key such as a'b inside the quoted literal as
                // a''b.
                string safeKey = key.Replace("'", "''");
                // The key matches either as a prefix of name or anywhere in name_full.
                sbSql.Append("and (a.name like '" + safeKey + "%' ");
                sbSql.Append("or a.name_full like '%" + safeKey + "%') ");
            }
            sbSql.Append("order by a.cid desc ");

            ds = factory.NRepository.Find(new[] {
                sbSql.ToString()
            });
            // When Find returns nothing or no tables, result stays the empty list created above,
            // so the response is still a success with no rows.
            if (ds != null && ds.Tables.Count > 0)
            {
                result = ds.Tables[0].ToList<object>();
            }
            return ToJson(true, "", "", result, null);
        }

        /// <summary>
        /// 编辑来电
        /// 需要权限
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        [HttpPost]
        [SysLogFilter("编辑来电")]
        public ActionResult CallsEdit(ICBCRMQueryFactory factory, Calls model, MemberShip memberShip, long id)
        {
            // 3020003 is the edit permission; the same flag drives both the JSON status and which
            // message is sent.
            bool HasAuthorize = memberShip.HasAuthorize(3020003L, 0, AuthCheckBehavior.Return);//是否有修改权限
            if (HasAuthorize)
            {
                // The bound model needs the repository before SoftSaveModel can persist through
                // it.
                model.Repository = factory.Repository;
                model.SoftSaveModel();
            }

            return ToJson(HasAuthorize, HasAuthorize ? "操作成功" : "没有操作权限", "", null, null);
        }

        /// <summary>
        /// 删除来电
        /// 需要权限
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        [HttpPost]
        [IgnoreValidateFilter]
        [SysLogFilter("删除来电")]
        public ActionResult CallsDel(ICBCRMQueryFactory factory, Calls model, MemberShip memberShip, long id)
        {
            // 3020004 is the delete permission; without it SoftDelModel is never called.
            bool HasAuthorize = memberShip.HasAuthorize(3020004L, 0, AuthCheckBehavior.Return);//是否有删除权限
            if (HasAuthorize)
            {
                model.Repository = factory.Repository;
                model.SoftDelModel();
            }

            return ToJson(HasAuthorize, HasAuthorize ? "删除成功" : "没有操作权限", "", null, null);
        }
        #endregion

        #region 关注
        /// <summary>
        /// 关注分组
        /// 需要登陆
        /// </summary>
        /// <returns></returns>
        [AcceptVerbs(HttpVerbs.Get | HttpVerbs.Post)]
        public ActionResult FollowGroup(ICBCRMQueryFactory factory, string eid, string key)
        {
            List<long> ids;
            StringBuilder sbSql;
            List<object> result;
            System.Data.DataSet ds;

            // Here the list holds employee ids rather than customer ids, and it filters
            // a.employee_id.
            ids = CommonMethod.GetLongs(eid, ",");
            sbSql = new StringBuilder();

            sbSql.Append("select a.cid,a.name,a.follow_flag,a.follow_employee_id ");
            sbSql.Append("from tb_customers a ");
            sbSql.Append("where a.fenpei_flag = 1 ");

            if (!string.IsNullOrEmpty(key))
            {
                string safeKey = key.Replace("'", "''");
                sbSql.Append("and (a.name like '" + safeKey + "%' ");
                sbSql.Append("or a.name_full like '%" + safeKey + "%') ");
            }
            if (ids != null && ids.Count > 0)
            {
                // As in CallsGroup, "0" adds no filter, so all assigned customers are listed.
                if (eid == "0")
                {
                    sbSql.Append("and 1 = 1 ");
                }
                else
                {
                    sbSql.Append("and a.employee_id in (" + string.Join(",", ids) + ") ");
                }
            }
            sbSql.Append("order by a.cid desc ");

            result = new List<object>();
            ds = factory.NRepository.Find(new[] {
                sbSql.ToString()
            });
            if (ds != null && ds.Tables.Count > 0)
            {
                DataTable dt = ds.Tables[0];
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    // Each row becomes cid as a string, the name as stored and follow_flag as a
                    // long; follow_flag must be non-null in every row, since Convert.ToInt64
                    // throws on DBNull.
                    result.Add(new
                    {
                        cid = dt.Rows[i]["cid"].ToString(),
                        name = dt.Rows[i]["name"],
                        follow_flag = Convert.ToInt64(dt.Rows[i]["follow_flag"])
                    });
                }
            }
            return ToJson(true, "", "", result, null);
        }

        #endregion
    }
}
