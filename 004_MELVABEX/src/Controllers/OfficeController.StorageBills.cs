/*
 * Lists and saves goods storage bills. OutStorageData and InStorageData join GoodsStorageEntity to
 * GoodsPurchaseEntity by purchase id and load the rows into an OutStorage view model through
 * NRepository.Find. SaveBill turns a posted StorageBill into saved storage lines and then sets
 * BillState to 1 with raw SQL updates. Every action runs its body inside FormatResult. The listing
 * actions reply with a hand-assembled object string rather than a serializer result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;
using MELVABEX.Models;
using MELVABEX.Models.Entity;
using MELVABEX.Utils;
using Newtonsoft.Json.Linq;
using NHibernate.Criterion;
using NHibernate.SqlCommand;
using Newtonsoft.Json;
using Brivenex.QDF.IDAL;
using NHibernate.SqlTypes;
using NHibernate;
using NHibernate.Transform;
using System.Data;
using NPOI.SS.Util;
using NPOI.HSSF.UserModel;
using NPOI.HSSF.Util;
using NPOI.HPSF;
using NPOI.POIFS.FileSystem;
using NPOI.HSSF.Model;
using NPOI.SS.UserModel;

namespace MELVABEX.Controllers
{
    /// <summary>
    /// 连接Office    
    /// </summary>
    public partial class OfficeController : BaseController
    {
        #region 出入库单据
        /// <summary>
        /// Returns the BillType 2 rows, filtered by optional request parameters, newest first, with
        /// a count and the rows serialized through the property hooks set on ret.
        /// </summary>
        [HttpPost]
        public ActionResult OutStorageData()
        {

            return FormatResult(() =>
            {
                var query = MELVABEXAppContext.GetQueryFactory();

                var ret = new SysActionResult { Result = true };
                // These handlers are attached to ret, which is passed to ToJson below, so they run
                // while each row property is written out.
                ret.OnParseProp += (sender, args) =>
                {
                    if (args.PropName.Equals("Base$Inventory"))
                    {
                        // A User value becomes a {Name, Id} object. Handled is set even when the
                        // value is not a User, so this property always goes through this handler.
                        var entity = args.Val as User;
                        if (entity != null)
                        {
                            var jo = new JObject();
                            jo.Add("Name", entity.FullName);
                            jo.Add("Id", entity.Id);
                            args.JObject.Add(args.PropName, jo);
                        }
                        args.Handled = true;
                    }
                };

                // BillNo and AddTime are wrapped as {"Search": value}, and State and PurchaseId as
                // an object keyed by their own name. For example, BillNo "A1" becomes
                // "BillNo":{"Search":"A1"}. The indexer overwrites a key that already exists,
                // where JObject.Add would throw.
                ret.OnParseProp += (sender, args) =>
                {
                    if (args.PropName.Equals("BillNo"))
                    {

                        var jo = new JObject();
                        jo.Add("Search", new JValue(args.Val));
                        args.JObject[args.PropName] = jo;
                    }
                    if (args.PropName.Equals("AddTime"))
                    {

                        var jo = new JObject();
                        jo.Add("Search", new JValue(args.Val));
                        args.JObject[args.PropName] = jo;
                    }
                    if (args.PropName.Equals("State"))
                    {

                        var jo = new JObject();
                        jo.Add("State", new JValue(args.Val));
                        args.JObject[args.PropName] = jo;
                    }
                    if (args.PropName.Equals("PurchaseId"))
                    {

                        var jo = new JObject();
                        jo.Add("PurchaseId", new JValue(args.Val));
                        args.JObject[args.PropName] = jo;
                    }

                };


                MELVABEX.Models.ModelBrivenexFlex.OutStorage outStorageview = new MELVABEX.Models.ModelBrivenexFlex.OutStorage();

                // GoodsName and Manager are trimmed without a null check, so both parameters must
                // be posted. The other filters default to an empty string when absent.
                var goodsname = this.Request.Params["GoodsName"].Trim();
                var manager = this.Request.Params["Manager"].Trim();
                string AddTimeStart = this.Request.Params["AddTimeStart"] == null ? "" : this.Request.Params["AddTimeStart"].Trim();
                string AddTimeEnd = this.Request.Params["AddTimeEnd"] == null ? "" : this.Request.Params["AddTimeEnd"].Trim();
                string BillState = this.Request.Params["BillState"] == null ? "" : this.Request.Params["BillState"].Trim();

                string businessType = this.Request.Params["BusinessType"] == null ? "" : this.Request.Params["BusinessType"].Trim();
                // BillType 2 sits in the ON clause and there is no WHERE. Each filter below is
                // appended with AND, which on an inner join restricts the rows the same way a
                // WHERE would.
                string sql = "SELECT t1.BillNo ,t2.GoodsNo ,t1.Id ,t2.Id AS Gid ,t2.Number ,t1.AddTime ,t1.State ,t1.BillState ,t2.Manager ,t1.BusinessType ,t2.PurchaseId ,t2.GoodsId FROM GoodsStorageEntity AS t1 INNER JOIN GoodsPurchaseEntity AS t2 ON t2.Id = t1.PurchaseId AND t1.BillType = 2";

                //条件
                if (!string.IsNullOrWhiteSpace(goodsname))
                {
                    // Single quotes are doubled so the value stays inside the literal, so O'Neil
                    // is sent as O''Neil. The name may match anywhere in GoodsName.
                    sql = sql + " AND t2.GoodsName LIKE '%" + goodsname.Replace("'", "''") + "%'";
                }
                if (!string.IsNullOrWhiteSpace(manager))
                {
                    // Manager matches only as a prefix of a user's FullName, and only for the user
                    // whose Id equals t2.Manager.
                    sql = sql + " AND  EXISTS (SELECT Id from UserEntity WHERE FullName LIKE '" + manager.Replace("'", "''") + "%' and Id= t2.Manager)";
                }
                if (!string.IsNullOrWhiteSpace(AddTimeStart))
                {
                    // Both time bounds are inclusive and are passed to the database as text for it
                    // to compare with AddTime.
                    sql = sql + " AND t1.AddTime>='" + AddTimeStart.Trim().Replace("'", "''") + "'";
                }
                if (!string.IsNullOrWhiteSpace(AddTimeEnd))
                {
                    sql = sql + " AND t1.AddTime<='" + AddTimeEnd.Trim().Replace("'", "''") + "'";
                }
                if (!string.IsNullOrWhiteSpace(BillState))
                {
                    sql = sql + " AND t1.BillState='" + BillState.Trim().Replace("'", "''") + "'";
                }
                if (!string.IsNullOrWhiteSpace(businessType))
                {
                    sql = sql + " AND t1.BusinessType='" + businessType.Replace("'", "''") + "'";
                }

                sql = sql + " ORDER BY AddTime  DESC";
                outStorageview.Load(query.NRepository.Find(sql));


                var json = outStorageview.ToJson(ret);
                // totalCount comes from ItemCount after Load, and the keys are written unquoted.
                return Content("{success:true,totalCount:" + outStorageview.ItemCount + ",data:" + json + "}");
            });
        }

        /// <summary>
        /// Uses the same join with BillType 1 and no filters, and returns only totalCount.
        /// </summary>
        [HttpPost]
        public ActionResult InStorageData()
        {
            return FormatResult(() =>
            {
                var query = MELVABEXAppContext.GetQueryFactory();
                MELVABEX.Models.ModelBrivenexFlex.OutStorage outStorageview = new MELVABEX.Models.ModelBrivenexFlex.OutStorage();
                // Result must be posted as a JSON array of string arrays, or deserialization fails
                // before the query runs.
                var resultJson = JsonConvert.DeserializeObject<List<string[]>>(Request.Params["Result"].ToString());
                var type = Request.Params["type"];
                var goodsname = this.Request.Params["GoodsName"].Trim();
                var manager = this.Request.Params["Manager"].Trim();
                string AddTimeStart = this.Request.Params["AddTimeStart"] == null ? "" : this.Request.Params["AddTimeStart"].Trim();
                string AddTimeEnd = this.Request.Params["AddTimeEnd"] == null ? "" : this.Request.Params["AddTimeEnd"].Trim();
                string BillState = this.Request.Params["BillState"] == null ? "" : this.Request.Params["BillState"].Trim();

                string businessType = this.Request.Params["BusinessType"] == null ? "" : this.Request.Params["BusinessType"].Trim();
                string sql = "SELECT t1.BillNo ,t2.GoodsNo ,t1.Id ,t2.Id AS Gid ,t2.Number ,t1.AddTime ,t1.State ,t1.BillState ,t2.Manager ,t1.BusinessType ,t2.PurchaseId ,t2.GoodsId FROM GoodsStorageEntity AS t1 INNER JOIN GoodsPurchaseEntity AS t2 ON t2.Id = t1.PurchaseId AND t1.BillType = 1";

                sql = sql + " ORDER BY AddTime  DESC";
                outStorageview.Load(query.NRepository.Find(sql));
                return Content("{success:true,totalCount:" + outStorageview.ItemCount + "}");
            });
        }

        /// <summary>
        /// 保存入库单或出库单
        /// </summary>
        [HttpPost]
        public ActionResult SaveBill()
        {

            return FormatResult(() =>
            {
                var ret = new SysActionResult { Result = true };
                var user = MELVABEXSessionManager.Identity();

                var json = this.Request.Params["Json"];

                // The Json parameter carries the bill header and its StorageList lines.
                var array = JsonConvert.DeserializeObject<StorageBill>(json);
                var query = MELVABEXAppContext.GetQueryFactory();


                var exists = query.Query<Goods>().ToList();
                var nos = new List<string>();
                var tids = new List<string>();
                var ids = new List<long>();
                // Both checks return before any line is saved. An empty list or a blank BillNo
                // yields a failure result with a message.
                if (array.StorageList == null || array.StorageList.Count == 0)
                {
                    return ToJson(false, "请至少选择一件物品!", "", null, null);
                }
                if (string.IsNullOrWhiteSpace(array.BillNo))
                {
                    return ToJson(false, "请保留单据号！", "", null, null);
                }

                // Each line takes the header's BusinessType, BillNo, ReMark and
                // OutStorageOperator, the current time and user, and the query repository, and is
                // then saved.
                foreach (var m in array.StorageList)
                {
                    m.BusinessType = array.BusinessType;
                    m.BillNo = array.BillNo;
                    m.ReMark = array.ReMark;
                    m.AddTime = System.DateTime.Now;
                    m.AddBy = user.Current;
                    m.OutStorageOperator = array.OutStorageOperator;
                    m.Repository = query.Repository;
                    tids.Add(m.TemporaryId.ToString());
                    nos.Add(m.GoodsNo);
                    // Only positive purchase ids are kept, so a null or 0 PurchaseId marks no
                    // purchase row.
                    if (m.PurchaseId.HasValue && m.PurchaseId.Value > 0)
                        ids.Add(m.PurchaseId.Value);
                    m.Save();
                }
                // Goods numbers are joined with ',' after quote doubling, and null numbers become
                // empty strings. For example, G1 and G2 give G1','G2, which the SQL wraps as
                // ('G1','G2').
                var str = string.Join("','", nos.Select(n => (n ?? "").Replace("'", "''")).ToArray());
                if (!string.IsNullOrWhiteSpace(str))
                {
                    // Sets BillState to 1 on storage rows whose id equals the id of a purchase row
                    // for one of the posted goods numbers, restricted to BillState 2.
                    var sql = "update GoodsStorageEntity set BillState=1 where id in (select GoodsPurchaseEntity.Id from GoodsPurchaseEntity,GoodsEntity where  GoodsEntity.GoodsNo in ('" + str + "') and GoodsPurchaseEntity.GoodsId=GoodsEntity.Id and BillState=2)";
                    query.Repository.Execute(sql);
                }
                if (ids.Count > 0)
                {
                    // Ids are joined without quotes, so ids 5 and 9 give "in(5,9)".
                    str = string.Join(",", ids.ToArray());
                    if (!string.IsNullOrWhiteSpace(str))
                    {
                        var sql = "update GoodsPurchaseEntity set BillState=1 where id in(" + str + ")";
                        query.Repository.Execute(sql);
                    }
                }

                // The commit comes after every Save and both Execute calls, so it runs last for
                // the whole bill.
                query.Repository.SubmitChange();
                return ret;
            });
        }

        #endregion
    }
}
