/*
 * Save, update and export handlers for order, purchase, stock-check and model-type records, nearly
 * all taking a SysActionResult and, for most, working inside a transaction from factory.Delegator.
 * Some change ret.Entity directly, such as the purchase-order methods that total accessory lines
 * into CurPayMoney and then pick a State. Others only attach lambdas to ret.OnParseProp or
 * ret.OnParseEntity; these do nothing until ret raises those events, and then they mark blank
 * fields Handled or load, change and update stored records. The stock-check saves call
 * OutQueryExcel, read the items in ret.AnyShow["list"], look up matching inventory rows and save
 * one StorageCheckPurchDetail per row. The rest adjust stock for an outbound move, compute a
 * sales-order deposit, fill an Excel totals row and assign the next TypeId to model types.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;
using MELVABEX.Models;
using MELVABEX.Utility;
using MELVABEX.Models.Entity;
using MELVABEX.Utils;
using Brivenex.QDF.IDAL;
using Brivenex.QDF.Core.Collections;
using System.Web;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Brivenex.QDF.LinqToHqlProvider;
using System.Security.Cryptography;
using NHibernate;

namespace MELVABEX.Controllers
{
    public partial class ProductController : BaseController
    {
        /// <summary>
        /// 保存原始
        /// </summary>
        public void SaveOrderForPayMoney(SysActionResult ret, MemberShip curr)
        {
            // Every handler below is only subscribed here; none of them runs inside this method.
            using (var tran = factory.Delegator.BeginTransaction())
            {
                // ret.Entity must be a DocumentaryOffer: with any other type the as-cast yields
                // null and reading Group throws a NullReferenceException.
                if ((ret.Entity as DocumentaryOffer).Group == 0)
                {
                    // For an offer whose Group is 0, the current member's group is supplied below,
                    // and OnParseUser's handler for the Maker property is attached as well.
                    ret.OnParseProp += OnParseUser(PropIndex.Maker);
                    ret.OnParseEntity += new EventHandler<ParseEntityEventArgs>((object x, ParseEntityEventArgs p) =>
                        {
                            // JObject.Add throws an ArgumentException if the parsed object already
                            // has a "Group" property, so this relies on the client not sending one
                            // when Group is 0.
                            p.JObject.Add("Group", JToken.FromObject(curr.Group));
                        });
                }

                ret.OnParseProp += new EventHandler<ParsePropEventArgs>((object sender, ParsePropEventArgs e) =>
                {
                    // Only an exactly empty MemberID is marked Handled; a value made of spaces is
                    // not matched and goes on to the default conversion. A null Val would throw on
                    // ToString.
                    if (e.PropName == "MemberID")//发出过来的值总是为字符串,默认处理方法为按bool,数字,日期型或字符型转换,为防范数据被自动的
                    {//按自然方式处理._仅对于已类型类型的字段应该这么做.
                        if (e.Val.ToString() == "")
                        {
                            e.Handled = true;
                        }
                    }

                });
                ret.OnParseProp += new EventHandler<ParsePropEventArgs>((object sender, ParsePropEventArgs e) =>
                {
                    // Unlike the MemberID check, these two fields are trimmed first, so "  "
                    // counts as blank and is marked Handled too.
                    if (e.PropName == "AddressId" || e.PropName == "Invoice")//发出过来的值总是为字符串,默认处理方法为按bool,数字,日期型或字符型转换,为防范数据被自动的
                    {//按自然方式处理._仅对于已类型类型的字段应该这么做.
                        if (e.Val.ToString().Trim() == "")
                        {
                            e.Handled = true;
                        }
                    }

                });
                ret.OnParseProp += new EventHandler<ParsePropEventArgs>((object sender, ParsePropEventArgs e) =>
                {
                    // An empty CertificateID is marked Handled; any non-empty value, including
                    // whitespace, is left to the default conversion.
                    if (e.PropName == "CertificateID")//发出过来的值总是为字符串,默认处理方法为按bool,数字,日期型或字符型转换,为防范数据被自动的
                    {//按自然方式处理._仅对于已类型类型的字段应该这么做.
                        if (e.Val.ToString() == "" || string.IsNullOrEmpty(e.Val.ToString()))
                        {
                            e.Handled = true;
                        }
                    }

                });
                ret.OnParseProp += new EventHandler<ParsePropEventArgs>((object sender, ParsePropEventArgs e) =>
                {
                    // UnionPayID and AccountID are not trimmed, so only a value whose string form
                    // is empty is marked Handled.
                    if (e.PropName == "UnionPayID" || e.PropName == "AccountID")//发出过来的值总是为字符串,默认处理方法为按bool,数字,日期型或字符型转换,为防范数据被自动的
                    {//按自然方式处理._仅对于已类型类型的字段应该这么做.
                        if (string.IsNullOrEmpty(e.Val.ToString()))
                        {
                            e.Handled = true;
                        }
                    }

                });
            }
        }



        /// <summary>
        /// 更新明细
        /// </summary>
        public void UpdateStorageInventory(StorageInventory storageInventory, ContractDetails contractdetails, MemberShip curr)
        {
            // The stock row is loaded fresh by StorageId, so the quantities in the passed
            // storageInventory are not used; only its id and StorageName are.
            StorageInventory storage = factory.Delegator.GetOne<StorageInventory>(storageInventory.StorageId);
            // The outbound quantity moves from Stock to RealityOut. Example: Stock 50, RealityOut
            // 10 and OutNum 5 give Stock 45 and RealityOut 15.
            storage.RealityOut = storage.RealityOut + contractdetails.OutNum;
            storage.Stock = storage.Stock - contractdetails.OutNum;
            factory.Delegator.Update(storage);
            // A movement record for the same quantity is written after the stock update. InOrOut
            // false with InNum 0 marks it as an outbound entry, tied to the contract's bill and
            // product.
            StorageOutAndIn storageOutAndIn = new StorageOutAndIn
            {
                StorageId = storageInventory.StorageId,
                BillId = contractdetails.BillId.BillId,
                OutNum = contractdetails.OutNum,
                InNum = 0,
                InOrOut = false,
                OperateTime = DateTime.Now,
                OperatePeople = curr.Account,
                Remark = "",
                ProductId = contractdetails.Product.Id,
                StorageName = storageInventory.StorageName
            };
            factory.Delegator.Save(storageOutAndIn);
        }

        /// <summary>
        /// 计算销售订单订金【测试】
        /// </summary>
        public decimal CalculateSalesOrderDeposit(SalesOrder order)
        {
            // The deposit is a percentage of what is still unpaid. PayMoney is used as that
            // percentage, which is why the product is divided by 100.
            decimal amount = 0;

            //已付金额
            var hql = "from ReceiptsBill r where r.IsDelete=0 and (r.BillState=2 or r.BillState=3) and r.SourceBillId.Id=:id";

            // Only receipts that are not deleted, have BillState 2 or 3 and whose source bill is
            // this order count toward the paid amount.
            var receivables = factory.Delegator.Hql<ReceiptsBill>(hql).NamedParameter("id", order.Id).List();

            decimal payedAmount = 0;

            foreach (var receipt in receivables)
            {
                // Within each receipt, only non-deleted payment lines of type "合作费" or "订金" are
                // added; lines of any other type are ignored.
                var payment = from p in receipt.ReceiptsBillPay
                              where p.IsDelete == false && (p.PaymentType == "合作费" || p.PaymentType == "订金")
                              select p;

                foreach (var pay in payment)
                {
                    payedAmount += pay.PaymentMoney;
                }
            }

            // Example: TotalPrice 10000, paid 2000 and PayMoney 30 give (10000 - 2000) * 30 / 100
            // = 2400. If the paid amount exceeds TotalPrice the result is negative, and with no
            // qualifying receipts the whole TotalPrice is used.
            amount = (decimal)(order.TotalPrice - payedAmount) * (decimal)order.PayMoney / 100;
            return amount;
        }



        /// <summary>
        /// 计算金额
        /// </summary>
        public void GetMoney(SysActionResult ret, MemberShip curr)
        {
            using (var tran = factory.Delegator.BeginTransaction())
            {
                decimal sum1 = 0;
                // CurPayMoney is rebuilt from the accessory lines, so any value the client sent
                // for it is replaced. An empty list gives 0.
                foreach (var E in (ret.Entity as PurchaseOrder).PurchAccessory)
                {
                    sum1 += E.Total;
                }
                (ret.Entity as PurchaseOrder).CurPayMoney = sum1;
                // Example: line totals 300 and 200 give 500; with PayMoney 600 (or exactly 500)
                // State becomes 3, and with PayMoney 400 it becomes 4. Only ret.Entity is changed
                // here; nothing is saved by this method.
                if ((ret.Entity as PurchaseOrder).CurPayMoney <= (ret.Entity as PurchaseOrder).PayMoney)
                {
                    (ret.Entity as PurchaseOrder).State = 3;
                }
                else
                {
                    (ret.Entity as PurchaseOrder).State = 4;
                }
            }
        }
        /// <summary>
        /// 计算金额
        /// </summary>
        public void GetMoneyUpdate(SysActionResult ret, MemberShip curr)
        {
            using (var tran = factory.Delegator.BeginTransaction())
            {
                (ret.Entity as PurchaseOrder).CurPayMoney = (ret.Entity as PurchaseOrder).CurPayMoney;
                // CurPayMoney is taken as sent and compared with PayMoney. Example with PayMoney
                // 1000: 1000 gives State 3, 0 gives 1, 400 gives 2 and 1200 gives 4.
                if ((ret.Entity as PurchaseOrder).CurPayMoney == (ret.Entity as PurchaseOrder).PayMoney)
                {
                    (ret.Entity as PurchaseOrder).State = 3;
                }
                else if ((ret.Entity as PurchaseOrder).CurPayMoney < (ret.Entity as PurchaseOrder).PayMoney)
                {
                    // Within the under-paid case, exactly zero gives State 1; any other smaller
                    // value, negative ones included, gives State 2.
                    if ((ret.Entity as PurchaseOrder).CurPayMoney == 0)
                    {
                        (ret.Entity as PurchaseOrder).State = 1;
                    }
                    else
                    {
                        (ret.Entity as PurchaseOrder).State = 2;
                    }
                }
                else
                {
                    (ret.Entity as PurchaseOrder).State = 4;
                }
            }
        }

        /// <summary>
        /// Marks an already stored DocumentaryOffer with State 3 when the offer is parsed. The
        /// change goes through the handler attached to ret.OnParseEntity.
        /// </summary>
        public void SavePrintTicketsSetTo(SysActionResult ret, MemberShip curr)
        {
            using (var tran = factory.Delegator.BeginTransaction())
            {
                ret.OnParseEntity += new EventHandler<ParseEntityEventArgs>((object sender, ParseEntityEventArgs e) =>
                {
                    if (e.Entity is DocumentaryOffer)
                    {
                        var p = e.Entity as DocumentaryOffer;
                        // Id 0 means a new offer with no stored row yet, so nothing is updated for
                        // it.
                        if (p.Id != 0)
                        {
                            // The stored copy is loaded and updated, not e.Entity, so the State
                            // written here is on the record as it was before this request's values
                            // are applied.
                            var pOrder = factory.Delegator.GetOne<DocumentaryOffer>(p.Id);
                            pOrder.State = 3;
                            factory.Delegator.Update(pOrder);
                        }
                    }
                });
            }
        }


        /// <summary>
        /// +计算采购单结算金额
        /// </summary>
        public void CalSettlement(SysActionResult ret, MemberShip curr)
        {
            using (var tran = factory.Delegator.BeginTransaction())
            {
                decimal sum = 0;
                foreach (var E in (ret.Entity as PurchaseOrder).PurchAccessory)
                {
                    sum += E.Total;
                }
                (ret.Entity as PurchaseOrder).CurPayMoney = sum;

                if ((ret.Entity as PurchaseOrder).CurPayMoney <= (ret.Entity as PurchaseOrder).PayMoney)
                {
                    (ret.Entity as PurchaseOrder).State = 3;
                }
                else
                {
                    (ret.Entity as PurchaseOrder).State = 4;
                }
            }
        }

        /// <summary>
        /// 计算采购单结算金额
        /// </summary>
        public void CalSettlementUpdate(SysActionResult ret, MemberShip curr)
        {
            using (var tran = factory.Delegator.BeginTransaction())
            {
                if ((ret.Entity as PurchaseOrder).CurPayMoney == (ret.Entity as PurchaseOrder).PayMoney)
                {
                    (ret.Entity as PurchaseOrder).State = 3;
                }
                else if ((ret.Entity as PurchaseOrder).CurPayMoney < (ret.Entity as PurchaseOrder).PayMoney)
                {
                    if ((ret.Entity as PurchaseOrder).CurPayMoney == 0)
                    {
                        (ret.Entity as PurchaseOrder).State = 1;
                    }
                    else
                    {
                        (ret.Entity as PurchaseOrder).State = 2;
                    }
                }
                else
                {
                    (ret.Entity as PurchaseOrder).State = 4;
                }
            }
        }

        /// <summary>
        /// 删除草稿保存
        /// </summary>
        public void ReceiptsBillDelBody(SysActionResult ret, MemberShip curr)
        {
            // Bulid is given the factory before DoDeleteDetail is called on the same receipt.
            using (var tran = factory.Delegator.BeginTransaction())
            {
                (ret.Entity as ReceiptsBill).Bulid(factory);
                (ret.Entity as ReceiptsBill).DoDeleteDetail();
            }
        }



        #region 成品出库计算
        /// <summary>
        /// Fills the totals row of an exported sheet. arg.RowIndex is used as the last data row in
        /// every SUM range, and each range starts at row 3.
        /// </summary>
        public void StorageCheck_CalcSummate(SetArgs arg, Brivenex.QDF.IDAL.IRepository CallInstance)
        {
            var row = arg.Row;
            foreach (var cell in row.Cells)
            {

                // A new bordered style is created in the shared PublicHelper.DefaultWorkbook for
                // each cell of the row. Columns with no case below, such as 4 and 5, get this
                // style and no value.
                var cellStyle = PublicHelper.DefaultWorkbook.CreateCellStyle();
                cellStyle.BorderTop = BorderStyle.Thin;
                cellStyle.BorderBottom = BorderStyle.Thin;
                cellStyle.BorderLeft = BorderStyle.Thin;
                cellStyle.BorderRight = BorderStyle.Thin;
                cell.CellStyle = cellStyle;

                // Each column index writes a SUM text for the letter one to its right: index 1
                // uses C, 6 uses H, 10 uses L. With arg.RowIndex 12, column 1 gets "=SUM(C3:C12)".
                var col = cell.ColumnIndex;
                if (col == 0)
                {
                    cell.SetCellValue("合计");
                }
                else if (col == 1)
                {
                    //数字计算
                    cell.SetCellValue("=SUM(C3:C" + arg.RowIndex + ")");
                }
                else if (col == 2)
                {
                    //数字计算
                    cell.SetCellValue("=SUM(D3:D" + arg.RowIndex + ")");
                }
                else if (col == 3)
                {
                    //数字计算
                    cell.SetCellValue("=SUM(E3:E" + arg.RowIndex + ")");
                }
                else if (col == 6)
                {
                    //数字计算
                    cell.SetCellValue("=SUM(H3:H" + arg.RowIndex + ")");
                }
                else if (col == 7)
                {
                    //数字计算
                    cell.SetCellValue("=SUM(I3:I" + arg.RowIndex + ")");
                }
                else if (col == 8)
                {
                    //数字计算
                    cell.SetCellValue("=SUM(J3:J" + arg.RowIndex + ")");
                }
                else if (col == 9)
                {
                    //数字计算
                    cell.SetCellValue("=SUM(K3:K" + arg.RowIndex + ")");
                }
                else if (col == 10)
                {
                    //数字计算
                    cell.SetCellValue("=SUM(L3:L" + arg.RowIndex + ")");
                }
            }
            // The totals row is set to 15 points high after every cell has been written.
            arg.Row.HeightInPoints = 15;
        }
        #endregion

        #region 盘点库存信息

        /// <summary>
        /// 保存盘点单
        /// </summary>
        public void StorageCheck_Save(SysActionResult ret, MemberShip curr)
        {
            using (var tran = factory.Delegator.BeginTransaction())
            {
                // The handler looks for a stored StorageCheck with the same ActionTime and copies
                // EndTime onto it. If none is found, nothing is updated.
                ret.OnParseEntity += new EventHandler<ParseEntityEventArgs>((object sender, ParseEntityEventArgs e) =>
                {
                    if (e.Entity is StorageCheck)
                    {
                        var check = e.Entity as StorageCheck;
                        // One() is used, so this expects at most one check per ActionTime.
                        var c = factory.Delegator.Hql<StorageCheck>("from StorageCheck where ActionTime=:ActionTime").NamedParameter("ActionTime", check.ActionTime).One();
                        if (c != null)
                        {
                            c.EndTime = check.EndTime;
                            factory.Delegator.Update(c);
                        }
                    }
                });
                PublicHelper.OutQueryExcel<StorageOutAndIn>(tran, "出入库记录一览", true, ret.ParsePropHandlers() + PublicHelper.ObjResolver_AddLeft("__", PropIndex.MakerIDName, PropIndex.Auditor));
                var idsList = new List<long>();
                // The list shown by the export above supplies the check ids. Its items must be
                // JoinedRow<StorageCheck, Group, User, User>, or the foreach cast throws.
                foreach (JoinedRow<StorageCheck, Group, User, User> item in ret.AnyShow["list"])
                {
                    idsList.Add(item.x.Id);
                }
                // Inventory rows are matched by SID against the check ids collected above, and
                // rows with RecycleBin set are excluded.
                var storageInventoryInfo = factory.Delegator.Hql<StorageInventory>("from StorageInventory where RecycleBin=0 and SID in (:idsList)").NamedParameter("idsList", idsList).List();
                SessionInfo session = GetSession();
                // This query returns the movement rows whose OperateTime equals the latest
                // OperateTime in the whole table, across all stock, not per item. Only the first
                // of them is read below.
                List<StorageOutAndIn> out2 = NhibernateHelper.Query<StorageOutAndIn>(tran.GetLastSession(), "from StorageOutAndIn where OperateTime= (SELECT max(OperateTime) FROM StorageOutAndIn)", new IHqlFilter[0], session);
                foreach (var si in storageInventoryInfo)
                {
                    // CheckState is true only if some movement exists and the latest one is no
                    // later than the row's ActionTime. Example: latest move at 10:00 gives true
                    // for ActionTime 11:00 and false for 09:00; an empty movement table gives
                    // false.
                    var storageCheckPurchDetail1 = new StorageCheckPurchDetail
                    {
                        SID = si.Id,
                        COID = (long)si.SN.COID,
                        CheckTime = (DateTime)si.ActionTime,
                        Checker = si.Maker,
                        CheckState = out2.Count <= 0 ? false : out2.First().OperateTime <= (DateTime)si.ActionTime ? true : false
                    };
                    // Each detail is saved through the transaction's session instead of
                    // factory.Delegator, one row per inventory record found.
                    tran.GetLastSession().Save(storageCheckPurchDetail1);
                }
            }
        }

        /// <summary>
        /// 修改盘点单
        /// </summary>
        public void StorageCheck_PartialUpdate(SysActionResult ret, MemberShip curr)
        {

            using (var tran = factory.Delegator.BeginTransaction())
            {
                // EndTime and FTime are marked Handled on every partial update, whatever value
                // arrives, so the default conversion is not run for either of them.
                ret.OnParseProp += new EventHandler<ParsePropEventArgs>((object sender, ParsePropEventArgs e) =>
                {
                    if (e.PropName == "EndTime")//盘点时间无数据不传过来
                    {
                        e.Handled = true;
                    }
                    if (e.PropName == "FTime")//盘点时间无数据不传过来
                    {
                        e.Handled = true;
                    }
                });
                // Loads the stored check by the parsed Id and sets IsCheck to true on it, so the
                // stored row is marked checked when this entity is parsed.
                ret.OnParseEntity += new EventHandler<ParseEntityEventArgs>((object sender, ParseEntityEventArgs e) =>
                {
                    if (e.Entity is StorageCheck)
                    {
                        var a = e.Entity as StorageCheck;
                        var sCheck = factory.Delegator.GetOne<StorageCheck>(a.Id);
                        sCheck.IsCheck = true;
                        factory.Delegator.Update(sCheck);
                    }
                });
                // From here on the steps match StorageCheck_Save: collect check ids, load
                // inventory rows and save one StorageCheckPurchDetail per row with the same
                // CheckState rule.
                PublicHelper.OutQueryExcel<StorageOutAndIn>(tran, "出入库记录一览", true, ret.ParsePropHandlers() + PublicHelper.ObjResolver_AddLeft("__", PropIndex.MakerIDName, PropIndex.Auditor));
                var idsList = new List<long>();
                foreach (JoinedRow<StorageCheck, Group, User, User> item in ret.AnyShow["list"])
                {
                    idsList.Add(item.x.Id);
                }
                var storageInventoryInfo = factory.Delegator.Hql<StorageInventory>("from StorageInventory where RecycleBin=0 and SID in (:idsList)").NamedParameter("idsList", idsList).List();
                // Same table-wide latest-movement query as in StorageCheck_Save, with GetSession()
                // passed inline.
                List<StorageOutAndIn> out2 = NhibernateHelper.Query<StorageOutAndIn>(tran.GetLastSession(), "from StorageOutAndIn where OperateTime= (SELECT max(OperateTime) FROM StorageOutAndIn)", new IHqlFilter[0],GetSession());
                foreach (var si in storageInventoryInfo)
                {
                    var storageCheckPurchDetail1 = new StorageCheckPurchDetail
                    {
                        SID = si.Id,
                        COID = (long)si.SN.COID,
                        CheckTime = (DateTime)si.ActionTime,
                        Checker = si.Maker,
                        CheckState = out2.Count <= 0 ? false : out2.First().OperateTime <= (DateTime)si.ActionTime ? true : false
                    };
                    tran.GetLastSession().Save(storageCheckPurchDetail1);
                }
            }
        }

        #endregion

        /// <summary>
        /// 盘点明细修改
        /// </summary>
        public void SCheckDetails_PartialUpdate(SysActionResult ret, MemberShip curr)
        {
            using (var tran = factory.Delegator.BeginTransaction())
            {
                ret.OnParseEntity += new EventHandler<ParseEntityEventArgs>((object sender, ParseEntityEventArgs e) =>
                {
                    if (e.Entity is StorageCheckDetails)
                    {
                        var check = e.Entity as StorageCheckDetails;
                        // checkDetails is the stored record and check is the incoming one; their
                        // Flat values are compared to price the difference.
                        var checkDetails = factory.Delegator.GetOne<StorageCheckDetails>(check.Id);
                        // When the stored Flat is positive, only the change is priced. The unit
                        // price comes from the SpecialPrice found through the stored detail's
                        // SIDDetailss.SN.COID and that GoodsContrast's AccountNumber.
                        if (checkDetails.Flat > 0)
                        {
                            // Example: stored Flat 10, new Flat 14, Unit 5 gives Profit 20 and
                            // Loss 0; new Flat 7 gives Loss -15 and Profit 0. A loss keeps its
                            // negative sign.
                            if ((check.Flat - checkDetails.Flat) > 0)
                            {
                                check.Profit = (check.Flat - checkDetails.Flat) * factory.Delegator.GetOne<SpecialPrice>(factory.Delegator.GetOne<GoodsContrast>(factory.Delegator.GetOne<StorageCheckDetails>(check.Id).SIDDetailss.SN.COID).AccountNumber).Unit;
                                check.Loss = 0;
                            }
                            else
                            {
                                // The difference here is zero or negative, so Loss is stored as
                                // zero or a negative amount and Profit is cleared.
                                check.Loss = (check.Flat - checkDetails.Flat) * factory.Delegator.GetOne<SpecialPrice>(factory.Delegator.GetOne<GoodsContrast>(factory.Delegator.GetOne<StorageCheckDetails>(check.Id).SIDDetailss.SN.COID).AccountNumber).Unit;
                                check.Profit = 0;
                            }
                        }
                        else
                        {
                            // With a stored Flat of zero or less, the full new Flat is priced.
                            // Only one of Profit or Loss is set, and the other keeps whatever
                            // value arrived with the entity.
                            if (check.Flat > 0)
                            {
                                check.Profit = check.Flat * factory.Delegator.GetOne<SpecialPrice>(factory.Delegator.GetOne<GoodsContrast>(factory.Delegator.GetOne<StorageCheckDetails>(check.Id).SIDDetailss.SN.COID).AccountNumber).Unit;
                            }
                            else
                            {
                                check.Loss = check.Flat * factory.Delegator.GetOne<SpecialPrice>(factory.Delegator.GetOne<GoodsContrast>(factory.Delegator.GetOne<StorageCheckDetails>(check.Id).SIDDetailss.SN.COID).AccountNumber).Unit;
                            }
                        }
                        // The purchase-detail row linked through the stored detail's PurchId is
                        // marked CheckState true every time a detail is updated.
                        var sCheckPurcDetails = factory.Delegator.GetOne<StorageCheckPurchDetail>(factory.Delegator.GetOne<StorageCheckDetails>(check.Id).PurchId.Id);
                        sCheckPurcDetails.CheckState = true;
                        factory.Delegator.Update(sCheckPurcDetails);
                        // The inventory row behind the stored detail's SIDDetailss is reloaded and
                        // passed to Update.
                        factory.Delegator.Update(factory.Delegator.GetOne<StorageInventory>(factory.Delegator.GetOne<StorageCheckDetails>(check.Id).SIDDetailss.Id));
                    }
                });
            }
        }

        /// <summary>
        /// 盘点详情信息导出
        /// </summary>
        public void StorageCheckDetails_Excel(SysActionResult ret, MemberShip curr)
        {
            using (var tran = factory.Delegator.BeginTransaction())
            {
                string FileName = "盘点详情信息";
                // sortArray is a comma-separated list of column headers and must be present; a
                // missing parameter makes Split throw a NullReferenceException.
                Array HeadData = Request.QueryString["sortArray"].Split(',');
                // Traversal is true only when bb is exactly "1". A missing bb parameter throws on
                // ToString.
                bool Traversal = Request.QueryString["bb"].ToString() == "1" ? true : false;
                // Both the Excel call here and the CSV call below receive the same headers, the
                // same file name and the StorageID and COID resolver.
                PublicHelper.OutQueryExcel<SpecialPrice>(tran, FileName, Traversal, ret.ParsePropHandlers() + PublicHelper.ObjResolver_AddLeft("__", PropIndex.StorageID, PropIndex.COID), HeadData);
                var list = ret.AnyShow["list"];
                // The items in ret.AnyShow["list"] are wrapped as a data source and then written
                // to CSV, with false passed in place of the Excel call's Traversal flag.
                IDataSource dataSource = new AnyShowDataSource() { Source = list };
                MELVABEXHelper.PublicHelper_Csv(tran, dataSource, HeadData, false, PublicHelper.ObjResolver_AddLeft("__", PropIndex.StorageID, PropIndex.COID), FileName);
            }
        }

        /// <summary>
        ///编辑保存订单商品属性
        /// </summary>
        public void ModelType_Save(SysActionResult ret, MemberShip curr)
        {
            using (var tran = factory.Delegator.BeginTransaction())
            {
                ret.OnParseEntity += new EventHandler<ParseEntityEventArgs>((object sender, ParseEntityEventArgs e) =>
                {
                    if (e.Entity is ModelTypeID)
                    {
                        var m = e.Entity as ModelTypeID;
                        // Only new entries (Id 0) are handled; an entity with an Id is parsed as
                        // sent.
                        if (m.Id == 0)
                        {
                            // The name is matched only among entries whose RecycleBin is false, so
                            // a recycled entry with the same name does not count as a match.
                            ModelTypeID mid = factory.Delegator.Hql<ModelTypeID>("from ModelTypeID where ModelName=:ModelName and  RecycleBin=:RecycleBin").NamedParameter("ModelName", m.ModelName).NamedParameter("RecycleBin", false).One();
                            if (mid == null)
                            {
                                // An unmatched new name always gets TypeId 1 here, not the highest
                                // TypeId plus one as in ExhibitionSave, and its TypeNo is "XH"
                                // followed by TwoSixOh.of(1).
                                m.TypeId = 1;
                                m.TypeNo = String.Concat("XH", TwoSixOh.of(m.TypeId));
                            }
                            else
                            {
                                // For a name that already exists, the stored Id, TypeId, TypeNo
                                // and ModelName are added to the parsed object so it binds to that
                                // row. JObject.Add throws if any of these keys is already present.
                                e.JObject.Add("Id", JToken.FromObject(mid.Id));
                                e.JObject.Add("TypeId", JToken.FromObject(mid.TypeId));
                                e.JObject.Add("TypeNo", JToken.FromObject(mid.TypeNo));
                                e.JObject.Add("ModelName", JToken.FromObject(mid.ModelName));
                            }
                        }
                    }
                });
            }
        }

        /// <summary>
        ///编辑保存订单展出
        /// </summary>
        public void ExhibitionSave(SysActionResult ret, MemberShip curr)
        {
            using (var tran = factory.Delegator.BeginTransaction())
            {
                // ModelName is read from Request.Params, and the match is limited to entries that
                // are not recycled.
                ModelTypeID MID = factory.Delegator.Hql<ModelTypeID>("from ModelTypeID where ModelName=:ModelName and RecycleBin=:RecycleBin").NamedParameter("ModelName", Request.Params["ModelName"]).NamedParameter("RecycleBin", false).One();
                // Both branches below run the same steps, so a new ModelTypeID is saved whether or
                // not this name already exists.
                if (MID == null)
                {
                    // The highest TypeId is searched over all rows, recycled ones included. With
                    // no rows at all, the first entry gets TypeId 1.
                    ModelTypeID mMaxID = factory.Delegator.Hql<ModelTypeID>("from ModelTypeID where TypeId=(SELECT max(TypeId) FROM ModelTypeID)").One();
                    if (mMaxID == null)
                    {
                        mMaxID = new ModelTypeID();
                        mMaxID.TypeId = 1;
                        mMaxID.TypeNo = String.Concat("XH", TwoSixOh.of(mMaxID.TypeId));
                        mMaxID.ModelName = Request.Params["ModelName"];
                        factory.Delegator.Save(mMaxID);
                    }
                    else
                    {
                        // The row with the highest TypeId is read again, and the new entry takes
                        // the next number. Example: a highest TypeId of 7 gives TypeId 8 with
                        // TypeNo "XH" followed by TwoSixOh.of(8).
                        ModelTypeID MaxID = factory.Delegator.Hql<ModelTypeID>("from ModelTypeID where TypeId=(SELECT max(TypeId) FROM ModelTypeID)").One();
                        ModelTypeID typeID = new ModelTypeID
                        {
                            TypeId = MaxID.TypeId + 1,
                            ModelName = Request.Params["ModelName"]
                        };
                        typeID.TypeNo = String.Concat("XH", TwoSixOh.of(typeID.TypeId));
                        factory.Delegator.Save(typeID);
                    }
                }
                else
                {
                    // A matched name takes the same path: TypeId 1 if the table is empty,
                    // otherwise the highest TypeId plus one.
                    ModelTypeID MaxID = factory.Delegator.Hql<ModelTypeID>("from ModelTypeID where TypeId=(SELECT max(TypeId) FROM ModelTypeID)").One();
                    if (MaxID == null)
                    {
                        MaxID = new ModelTypeID();
                        MaxID.TypeId = 1;
                        MaxID.TypeNo = String.Concat("XH", TwoSixOh.of(MaxID.TypeId));
                        MaxID.ModelName = Request.Params["ModelName"];
                        factory.Delegator.Save(MaxID);
                    }
                    else
                    {
                        ModelTypeID typeID = new ModelTypeID
                        {
                            TypeId = MaxID.TypeId + 1,
                            ModelName = Request.Params["ModelName"]
                        };
                        typeID.TypeNo = String.Concat("XH", TwoSixOh.of(typeID.TypeId));
                        factory.Delegator.Save(typeID);
                    }
                }
            }
        }

        /// <summary>
        ///编辑修改订单展出
        /// </summary>
        public void ExhibitionUpdate(SysActionResult ret, MemberShip curr)
        {
            // Runs the same steps as ExhibitionSave, so an update also saves a new ModelTypeID
            // numbered after the current highest TypeId.
            using (var tran = factory.Delegator.BeginTransaction())
            {
                // Same non-recycled name lookup as ExhibitionSave; both of its branches below also
                // lead to the same new entry being saved.
                ModelTypeID MID = factory.Delegator.Hql<ModelTypeID>("from ModelTypeID where ModelName=:ModelName and RecycleBin=:RecycleBin").NamedParameter("ModelName", Request.Params["ModelName"]).NamedParameter("RecycleBin", false).One();
                if (MID == null)
                {
                    ModelTypeID mMaxID = factory.Delegator.Hql<ModelTypeID>("from ModelTypeID where TypeId=(SELECT max(TypeId) FROM ModelTypeID)").One();
                    if (mMaxID == null)
                    {
                        mMaxID = new ModelTypeID();
                        mMaxID.TypeId = 1;
                        mMaxID.TypeNo = String.Concat("XH", TwoSixOh.of(mMaxID.TypeId));
                        mMaxID.ModelName = Request.Params["ModelName"];
                        factory.Delegator.Save(mMaxID);
                    }
                    else
                    {
                        ModelTypeID MaxID = factory.Delegator.Hql<ModelTypeID>("from ModelTypeID where TypeId=(SELECT max(TypeId) FROM ModelTypeID)").One();
                        ModelTypeID typeID = new ModelTypeID
                        {
                            TypeId = MaxID.TypeId + 1,
                            ModelName = Request.Params["ModelName"]
                        };
                        typeID.TypeNo = String.Concat("XH", TwoSixOh.of(typeID.TypeId));
                        factory.Delegator.Save(typeID);
                    }
                }
                else
                {
                    ModelTypeID MaxID = factory.Delegator.Hql<ModelTypeID>("from ModelTypeID where TypeId=(SELECT max(TypeId) FROM ModelTypeID)").One();
                    if (MaxID == null)
                    {
                        MaxID = new ModelTypeID();
                        MaxID.TypeId = 1;
                        MaxID.TypeNo = String.Concat("XH", TwoSixOh.of(MaxID.TypeId));
                        MaxID.ModelName = Request.Params["ModelName"];
                        factory.Delegator.Save(MaxID);
                    }
                    else
                    {
                        ModelTypeID typeID = new ModelTypeID
                        {
                            TypeId = MaxID.TypeId + 1,
                            ModelName = Request.Params["ModelName"]
                        };
                        typeID.TypeNo = String.Concat("XH", TwoSixOh.of(typeID.TypeId));
                        factory.Delegator.Save(typeID);
                    }
                }
            }
        }
    }
}
