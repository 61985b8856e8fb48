/*
 * Handles purchasing requests for enquiries, their product lines and purchase orders, answering
 * each with JSON through ToJson. Reads go through factory.Create queries built with a permission
 * code and a link name, and writes check memberShip.HasAuthorize first. Some writes persist
 * through the entity's own Save, Update or Delete, while others queue work on factory.Repository
 * and then call SubmitChange. The batch order action copies qualifying orders into new pending
 * ones and hands off to purchaseDetailSave, which turns matching product lines into
 * StorageOutAndIn records in the same pending set of changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Web;
using System.Web.Mvc;
using MELVABEX.Models.Entity;
using MELVABEX.Utils;
using Brivenex.QDF.LinqToHqlProvider;
using Brivenex.QDF.IDAL;
namespace MELVABEX.Controllers
{
    /// <summary>
    /// 产品模块控制器
    /// </summary>
    public partial class ProductController : BaseController
    {
        #region 采购产品明细
        /// <summary>
        /// 查看采购产品明细
        /// </summary>
        /// <param name="factory"></param>
        /// <param name="memberShip"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        [SysLogFilter("查看采购产品明细")]
        public ActionResult GetPurchaseDetail(ICBCRMQueryFactory factory, MemberShip memberShip, long id)
        {
            // Stays null until the query below runs; ToJson receives whatever list results.
            List<PurchaseDetail> data = null;
            if (true)
            {
                // The query is built with a permission code and link name, so rows can be limited
                // to what the current user may see before the enquiry filter applies.
                IQueryable<PurchaseDetail> iits = factory.Create<PurchaseDetail>(true, new DataAuthAdapterMetaData(5051000, "LNK_CBM_PURCHASE_USER", ""));
                // Returns every product line whose enquiryId equals the given id; an unknown id
                // gives an empty list, not an error.
                data = iits.Where(f => f.enquiryId == id).ToList();
            }
            // Always reports success with an empty message; an empty result is not treated as a
            // failure.
            return this.ToJson(true, "", "0", data);
        }
        #endregion
        #region 采购产品明细
        /// <summary>
        /// 新增采购产品
        /// </summary>
        /// <param name="factory"></param>
        /// <param name="memberShip"></param>
        /// <returns></returns>
        [SysLogFilter("新增采购产品")]
        public ActionResult PurchaseDetailAdd(ICBCRMQueryFactory factory, MemberShip memberShip, PurchaseDetail model)
        {
            #region 验证
            // A false result ends the request at once with a failure reply, so nothing is written.
            if (!memberShip.HasAuthorize(5051002, 0, AuthCheckBehavior.Return))
            {
                return this.ToJson(false, "你没有权限", "0");
            }
            #endregion
            PurchaseDetail m = model;
            // Persists through the entity itself rather than factory.Repository, so no
            // SubmitChange call follows.
            m.Save(null);
            return this.ToJson(true, "成功，管理员权限", "0");
        }
        /// <summary>
        /// 编辑采购产品
        /// </summary>
        /// <param name="factory"></param>
        /// <param name="memberShip"></param>
        /// <returns></returns>
        [SysLogFilter("编辑采购产品")]
        public ActionResult PurchaseDetailUpdate(ICBCRMQueryFactory factory, MemberShip memberShip, PurchaseDetail model, long id)
        {
            #region 验证
            if (!memberShip.HasAuthorize(5051003, 0, AuthCheckBehavior.Return))
            {
                return this.ToJson(false, "你没有权限", "0");
            }
            #endregion
            // The bound model's own key decides which row changes; the id argument is not read
            // here.
            model.Update();
            return this.ToJson(true, "成功，管理员权限", "0");
        }
        #endregion
        #region 采购询价单
        #region 新增/编辑/删除
        /// <summary>
        /// 新增采购询价单
        /// </summary>
        /// <param name="factory"></param>
        /// <param name="memberShip"></param>
        /// <returns></returns>
        [SysLogFilter("新增采购询价单")]
        public ActionResult PurchaseEnquiryAdd(ICBCRMQueryFactory factory, MemberShip memberShip, PurchaseEnquirys model,
            List<PurchaseDetail> poductList)
        {
            #region 验证
            if (!memberShip.HasAuthorize(5051002, 0, AuthCheckBehavior.Return))
            {
                return this.ToJson(false, "你没有权限", "0");
            }
            #endregion
            // The header is saved and committed first, because each product line below copies
            // model.Id as its enquiryId.
            factory.Repository.Save(model, null, "");
            factory.Repository.SubmitChange();
            // A null or empty product list still leaves the header saved; only the line inserts
            // are skipped.
            if (poductList!=null&&poductList.Count>0)
            {
                foreach(PurchaseDetail p in poductList)
                {
                    // Links each line to the header, whatever enquiryId the client sent.
                    p.enquiryId = model.Id;
                    factory.Repository.Save(p, null, "");
                }
            }
            // The second commit writes all queued product lines together.
            factory.Repository.SubmitChange();
            // The new header id is returned as the message text, for example "42" when the insert
            // produced Id 42.
            return this.ToJson(true, model.Id.ToString(), "0");
        }

        /// <summary>
        /// 编辑采购询价单
        /// </summary>
        /// <param name="factory"></param>
        /// <param name="memberShip"></param>
        /// <returns></returns>
        [SysLogFilter("编辑采购询价单")]
        public ActionResult PurchaseEnquiryUpdate(ICBCRMQueryFactory factory, MemberShip memberShip, PurchaseEnquirys model, long id, List<PurchaseDetail> poductDelList, List<PurchaseDetail> poductList)
        {
            #region 验证
            if (!memberShip.HasAuthorize(5051003, 0, AuthCheckBehavior.Return))
            {
                return this.ToJson(false, "你没有权限", "0");
            }
            #endregion
            // The header update runs on its own, before any line work is queued.
            model.Update();
            if (poductList != null && poductList.Count > 0)
            {
                foreach (PurchaseDetail p in poductList)
                {
                    // Each posted line is looked up by Id within the permission-filtered query; an
                    // Id with no match, such as 0 for a new row, takes the insert branch.
                    PurchaseDetail pd = factory.Create<PurchaseDetail>(true, new DataAuthAdapterMetaData(5051000, "LNK_CBM_PURCHASE_USER", "")).Where(o => o.Id == p.Id).FirstOrDefault();
                    if (pd != null)
                    {
                        // Existing rows take enquiryId from the posted line, while inserted rows
                        // in the else branch take model.Id.
                        pd.enquiryId = p.enquiryId;
                        pd.productId = p.productId;
                        pd.productName = p.productName;
                        pd.standard = p.standard;
                        pd.number = p.number;
                        pd.units = p.units;
                        pd.marketPrice = p.marketPrice;
                        pd.price = p.price;
                        pd.money = p.money;
                        pd.remarks = p.remarks;
                        // Queues the change on the loaded entity, so only the ten copied fields
                        // change.
                        factory.Repository.Update(pd, "", null);
                    }
                    else
                    {
                        p.enquiryId = model.Id;
                        factory.Repository.Save(p, null, "");
                    }
                }
            }
            // Deletions run after the updates and inserts; ids that are not found, or are outside
            // the permission filter, are ignored without notice.
            if (poductDelList != null && poductDelList.Count > 0)
            {
                foreach (PurchaseDetail p in poductDelList)
                {
                    PurchaseDetail pd = factory.Create<PurchaseDetail>(true, new DataAuthAdapterMetaData(5051000, "LNK_CBM_PURCHASE_USER", "")).Where(o => o.Id == p.Id).FirstOrDefault();
                    if (pd != null)
                    {

                        // Deletes the loaded entity rather than the posted copy.
                        factory.Repository.Delete(pd, "", null);
                    }
                }
            }
            // One commit writes the queued line updates, inserts and deletes together.
            factory.Repository.SubmitChange();

            return this.ToJson(true, "成功，管理员权限", "0");
        }

        /// <summary>
        /// 删除采购询价单
        /// </summary>
        /// <param name="factory"></param>
        /// <param name="memberShip"></param>
        /// <returns></returns>
        [SysLogFilter("删除采购询价单")]
        public ActionResult PurchaseEnquiryDelete(ICBCRMQueryFactory factory, MemberShip memberShip, PurchaseEnquirys model, long id)
        {
            // The same flag drives both the delete and the reply, so a refused request changes
            // nothing.
            bool permission = memberShip.HasAuthorize(5051004, 0, AuthCheckBehavior.Return); //打开权限判断
            if (permission)
            {
                // Only the enquiry header is deleted here; its product lines are not touched by
                // this method.
                model.Delete();
                factory.Repository.SubmitChange();
            }
            // Success and message follow the flag, for example false with "你没有权限" when permission
            // is denied.
            return this.ToJson(permission, permission ? "成功，管理员权限" : "你没有权限", "0");
        }
        #endregion
        #endregion
        #region 采购订单
        #region 新增/编辑/删除
        /// <summary>
        /// 查看采购订单
        /// </summary>
        /// <param name="factory"></param>
        /// <param name="memberShip"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        [SysLogFilter("查看采购订单")]
        public ActionResult GetPurchaseOrderById(ICBCRMQueryFactory factory, MemberShip memberShip, long id)
        {
            // Stays null when no order matches; ToJson still reports success.
            PurchaseOrder data = null;
            if (true)
            {
                IQueryable<PurchaseOrder> iits = factory.Create<PurchaseOrder>(true, new DataAuthAdapterMetaData(5052000, "LNK_CBM_PURCHASE_USER", ""));
                // Orders in the recycle bin are excluded, so a recycled order reads the same as a
                // missing one.
                data = iits.Where(o=>o.InRecycleBin==false&&o.Id==id).FirstOrDefault();
            }
            return this.ToJson(true, "", "0", data);
        }
        /// <summary>
        /// 查看采购订单入库明细
        /// </summary>
        /// <param name="factory"></param>
        /// <param name="memberShip"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        [SysLogFilter("查看采购订单入库明细")]
        public ActionResult GetPurchaseOrderByPutStorage(ICBCRMQueryFactory factory, MemberShip memberShip, string id)
        {
            List<StorageOutAndIn> data = null;
            if (true)
            {
                // Uses its own permission code, separate from the one used for orders.
                IQueryable<StorageOutAndIn> iits = factory.Create<StorageOutAndIn>(true, new DataAuthAdapterMetaData(5054000, "LNK_CBM_PURCHASE_USER", ""));
                // The string id is matched against FromNo, and only records whose Type is "入库单"
                // and that are not recycled are kept.
                data = iits.Where(o=>o.FromNo==id && o.InRecycleBin == false && o.Type== "入库单").ToList();
            }
            // The callback runs on the data passed to ToJson and fills each record's Nu2452 before
            // the reply is built.
            return this.ToJson(true, "", "0", data, o =>
            {
                foreach (StorageOutAndIn t in o.Data as List<StorageOutAndIn>)
                {
                    // Both tables are loaded in full with ToList and joined in memory, once for
                    // each record; entry lines whose WarehouseManagementId has no warehouse row
                    // are dropped by the inner join.
                    var storageEntry = from s1 in o.Factory.Create<StorageEntryPriceMap>().ToList()
                                       join s2 in o.Factory.Create<WarehouseManagement>().ToList() on s1.WarehouseManagementId equals s2.Id
                                       where s1.StorageEntryId == t.Id
                                       select new 
                                       {
                                            // The warehouse name takes the place of the
                                            // WarehouseManagementId; the other fields copy the
                                            // entry line as they are.
                                            WarehouseManagement= s2.Name,
                                            ProductId = s1.ProductId,
                                            ProductNumber = s1.ProductNumber,
                                            ProductName = s1.ProductName,
                                            ProductBrand = s1.ProductBrand,
                                            ProductStandard = s1.ProductStandard,
                                            ProductUnits = s1.ProductUnits,
                                            SpreadRatio = s1.SpreadRatio,
                                            MinStock = s1.MinStock,
                                            MinStockDays = s1.MinStockDays,
                                            MaxStock = s1.MaxStock,
                                            MaxStockDays = s1.MaxStockDays,
                                            DistributionAllotStock = s1.DistributionAllotStock,
                                            DistributionStockDays = s1.DistributionStockDays,
                                            YieldSpreadRatio = s1.YieldSpreadRatio,
                                            Number = s1.Number,
                                            Price = s1.Price,
                                            AssemblingFee = s1.AssemblingFee,
                                            DistributionPrice = s1.DistributionPrice,
                                            YieldPrice = s1.YieldPrice,
                                            ReferencePrice = s1.ReferencePrice,
                                            ReferenceMoney = s1.ReferenceMoney,
                                            ReferenceTax = s1.ReferenceTax,
                                            ReferencePriceWithTax = s1.ReferencePriceWithTax,
                                            ReferenceMoneyWithTax = s1.ReferenceMoneyWithTax,
                                            ReferenceCurrency = s1.ReferenceCurrency,
                                            TaxRate = s1.TaxRate,
                                            Tax = s1.Tax,
                                            PriceWithTax = s1.PriceWithTax,
                                            Money = s1.Money,
                                            MoneyWithTax = s1.MoneyWithTax,
                                            MoneyCurrency = s1.MoneyCurrency,
                                            RenewDate = s1.RenewDate,
                                            Utime = s1.Utime,
                                            Creater = s1.Creater,
                                            UpdateUser = s1.UpdateUser,
                                            UpdateDate = s1.UpdateDate,
                                            BranchId = s1.BranchId,
                                            InRecycleBin = s1.InRecycleBin,
                                            CreateTime = s1.CreateTime
                                       };
                    // The joined rows are converted with JSON.Create<dynamic> and stored on the
                    // record, so an entry with no lines gets an empty list.
                    t.Nu2452 =JSON.Create<dynamic>(storageEntry.ToList()); 
                }
            });
        }
        /// <summary>
        /// 新增采购订单
        /// </summary>
        /// <param name="factory"></param>
        /// <param name="memberShip"></param>
        /// <returns></returns>
        [SysLogFilter("新增采购订单")]
        public ActionResult PurchaseOrderAdd(ICBCRMQueryFactory factory, MemberShip memberShip, PurchaseOrder model)
        {
            #region 验证
            // Uses the same permission code as the batch action below.
            if (!memberShip.HasAuthorize(5052002, 0, AuthCheckBehavior.Return))
            {
                return this.ToJson(false, "你没有权限", "0");
            }
            #endregion
            // Saves the bound order through the entity itself; no repository commit is needed.
            model.Save(null);
            return this.ToJson(true, "成功，管理员权限", "0");
        }
        /// <summary>
        /// 新增采购订单（批量）
        /// </summary>
        /// <param name="factory"></param>
        /// <param name="memberShip"></param>
        /// <returns></returns>
        [SysLogFilter("新增采购订单")]
        public ActionResult PurchaseOrderAllAdd(ICBCRMQueryFactory factory, MemberShip memberShip, List<long> Ids)
        {
            #region 验证
            // Permission is checked before the ids, so an unauthorized caller gets the permission
            // message even when the id list is empty.
            if (!memberShip.HasAuthorize(5052002, 0, AuthCheckBehavior.Return))
            {
                return this.ToJson(false, "你没有权限", "0");
            }
            // A null or empty id list is refused with "参数错误" before any query runs.
            if (Ids == null || Ids.Count == 0)
            {
                return this.ToJson(false, "参数错误", "0");
            }
            #endregion
            Ids.ForEach(o => {
                // An id is used only when its order has OrderState "已确认", DocumentationState "已完成"
                // and is not recycled; any other id is skipped without notice.
                PurchaseOrder m = factory.Create<PurchaseOrder>(true, new DataAuthAdapterMetaData(5052201, "LNK_CBM_PURCHASE_USER", ""))
                    .Where(t=>t.Id==o&&t.OrderState=="已确认"&&t.DocumentationState== "已完成"&&t.InRecycleBin==false).FirstOrDefault();
                if (m!=null)
                {

                    // The copy starts with OrderState "待确认", DocumentationState "未制单" and Source
                    // "采购询价", and takes the remaining header fields from the matched order.
                    factory.Repository.Save(new PurchaseOrder()
                    {
                        OrderState = "待确认",
                        DocumentationState = "未制单",
                        BranchId = m.BranchId,
                        Company=m.Company,
                        StageItemName= m.StageItemName,
                        StageItemNumber = m.StageItemNumber,
                        ContractName = m.ContractName,
                        ContractNumber = m.ContractNumber,
                        Supplier = m.Supplier,
                        Source = "采购询价",
                        SourceFormNo = m.SourceFormNo,
                        Curreny = m.Curreny,
                        Subscription = m.Subscription,
                        ExchargeRate = m.ExchargeRate,
                        TopPayMoney = m.TopPayMoney,
                        ReceiptMethod = m.ReceiptMethod,
                        TransportationMethod = m.TransportationMethod,
                        Freight = m.Freight,
                        ReceiptAddress = m.ReceiptAddress,
                        ReceiptTime = m.ReceiptTime,
                        ReceiptContacts = m.ReceiptContacts,
                        ReceiptContactTel = m.ReceiptContactTel,
                        ModeOfSettlement = m.ModeOfSettlement,
                        PaymentMethod=m.PaymentMethod,
                        BeReceivedMoney=m.BeReceivedMoney,
                        Address=m.Address


                    }, null, "");

                    // The order id o is passed as the Id of a PurchaseEnquirys, so
                    // purchaseDetailSave gathers the product lines whose enquiryId equals that
                    // order id.
                    purchaseDetailSave(factory,new PurchaseEnquirys { Id=o});
                }
            });
            // All copies and storage records queued in the loop are committed by this single call;
            // when no id qualifies, it commits nothing new and still reports success.
            factory.Repository.SubmitChange();
            return this.ToJson(true, "成功，管理员权限", "0");
        }
        #region 采购订单购买产品保存
        /// <summary>
        /// 采购订单购买产品保存
        /// </summary>
        /// <param name="factory"></param>
        /// <param name="model"></param>
        void purchaseDetailSave(ICBCRMQueryFactory factory, PurchaseEnquirys model)
        {
                    // Unlike the other queries here, this one passes null instead of permission
                    // metadata.
                    List<PurchaseDetail> data = factory.Create<PurchaseDetail>(true, null).Where(o => o.enquiryId == model.Id).ToList();
                    if (data != null && data.Count > 0)
                    {
                        // Runs only when lines exist; with none, no storage record is queued for
                        // this id.
                        foreach (PurchaseDetail p in data)
                        {
                            // Queues one StorageOutAndIn per product line, copying the enquiry,
                            // product, standard, quantity, unit, price and amount into the Nu
                            // fields. The caller commits them.
                            factory.Repository.Save(new StorageOutAndIn()
                            {
                                Nu1250 = p.enquiryId,
                                Nu1416 = p.productId,
                                Nu1012 = p.productName,
                                Nu2116 = p.standard,
                                Nu1339 = p.number,
                                Nu1035 = p.units,
                                Nu1401 = p.price,
                                Nu2320 = p.money
                            }, null, "");
                        }
                    }
          
        }
        #endregion
        #endregion
        #endregion
    }
}
