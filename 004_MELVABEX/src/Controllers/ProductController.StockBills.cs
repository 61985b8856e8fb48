/*
 * Serves storage bills: it turns storage and storage-space ids into display names or
 * permission-filtered ids, saves in-bills and out-bills, reads and saves material relation bills,
 * and runs an out-stock action. The lookups read the cached lists in DictDataSrc.Instance. The
 * entity handling is left to Basic_ModelOpt and Basic_ModelSave, which call back into the
 * OnParseProp or pre-save lambdas given here. The save callbacks collect permission errors, run
 * final-state processing, and then throw one exception listing every error.
 */
using MELVABEX.Models;
using MELVABEX.Models.Entity;
using MELVABEX.Utils;
using Brivenex.QDF.IDAL;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Spring.Context;
using Spring.Context.Support;
using System;
using System.Collections.Generic;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Web;

namespace MELVABEX.Controllers
{
    public partial class ProductController : BaseController
    {
        
        /// <summary>
        /// Asks Basic_ModelOpt for the fields "s" and "spaces", and OnParseProp replaces each id
        /// with the name of the cached storage or storage space.
        /// </summary>
        public string GetStorageInfo(string id)
        {
            return Basic_ModelOpt<Storage>("s,spaces", new EntityOptSet
            {
                OnParseProp = (sender, args) =>
                {
                    String type = args.PropName;
                    if (type == "s")
                    {
                        // Convert.ToInt64 throws on a non-numeric value. When no cached storage
                        // matches, an empty string is written, so the key is always present.
                        var model = DictDataSrc.Instance.Storages.Find(m => m.Id.Equals(Convert.ToInt64(args.Val)));
                        if (model != null)
                        {
                            args.JObject.Add(type, model.Name);
                        }
                        else
                        {
                            args.JObject.Add(type, "");
                        }
                    }
                    if (type == "spaces")
                    {
                        // This uses the same rule as "s", but looks the id up in the cached
                        // storage spaces.
                        var model = DictDataSrc.Instance.StorageSpaces.Find(m => m.Id.Equals(Convert.ToInt64(args.Val)));
                        if (model != null)
                        {
                            args.JObject.Add(type, model.Name);
                        }
                        else
                        {
                            args.JObject.Add(type, "");
                        }
                    }
                }
            });
        }
        /// <summary>
        /// Unlike GetStorageInfo, this writes the raw id back, and only when the user holds UPDATE
        /// rights. When there is no match or no permission, the key is left out of the JSON
        /// entirely.
        /// </summary>
        public string GetChangeStorageInfo(string id)
        {
            return Basic_ModelOpt<Storage>("s,spaces", new EntityOptSet
            {
                OnParseProp = (sender, args) =>
                {
                    // `as String` gives null for a non-string value, and Convert.ToInt64 turns a
                    // null string into 0.
                    String val = args.Val as String;
                    String type = args.PropName;
                    if (type == "s")
                    {
                        var model = DictDataSrc.Instance.Storages.Find(m => m.Id.Equals(Convert.ToInt64(val)));
                        if (model != null)
                        {
                            if (this.CheckHasAuth(DictDataSrc.Instance.SubSystem("storage"), OpLevel.UPDATE,model.Id))
                            {
                                args.JObject.Add("s", val);
                            }
                            
                        }
                    }
                    if (type == "spaces")
                    {
                        var model = DictDataSrc.Instance.StorageSpaces.Find(m => m.Id.Equals(Convert.ToInt64(val)));
                        if (model != null)
                        {
                            // Permission for a space is checked against the id of the storage that
                            // owns it, not against the space's own id.
                            if (this.CheckHasAuth(DictDataSrc.Instance.SubSystem("storage"), OpLevel.UPDATE, model.StorageId))
                            {
                                args.JObject.Add("spaces", val);
                            }
                        }
                    }
                    
                }
            });
        }
        /// <summary>
        /// 保存入库单
        /// </summary>
        /// <param name="id"></param>
        /// <param name="jsondata"></param>
        /// <returns></returns>
        public string SaveInWork(string id, string jsondata)
        {
            //StorageInBill存储入库单 
            //1.新建入库单
            //2.对于入库型入库单
            //a)添加入库型入库明细
            //b)入库明细入库确认后，入库单入库确认后
            //c)入库单入库确认后，针对入库状态和库存状态不同的明细模型，形成对应的库存记录
            return Basic_ModelSave<StorageInBill>(id, jsondata, (model, factory) =>
            {
                //Save before事件
                List<String> errmsg = new List<String>();
                // Only bills of type R get the lead time, the lead bill number and the keeper
                // permission check. Other types skip straight to the repository and state
                // handling.
                if (model.Type == BillInType.R)
                {
                    //入库型入库单，记录最终入库时间和最终入库单编码（该单编码）
                    model.LeadTime = DateTime.Now;
                    // The bill's own number becomes its final in-bill number. For example, BillNo
                    // "B1" gives LeadBillNo "B1".
                    model.LeadBillNo = model.BillNo;
                    //入库型入库单，对应入库库区的库管可以操作
                    StorageSpace space = factory.Create<StorageSpace>()
                        .Where(m => m.Id == model.StorageSpace.Id)
                        .FirstOrDefault<StorageSpace>();
                    //库管有在此库区更新此库房入库单的权限
                    if (space != null &&
                        this.CheckHasAuth(DictDataSrc.Instance.SubSystem("storage"), OpLevel.UPDATE, space.Id))
                    {
                        // The keeper is copied from the storage space only after the permission
                        // check passes.
                        model.Keeper = space.Keeper;
                    }
                    else
                    {
                        errmsg.Add("您无在该库房入库的权限，需要有入库单库房中入库明细中商品库区管理的权限");
                    }
                }
                //设置直接操作数据库接口
                model.Repository = factory.Repository;
                // Final-state processing runs only for a bill whose Ex is "stock" and that is not
                // marked deleted. It comes after Repository is assigned, so the state change can
                // reach the database through this factory's repository.
                if (model.Ex == "stock" && model.Del != "T")
                {
                    //入库状态改变后的处理
                    model.ChangeToFinalState();
                }
                // Errors are checked only after ChangeToFinalState has run, so a bill that failed
                // the permission check still goes through final-state processing before the
                // exception is thrown.
                if (errmsg.Count > 0)
                {
                    // All messages are joined with ";" after the bill number. For example, BillNo
                    // "B1" with one error gives "入库单单号：B1 DETAIL：<message>".
                    throw new Exception("入库单单号：" + model.BillNo + " DETAIL：" + String.Join(";",errmsg));
                }
            }, null, null);
        }

        /// <summary>
        /// 保存出库单
        /// </summary>
        /// <param name="id"></param>
        /// <param name="jsondata"></param>
        /// <returns></returns>
        public string SaveOutWork(string id, string jsondata)
        {
            //StorageOutBill存储出库单 
            //1.新建出库单
            //2.对于出库型出库单
            //a)添加出库型出库详细，注意出库计划单状态
            //b)出库明细出库确认后，出库单出库确认后
            //c)出库明细出库确认后，出库单出库确认后，形成对应的出库记录
            String ret1 = Basic_ModelSave<StorageOutBill>(id, jsondata, (model, factory) =>
            {
                //Save before事件
                List<String> errmsg = new List<String>();
                // Out-bills use the same BillInType.R test as in-bills to decide whether the
                // keeper permission check applies.
                if (model.Type == BillInType.R)
                {
                    //出库型出库单，对应出库库区的库管可以操作
                    StorageSpace space = model.StorageSpace == null ? null :
                        factory.Create<StorageSpace>()
                        .Where(m => m.Id == model.StorageSpace.Id)
                        .FirstOrDefault<StorageSpace>();
                    //库管有在此库区更新此库房出库单的权限
                    if (space != null &&
                        this.CheckHasAuth(DictDataSrc.Instance.SubSystem("storage"), OpLevel.UPDATE, space.Id))
                    {
                        // The keeper is taken from the matched storage space. A null StorageSpace
                        // leaves space null, so the bill falls to the error branch instead.
                        model.Keeper = space.Keeper;
                    }
                    else
                    {
                        errmsg.Add("您无在该库房出库的权限，需要有出库单库房中出库明细中商品库区管理的权限");
                    }
                }
                // The repository is set before ChangeToFinalState, as in SaveInWork.
                model.Repository = factory.Repository;
                // Only an active out-bill whose Ex is "stock" is moved to its final state.
                if (model.Ex == "stock" && model.Del != "T" )
                {
                    //出库状态改变后的处理
                    model.ChangeToFinalState();
                }
                // This throws after the state change, with the same message format as the in-bill,
                // prefixed 出库单单号.
                if(errmsg.Count > 0) {
                    throw new Exception("出库单单号：" + model.BillNo + " DETAIL：" + String.Join(";",errmsg));
                }
            }, null, null);

            // The result of Basic_ModelSave is returned unchanged.
            return ret1;
        }

        /// <summary>
        /// 查询出库关系单
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public string GetOutBillByMaterialBill(string id)
        {
            // This returns the listed fields. OnParseProp writes each parsed value back onto the
            // entity, so the entity carries the edited values.
            return Basic_ModelOpt<ProductSetbtainMaterialBill>(
"id,batchno,batchid,fromstatus,state,remark,del",
                new EntityOptSet
                {
                    OnParseProp = (senter, args) =>
                    {
                        ProductSetbtainMaterialBill p = (ProductSetbtainMaterialBill)args.Entity;
                        // The tree label "treetext" is stored into batchno, and every other name
                        // maps to the property of the same name, ignoring case.
                        string sx = (args.PropName == "treetext") ? "batchno" : args.PropName;
                        try
                        {
                            //属性值覆盖(可编辑)
                            PropertyInfo p2 = p.GetType().GetProperty(sx, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                            // Any non-class property type gets the value converted to Int64. A
                            // value-type property of another type, or a non-numeric value, makes
                            // SetValue or the conversion throw.
                            if (!p2.PropertyType.IsClass)//值类型
                            {
                                p2.SetValue(p, Convert.ToInt64(args.Val));
                            }
                            else
                            {
                                p2.SetValue(p, args.Val);
                            }
                        }
                        catch (Exception ex)
                        {
                            // A missing property makes p2 null. That failure, like any conversion
                            // failure, is only logged, so the property is skipped and parsing goes
                            // on.
                            logger.Error(ex);
                        }
                    }
                });
        }


        /// <summary>
        /// 保存出库关系单
        /// </summary>
        /// <param name="id"></param>
        /// <param name="jsondata"></param>
        /// <returns></returns>
        public string SaveOutBillByMaterialBill(string id, string jsondata)
        {
            // With both hooks null, the array is saved using only Basic_ModelArraySave's own
            // parsing.
            return Basic_ModelArraySave<ProductSetbtainMaterialBill>(id,
                /*格式解析*/
                jsondata,
                /*保存前*/
                null,
                /*保存后*/
                null
                );
        }

        /// <summary>
        /// Runs the out-stock step for the bill whose id comes from the outbill_id request value. A
        /// missing value becomes id 0 through Convert.ToInt64.
        /// </summary>
        public string OutStorage()
        {
            Brivenex.QDF.IDAL.ITranRepository repository = CreateBaseDao();
            logger.Debug("开始出库");
            // SaveOutWork is called on the proxy, which wraps the repository from CreateBaseDao,
            // with an empty string as its second argument.
            SafeDbProxy magic = new SafeDbProxy(repository);
            magic.SaveOutWork( Convert.ToInt64( Request["outbill_id"]), "");
            logger.Debug("出库成功");
            // A fixed success JSON is returned. A failure inside SaveOutWork leaves as an
            // exception rather than a false result.
            return "{\"Success\":true}";
        }
    }
}
