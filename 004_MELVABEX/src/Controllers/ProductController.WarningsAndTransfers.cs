/*
 * Serves JSON endpoints for three jobs: listing the stock in/out entry types, listing products
 * whose current stock is past a threshold, and recording a warehouse transfer. The entry-type and
 * warning lists run SQL through a query object from the factory and shape the rows into anonymous
 * objects under a "root" key, and the warning list also returns a "total". Each action except the
 * type lookup first checks a permission through memberShip and returns the no-authority message
 * when the check fails. The transfer action saves the StorageTrans header first, then the outgoing
 * bill, then one of two incoming-bill paths chosen by the header's State.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq.Expressions;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.Mvc;
using MELVABEX.Models.Entity;
using MELVABEX.Utils;
using Common.Logging;
using Brivenex.QDF.IDAL;
using Newtonsoft.Json;
using NHibernate;

namespace MELVABEX.Controllers
{
    public partial class ProductController : BaseController
    {
        [SysLogFilter("获取出入库明细类型")]
        public ActionResult StorageInOutType(ICBCRMQueryFactory factory, MemberShip memberShip, int direcTion = 0)
        {
            // The outer select maps each stored Type code to a display name through the CASE
            // expression; a code not listed there gets a null Name, which becomes an empty string
            // when read.
            var builder = new StringBuilder();
            builder.Append(
                "select Type as Id, case when Type = 'Already' then '已发货' when Type = 'Still' then '未发货' when Type = 'BadCancel' then '不良作废' when Type = 'GeneralCancel' then '一般作废' end as Name from (");
            builder.AppendFormat(" select distinct Type from MELVABEX_StorageInOut where Direction = {0} ", direcTion);
            // The union adds one row with an empty type, so the list always carries a blank entry
            // besides the distinct types for that direction, and the whole list is sorted by
            // display name.
            builder.Append(" union all select '' as type) a order by name ");
            var resultset = factory.Create().RunSql(builder.ToString());
            List<object> data = new List<object>();
            // Only Tables[0] is read; a null result set or zero rows yields an empty root array
            // rather than an error.
            if (resultset != null && resultset.Tables[0].Rows.Count > 0)
            {
                foreach (DataRow dataRow in resultset.Tables[0].Rows)
                {
                    data.Add(new
                        {
                            id = dataRow["Id"].ToString(),
                            name = dataRow["Name"].ToString(),
                            selected = false
                        });
                }
            }
            return ToJson(true, "", "", new { root = data });
        }

        [SysLogFilter("查看库存报警")]
        public ActionResult ProductStorageWarning(ICBCRMQueryFactory factory, MemberShip memberShip, int wartype = 0, long typeid = 0, string key = "", int pageSize = 20, int pageIndex = 1)
        {
            // Holding either of the two permissions is enough to view the warning list.
            if (!memberShip.HasAuthorize(5069101, 0, AuthCheckBehavior.Return) && !memberShip.HasAuthorize(5069201, 0, AuthCheckBehavior.Return))
            {
                return ToJson(false, CommonHelper.NoAuthorityMessage, "");
            }
            // Only wartype 1 and 2 are accepted; any other value gets the same reply as a failed
            // permission check.
            if (wartype != 1 && wartype != 2)
            {
                return ToJson(false, CommonHelper.NoAuthorityMessage, "");
            }

            var sql = new StringBuilder();
            sql.Append(" from MELVABEX_Product where InRecycleBin = 0 ");
            var countSql = new StringBuilder();
            countSql.Append(" select count(1) ");
            var parameters = new Dictionary<string, object>();

            // wartype 2 keeps products whose CurrentStockNum is below the NumbeFrom value of the
            // dictionary row, and wartype 1 keeps those above it. For example, with NumbeFrom 10,
            // a product holding 8 appears only under type 2.
            if (wartype != 1)
            {
                sql.Append(" and Id in (select ProductId from v_melvabex_productstoragewarning) and CurrentStockNum < ( select NumbeFrom from MELVABEX_DictionaryData where DictionaryId = 100111 ) ");
            }
            else
            {
                sql.Append(" and Id in (select ProductId from v_melvabex_productstoragewarning) and CurrentStockNum > ( select NumbeFrom from MELVABEX_DictionaryData where DictionaryId = 100111 ) ");
            }

            // A category filter applies only when typeid is above 1; the ids from
            // GetCategorySubIds are bound as the @typeids list parameter.
            if (typeid > 1)
            {
                var categoryids = GetCategorySubIds(factory, typeid);
                sql.Append(" and CategoryId in (@typeids) ");
                parameters["typeids"] = categoryids;
            }

            if (!string.IsNullOrEmpty(key))
            {
                sql.Append(" and Name like @Key0 ");
                // The key is wrapped in % on both sides, so "bolt" matches any name containing it.
                parameters["Key0"] = "%" + key + "%";
            }

            // The count query copies the filters before ORDER BY is added, so the total and the
            // paged rows share the same WHERE clause and parameters.
            countSql.Append(sql.ToString());
            sql.Append(" order by CreateTime desc");

            List<object> data = new List<object>();
            var result = factory.Create().Find<Product>(sql.ToString(), parameters, pageIndex, pageSize);
            // Find<object> with null paging returns the single count value; FirstOrDefault gives
            // null if nothing comes back.
            var total = factory.Create().Find<object>(countSql.ToString(), parameters, null, null).FirstOrDefault();

            // Categories and unit dictionary rows are loaded once, and each product looks up its
            // names in these lists in memory instead of querying per row.
            var categoryql = factory.Create<Category>().Where(x => x.InRecycleBin == false).ToList();
            var unitql = factory.Create<DictionaryData>().Where(x => x.DictionaryId == 100110).ToList();
            foreach (var p in result)
            {
                // Both names default to empty strings, so a product with no category or unit, or
                // an id with no match, still gets a row.
                string ChineseName = "";
                string ProductUnit = "";
                if (p.CategoryId.HasValue && categoryql.Count > 0)
                {
                    var category = categoryql.Find(x => x.Id == p.CategoryId);
                    if (null != category)
                    {
                        ChineseName = category.Name;
                    }
                }
                if (p.Units.HasValue && unitql.Count > 0)
                {
                    var unit = unitql.Find(x => x.Id == p.Units);
                    if (null != unit)
                    {
                        ProductUnit = unit.Data;
                    }
                }
                data.Add(new
                {
                    Id = p.Id,
                    No = p.No,
                    Units = p.Units,
                    ProductName = p.Name,
                    ProductUnit = ProductUnit,
                    ProductWeight = p.Weight,
                    ProductBrand = p.Brand,
                    ProductPrice = p.GeneralCustomerPrice,
                    ProductHighestNum = p.HighestStockNum,
                    ProductLowestNum = p.LowestStockNum,
                    ProductCurrentNum = p.CurrentStockNum,
                    ChineseName = ChineseName,
                });
            }
            return ToJson(true, "", "", new { root = data, total = total });

        }

        [SysLogFilter("查看库存上限报警")]
        public ActionResult ProductStorageMaxWarn(MemberShip memberShip)
        {
            // This action and the one below only check their own permission and return the success
            // message; nothing else is read or written.
            if (!memberShip.HasAuthorize(5069101, 0, AuthCheckBehavior.Return))
            {
                return ToJson(false, CommonHelper.NoAuthorityMessage, "");
            }
            return ToJson(true, "报警通知已成功", "");
        }

        [SysLogFilter("查看库存下限报警")]
        public ActionResult ProductStorageMinWarn(MemberShip memberShip)
        {
            if (!memberShip.HasAuthorize(5069201, 0, AuthCheckBehavior.Return))
            {
                return ToJson(false, CommonHelper.NoAuthorityMessage, "");
            }
            return ToJson(true, "报警通知已成功", "");

        }


        #region 仓库调拨

        /// <summary>
        /// 添加仓库调拨
        /// </summary>
        /// <param name="model"></param>
        /// <param name="memberShip"></param>
        /// <returns></returns>
        [SysLogFilter("新增仓库调拨")]
        public ActionResult ProductStorageTransAdd(ICBCRMQueryFactory factory, MemberShip memberShip, StorageTrans model, StorageOutAndInBill billmodel, StorageOutAndInBill billinmodel, List<StorageOutAndIn> outlist, List<StorageOutAndIn> inlist)
        {
            #region 验证
            // The transfer is checked for permission, the two warehouse ids and a non-empty
            // outgoing list before anything is saved; inlist is not checked here.
            if (!memberShip.HasAuthorize(5065000, 0, AuthCheckBehavior.Return))
            {
                return ToJson(false, CommonHelper.NoAuthorityMessage, "");
            }
            //选择出发仓库和调拨仓库
            if (model.OutStorageId<=0)
            {
                return ToJson(false, "出发仓库为必填项", "");
            }
            if (model.InStorageId <= 0 )
            {
                return ToJson(false, "调拨仓库为必填项", "");
            }
            if (outlist == null || outlist.Count == 0)
            {
                return ToJson(false, "调拨出库为必填项", "");
            }
            #endregion

            #region 处理经手人
            var actionuserids = new List<long>();
            if (!string.IsNullOrEmpty(model.ActionUser))
            {
                // ActionUser is a comma-separated list of ids; long.Parse throws on any entry that
                // is not a number, including an empty one such as the middle of "3,,4".
                var actionusers = model.ActionUser.Split(',');
                actionusers.ToList().ForEach(x => actionuserids.Add(long.Parse(x)));
            }
            #endregion

            #region 赋值
            var user = memberShip.Current;
            
            #region 步骤0，字段赋值
            // The transfer number comes from GetTransId with the "SK" prefix.
            model.TransNo = model.GetTransId("SK");
            //默认登记不出库，登记即完成
            model.State = 1;
            // 登记即完成
            if (model.TransType == 0)
            {
                // TransType 0 marks the transfer as complete at registration (State 2); any other
                // type stays at State 1 until its stock is received.
                model.State = 2;
            }
            model.AddBy = user;
            // ActionTime, ArrivalTime and EditTime all take the same single DateTime.Now value.
            model.ActionTime = DateTime.Now;
            model.ArrivalTime = model.ActionTime;
            model.EditTime = model.ActionTime;
            model.ActionGroupId = user.Group.Id;
            model.ActionGroupName = user.Group.Name;

            // The header is saved before any bill, and the saved model is passed to each bill
            // method.
            model.Save();
            #endregion

            #region 步骤3-4，用户录入调拨出库，并保存
            //调拨操作，保存两个 ，一个用于出库，一个用于入库

            billmodel.AddTransOut(user, model, billmodel, outlist);
            
            // When State is 2, all incoming stock is recorded in a single step through AddTransIn.
            // Otherwise AddTransInUnTotal records only the pending incoming bill, so the stock can
            // be received over several later steps.
            if (model.State == 2)
            {
                #region 开启的调拨，状态为已完成，表示一次性全部出库，一次性都入库
                billinmodel.AddTransIn(user, model, billinmodel, inlist);
                #endregion
            }
            else
            {
                #region 如若未完成，即状态不为2，则表示分次入库，则只保存未入库调拨单
                billinmodel.AddTransInUnTotal(user, model, billinmodel, inlist);
                #endregion
            }
            #endregion
            
            return ToJson(true, "保存成功", "");
            #endregion
        }

        #endregion 仓库调拨
    }
}
