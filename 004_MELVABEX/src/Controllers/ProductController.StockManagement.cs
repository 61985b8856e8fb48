using MELVABEX.Models.Entity;
using MELVABEX.Utility;
using MELVABEX.Utils;
using Brivenex.QDF.Core.Collections;
using Newtonsoft.Json.Linq;
using Spring.Context.Support;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using System.Web;
using System.Web.Mvc;

namespace MELVABEX.Controllers
{
    public partial class ProductController : BaseController
    {
        #region 出库单管理
        //出库单管理
        public ActionResult StorageOutAndIn()
        {
            return View();
        }

        //展示出库单
        public Object GetOutAndInList(string page, string rows, string action)
        {
            // The absolute URI without its query, returned to the client as getServer.
            string getServer = Request.Url.AbsoluteUri.Substring(0, Request.Url.AbsoluteUri.Length - Request.Url.Query.Length);
            // Filled with one view model per bill on the returned page; when the page is empty the
            // JSON carries an empty rows array.
            IList<StorageOutAndInBillView> SOAIBlist = new List<StorageOutAndInBillView>();
            //actionType为出库(0)
            string actType = Request.Params["actType"] == null ? null : Request.Params["actType"].ToString();
            //Product为商品模块(4)
            string actModule = Request.Params["actModule"] == null ? null : Request.Params["actModule"].ToString();
            //按批次进行查询
            string byGroupNo = Request.Params["byGroupNo"] == null ? null : Request.Params["byGroupNo"].ToString();
            // Seed predicate that accepts every bill, so each filter below can be ANDed on; with
            // no filters the service pages over all bills.
            Expression<Func<StorageOutAndInBill, bool>> wherelambda = wleft => true;
            // actType goes through Convert.ToInt32, so a non-numeric value throws FormatException,
            // which this action does not catch.
            if (!string.IsNullOrWhiteSpace(actType))
            {
                ParameterExpression parameterX = Expression.Parameter(typeof(StorageOutAndInBill), "wmiddle");
                // Built by hand as an expression tree so the service receives a query expression
                // rather than a delegate; for actType=0 it amounts to wmiddle => wmiddle.Type ==
                // 0.
                Expression<Func<StorageOutAndInBill, bool>> wright = Expression.Lambda<Func<StorageOutAndInBill, bool>>(Expression.Equal(Expression.Property(parameterX, "Type"), Expression.Constant(Convert.ToInt32(actType))), parameterX);
                wherelambda = wherelambda.And(wright);
            }
            if (!string.IsNullOrWhiteSpace(actModule))
            {
                ParameterExpression parameterX = Expression.Parameter(typeof(StorageOutAndInBill), "wmiddle");
                // Same pattern for the module, comparing ActionByGroup with the integer value of
                // actModule, e.g. actModule=4 gives wmiddle => wmiddle.ActionByGroup == 4.
                Expression<Func<StorageOutAndInBill, bool>> wright = Expression.Lambda<Func<StorageOutAndInBill, bool>>(Expression.Equal(Expression.Property(parameterX, "ActionByGroup"), Expression.Constant(Convert.ToInt32(actModule))), parameterX);
                wherelambda = wherelambda.And(wright);
            }
            // One parameter shared by the startTime and endTime lambdas built in the loop below.
            ParameterExpression parameter0 = Expression.Parameter(typeof(StorageOutAndInBill), "e");
            // Walks every query-string key; a key that matches no case in the switch, such as
            // byGroupNo, adds no condition.
            foreach (string item in Request.QueryString)
            {
                string itemValue = Request.QueryString[item];
                // Paging keys and the two keys already handled above are skipped so they are not
                // turned into a second condition.
                if (!(item == "page" || item == "rows" || item == "actType" || item == "actModule" || item == "total"))
                {
                    switch (item)
                    {
                        case "BillNo":
                        case "State":
                            ParameterExpression parameterY = Expression.Parameter(typeof(StorageOutAndInBill), "e");
                            // State is converted to int while BillNo stays a string; boxing both
                            // to object lets one Expression.Constant call serve both cases, and
                            // the constant then takes the runtime type of the value.
                            Expression<Func<StorageOutAndInBill, bool>> wrightting = Expression.Lambda<Func<StorageOutAndInBill, bool>>(Expression.Equal(Expression.Property(parameterY, item), Expression.Constant(item == "State" ? Convert.ToInt32(itemValue) : (object)itemValue)), parameterY);
                            wherelambda = wherelambda.And(wrightting);
                            break;
                        case "StorageId":
                            ParameterExpression parameterX = Expression.Parameter(typeof(StorageOutAndInBill), "wmiddle");
                            // StorageId is compared as an Int64 constant, so the query value must
                            // parse as a long.
                            Expression<Func<StorageOutAndInBill, bool>> wright = Expression.Lambda<Func<StorageOutAndInBill, bool>>(Expression.Equal(Expression.Property(parameterX, item), Expression.Constant(Convert.ToInt64(itemValue))), parameterX);
                            wherelambda = wherelambda.And(wright);
                            break;
                        case "startTime":
                            // startTime is an inclusive lower bound on ActionTime; the property is
                            // converted to DateTime? before the comparison.
                            Expression c3 = Expression.Constant(Convert.ToDateTime(itemValue));
                            Expression n3 = Expression.Convert(Expression.Property(parameter0, "ActionTime"), typeof(DateTime?));
                            var le = Expression.GreaterThanOrEqual(n3, c3);
                            var lambda3 = Expression.Lambda<Func<StorageOutAndInBill, bool>>(le, parameter0);
                            wherelambda = wherelambda.And(lambda3);
                            break;
                        case "endTime":
                            // endTime is an inclusive upper bound; a value with no time part
                            // converts to midnight, so rows later on that same day fall outside
                            // the range.
                            Expression c3_2 = Expression.Constant(Convert.ToDateTime(itemValue));
                            Expression n3_2 = Expression.Convert(Expression.Property(parameter0, "ActionTime"), typeof(DateTime?));
                            var le_2 = Expression.LessThanOrEqual(n3_2, c3_2);
                            var lambda3_2 = Expression.Lambda<Func<StorageOutAndInBill, bool>>(le_2, parameter0);
                            wherelambda = wherelambda.And(lambda3_2);
                            break;
                    }
                }
            }
            int total;
            IPagers<StorageOutAndInBill> list;
            // With a group number the service method taking byGroupNo is used and rows are sorted
            // by ID ascending; without one the plain list is sorted by ID descending.
            if (null != byGroupNo) //若非空，按批号进行出库单查询
            {
                #region 按批次进行查询

                // page and rows go through int.Parse, so a missing or non-numeric value throws
                // before any query runs.
                list = this.ProductService.SelectStorageOutAndInBillListByNo(wherelambda, int.Parse(page), int.Parse(rows), "Asc", "ID", byGroupNo);
                total = list.RecordTotal;
                #endregion
            }
            else
            {
                #region 按单号查询
                list = this.ProductService.SelectStorageOutAndInBillList(wherelambda, int.Parse(page), int.Parse(rows), "Desc", "ID");
                total = list.RecordTotal;
                #endregion
            }
            // Projects each bill to the view model; several view fields take values from
            // differently named entity fields (ContractNum from SupplyName, FromNo from
            // ContractNum, InId from SupplyId).
            foreach (StorageOutAndInBill item in list)
            {
                StorageOutAndInBillView SOAIBview = new StorageOutAndInBillView();
                SOAIBview.BillNo = item.BillNo;
                SOAIBview.ContractNum = item.SupplyName;
                SOAIBview.FromNo = item.ContractNum;
                SOAIBview.BillId = item.Id;
                // A null ContractId becomes 0 in the view rather than null.
                SOAIBview.FromId = item.ContractId == null ? 0 : Convert.ToInt64(item.ContractId);
                SOAIBview.StorageId = item.StorageId;
                SOAIBview.InId = item.SupplyId;
                SOAIBview.Direction = item.Direction;
                SOAIBview.Type = item.Type;
                SOAIBview.Remark = item.Remark;
                SOAIBview.ActionBy = item.ActionBy;
                SOAIBview.StateName = item.StateName;
                SOAIBview.ActionTime = item.ActionTime;
                SOAIBview.ActionByGroupName = item.ActionByGroupName;
                SOAIBview.ActionUserName = item.ActionByName;
                // A null ActionByGroup likewise becomes 0; otherwise its value is converted to
                // Int64.
                SOAIBview.ActionByGroup = item.ActionByGroup == null ? 0 : Convert.ToInt64(item.ActionByGroup);
                // The chained assignment gives both InventoryNumber and Number the bill's
                // TotalMoney.
                SOAIBview.InventoryNumber = SOAIBview.Number = item.TotalMoney;
                SOAIBview.State = item.State;
                SOAIBview.Version = item.Version;
                SOAIBview.AddBy = item.AddBy;
                SOAIBlist.Add(SOAIBview);
            }

            // getServer is serialised under its own name; AllowGet lets grids load this list with
            // a GET request.
            return Json(new { total = total, rows = SOAIBlist, getServer }, JsonRequestBehavior.AllowGet);
        }

        //根据出库单号展示出库单明细
        public object GetOutAndInDetalList(string byGroupNo)
        {
            // Optional free-text key; when present it narrows the detail lines of the group given
            // by byGroupNo.
            string searchKey = Request.Params["searchKey"] == null ? null : Request.Params["searchKey"].ToString();
            // Running sum of TotalMony over the returned lines; stays 0 when nothing matches or
            // byGroupNo is null.
            decimal amount = 0.0M;
            Expression<Func<StorageOutAndIn, bool>> wherelambda = wleft => true;
            // Without byGroupNo no query runs; the else branch answers with an empty list, total 0
            // and amount 0.
            if (byGroupNo != null)
            {
                // Matches detail lines whose ActionByGroup, turned into a string, equals
                // byGroupNo; the closure captures byGroupNo.
                Expression<Func<StorageOutAndIn, bool>> wright = a => a.ActionByGroup.ToString()==byGroupNo;
                wherelambda = wherelambda.And(wright);
                if (searchKey != null)
                {
                    // Four Contains conditions ORed together and then ANDed onto the group filter,
                    // so a line matches when the key occurs in its product number, name, category
                    // or remark.
                    Expression<Func<StorageOutAndIn, bool>> r = a => a.ProductNo.Contains(searchKey);
                    Expression<Func<StorageOutAndIn, bool>> rn = a => a.ProductName.Contains(searchKey);
                    Expression<Func<StorageOutAndIn, bool>> rt = a => a.ProductCategory.Contains(searchKey);
                    Expression<Func<StorageOutAndIn, bool>> r3 = a => a.Remark.Contains(searchKey);
                    wherelambda = wherelambda.And(r.Or(rn).Or(rt).Or(r3));
                }
                // Fetches every matching line with no paging (the second argument is null), sorted
                // by ID ascending.
                IList<StorageOutAndIn> SOAIlist = this.ProductService.SelectStorageOutAndInAll(wherelambda, null, "ASC", "ID").ToList();
                foreach (StorageOutAndIn soai in SOAIlist)
                {
                    // Example: lines with TotalMony 10.5 and 4.5 give amount 15.0, returned beside
                    // the rows for the grid footer.
                    amount = amount + soai.TotalMony;
                }
                string getServer = Request.Url.AbsoluteUri.Substring(0, Request.Url.AbsoluteUri.Length - Request.Url.Query.Length);
                // total is the count of lines actually returned, since this list is not paged.
                return Json(new
                {
                    total = SOAIlist.Count(),
                    rows = SOAIlist,
                    getServer,
                    amount
                }, JsonRequestBehavior.AllowGet);
            }
            else
            {
                // Same response shape as the branch above so the client can read both alike.
                string getServer = Request.Url.AbsoluteUri.Substring(0, Request.Url.AbsoluteUri.Length - Request.Url.Query.Length);
                return Json(new
                {
                    total = 0,
                    rows = new List<StorageOutAndIn>(),
                    getServer,
                    amount
                }, JsonRequestBehavior.AllowGet);
            }
        }

        //保存出库单
        public ActionResult SaveStorageOutAndIn(string record, string jdata)
        {
            // Holds the success or failure text returned as JSON whatever happens in the try
            // block.
            string msg = "";
            try
            {
                // record arrives URL-encoded; it is decoded before being parsed as a JSON object.
                record = HttpUtility.UrlDecode(record);
                XDictionary data = new XDictionary();
                // The parsed object is loaded into an XDictionary, whose typed getters (String,
                // Int64, Decimal, Int32) read each field below.
                data.InitializeFromJObject(JObject.Parse(record));
                StorageOutAndInBill StorageOutAndInBills = new StorageOutAndInBill();
                StorageOutAndInBills.BillNo = data.String("BillNo");
                StorageOutAndInBills.Type = data.String("Type");
                StorageOutAndInBills.StorageId = data.Int64("StorageId");
                StorageOutAndInBills.StorageNo = data.String("StorageNo");
                StorageOutAndInBills.StorageName = data.String("StorageName");
                // The client's InId and InNo fields fill SupplyId and SupplyName, and Number fills
                // TotalMoney.
                StorageOutAndInBills.SupplyId = data.Int64("InId");
                StorageOutAndInBills.SupplyName = data.String("InNo");
                StorageOutAndInBills.TotalMoney = data.Decimal("Number");
                StorageOutAndInBills.Direction = data.Int32("Direction");
                StorageOutAndInBills.Remark = data.String("Remark");
                StorageOutAndInBills.ActionTime = DateTime.Now;
                // Audit fields come from the signed-in user held by MemberShip.Current.
                StorageOutAndInBills.ActionUserName = MemberShip.Current.UserName;
                StorageOutAndInBills.ActionTime = DateTime.Now;
                StorageOutAndInBills.ActionByName = MemberShip.Current.FullName;
                StorageOutAndInBills.ActionBy = MemberShip.Current;
                // The null-conditional leaves the group name and group id null when the user has
                // no group.
                StorageOutAndInBills.ActionByGroupName = MemberShip.Current.Group?.Name;
                StorageOutAndInBills.ActionByGroup = MemberShip.Current.Group?.Id.ToString();
                decimal inventoryNumber = data.Decimal("InventoryNumber");
                // InventoryNumber is capped at Number; e.g. InventoryNumber 12 with Number 10
                // stores 10, while 8 with 10 stores 8.
                StorageOutAndInBills.InventoryNumber = Math.Min(data.Decimal("InventoryNumber"), data.Decimal("Number"));
                StorageOutAndInBills.State = data.Int32("State");
                StorageOutAndInBills.Version = data.Int32("Version");
                StorageOutAndInBills.AddBy = MemberShip.Current;
                //保存出入库单
                this.ProductService.InsertOrUpdateStorageOutAndInBill(StorageOutAndInBills);
                //保存到出入库明细
                XDictionary data1 = new XDictionary();
                // jdata is a JSON array with one object per detail line; each becomes a
                // StorageOutAndIn row.
                JArray jsonData = JArray.Parse(jdata);
                foreach (JObject A in jsonData)
                {
                    // data1 is a single dictionary reused for every line and filled from the
                    // current object by ExtendJSonData.
                    this.ExtendJSonData(A, data1);
                    StorageOutAndIn soai = new StorageOutAndIn();
                    soai.StorageId = data1.Int64("StorageId");
                    // Each line is tied to the bill saved above through the bill's Id and BillNo.
                    soai.BillId = StorageOutAndInBills.Id;
                    soai.BillNo = StorageOutAndInBills.BillNo;
                    soai.ProductCategory = data1.String("ProductCategory");
                    soai.ProductNo = data1.String("ProductNo");
                    soai.SupplyId = data1.Int64("SupplyId");
                    soai.SupplyName = data1.String("SupplyName");
                    soai.ProductName = data1.String("ProductName");
                    soai.Standard = data1.String("Standard");
                    soai.Units = data1.String("Units");
                    soai.Price = data1.Decimal("Price");
                    soai.DiscountRate = data1.Decimal("DiscountRate");
                    soai.DiscountMoney = data1.Decimal("DiscountMoney");
                    soai.Money = data1.Decimal("Money");
                    soai.TaxRate = data1.Decimal("TaxRate");
                    soai.TaxMoney = data1.Decimal("TaxMoney");
                    soai.TotalMony = data1.Decimal("TotalMony");
                    // State, source, direction, type and group are copied from the header bill so
                    // every line agrees with it.
                    soai.State = StorageOutAndInBills.State;
                    soai.FromId = StorageOutAndInBills.FromId;
                    soai.FromNo = StorageOutAndInBills.FromNo;
                    soai.Number = data1.Decimal("Number");
                    soai.InventoryNumber = data1.Decimal("InventoryNumber");
                    // The storage name is looked up by the header's StorageId once per line; it is
                    // null when no storage has that id.
                    soai.StorageName = new EntityBiz<Storage>().FindById(StorageOutAndInBills.StorageId)?.Name;
                    soai.Direction = StorageOutAndInBills.Direction;
                    soai.Type = StorageOutAndInBills.Type;
                    soai.ActionByGroup = StorageOutAndInBills.ActionByGroup;
                    soai.ActionTime = data1.DateTime("ActionTime");
                    soai.ActionUserName = StorageOutAndInBills.ActionUserName;
                    // ActionBy on a line holds the user's Id as a string, while the bill holds the
                    // user object.
                    soai.ActionBy = StorageOutAndInBills.ActionBy.Id.ToString();
                    soai.ActionByName = StorageOutAndInBills.ActionByName;
                    soai.ActionByGroupName = StorageOutAndInBills.ActionByGroupName;
                    soai.Remark = data1.String("Remark");
                    soai.Version = data1.Int32("Version");
                    soai.AddBy = StorageOutAndInBills.AddBy;
                    this.ProductService.InsertOrUpdateStorageOutAndIn(soai);
                }
                // The success text is set only after every line has been passed to the service;
                // lines saved before an exception are not undone by this method.
                msg = "新建成功！";
            }
            catch (Exception e)
            {
                // Any failure (bad JSON, a missing field, a service error) is reported as the
                // failure text plus the exception message.
                msg = "新建失败！" + e.Message;
            }
            // Json without AllowGet, so this action answers POST requests only; a GET makes MVC
            // throw.
            return this.Json(new { msg });
        }

        //出库单管理条件查询
        public ActionResult GetStorageOutAndInListByQuery(string ContractNum, string StorageName, string StartDate, string EndDate, string Remark)
        {
            // Each filter is URL-decoded and put in ViewData for the view; dates default to the
            // text "null", the other fields to an empty string.
            ContractNum = HttpUtility.UrlDecode(ContractNum);
            ViewData["ContractNum"] = string.IsNullOrEmpty(ContractNum) ? "" : ContractNum;
            StorageName = HttpUtility.UrlDecode(StorageName);
            ViewData["StorageName"] = string.IsNullOrEmpty(StorageName) ? "" : StorageName;
            StartDate = HttpUtility.UrlDecode(StartDate);
            ViewData["StartDate"] = string.IsNullOrEmpty(StartDate) ? "null" : StartDate;
            EndDate = HttpUtility.UrlDecode(EndDate);
            ViewData["EndDate"] = string.IsNullOrEmpty(EndDate) ? "null" : EndDate;
            Remark = HttpUtility.UrlDecode(Remark);
            ViewData["Remark"] = string.IsNullOrEmpty(Remark) ? "" : Remark;
            return this.View();
        }

        //出库单关键词搜索
        public ActionResult GetStorageOutAndInListByKey(string KeyWord)
        {
            // The keyword is decoded and passed to the view, defaulting to an empty string.
            KeyWord = HttpUtility.UrlDecode(KeyWord);
            ViewData["KeyWord"] = string.IsNullOrEmpty(KeyWord) ? "" : KeyWord;
            return View();
        }
        #endregion

        #region 商品管理
        //获取商品列表
        public object GetProductList(string page, string rows, string action)
        {
            // Request URL without its query, returned to the client as url.
            string url = Request.Url.AbsoluteUri.Substring(0, Request.Url.AbsoluteUri.Length - Request.Url.Query.Length);
            int total;
            //初始化条件
            Expression<Func<Product, bool>> wherelambda = wmiddle => true;
            ParameterExpression parameter0 = Expression.Parameter(typeof(Product), "e");
            foreach (string item in Request.QueryString)
            {
                String itemValue = "";
                itemValue = Request.QueryString[item];
                if (!(item == "page" || item == "rows" || item == "total"))
                {

                    switch (item)
                    {
                        case "Standard":
                            Expression c1 = Expression.Constant(itemValue);
                            // The Standard key filters on the Spec property, by exact equality.
                            Expression n1 = Expression.Convert(Expression.Property(parameter0, "Spec"), typeof(string));
                            var lambda1 = Expression.Lambda<Func<Product, bool>>(Expression.Equal(n1, c1), parameter0);
                            wherelambda = wherelambda.And(lambda1);
                            break;
                        case "Name":
                            Expression c2 = Expression.Constant(itemValue);
                            // Name filters by exact equality, not by substring.
                            Expression n2 = Expression.Convert(Expression.Property(parameter0, "Name"), typeof(string));
                            var lambda2 = Expression.Lambda<Func<Product, bool>>(Expression.Equal(n2, c2), parameter0);
                            wherelambda = wherelambda.And(lambda2);
                            break;
                        case "UnitOfWeight":
                            // UnitOfWeight likewise filters by exact equality.
                            Expression c4 = Expression.Constant(Convert.ToString(itemValue));
                            Expression n4 = Expression.Convert(Expression.Property(parameter0, "UnitOfWeight"), typeof(string));
                            var lambda4 = Expression.Lambda<Func<Product, bool>>(Expression.Equal(n4, c4), parameter0);
                            wherelambda = wherelambda.And(lambda4);
                            break;

                    }
                }
            } 
            // Products are paged and sorted by Name ascending.
            IPagers<Product> P4 = this.ProductService.SelectProductList(wherelambda, int.Parse(page), int.Parse(rows), "Asc", "Name");
            
            IList<ProductId> PIlist = new List<ProductId>();
            // Projects each product to a ProductId view; LowerLimit and TopLimit take
            // LowestStockNum and HighestStockNum.
            foreach (Product item in P4)
            {

                ProductId PI = new ProductId();
                PI.HigherTead = item.HigherTead;
                PI.LowerLimit = item.LowestStockNum;
                PI.TopLimit = item.HighestStockNum;
                PI.LowerTead = item.LowerTead;
                PI.Standard = item.Spec;
                PI.UnitOfWeight = item.UnitOfWeight;
                // The displayed name is read from the DictionaryData entry NameID points to, not
                // from Product.Name; one lookup per row, null when the entry is missing.
                PI.Name = new EntityBiz<DictionaryData>().FindById(item.NameID)?.Data;
                // The category name is looked up per row while CategoryNo keeps the raw
                // CategoryId.
                PI.CategoryName = new EntityBiz<Category>().FindById(item.CategoryId)?.Name;
                PI.CategoryNo = item.CategoryId;
                PI.Code = item.No;
                PI.ID = item.Id;
                PIlist.Add(PI);
            }

            // total is the record total across all pages, not the size of this page.
            total = P4.RecordTotal;
            return Json(new
            {
                total,
                rows = PIlist,
                url

            }, JsonRequestBehavior.AllowGet);
        }

        public double getSmall(float a, float b, float c)
        {
            // Returns the smallest of the three values widened to double; e.g. (3, 1, 2): d = 1,
            // and 1 >= 2 is false, so 1 is returned. On a tie the later argument is taken.
            float d = a >= b ? b : a;
            return d >= c ? c : d;
        }

        //新建商品
        public ActionResult CreateNewProduct(string record)
        {
            string Msg;
            try
            {
                // record is URL-encoded JSON built by the product form.
                record = HttpUtility.UrlDecode(record);
                XDictionary data = new XDictionary();
                data.InitializeFromJObject(JObject.Parse(record));
                Product P = new Product();
                // Category is read as a decimal and cast to int, which truncates; e.g. 3.9 becomes
                // 3.
                P.CategoryId = (int)data.Decimal("Category");
                P.NameID = data.Int32("Name");
                // The product name is copied from the dictionary entry chosen by NameID; it is
                // null when no entry has that id.
                P.Name = new EntityBiz<DictionaryData>().FindById(P.NameID)?.Data;
                P.No = data.String("Code");
                P.Units = data.Int32("Units");
                P.GeneralCustomerPrice = data.Decimal("Price");
                P.Tax = data.Decimal("Tax");
                P.UnitOfWeight = data.String("UnitOfWeight");
                P.Purpose = data.String("Purpose");
                P.Others = data.String("Others");
                P.Spec = data.String("Standard");
                P.LowerTead = data.Decimal("LowerTead");
                P.HigherTead = data.Decimal("HigherTead");
                P.LowestStockNum = data.Decimal("LowerLimit");
                P.HighestStockNum = data.Decimal("TopLimit");
                // Each image field missing from the record is stored as an empty string rather
                // than null.
                P.Img1 = data.String("Img1") == null ? "" : data.String("Img1");
                P.Img2 = data.String("Img2") == null ? "" : data.String("Img2");
                P.Img3 = data.String("Img3") == null ? "" : data.String("Img3");
                P.Img4 = data.String("Img4") == null ? "" : data.String("Img4");
                P.Img5 = data.String("Img5") == null ? "" : data.String("Img5");
                P.Img6 = data.String("Img6") == null ? "" : data.String("Img6");
                P.ImgN = data.String("ImgN") == null ? "" : data.String("ImgN");
                this.ProductService.InsertOrUpdateProduct(P);
                Msg = "添加成功！";
            }
            catch (Exception e)
            {
                // Any exception while parsing or saving is reported in the message instead of
                // propagating.
                Msg = "添加失败！" + e.Message;
            }
            return this.Json(new
            {
                msg = Msg
            });
        }


        //编辑商品
        public ActionResult SaveProduct(string record)
        {
            // Unlike CreateNewProduct there is no try/catch here, so parse or save errors
            // propagate out of the action.
            string Msg;
            string urlRecord = record;
            record = HttpUtility.UrlDecode(record);
            XDictionary data = new XDictionary();
            data.InitializeFromJObject(JObject.Parse(record));
            // Loads the existing product by the record's ID; when none is found the first
            // assignment below throws NullReferenceException.
            Product P = this.ProductService.SelectProductByID(data.Int0("ID"));

            P.CategoryId = Convert.ToInt32(data.Decimal("Category"));
            P.NameID = data.Int32("Name");
            P.Name = new EntityBiz<DictionaryData>().FindById(P.NameID)?.Data;
            P.No = data.String("Code");
            P.Units = data.Int32("Units");
            P.GeneralCustomerPrice = data.Decimal("Price");
            P.Tax = data.Decimal("Tax");
            P.UnitOfWeight = data.String("UnitOfWeight");
            P.Purpose = data.String("Purpose");
            P.Spec = data.String("Standard");
            P.Others = data.String("Others");
            P.LowerTead = data.Decimal("LowerTead");
            P.HigherTead = data.Decimal("HigherTead");
            P.LowestStockNum = data.Decimal("LowerLimit");
            P.HighestStockNum = data.Decimal("TopLimit");
            // Image fields are copied as given, so a missing key stores whatever
            // XDictionary.String returns for it, unlike the empty-string defaults in
            // CreateNewProduct.
            P.Img1 = data.String("Img1");
            P.Img2 = data.String("Img2");
            P.Img3 = data.String("Img3");
            P.Img4 = data.String("Img4");
            P.Img5 = data.String("Img5");
            P.Img6 = data.String("Img6");
            P.ImgN = data.String("ImgN");
            this.ProductService.InsertOrUpdateProduct(P);
            Msg = "更新成功！";
            return this.Json(new
            {
                msg = Msg
            });
        }

        //删除商品
        public ActionResult DeleteProduct(string record)
        {
            // record carries just the product id as text.
            record = HttpUtility.UrlDecode(record);
            long IDvalue = Convert.ToInt64(record);
            Product product = this.ProductService.SelectProductByID(IDvalue);
            // Every contract detail is loaded and compared by product name, not id; any detail
            // whose product has the same name blocks the delete.
            IList<ContractDetails> list = this.ContractService.SelectContractItemList(p => true);
            string Msg;
            foreach (ContractDetails item in list)
            {
                if (item.Product?.Name == product.Name)
                {
                    Msg = product.Name + "已经被使用，删除失败";

                    return this.Json(new
                    {
                        msg = Msg
                    });
                }
            }
            // A soft delete: the row is kept and put into the recycle bin.
            product.InRecycleBin = true;
            // The product is saved with InRecycleBin set, so the row stays in the table.
            this.ProductService.InsertOrUpdateProduct(product);
            Msg = product.Name + "删除成功";
            return this.Json(new
            {
                msg = Msg
            });
        }

        //获取商品信息
        public ActionResult GetProductInfo(string record)
        {
            // record is URL-encoded JSON with Category and optional Units and Standard.
            record = HttpUtility.UrlDecode(record);
            JObject jo = JObject.Parse(record);
            // Missing Units or Standard become empty strings.
            string Units = jo["Units"] == null ? "" : jo["Units"].ToString();
            string Standard = jo["Standard"] == null ? "" : jo["Standard"].ToString();
            // Category is required; a record without it makes jo["Category"] null and ToString
            // throws.
            string category = jo["Category"].ToString();
            IList<Product> plist = this.ProductService.SelectProductAll();
            User ms = MemberShip.Current;
            // The new product code is produced by Code.CodeProduct from the user name, the full
            // product list and the category value.
            string code = Code.CodeProduct<Product>(ms.UserName, plist, category);
            // The category value is also looked up in the dictionary; its Data and Id are returned
            // as name and nameID.
            DictionaryData dd = this.CodeTableService.FindDictionaryDataByValue(category);
            // FindDictionaryDataByValue with an empty Units string may give null, and reading
            // du.Data then throws.
            DictionaryData du = this.CodeTableService.FindDictionaryDataByValue(Units);
            return this.Json(new
            {
                name = dd.Data,
                code = code,
                nameID = dd.Id,
                units = du.Data,
                standard = Standard
            });
        }
        #endregion

        #region 入库单管理
        //入库单管理
        public ActionResult StorageTrans()
        {
            return View();
        }

        //展示入库单
        public Object GetTransList(string page, string rows, string action)
        {
            // Request URL without its query, returned as getServer.
            string getServer = Request.Url.AbsoluteUri.Substring(0, Request.Url.AbsoluteUri.Length - Request.Url.Query.Length);
            int total;
            //初始化条件
            Expression<Func<StorageTrans, bool>> wherelambda = wleft => true;
            ParameterExpression parameter0 = Expression.Parameter(typeof(StorageTrans), "e");

            // Walks the query keys; unrecognised keys add no condition.
            foreach (string item in Request.QueryString)
            {
                string itemValue = Request.QueryString[item];
                if (!(item == "page" || item == "rows" || item == "total"))
                {
                    switch (item)
                    {
                        // OutStorageId is compared as an Int64, matching the out-bill Id stored on
                        // the transport.
                        case "OutStorageId":
                            var parameterX = Expression.Parameter(typeof(StorageTrans), "wmiddle");
                            var wright = Expression.Lambda<Func<StorageTrans, bool>>(Expression.Equal(Expression.Property(parameterX, item), Expression.Constant(Convert.ToInt64(itemValue))), parameterX);
                            wherelambda = wherelambda.And(wright);
                            break;
                        case "TransCompany":
                        case "TransNo":
                        case "State":
                        case "Remark":
                            // State is converted to int; TransCompany, TransNo and Remark are
                            // compared as exact strings.
                            var parameterY = Expression.Parameter(typeof(StorageTrans), "e");
                            Expression<Func<StorageTrans, bool>> wrightting = Expression.Lambda<Func<StorageTrans, bool>>(Expression.Equal(Expression.Property(parameterY, item), Expression.Constant(item == "State" ? Convert.ToInt32(itemValue) : (object)itemValue)), parameterY);
                            wherelambda = wherelambda.And(wrightting);
                            break;
                        case "startTime":
                            // startTime and endTime bound ArrivalTime inclusively on both ends.
                            Expression c3 = Expression.Constant(Convert.ToDateTime(itemValue));
                            Expression n3 = Expression.Convert(Expression.Property(parameter0, "ArrivalTime"), typeof(DateTime?));
                            var le = Expression.GreaterThanOrEqual(n3, c3);
                            var lambda3 = Expression.Lambda<Func<StorageTrans, bool>>(le, parameter0);
                            wherelambda = wherelambda.And(lambda3);
                            break;
                        case "endTime":
                            Expression c3_2 = Expression.Constant(Convert.ToDateTime(itemValue));
                            Expression n3_2 = Expression.Convert(Expression.Property(parameter0, "ArrivalTime"), typeof(DateTime?));
                            var le_2 = Expression.LessThanOrEqual(n3_2, c3_2);
                            var lambda3_2 = Expression.Lambda<Func<StorageTrans, bool>>(le_2, parameter0);
                            wherelambda = wherelambda.And(lambda3_2);
                            break;
                    }
                }
            }
            // Transports are paged and sorted by ID ascending.
            IPagers<StorageTrans> list = this.ProductService.SelectStorageTransList(wherelambda, int.Parse(page), int.Parse(rows), "Asc", "ID");
            total = list.RecordTotal;
            // The pager itself is serialised as rows, so the client gets the raw StorageTrans
            // entities.
            return Json(new
            {
                total = total,
                rows = list,
                getServer
            }, JsonRequestBehavior.AllowGet);
        }

        //根据运输单号查询运输明细
        public object GetTransDetalList(string byGroupNo)
        {
            // Sum of TotalMony over the returned detail lines; 0 when byGroupNo is null.
            decimal amount = 0.0M;
            Expression<Func<StorageOutAndIn, bool>> wherelamTi = item => true;
            if (byGroupNo != null)
            {
                // Same group match as GetOutAndInDetalList, without the free-text search.
                Expression<Func<StorageOutAndIn, bool>> wright = item => item.ActionByGroup.ToString()==byGroupNo;
                wherelamTi = wherelamTi.And(wright);
                // All matching lines are fetched unpaged, sorted by ID ascending.
                IList<StorageOutAndIn> STlist = this.ProductService.SelectStorageOutAndInAll(wherelamTi, null, "ASC", "ID").ToList();
                foreach (StorageOutAndIn st in STlist)
                {
                    // Example: lines of 3 and 7 give amount 10.
                    amount = amount + st.TotalMony;
                }
                string getServer = Request.Url.AbsoluteUri.Substring(0, Request.Url.AbsoluteUri.Length - Request.Url.Query.Length);
                // total is the number of lines returned.
                return Json(new
                {
                    total = STlist.Count,
                    rows = STlist,
                    getServer,
                    amount
                }, JsonRequestBehavior.AllowGet);
            }
            else
            {
                string getServer = Request.Url.AbsoluteUri.Substring(0, Request.Url.AbsoluteUri.Length - Request.Url.Query.Length);
                return Json(new
                {
                    total = 0,
                    rows = new List<StorageOutAndIn>(),
                    getServer,
                    amount
                }, JsonRequestBehavior.AllowGet);
            }
        }

        //新建入库单
        public ActionResult SaveStorageTrans(string record, string jdata)
        {
            // record holds the transport header as URL-encoded JSON; jdata holds the detail lines
            // to store.
            record = HttpUtility.UrlDecode(record);
            XDictionary data = new XDictionary();
            data.InitializeFromJObject(JObject.Parse(record));
            StorageTrans st = new StorageTrans();
            st.TransCompany = data.String("TransCompany");
            st.TransNo = data.String("TransNo");
            // ArrivalTime is the field the transport list filters on with startTime and endTime.
            st.ArrivalTime = data.DateTime("ArrivalTime");
            st.TransMoney = data.Int32("TransMoney");
            st.InNum = data.Decimal("InNum");
            st.State = data.Int32("State");
            st.Remark = data.String("Remark");
            // EditTime is set to the server time of this call.
            st.EditTime = DateTime.Now;
            
            //从出库单中获取存储单单号，查询存储单
            StorageOutAndInBill soaib = this.ProductService.FindStorageOutAndInBilByNo(data.String("OutNum"));
            // No out bill with the given OutNum: the method returns before anything is saved.
            if (soaib == null)
            {
                return this.Json(new
                {
                    msg = "添加失败，请先填写运输单来源的出库单号！"
                });
            }
            // State 2 is the value ProcessTransToStorageTotal gives a bill, so a bill already
            // carried into storage is refused here until DeleteStorageTrans sets it back to 0.
            if (soaib.State == 2)
            {
                return this.Json(new
                {
                    msg = "调用于存储的运输单据需要确认！"
                });
            }
            // The transport points to the out bill by its Id; UpdateStorageTrans and
            // DeleteStorageTrans reload the bill through this value.
            st.OutStorageId = soaib.Id;
            // The same OutNum key read as a string for the lookup above is stored here as a
            // decimal.
            st.OutNum = data.Decimal("OutNum");

            //保存入库管理stList
            this.ProductService.InsertOrUpdateStorageTrans(st);  
            
            // Cleared so the reply only carries the text ProcessTransToStorageTotal sets during
            // this call.
            msgOfAddStorageProduct = "";

            //创建存储单单号
            User ms = MemberShip.Current;
            // The storage code is generated from the user name and the transports already in state
            // 2 or higher.
            string storageCode = StorageCode.CodeProduct<StorageTrans>(ms.UserName, this.ProductService.SelectStorageTransList().Where(o => o.State >= 2).ToList(),"StorageTrans");
            //保存到存储单
            this.ProcessTransToStorageTotal(st, JArray.Parse(jdata), storageCode, soaib);

            // Returns whatever message ProcessTransToStorageTotal left in msgOfAddStorageProduct.
            return this.Json(new
            {
                msg = msgOfAddStorageProduct
            });
        }

        /// <summary>
        /// Turns detail lines into StorageTotal ledger rows, updates each line's stored quantity
        /// and group code, and finally sets the out bill and the transport to state 2 and saves
        /// both. Callers read the outcome from msgOfAddStorageProduct. With an empty array, as
        /// UpdateStorageTrans passes, no ledger rows are written and only the state updates run.
        /// </summary>
        public void ProcessTransToStorageTotal(StorageTrans st, JArray jsonData, string storageCode, StorageOutAndInBill soaib)
        {   
            // Group codes are storageCode + "000" + "000" + 1; e.g. storageCode "ABC" gives
            // "ABC0000001".
            string base0 = "000";
            // A line enters the while loop only when its Number exceeds its InventoryNumber; any
            // other line is skipped by continue.
            foreach (JObject A in jsonData)
            {
                int i = 0;
                // Both values must be present and InventoryNumber non-empty before they are
                // compared as decimals.
                if (A["Number"] != null && A["InventoryNumber"] != null && A["InventoryNumber"].ToString() != "" && Convert.ToDecimal(A["Number"]) > Convert.ToDecimal(A["InventoryNumber"])) i = 1;
                else continue;

                // In the first pass i == 1, which sets i to 0, so the loop body runs once for that
                // line.
                while (i > 0)
                {
                    // The stored detail line is reloaded by the ID in the JSON; if none is found,
                    // reading its ProductId throws NullReferenceException.
                    StorageOutAndIn storageProduct = this.ProductService.FindStorageOutAndInByItemID(Convert.ToInt64(A["ID"]));
                    StorageTotal st2 = new StorageTotal();
                    // Ledger rows go to the storage id held under a fixed key in
                    // StorageConstant.StorageId.
                    st2.StorageId = StorageConstant.StorageId["周口仓"];
                    st2.ProductId = storageProduct.ProductId;
                    st2.ProductName = storageProduct.ProductName;
                    st2.ProductNo = storageProduct.ProductNo;
                    st2.Standard = storageProduct.Standard;
                    st2.Units = storageProduct.Units;
                    // CheckState is the integer value of a State enum member.
                    st2.CheckState = Convert.ToInt32(State.未删除);
                    // The ledger row keeps the out bill's Id and BillNo so it can be traced back
                    // to the bill.
                    st2.OutId = soaib.Id;
                    st2.OutNo = soaib.BillNo;
                    // The line's ordered quantity, saved before the branch below reduces
                    // A["Number"].
                    decimal oldStation = Convert.ToDecimal(A["Number"]);//订单数量
                    
                    if (i == 1)//一个订单一个批次进入
                    {
                        i = 0;
                        // Single-batch case: the whole Number goes into the default group code and
                        // the detail line's InventoryNumber is set equal to its Number.
                        st2.GroupCode = storageCode + base0 + "000" + 1;//存储批次
                        st2.Inventory = Convert.ToDecimal(A["Number"]);//库存数量
                        storageProduct.InventoryNumber = storageProduct.Number;
                    }
                    else 
                    { //一个订单多个批次进入
 
                        // Batch split: the group code comes from the line's Direction, else the
                        // default; e.g. Number 10 and GroupByNumber 4 give a ledger row of 4, and
                        // A["Number"] drops to 6.
                        st2.GroupCode = A["Direction"] == null ? storageCode + base0 + "000" + 1 : A["Direction"].ToString();//存储批次
                        decimal n = Convert.ToDecimal(A["GroupByNumber"]);
                        st2.Inventory = Convert.ToDecimal(A["GroupByNumber"]);//库存数量
                        storageProduct.InventoryNumber = storageProduct.Number-oldStation;
                        A["Number"] = Convert.ToDecimal(A["Number"]) - n;//订单数量
                        // Direction and GroupByNumber are cleared on the JSON object to mark that
                        // batch as written.
                        A["Direction"] = null;// 标识已分配过存储批次
                        A["GroupByNumber"] = null;//已分配的存储批次已入存储单
                    }

                    // Requires the session key IsOverStorage; if it is absent, ToString on null
                    // throws. When it is "True" the ledger row and the detail line both take the
                    // full ordered quantity.
                    if (HttpContext.Session["IsOverStorage"].ToString()=="True")
                    {
                        st2.Inventory = oldStation; 
                        storageProduct.InventoryNumber = oldStation;
                    }
                    // The detail line records the group code and is saved before its ledger row.
                    storageProduct.ByGroup = st2.GroupCode;
                    this.ProductService.InsertOrUpdateStorageOutAndIn(storageProduct);
                    st2.AddBy = MemberShip.Current;//创建人
                    // The ledger row is saved with the current user as creator.
                    this.ProductService.InsertOrUpdateStorageTotal(st2);//保存到存储单   

                }

                // Builds one ledger row with the default group code for a line whose Number equals
                // its InventoryNumber.
                if (A["Number"] != null && A["InventoryNumber"] != null && A["InventoryNumber"].ToString() != "" && Convert.ToDecimal(A["Number"]) == Convert.ToDecimal(A["InventoryNumber"]))
                { 
                    StorageOutAndIn storageProduct = this.ProductService.FindStorageOutAndInByItemID(Convert.ToInt64(A["ID"]));
                    StorageTotal st2 = new StorageTotal();
                    st2.StorageId = StorageConstant.StorageId["周口仓"];
                    st2.ProductId = storageProduct.ProductId;
                    st2.ProductName = storageProduct.ProductName;
                    st2.ProductNo = storageProduct.ProductNo;                   
                    st2.Standard = storageProduct.Standard;
                    st2.Units = storageProduct.Units;
                    st2.OutId = soaib.Id;
                    st2.OutNo = soaib.BillNo;
                    st2.CheckState = Convert.ToInt32(State.未删除);
                    st2.GroupCode = storageCode + base0 +"000" +1;//存储批次
                    // The ledger quantity equals the line's Number, and the detail line's
                    // InventoryNumber is set to the same value.
                    st2.Inventory = Convert.ToDecimal(A["Number"]); //剩余库存为0
                    storageProduct.InventoryNumber = st2.Inventory;
                    storageProduct.ByGroup = storageCode+ base0 + "000" + 1;
                    // Same session override as above; the quantity stays the line's Number.
                    if (HttpContext.Session["IsOverStorage"].ToString() == "True")
                    { decimal oldStation = Convert.ToDecimal(A["Number"]);//订单数量
                        st2.Inventory = oldStation;
                        storageProduct.InventoryNumber = oldStation;
                    }
                    storageProduct.ByGroup = st2.GroupCode;                    
                    this.ProductService.InsertOrUpdateStorageOutAndIn(storageProduct);
                    st2.AddBy = MemberShip.Current;//创建人
                    this.ProductService.InsertOrUpdateStorageTotal(st2);//保存到存储单                       
                    continue;               
                }
            }
            // Set after the loop, whatever number of rows were written.
            msgOfAddStorageProduct = "添加成功！";

            // AddOtherValueFromRequest runs before the state is set and the bill saved, then the
            // same is done for the transport.
            this.AddOtherValueFromRequest(soaib);
            // State 2 on the bill makes SaveStorageTrans refuse it for another transport.
            soaib.State = 2;
            this.ProductService.InsertOrUpdateStorageOutAndInBill(soaib);//更新关联的出库单的出库状态为"待确认"  

            this.AddOtherValueFromRequest(st);
            // State 2 on the transport is what UpdateStorageTrans requires before it accepts
            // edits.
            st.State = 2;
            this.ProductService.InsertOrUpdateStorageTrans(st);//更新入库单的入库状态为"待确认"
        }

        //编辑(保存)入库单
        public ActionResult UpdateStorageTrans(string record,string checkState)
        {
            // record is URL-encoded JSON with the transport ID and its editable fields.
            record = HttpUtility.UrlDecode(record);
            XDictionary data = new XDictionary();
            data.InitializeFromJObject(JObject.Parse(record));
            // Loads the existing transport by ID; a missing one makes the next assignment throw.
            StorageTrans st = this.ProductService.SelectStorageTransById(data.Int0("ID"));
            // The edits are applied in memory before the state check, but nothing is saved when
            // that check fails.
            st.TransCompany = data.String("TransCompany");
            st.TransNo = data.String("TransNo");
            st.ArrivalTime = data.DateTime("ArrivalTime");
            st.TransMoney = data.Int32("TransMoney");
            st.InNum = data.Decimal("InNum");
            st.Remark = data.String("Remark");

            //判断此单据状态是否为"待确认"
            if (st.State != 2)
            {
                // Only transports in state 2 are accepted; any other state returns this message
                // without saving.
                return this.Json(new
                {
                    msg = "当前单据状态不准确！"
                });
            };
            // With checkState "confirm", ProcessTransToStorageTotal runs with an empty array, so
            // it writes no ledger rows; it saves the bill and this transport in state 2, which
            // also stores the edits above.
            if (checkState !=null && checkState =="confirm")
            {
                // The out bill is reloaded through OutStorageId so its state can be set again.
                ProcessTransToStorageTotal(st, new JArray(), "1", this.ProductService.SelectStorageOutAndInBillById(st.OutStorageId));// 新建存储单和批次，关联入库单到出库单
                return this.Json(new
                {
                    msg = msgOfAddStorageProduct
                });
            }
            //保存入库单管理stList
            this.ProductService.InsertOrUpdateStorageTrans(st);

            //修改存储单productList
            ProcessTransToStorageTotal(st, new JArray(), "1", this.ProductService.SelectStorageOutAndInBillById(st.OutStorageId));//新建存储单和批次，关联入库单到出库单
            // The non-confirm path saves the transport first and then runs the same state update,
            // but replies with a fixed success text instead of msgOfAddStorageProduct.
            return this.Json(new
            {
                msg = "更新成功！"
            });
        }

        //删除入库单
        public ActionResult DeleteStorageTrans(string record)
        {
            // record carries just the transport id as text.
            record = HttpUtility.UrlDecode(record);
            long ID = Convert.ToInt64(record);            
            // A missing transport makes st.OutStorageId throw on the next lookup.
            StorageTrans st = this.ProductService.SelectStorageTransById(ID);
            string Msg;

            //货物有可能多次出库，所以出库单状态要回到初始状态，但不能删除相关的入库单的数据
            //判断相关存储单的货物是否被操作
            StorageOutAndInBill soaib = this.ProductService.SelectStorageOutAndInBillById(st.OutStorageId);
                     
            StorageTotal ssss = this.ProductService.FindStorageTotalByItemID(soaib.Id);
            // FirstOrDefault() returns null when no code table entry has this Data, and reading
            // ChildID1 then throws. The same applies to "有出入库" below.
            var state1 = this.CodeTableService.SelectCodeTableAll(wleft => true, 1, 1, "ASC", "ID").Where(a => a.Data == "存储").FirstOrDefault().ChildID1;
            // Builds slinq => slinq.ChildID1 == state1 and fetches the dictionary entries that
            // match it.
            var parameter = Expression.Parameter(typeof(DictionaryData), "slinq");
            var right = Expression.Equal(Expression.Property(parameter, "ChildID1"), Expression.Constant(state1));
            var lamb = Expression.Lambda<Func<DictionaryData, bool>>(right, parameter);
            var resul = CodeTableService.SelectDictionaryDataByWhere(lamb);
            var state2 = this.CodeTableService.SelectCodeTableAll(wleft => true, 1, 1, "ASC", "ID").Where(a => a.Data == "有出入库").FirstOrDefault().ChildID2;
            // Same for ChildID2 against state2, giving a second set of entries.
            var parameter2 = Expression.Parameter(typeof(DictionaryData), "slinq");
            var right2 = Expression.Equal(Expression.Property(parameter2, "ChildID2"), Expression.Constant(state2));
            var lamb2 = Expression.Lambda<Func<DictionaryData, bool>>(right2, parameter2);
            var res = CodeTableService.SelectDictionaryDataByWhere(lamb2);

            // diss holds the entries whose Value is in either set, leaving out the one with Value
            // "remark"; each Value is used as a table name below.
            var diss = CodeTableService.SelectDictionaryDataByWhere(a => a.Value.ToString() != "remark"
                                              && (resul.Select(p => p.Value).Contains(a.Value) || res.Select(p => p.Value).Contains(a.Value)));


            // RecordParam carries only MasterDataId, the transport ID, and supplies the value
            // compared in each count query.
            XDictionary RecordParam = new XDictionary();
            RecordParam.Push("MasterDataId", ID); //入库ID
            string resultMessage = "";

            IList<RecordConfig> RecordList = this.RecordService.SelectRecordConfigList(" RecordNo = 'ycwl4'", "", "Asc");
            foreach (DictionaryData item in diss)
            {
                // Finds the relations whose SelfMasterTableName equals the entry's Value; single
                // quotes are doubled inside the SQL text.
                IList<DBRelation> Dblist = this.RecordService.SelectDBRelationList("SelfMasterTableName = '" + (item.Value == null ? null : item.Value.ToString().Replace("'", "''")) + "'", "", "Asc");

                // isRelated counts relation tables that still have rows pointing at this
                // transport; resultMessage is reset for each entry.
                int isRelated = 0;
                resultMessage = "";
                foreach (DBRelation dbitem in Dblist)
                {
                    // The count query is assembled from the relation's table and field names, the
                    // value from RecordParam and an IsDeleted='False' condition, and returns one
                    // count.
                    object Count = this.RecordService.ExecuteGetIdbySqlArray(@"SELECT count(1) as totalcount FROM " + dbitem.ReferencedCodeTableName + @" WHERE " + dbitem.ReferencedFieldName +
                        @"= " + RecordParam[dbitem.SelfFieldName] + " and " + "IsDeleted='False'");
                    if (Convert.ToInt32(Count) > 0)
                    {
                        isRelated = isRelated + 1;
                        MasterDataInfo masterdata =
                            this.RecordService.SelectMasterDataInfoByValue(dbitem.ReferencedCodeTableName);
                        // Adds one link per referencing table that calls ShowRelatedDetail with
                        // the master data's name, value and detail value, showing the name with
                        // the row count in parentheses.
                        resultMessage += "<a href='javascript:ShowRelatedDetail(\" " + masterdata.Name + "\",\"" +
                                         masterdata.Value + "\",\"" + masterdata.DetailValue + "\",\"0\",\"_" +
                                         masterdata.DetailValue + "\",\"\",\"TemplateType='1'\");' >" + masterdata.Name +
                                         "(" + Count.ToString() + "条)</a>&nbsp;&nbsp;&nbsp;&nbsp;";
                    }
                }
                // The first entry with any referencing rows stops the delete and returns the
                // collected links.
                if (isRelated != 0)
                {
                    Msg = "  " + resultMessage + " 已经被调用，这个入库单不能被删除。";

                    return this.Json(new
                    {
                        msg = Msg
                    });
                }

            }


            // The dictionary entry with value "state"; its DetailValue fields are compared with
            // each candidate entry below.
            DictionaryData dd = this.CodeTableService.FindDictionaryDataByValue("state");
            IList<DictionaryData> list = this.CodeTableService.SelectDictionaryDataAll();
            // Scans all dictionary data for the entry whose Data matches that text; only that
            // entry can block the delete here.
            foreach (DictionaryData item in list)
            {
                if (item.Data == "调用于存储")
                {
                    // A transport whose State equals that entry's DetailValue3 as an int is
                    // refused.
                    if (st.State == Convert.ToInt32(item.DetailValue3))
                    {
                        Msg = "已经被调用，不能删除";
                        return this.Json(new
                        {
                            msg = Msg
                        });
                    }
                    else if (dd.DetailValue1 == item.ChildID1 || dd.DetailValue2 == item.ChildID2 || dd.DetailValue3 == item.ChildID3)
                    {
                        Msg = item.Data.ToString() + "+" + item.Value.ToString();
                        return this.Json(new
                        {
                            msg = Msg
                        });
                    }
                }
            }
            this.AddOtherValueFromRequest(soaib);
            // The out bill goes back to state 0 so SaveStorageTrans accepts it for a new
            // transport.
            soaib.State = 0;
            this.ProductService.InsertOrUpdateStorageOutAndInBill(soaib);//更新关联的出库单的出库状态

            //删除StorageTrans表信息
            this.AddOtherValueFromRequest(st);
            // The transport is reset to state 0 and moved to the recycle bin rather than removed.
            st.State = 0;
            st.InRecycleBin = true;
            this.ProductService.InsertOrUpdateStorageTrans(st);
            Msg = "删除成功";

            //添加操作历史纪录
            RecordConfig recordconfig = this.RecordService.FindRecordConfigByID(6);

            HistoryAction hAction = new HistoryAction();
            hAction.ActionNo = recordconfig.RecordNo;
            hAction.MasterDataTableName = recordconfig.MasterTableName;
            hAction.DataDetailtableName = recordconfig.DetailTableName;
            // The history row stores the transport's StorageTransId and its InNum as the master
            // and detail ids.
            hAction.MasterDataId = st.StorageTransId;
            hAction.DataDetailId = st.InNum;
            hAction.AddBy = MemberShip.Current;
            hAction.EditBy = MemberShip.Current;
            this.RecordService.InsertHistoryAction(hAction);

            return this.Json(new
            {
                msg = Msg
            });

        }
        //入库初始化单号
        public ActionResult TransInitNum()
        {
            return View();
        }
        #endregion

        #region 存储单管理
        //存储台账管理-- Product/StorageTotal
        public ActionResult StorageTotal()
        {
            // Send_OneTime is called with this key and value before the ledger page is returned.
            Send_OneTime("Initial_Product_key", "true");
            return View();
        }

        //根据条件查询出库明细单
        public object GetStorageTotalList(string page, string rows, string action)
        {
            // Request URL without its query, returned as getServer.
            string getServer = Request.Url.AbsoluteUri.Substring(0, Request.Url.AbsoluteUri.Length - Request.Url.Query.Length);

            int total;
            //初始化条件
            Expression<Func<StorageTotal, bool>> wherelambda = wleft => true;
            ParameterExpression parameter0 = Expression.Parameter(typeof(StorageTotal), "e");

            // Walks the query keys; unrecognised keys add no condition.
            foreach (string item in Request.QueryString)
            {
                string itemValue = Request.QueryString[item];
                if (!(item == "page" || item == "rows" || item == "total"))
                {
                    switch (item)
                    {
                        case "ProductNo":
                        case "ProductName":
                        case "Standard":
                        case "Units":
                        case "CheckState":
                        case "GroupCode":
                        case "Inventory":
                            // The Inventory key ignores its value and keeps only rows with
                            // Inventory greater than 0.
                            if (item == "Inventory")
                            {
                                ParameterExpression parameterX = Expression.Parameter(typeof(StorageTotal), "wmiddle");
                                Expression<Func<StorageTotal, bool>> wright =
                                    Expression.Lambda<Func<StorageTotal, bool>>(
                                        Expression.GreaterThan(Expression.Property(parameterX, item),
                                            Expression.Constant(0M)), parameterX);
                                wherelambda = wherelambda.And(wright);
                            }
                            else
                            {
                                
                                ParameterExpression parameterX = Expression.Parameter(typeof(StorageTotal), "wmiddle");
                                // CheckState is compared as int; the other listed keys are
                                // compared as exact strings.
                                Expression<Func<StorageTotal, bool>> wright = Expression.Lambda<Func<StorageTotal, bool>>(Expression.Equal(Expression.Property(parameterX, item), Expression.Constant(item == "CheckState" ? Convert.ToInt32(itemValue) : (object)itemValue)), parameterX);
                                wherelambda = wherelambda.And(wright);
                            }
                            break;
                        case "startTime":
                            // startTime and endTime bound ActionTime inclusively.
                            Expression c3 = Expression.Constant(Convert.ToDateTime(itemValue));
                            Expression n3 = Expression.Convert(Expression.Property(parameter0, "ActionTime"), typeof(DateTime?));
                            var le = Expression.GreaterThanOrEqual(n3, c3);
                            var lambda3 = Expression.Lambda<Func<StorageTotal, bool>>(le, parameter0);
                            wherelambda = wherelambda.And(lambda3);
                            break;
                        case "endTime":
                            Expression c3_2 = Expression.Constant(Convert.ToDateTime(itemValue));
                            Expression n3_2 = Expression.Convert(Expression.Property(parameter0, "ActionTime"), typeof(DateTime?));
                            var le_2 = Expression.LessThanOrEqual(n3_2, c3_2);
                            var lambda3_2 = Expression.Lambda<Func<StorageTotal, bool>>(le_2, parameter0);
                            wherelambda = wherelambda.And(lambda3_2);
                            break;
                    }
                }
            }
            // Ledger rows are paged and sorted by ID ascending.
            IPagers<StorageTotal> list = this.ProductService.SelectStorageTotalList(wherelambda, int.Parse(page), int.Parse(rows), "Asc", "ID");
            total = list.RecordTotal;
            return Json(new
            {
                total = total,
                rows = list,
                getServer
            }, JsonRequestBehavior.AllowGet);
        }

        //存储单管理条件查询
        public ActionResult GetStorageTotalListByQuery(string StorageId, string ActionUserName, string StartDate, string EndDate)
        {
            StorageId = HttpUtility.UrlDecode(StorageId);
            // An empty StorageId is passed to the view as "0"; dates default to "null", the user
            // name to an empty string.
            ViewData["StorageId"] = string.IsNullOrEmpty(StorageId) ? "0" : StorageId;
            ActionUserName = HttpUtility.UrlDecode(ActionUserName);
            ViewData["ActionUserName"] = string.IsNullOrEmpty(ActionUserName) ? "" : ActionUserName;
            StartDate = HttpUtility.UrlDecode(StartDate);
            ViewData["StartDate"] = string.IsNullOrEmpty(StartDate) ? "null" : StartDate;
            EndDate = HttpUtility.UrlDecode(EndDate);
            ViewData["EndDate"] = string.IsNullOrEmpty(EndDate) ? "null" : EndDate;
            return View();
        }
        #endregion

        #region 盘点
        //新建盘点单
        public ActionResult CreateStorageInventory(string record,string checkType)
        {
            // Success or failure text returned as JSON whatever happens in the try block.
            string msg = "";
            
            try
            {
                record = HttpUtility.UrlDecode(record);
                XDictionary data = new XDictionary();
                data.InitializeFromJObject(JObject.Parse(record));

                StorageInventory inventory = new StorageInventory();
                inventory.InventoryNo = data.String("InventoryNo");
                // Client field names differ from the entity: InventoryType fills ProductCategory,
                // CateName fills ProductName, ByGroup fills BatchNo.
                inventory.ProductCategory = data.String("InventoryType");
                inventory.ProductName = data.String("CateName");
                inventory.ProductNo = data.String("ProductNo");
                inventory.Standard = data.String("Standard");
                inventory.Units = data.String("Units");
                inventory.Quantity = data.Decimal("Quantity");
                inventory.BatchNo = data.String("ByGroup");
                inventory.AccountNumber = data.Decimal("AccountNumber");
                inventory.RealNumber = data.Decimal("RealNumber");
                inventory.Differences = data.Decimal("Differences");
                inventory.Remark = data.String("Remark");
                inventory.ActionTime = DateTime.Now;
                // ActionBy stores the user's full name as text.
                inventory.ActionBy = MemberShip.Current.FullName;

                // Ledger rows for the same product number and batch code; only the first is used
                // below.
                IList<StorageTotal> totalList = this.ProductService.SelectStorageTotalList(
                                                totalItem => (totalItem.ProductNo == inventory.ProductNo && totalItem.GroupCode == inventory.BatchNo)).ToList();

                //非删除状态 且 账存与库存应该不同，差异=0
                if (totalList.FirstOrDefault() != null && totalList.FirstOrDefault().IsDeleted == false && totalList.FirstOrDefault().Inventory != inventory.AccountNumber)
                {
                    // A count is refused when the ledger row exists, is not flagged IsDeleted and
                    // its Inventory differs from AccountNumber; e.g. Inventory 50 with
                    // AccountNumber 48 is refused, while equal values pass.
                    return this.Json(new
                    {
                        msg = "必须保证盘点的记录与库存一致！"
                    });
                }

                //创建盘点计划
                if (checkType == "2")
                {
                    // checkType "2" saves a plan: CheckState 9, RealNumber 0 and IsDeleted false,
                    // which GetStorageInventoryPlanList lists.
                    inventory.CheckState = 9;
                    inventory.RealNumber = 0;
                    inventory.IsDeleted = false;
                    msg = "创建盘点计划成功！";
                    this.ProductService.InsertOrUpdateStorageInventory(inventory);
                }

                //新建盘点单
                else 
                {
                    // Any other checkType saves a finished count with CheckState 1 and IsDeleted
                    // true, which GetStorageInventoryList lists; the count is saved even when no
                    // ledger row matches.
                    inventory.CheckState = 1;
                    inventory.IsDeleted = true;
                    this.ProductService.InsertOrUpdateStorageInventory(inventory);

                    // No matching ledger row: the count stays saved but no stock is changed.
                    if (totalList.FirstOrDefault() == null)//计划中没有此商品的盘点信
                        msg = "未添加到此盘点计划";
                    else //盘点计划中有此商品的盘点信息
                    {
                        // With a matching row, the counted RealNumber replaces the ledger
                        // Inventory; e.g. RealNumber 47 sets Inventory to 47.
                        StorageTotal total = totalList.FirstOrDefault();
                        total.IsDeleted = false;//解除不可编辑
                        total.Inventory = inventory.RealNumber;//更新数量
                        this.ProductService.InsertOrUpdateStorageTotal(total);
                        msg = "创建盘点计划单成功！";
                    }
                }
               
            }
            catch (Exception ex)
            {
                // Any exception, such as bad JSON, is reported with its message.
                msg = "创建盘点计划单失败！" + ex.Message;
            }
            return this.Json(new 
            { 
                msg = msg
            });
        }

        //展示盘点列表
        public object GetStorageInventoryList(string page, string rows, string action)
        {
            string getServer = Request.Url.AbsoluteUri.Substring(0, Request.Url.AbsoluteUri.Length - Request.Url.Query.Length);
            
            //初始化条件
            Expression<Func<StorageInventory, bool>> wherelambda = wleft => wleft.IsDeleted == true;
            // The seed predicate (wleft.IsDeleted == true) keeps only finished counts; plans are
            // listed by GetStorageInventoryPlanList.
            ParameterExpression parameter0 = Expression.Parameter(typeof(StorageInventory), "e");

            // Walks the query keys and ANDs one condition per recognised key.
            foreach (string item in Request.QueryString)
            {
                string itemValue = Request.QueryString[item];
                if (!(item == "page" || item == "rows" || item == "total"))
                {
                    switch (item)
                    {
                        case "InventoryNo":
                        case "ProductCategory":
                        case "ProductName":
                        case "ProductNo":
                        case "Standard":
                        case "Units":
                        case "CheckState":
                        case "IsDeleted":
                        case "AccountNumber":
                        case "RealNumber":
                        case "Differences":
                        case "Count":
                            ParameterExpression parameterX = Expression.Parameter(typeof(StorageInventory), "wmiddle");
                            // CheckState is converted to int; every other listed key is compared
                            // with the query value as a string constant.
                            Expression<Func<StorageInventory, bool>> wright = Expression.Lambda<Func<StorageInventory, bool>>(Expression.Equal(Expression.Property(parameterX, item), Expression.Constant(item == "CheckState" ? Convert.ToInt32(itemValue) : (object)itemValue)), parameterX);
                            wherelambda = wherelambda.And(wright);
                            break;
                        case "startTime":
                            // startTime and endTime bound ActionTime inclusively.
                            Expression c3 = Expression.Constant(Convert.ToDateTime(itemValue));
                            Expression n3 = Expression.Convert(Expression.Property(parameter0, "ActionTime"), typeof(DateTime?));
                            var le = Expression.GreaterThanOrEqual(n3, c3);
                            var lambda3 = Expression.Lambda<Func<StorageInventory, bool>>(le, parameter0);
                            wherelambda = wherelambda.And(lambda3);
                            break;
                        case "endTime":
                            Expression c3_2 = Expression.Constant(Convert.ToDateTime(itemValue));
                            Expression n3_2 = Expression.Convert(Expression.Property(parameter0, "ActionTime"), typeof(DateTime?));
                            var le_2 = Expression.LessThanOrEqual(n3_2, c3_2);
                            var lambda3_2 = Expression.Lambda<Func<StorageInventory, bool>>(le_2, parameter0);
                            wherelambda = wherelambda.And(lambda3_2);
                            break;
                    }
                }
            }

            //进行筛选查询
            IPagers<StorageInventory> list = this.ProductService.SelectStorageInventoryList(wherelambda, int.Parse(page), int.Parse(rows), "Asc", "ID");
            // total is the record count across all pages.
            int total = list.RecordTotal;
            return Json(new
            {
                total = total,
                rows = list,
                getServer
            }, JsonRequestBehavior.AllowGet);
        }

        //展示盘点计划
        public object GetStorageInventoryPlanList(string page, string rows, string action)
        {
            // Plans are the counts saved with IsDeleted false; no query-string filters are applied
            // to this list.
            string getServer = Request.Url.AbsoluteUri.Substring(0, Request.Url.AbsoluteUri.Length - Request.Url.Query.Length);

            //初始化条件
            Expression<Func<StorageInventory, bool>> wherelambda = wleft => wleft.IsDeleted == false;

            //进行所有数据查询
            IPagers<StorageInventory> list = this.ProductService.SelectStorageInventoryAll(wherelambda, int.Parse(page), int.Parse(rows), "Asc", "ID");
            // total is the record count of all plans, not of the current page.
            int total = list.RecordTotal;
            return Json(new
            {
                total = total,
                rows = list,
                getServer
            }, JsonRequestBehavior.AllowGet);
        }

        //取消盘点计划
        public ActionResult DeleteStoraeInventoryPlan(string record)
        {
            string msg = "";
            try
            {
                record = HttpUtility.UrlDecode(record);
                // record is the plan id; long.Parse throws on a non-number, which the catch turns
                // into the failure text.
                long ID = long.Parse(record);
                StorageInventory inventory = ProductService.SelectStorageInventoryById(ID);
                // The ledger row is found by product number alone and flagged IsDeleted; a missing
                // plan or row throws NullReferenceException, also caught.
                StorageTotal total = ProductService.FindStorageTotalByNo(inventory.ProductNo);
                total.IsDeleted = true;
                AddOtherValueFromRequest(total);
                AddOtherValueFromRequest(inventory);
                ProductService.InsertOrUpdateStorageTotal(total);
                // The plan is passed to DeleteStorageInventory rather than flagged, after the
                // ledger row is saved.
                ProductService.DeleteStorageInventory(inventory);
                msg = "删除盘点计划成功！";
            }
            catch(Exception ex)
            {
                msg = "删除盘点计划失败！" + ex.Message;
            }
            return this.Json(new 
            { 
                msg = msg
            });
        }
        #endregion

        #region 库存盘查
        public ActionResult ProductInventoryCheck()
        {
            return View();
        }

        public object CheckProInvenShow(string IsCheck, string page, string rows)
        {
            // IsCheck "true" keeps checks with a non-null InventoryNo, "false" keeps those whose
            // InventoryNo is empty, and any other value adds no filter.
            Expression<Func<StorageCheck, bool>> wherelambda = wleft => true;

            if (IsCheck == "true")
            {
                wherelambda = wherelambda.And(wright => wright.InventoryNo != null);
            }
            else if (IsCheck == "false")
            {
                wherelambda = wherelambda.And(wright => wright.InventoryNo == "");
            }

            //进行筛选查询
            IPagers<StorageCheck> list = this.ProductService.SelectStorageCheckList(wherelambda);
            // total is the pager's record total; the names below are filled only on the rows the
            // pager yields.
            int total = list.RecordTotal;

            foreach (StorageCheck item in list)
            {
                string groupCode = item.GroupCode;
                // Only nine-character group codes are matched; their first six characters are
                // compared with a transport's StorageTransId and a detail line's BillNo. A null
                // GroupCode throws here.
                if (groupCode.Length == 9)
                {
                    groupCode = groupCode.Substring(0, 6);
                    // The first matching transport's company fills InventoryName; with no match
                    // FirstOrDefault returns null and reading TransCompany throws.
                    item.InventoryName = this.ProductService.SelectStorageTransList(
                                                        wrightItem => wrightItem.StorageTransId.ToString() == groupCode).FirstOrDefault().TransCompany;
                    // Money is rounded by Convert.ToInt32 to the nearest integer, ties to even;
                    // e.g. 2.5 gives 2 and 3.5 gives 4.
                    item.ProductNumber = Convert.ToInt32(this.ProductService.SelectStorageOutAndInAll(wrightItem => wrightItem.BillNo == groupCode).FirstOrDefault().Money);
                }
                else
                {
                    // Group codes of any other length get this marker text instead of a transport
                    // name.
                    item.InventoryName = "(入库批号不匹配总仓批次)";
                }
            }
            // The pager is serialised as rows, carrying the names filled in above.
            return Json(new
            {
                total = total,
                rows = list,
            }, JsonRequestBehavior.AllowGet);
        }
        #endregion
    }
}
