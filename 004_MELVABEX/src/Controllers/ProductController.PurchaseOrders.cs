/*
 * Serves the purchase-order pages and their JSON endpoints. The form action loads an existing
 * order or seeds a new one with zeroed statuses and a fresh bill number. The save action binds the
 * client and buyer, turns the posted item JSON into product-line rows, and saves or updates the
 * order with them. Both save paths run PartStorageBll first, so the storage status it derives from
 * the stored line quantities goes out with the same call. The Excel export adds one sheet per
 * month back to a fixed base date and registers its header columns. It then turns each order into
 * a string row and appends a title row before writing the table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using MELVABEX.Models.Entity;
using MELVABEX.Utils;
using System.Collections;
using Brivenex.QDF.IDAL;
using Brivenex.QDF.LinqToHqlProvider;
using NHibernate.Hql.Ast;
using Newtonsoft.Json.Linq;
using Common.Logging;
using System.Dynamic;
using System.IO;
using Newtonsoft.Json;
using NHibernate.Criterion;
using NHibernate.SqlCommand;

namespace MELVABEX.Controllers
{
    /// <summary>
    /// 产品管理
    /// </summary>
    public partial class ProductController : BaseController
    {
        #region 产品列表
        #endregion

        #region 产品分类


        #endregion

        #region 订单列表
        /// <summary>
        /// 订单列表
        /// </summary>
        /// <returns></returns>
        public ActionResult POIndex()
        {
            return View();
        }
        #endregion

        #region 订单添加/修改
        /// <summary>
        /// 订单添加/修改
        /// </summary>
        /// <returns></returns>
        public ActionResult POAdd()
        {
            DateTime date = DateTime.Now;
            var model = new PurchaseOrder();
            // An id above zero opens an existing order for editing. Zero, a negative value or
            // anything the helper turns into zero builds a blank new order instead.
            var id = Request.GetQueryString<long>("id");
            if (id > 0)
            {
                model = Factory.Repository.Load<PurchaseOrder>(id);
                // InitStorages receives the loaded order before the view flags below are read from
                // it.
                InitStorages(model);
                if (model.Enable == true)
                    ViewBag.Enable = 1;
                else
                    ViewBag.Enable = 0;
                if (model != null && model.BuyerAccount != null && model.BuyerAccount.Id != 0)
                {
                    // ViewBag.client and ViewBag.HandledBy below come from the same query on
                    // BuyerAccount.Id, so both hold the same user.
                    ViewBag.client = Factory.Repository.QueryOne<User>(o => o.Id == model.BuyerAccount.Id);
                }
                if (model.Client != null && model.Client.Id != 0)
                {
                    // Fills the Linkman slot with a single contact whose Customer is the order's
                    // client.
                    ViewBag.Linkman = Factory.Repository.QueryOne<Contacts>(o => o.Customer.Id == model.Client.Id);
                }
                if (model.BuyerAccount != null && model.BuyerAccount.Id != 0)
                {
                    ViewBag.HandledBy = Factory.Repository.QueryOne<User>(o => o.Id == model.BuyerAccount.Id);
                }
            }
            else
            {

                // A new order starts with every status at zero, state Init, rate 1 and zero
                // amounts. Its bill number comes from GetNewNo, using the time captured at the
                // top.
                ViewBag.Enable = 0;
                model.InvoiceType = 0;
                model.RemittanceStatus = 0;
                model.ProductionStatus = 0;
                model.SignStatus = 0;
                model.State = (int)StateEnum.Init;//订单状态为初始化
                model.Rate = 1;
                model.AdvanceDiscount = 0;
                model.TotalOrderAmount = 0;
                model.BillNo = GetNewNo(date);
            }
            return View(model);
        }
        #endregion


        #region 保存订单
        [HttpPost]
        public ActionResult SavePO(string items, PurchaseOrder model)
        {
            // The posted Client and BuyerAccount carry only ids. They are replaced by
            // repository-loaded entities, so the form must post Client.Id and BuyerAccount.Id. A
            // null reference from binding throws here.
            model.Client = Factory.Repository.Load<Customer>(model.Client.Id);
            model.BuyerAccount = Factory.Repository.Load<User>(model.BuyerAccount.Id);
            if (model.Id == 0)
            {
                // For a new order every parsed line passes through CalcProCount. The resulting
                // table goes to Save with the order, so the header and its lines are stored by one
                // call.
                Hashtable htItems = FormatHelper.Details<PurchaseOrderProducts>(items, (mo) =>
                {
                    CalcProCount(mo);
                }, null, true);
                // For a new order model.Id is still 0, so the state-90 branch of PartStorageBll
                // finds no lines and counts zero.
                PartStorageBll(model);
                return Json(Factory.Repository.Save(model, btItems: htItems));
            }
            else
            {
                PartStorageBll(model);
                PurchaseOrder oldModel = Factory.Repository.Load<PurchaseOrder>(model.Id);
                // These are the order's current lines outside the recycle bin. The resolver below
                // matches posted lines against them.
                var oldProducts = Factory.Repository.Query<PurchaseOrderProducts>(o => o.OrderId == model.Id && o.InRecycleBin == false);
                Hashtable htItems = FormatHelper.DetailsUpdate<PurchaseOrderProducts>(items, (mo) =>
                {
                    CalcProCount(mo);
                }, mo =>
                {
                    // Each posted line is matched by its "Id" to an existing row so the update
                    // applies to that row. An id with no match gets a fresh entity carrying that
                    // key. For example, a posted Id of 0 yields a new PurchaseOrderProducts with
                    // Id 0.
                    long key = Convert.ToInt64(mo["Id"]);
                    var product = oldProducts.FirstOrDefault(o => o.Id == key);
                    if (product != null)
                        return product;
                    else
                        return new PurchaseOrderProducts { Id = key };
                });
                return Json(Factory.Repository.Update(model, btItems: htItems));
            }
        }
        #endregion

        #region 订单详情
        /// <summary>
        /// 订单详情
        /// </summary>
        /// <returns></returns>
        public ActionResult PODetails()
        {

            return View();
        }
        #endregion

        #region 订单列表数据
        /// <summary>
        /// 订单列表数据
        /// </summary>
        /// <returns></returns>
        public ActionResult GridPOList()
        {
            // The filter JSON supplies the keyword, the sort orders and condition.clientId used
            // below.
            ViewModels viewModels = JsonConvert.DeserializeObject<ViewModels>(Request.GetQueryString("filter"));
            // Copied to a local so the event handlers below capture the membership present at
            // request time.
            var memberShip = this.memberShip;

            var pageData = new DataGridJson<PurchaseOrder>();
            DateTime date = DateTime.Now;
            int toMonth = MELVABEX.Utils.Validation.CurrentMonth;
            int yestMonth = date.AddDays(-1).Month;
            // The list holds one id. The filter drops orders whose BuyerAccount.Id equals
            // condition.clientId.
            List<long> oids = new List<long>();
            oids.Add(viewModels.condition.clientId);
            // Matches the keyword against the contract name or the client name, then sorts. It
            // keeps only orders whose DispatchInfo storage record count differs from its product
            // count, and pages by pageData.page and pageSize.
            SysActionResult ret = Factory.LinqPaging<PurchaseOrder>(p => new
            {
                p.Id,
                p.StorageState,
                p.State,
                p.ReceiptOfGoods,
                p.OutOfStock,
                p.DerateMonry,
                p.TaxMonry,
                p.AddTime,
                p.BillNo,//合同单号
                ClientName = p.Client.Name,//客户  
                CreatorAccountTrueName = p.AddBy.FullName,//经办人
                p.InvoiceType,//开票状态0为没开票，1已开票
                p.RemittanceStatus,//收款状态 0没收款，2已收款，1部分收款
                p.ProductionStatus,//生产状态  0没生产，1生产中，2已生产
                p.SignStatus,//签收状态  0没签收，1部分签收，2已签收
                p.TotalOrderAmount//合同金额
            }, o => (o.ContractName.Contains(viewModels.keyword)
                || o.Client.Name.Contains(viewModels.keyword)) && o.BuyerAccount.Id.NotIn(oids)
            , p => p.OrderBy(viewModels.sortOrders, true)
                .Where(o => o.DispatchInfo.StorageRecordCount != o.DispatchInfo.ProductCount)
                , pageData.page, pageData.pageSize
            );
            // At grid level the handler adds one CanAdd flag. For each row that is a PurchaseOrder
            // it adds CanEdit and CanDelete, checked against that order's id.
            ret.OnParseEntity += new EventHandler<ParseEntityEventArgs>((sender, args) =>
            {
                if (args.PropName == "Grid")
                    args.JObject.Add("CanAdd", memberShip.HasAuthorize(5053002L, 0L, AuthCheckBehavior.Return));

                if (args.PropName == "Row")
                {
                    PurchaseOrder m = args.Entity as PurchaseOrder;
                    if (m != null)
                    {
                        args.JObject.Add("CanEdit", memberShip.HasAuthorize(5053003L, m.Id, AuthCheckBehavior.Return));
                        args.JObject.Add("CanDelete", memberShip.HasAuthorize(5053004L, m.Id, AuthCheckBehavior.Return));
                    }
                }
            });
            ret.SetData("InvoicingStateFilter", MELVABEX.Utils.FormatHelper.EnumToST<Products.Invoicing>());//开票状态
            ret.SetData("ReceivablesFilter", MELVABEX.Utils.FormatHelper.EnumToST<Products.Receivables>());//收款状态
            ret.SetData("PrductFilter", MELVABEX.Utils.FormatHelper.EnumToST<Products.Prudction>());//生产状态
            ret.SetData("SignForFilter", MELVABEX.Utils.FormatHelper.EnumToST<Products.SignFor>());//签收状态
            // CreatorAccount is always written, falling back to an empty User so Id and TrueName
            // still appear. BuyerAccount is written only when present. Both are marked Handled, so
            // a null buyer produces no property at all.
            ret.OnParseProp += new EventHandler<ParsePropEventArgs>((sender, args) =>
            {
                if (args.PropName == "CreatorAccount")
                {
                    User user = args.Val as User;
                    if (user == null)
                        user = new User();
                    args.JObject.Add(args.PropName, new JObject(new JProperty("Id", user.Id), new JProperty("TrueName", user.FullName)));
                    args.Handled = true;
                }
                else if (args.PropName == "BuyerAccount")
                {
                    User user = args.Val as User;
                    if (user != null)
                        args.JObject.Add(args.PropName, new JObject(new JProperty("UserName", user.UserName), new JProperty("TrueName", user.FullName), new JProperty("Id", user.Id)));
                    args.Handled = true;
                }
            });
            return Json(ret, JsonRequestBehavior.AllowGet);
        }
        #endregion

        #region 获取订单根据id
        /// <summary>
        /// 获取订单根据id
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public ActionResult GetPOById(long id)
        {
            // Client and BuyerAccount come out as KeyValue/DataValue pairs of name and id.
            // DiscountRate is DerateMonry / TotalOrderAmount, so 50 off a 1000 total gives 0.05.
            // HaveTaxMonry is TotalOrderAmount - TaxMonry + DerateMonry, so 1000 - 130 + 50 gives
            // 920.
            var model = Factory.LinqLoad<PurchaseOrder>(p => new
            {
                p.Id,
                p.ContractDate,
                p.BillNo,
                p.IsProduct,
                p.DeliveryPlanDate,
                p.DerateMonry,
                p.PaymentWay,
                p.Linkman,
                client = new { KeyValue = p.Client.Name, DataValue = p.Client.Id },
                BuyerAccount = new { KeyValue = p.BuyerAccount.FullName, DataValue = p.BuyerAccount.Id },
                p.Rate,
                p.TaxMonry,
                p.Clew,
                p.PaymentType,
                p.Cause,
                p.Product,
                p.Warranty,
                p.Contacts,
                p.AdvanceDiscount,
                p.Desc,
                p.Items,
                p.ExpressOut,
                p.ExpressIn,
                p.ContractNumber,
                p.Status,
                p.State,
                DiscountRate = p.DerateMonry / p.TotalOrderAmount,//优惠率
                HaveTaxMonry = p.TotalOrderAmount - p.TaxMonry + p.DerateMonry - 0,

                p.InvoiceType,
                p.RemittanceStatus,
                p.ProductionStatus,
                p.SignStatus,
                p.WheatherTicket

            }, o => o.Id == id
            );
            // Attaches the order's lines that are outside the recycle bin. Each line's Id is
            // renamed pId.
            model.PurchaseOrderItems = Factory.LinqQueryable<PurchaseOrderProducts>(o => new
            {
                pId = o.Id,
                o.ProductName,
                o.Standard,
                o.Unit,
                o.Price,
                o.DiscountRate,
                o.DiscountMoney,
                o.TaxRate,
                o.TaxMonry,
                o.Money
            }, o => o.OrderId == id && o.InRecycleBin == false).ToList();
            return Json(model, JsonRequestBehavior.AllowGet);
        }
        #endregion

        #region 客户信息管理----------获取客户相关联系人信息(根据客户id) 

        /// <summary>
        /// 获取客户相关联系人信息(根据客户id)
        /// </summary>
        /// <param name="clientId"></param>
        /// <returns></returns>
        public ActionResult GetClientLinkManById(long clientId)
        {
            // Returns only the Name of each contact whose Customer is the given client.
            SysActionResult ret = Factory.LinqQuery<Contacts>(p => new
            {
                p.Name
            }, o => o.Customer.Id == clientId);
            return Json(ret, JsonRequestBehavior.AllowGet);
        }
        #endregion

        #region 获取客户业务
        /// <summary>
        /// 获取客户业务
        /// </summary>
        /// <param name="clientId"></param>
        /// <returns></returns>
        public ActionResult GetIndustryByClientId(long clientId)
        {
            // Returns the IndustryBusiness of the customer with the given id.
            SysActionResult ret = Factory.LinqQuery<Customer>(p => new
            {
                p.IndustryBusiness
            }, o => o.Id == clientId);
            return Json(ret, JsonRequestBehavior.AllowGet);
        }
        #endregion

        #region 列表导出

        public ActionResult ExportPO()
        {
            const string BaseTimeFormate = "2014/5/1";
            DateTime BaseTime = DateTime.Parse(BaseTimeFormate);

            DateTime CurrentMonthTime = DateTime.Now;
            // Whole days since the base date are divided by 30 and truncated. For example, 95 days
            // gives 3, so the loop below adds four sheets.
            int monthDiff = (int)((CurrentMonthTime - BaseTime).TotalDays / 30);//获取两个月相差多少

            //动态Excel设置 
            DataExportHelper dynamicEntity = new DataExportHelper(Server);
            // Each sheet created from a model is renamed with the shared DynamicSheetsHeaderTitle.
            dynamicEntity.CreateSheetModel = (sheetName) =>
            {
                dynamicEntity.SetSheetName(sheetName, dynamicEntity.DynamicSheetsHeaderTitle);
            };
            //将所有日期(Excel用)的不同月份放到不同Sheet里面
            for (int i = 0; i < monthDiff + 1; i++)
            {
                // Sheet i is named by the year and month i months before now. i = 0 is the current
                // month, i = 1 the previous one, and so on.
                dynamicEntity.AddSheetModels(CurrentMonthTime.AddMonths(i * -1).Year + "年" + CurrentMonthTime.AddMonths(i * -1).Month + "月");
            }

            //创建好Excel工作薄的表头
            dynamicEntity.Create();

            //创建Excel里面的序列号字段以及其他公式表字段
            dynamicEntity.AddCustomHandler = (sheet, isTitle, row, model, index) =>
            {
                //生成左边序列号
                CreateRowNum(sheet, isTitle, row, index);
                //生成不需要传值的字段
                CreateColumnNum(sheet, row, index, isTitle);
            };

            //将表头栏位与工作表栏位相关联
            CreateExportModelsToSheet(dynamicEntity);


            // Takes orders outside the recycle bin, newest first.
            var list =
                from ent in Factory.Repository.Query<PurchaseOrder>()
                where ent.InRecycleBin == false
                orderby ent.AddTime descending
                select ent;
            //Excel中在导出栏里面插入文件二级表头及表内容
            dynamicEntity.DataSourceList = list.AsEnumerable().Select(o => CreateStringTwoHead(dynamicEntity, o)).ToList().Concat(new[] { CreateStringTitle(dynamicEntity) }).ToArray();
            //插入table到excel的方法
            CreateTable(dynamicEntity);
            // The data rows are built first and materialized by ToList. The title row from
            // CreateStringTitle is then concatenated as the last element of DataSourceList.
            return dynamicEntity.Export();
        }

        //生成左边序列号
        private static void CreateRowNum(NPOI.SS.UserModel.ISheet sheet, bool isTitle, NPOI.SS.UserModel.IRow row, int index)
        {
            // Data rows get index - 1 in column 0, so index 5 shows 4. Title rows are left blank
            // there.
            if (isTitle == false)
                row.CreateCell(0).SetCellValue(index - 1);
        }

        //生成不需要传值的字段
        private static void CreateColumnNum(NPOI.SS.UserModel.ISheet sheet, NPOI.SS.UserModel.IRow row, int index, bool isTitle)
        {
            // Only data rows get the formula. Title rows are untouched.
            if (isTitle == false)
            {
                //如果是第一期则不需要上一次的公式来做依据
                var haveToFormula = "AM3=IF(AD3=0,0,IF(AD3>AE2,(AD3-AE2)/20000*10000+10000,AE2)+AL2)/20000*10000+10000,AE2)))";
                // The formula goes into column 26 and is built around index. It reads the AC, AD
                // and AE columns of the same row and the AE and AL columns of row index - 1. The
                // fixed haveToFormula text is appended to it. With index 4, the text starts
                // "IF(AC4<=1,".
                row.CreateCell(26, NPOI.SS.UserModel.CellType.Formula).SetCellFormula(
                    "IF(AC" + index + "<=1,IF(AC" + index + "=1,IF(AD" + index + "=0,0,IF(AD" + index + ">AE3-1,(AD" + index + "-AE" + (index - 1) + ")/20000*10000+10000,AE" + (index - 1) + ")+AL" + (index - 1) + ")/20000*10000+10000,AE" + (index - 1) + ")),IF(AC" + index + "=0,0," + haveToFormula
                    );
            }
        }

        //插入table到excel的方法
        private static void CreateTable(DataExportHelper dynamicEntity)
        {
            // Writes one row per string array in DataSourceList on TitleSheet.
            dynamicEntity.XLSX.CreateDynamicRow<string[]>(dynamicEntity.TitleSheet, (row, model) =>
            {
                // This call passes true, so CreateStringCell writes the 序号 label into column 0 of
                // every row written here.
                CreateStringCell(row, (result) =>
                {
                    //循环表中的单条数据
                    model.ToList().ForEach(o =>
                    {
                        // LastCellNum is 1 once column 0 holds the label, so the array's values
                        // land from column 1 onward in order.
                        var cell = result.CreateCell(result.LastCellNum);
                        //列宽跟随表中文字内容或者数据内容自适应调整
                        result.Sheet.AutoSizeColumn(cell.ColumnIndex);
                        //文本换行
                        cell.CellStyle.WrapText = true;
                        cell.SetCellValue(o);
                    });

                }, true);

            }, dynamicEntity.DataSourceList);
        }


        //插入方法
        private static void CreateExportModelsToSheet(DataExportHelper dynamicEntity)
        {
            //产品明细
            Products product = new Products();
            PurchaseReceipt purchaseReceipt = new PurchaseReceipt();
            PurchaseOutStorage purchaseOutStorage = new PurchaseOutStorage();
            // Six header columns are registered in the same order as the six leading values built
            // by CreateStringTwoHead. Keep the two lists aligned when adding or removing a column.
            dynamicEntity.AddSheetExportModels(
                new DataGridExportHeaderInfo()
                {
                    PropName = product.C("Code"),
                    PropText = "产品编码"
                });
            dynamicEntity.AddSheetExportModels(
                new DataGridExportHeaderInfo()
                {
                    PropName = purchaseOutStorage.C("Logistics"),
                    PropText = "物流公司"
                });
            dynamicEntity.AddSheetExportModels(
                new DataGridExportHeaderInfo()
                {
                    PropName = purchaseOutStorage.C("ExpressCode"),
                    PropText = "物流单号"
                });
            dynamicEntity.AddSheetExportModels(
                new DataGridExportHeaderInfo()
                {
                    PropName = purchaseReceipt.C("Count"),
                    PropText = "收货数量"
                });
            dynamicEntity.AddSheetExportModels(
                new DataGridExportHeaderInfo()
                {
                    PropName = purchaseOutStorage.C("Count"),
                    PropText = "发货数量"
                });
            // This literal PropName is the one CreateStringTitle renames to "No".
            dynamicEntity.AddSheetExportModels(
                new DataGridExportHeaderInfo()
                {
                    PropName = "ContractNumberHead",
                    PropText = "合同号"
                });
        }

        //给Excel内容添加第二表头及序列化
        private static string[] CreateStringTwoHead(DataExportHelper dynamicEntity, PurchaseOrder model)
        {

            //填内容
            return new object[] { 
                //产品编码
                model.DispatchInfo.ProductCode,
                //物流公司
                model.DispatchInfo.logistics,
                //物流单号
                model.DispatchInfo.ExpressCode,
                //收货数量
                model.ReceiptOfGoods,
                //发货数量
                model.OutOfStock,
                //合同号
                model.ContractNumber
            }.Select(o => Convert.ToString(o)).Concat(CreateStringContent(dynamicEntity, model)).ToArray();

        }


        //创建变动的表格填充内容
        private static string[] CreateStringContent(DataExportHelper dynamicEntity, PurchaseOrder model)
        {

            //填内容
            return dynamicEntity.Result2ExportModels.Where(o => o.isTitle == false).Select(o =>
            {
                // Produces one string per non-title export model.
                foreach (var item in dynamicEntity.Result2ExportModels)
                {
                    if (item.PropName.Contains("客户"))
                        model.Client.ContaineModel(item.PropName.Replace("客户", ""));

                    if (item.PropName.Contains("回款"))
                        model.Receipts.Select(p => p.ContaineModel(item.PropName.Replace("回款", ""))).FirstOrDefault();

                    if (item.PropName.Contains("订单"))
                        model.ContaineModel(item.PropName.Replace("订单", ""));
                }
                // Joins the values for the current export model, collapses each ",," to "," and
                // trims trailing commas. For example, "a,,b," becomes "a,b". Replace scans without
                // overlap, so "a,,,b" becomes "a,,b".
                var strArray = dynamicEntity.DataSource.Select(p => o.ContaineModel(p.Value)).ToArray();
                return string.Join(",", strArray).Replace(",,", ",").TrimEnd(',');
            }).ToList().ToArray();
        }

        //创建固定的Excel标题
        private static string[] CreateStringTitle(DataExportHelper dynamicEntity)
        {
            // Produces one string per title export model.
            return dynamicEntity.Result2ExportModels.Where(o => o.isTitle == true).Select(o =>
            {
                // Rewrites PropName on the shared non-title models, so the change is seen by every
                // later reader of Result2ExportModels. The data rows are unaffected because they
                // were already materialized before this runs.
                foreach (var item in dynamicEntity.Result2ExportModels)
                {
                    if (item.isTitle == false)
                    {
                        if (item.PropName == "ContractNumberHead")
                            item.PropName = "No";//合同序号

                        if (item.PropName == "ClientName")
                            item.PropName = "返点";
                    }
                }
                // Joins the title values and collapses ",," pairs, without trimming trailing
                // commas.
                return string.Join(",", dynamicEntity.DataSource.Select(p => o.ContaineModel(p.Value))).Replace(",,", ",");
            }).ToArray();
        }

        //创建表格的一个个字符串单元格处理
        private static void CreateStringCell(NPOI.SS.UserModel.IRow row, Action<NPOI.SS.UserModel.IRow> result, bool isTitle)
        {
            // Data rows are numbered RowNum - 3, so row 4 shows 1. Title rows get the 序号 label.
            // The callback then fills the remaining cells.
            if (isTitle == false)
                row.CreateCell(0).SetCellValue(row.RowNum - 3);
            else
                row.CreateCell(0).SetCellValue("序号");

            result(row);
        }
        #endregion

        #region 删除选中订单
        /// <summary>
        /// 删除选中订单
        /// </summary>
        /// <param name="deleteIds"></param>
        /// <returns></returns>
        [HttpPost]
        public ActionResult DelPOList(List<long> deleteIds)
        {
            var factory = Factory;
            // Only orders with State 0 are moved to the recycle bin. Other ids are skipped without
            // notice, and the response is true either way.
            factory.Repository.Query<PurchaseOrder>(o => o.Id.In(deleteIds)).ForEach(m =>
            {
                if (m.State == 0)
                {
                    m.InRecycleBin = true;
                    factory.Repository.Update(m);
                }
            });
            // A single SubmitChange commits every flagged order together.
            factory.Repository.SubmitChange();
            return Json(true);
        }
        #endregion

        #region 文件上传
        /// <summary>
        /// 文件上传
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public ActionResult UploadAttachment(long PurchaseOrderId = 1)
        {
            #region 上传文件
            // PurchaseOrderId defaults to 1 when the request does not supply one.
            UploadedFile[] files = Uploader.GetUploads(Request);

            //处理多文件上传
            if (files != null && files.Count() > 0)
            {
                for (int i = 0; i < files.Count(); i++)
                {
                    UploadedFile uploadedFile = files[i];

                    // Invalid files are skipped, yet the response still reports success.
                    if (uploadedFile.IsValid())
                    {
                        uploadedFile.FileNameForceToLower();

                        String folderName = "AttachmentFile";

                        #region 保存附件到数据表
                        PurchaseOrderUpload upload = new PurchaseOrderUpload();
                        upload.OrderInfo = Factory.Repository.Load<PurchaseOrder>(PurchaseOrderId);
                        upload.Name = uploadedFile.FileName;
                        // The extension is the part of the content type after "/", so "image/png"
                        // gives ".png". A content type without "/" throws
                        // IndexOutOfRangeException.
                        upload.FileExt = "." + uploadedFile.ContentType.Split(new string[] { "/" }, StringSplitOptions.RemoveEmptyEntries)[1];
                        // SaveAs returns the stored path, which is recorded on the upload row.
                        upload.FilePath = uploadedFile.SaveAs(folderName, "/Content/UpFiles/");
                        Factory.Repository.Save(upload);
                        // Each file is committed on its own, so a later failure does not undo
                        // earlier files.
                        Factory.Repository.SubmitChange();
                        #endregion

                    }
                }
            }
            #endregion

            var result = new
            {
                msg = "上传成功！",
                success = true
            };

            return Json(result, JsonRequestBehavior.AllowGet);
        }

        #endregion


        #region 订单状态详细

        public ActionResult OrderDetail(string Status)
        {
            // Only an empty string is kept out. A null Status still passes and sets ViewBag.status
            // to null.
            if (Status != "")
                ViewBag.status = Status;
            return View();
        }

        #endregion

        #region 根据订单id获取该订单下的产品单号

        public ActionResult POGetProductNumber(long orderId)
        {
            // Returns every line of the order regardless of InRecycleBin.
            var mode = from ent in Factory.Repository.Query<PurchaseOrderProducts>()
                       where ent.OrderId == orderId
                       select new
                       {
                           ent.ProductName,
                           ent.Standard,
                           ent.Unit,
                           ent.Number,
                           ent.Price
                       };
            return Json(mode.ToList(), JsonRequestBehavior.AllowGet);
        }

        #endregion


        #region 订单入库业务逻辑

        /// <summary>
        /// 分仓库
        /// </summary>
        /// <param name="model"></param>
        public void PartStorageBll(PurchaseOrder model)
        {
            // State 3 only sets the status text. Quantities are counted only for state 90.
            if (model.State == 3)
            {
                model.Status = "审核通过";
            }

            if (model.State == 90)
            {
                int ProductCount = 0;
                int PutStorageCount = 0;
                // Quantities are read from the stored lines, not from the items posted in the same
                // request.
                var details = Factory.Repository.Query<PurchaseOrderProducts>(o => o.OrderId == model.Id && o.InRecycleBin == false);
                details.ForEach(mo =>
                {
                    ProductCount += Convert.ToInt32(mo.Number);
                    PutStorageCount += Convert.ToInt32(mo.PutStorageNumber);
                });
                model.Status = "部分入库";
                // All stored moves the order to State 91 with StorageState 1. Otherwise it stays
                // at 90 with StorageState 2. For example, 10 ordered and 4 stored gives 部分入库 and
                // StorageState 2.
                if (ProductCount - PutStorageCount == 0)
                {
                    model.Status = "已入库";
                    model.StorageState = 1;
                    model.State = 91;
                }
                else
                {
                    model.Status = "部分入库";
                    model.StorageState = 2;
                }
                // With no lines, or all counts zero, the branch above still sets State 91 and
                // StorageState 1. Only the status text is reset to 审核通过.
                if (ProductCount == 0 && PutStorageCount == 0)
                {
                    model.Status = "审核通过";
                }
            }
        }
        #endregion
    }
}
