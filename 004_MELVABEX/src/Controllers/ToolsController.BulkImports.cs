/*
 * Gathers the tools controller's one-off imports, exports, lookups and data repairs. Most
 * spreadsheet imports follow one flow. NPOIHelper.Import parses the upload, and handlers are
 * attached to SetArg (defaults for each new row), SetMember (per-cell overrides) and SetEachRow
 * (per-row checks). tab.List is then inserted through DevPubNhibernateHelper and returned in a
 * SysActionResult rendered by ToContent. Lookup actions return JSON for form widgets, and the
 * file-browsing actions pass client paths through ResolveSitePath to keep them under the site
 * root. Other actions return fixed tables keyed by letters, or read fixed files and rewrite
 * hospital and apply-product rows with raw SQL through Commit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using MELVABEX.Utility;
using MELVABEX.Utils;
using MELVABEX.Models.Entity;
using NHibernate.Criterion;
using Spring.Transaction.Interceptor;
using System.Linq.Expressions;
using Spring.Data.NHibernate;
using System.IO;
using NHibernate.SqlCommand;
using NHibernate.Transform;
using System.Data;
using NPOI.SS.UserModel;
using System.Net.Mail;
using System.Text;
using System.Xml.Linq;
using Ionic.Zip;
using Brivenex.QDF.LinqToHqlProvider;
namespace MELVABEX.Controllers
{
    /// <summary>
    /// 业务工具
    /// </summary>
    public partial class ToolsController : BaseController
    {
        /// <summary>
        /// Product import in which State compares the cell against the name of ProductState.在售. The
        /// supplier column and the duplicate-name check found in ProductImp are not part of this
        /// variant.
        /// </summary>
        [HttpPost]
        public ActionResult ProductImp2(HttpPostedFileBase file)
        {
            var ret = new SysActionResult();
            if (file == null)
            {
                ret.Message = ("未选择文件");
                return ret.ToContent();
            }
            // The handlers below are attached after Import returns and before tab.List is first
            // read by Insert.
            var tab = NPOIHelper.Import<Product>(file.InputStream, file.ContentType);
            if (tab == null)
            {
                ret.Message = ("文件解析出错");
                return ret.ToContent();
            }
            var brands = MELVABEXAppContext.GetQueryFactory().NRepository.Queryable<Brand>().ToList();
            var errors = new List<string>();
            var names = new HashSet<string>();
            var categorys = MELVABEXAppContext.GetQueryFactory().NRepository.Queryable<Category>().ToList();
            #region 表格导入模板数据设置
            // SetArg gives each created Product zero current stock, initial stock, cost price and
            // cost money. It also sets the current member as AddBy and the current time as
            // AddTime.
            tab.SetArg += (sender, arg) =>
            {
                var item = sender as Product;
                item.CurrentStockNum = 0; item.InitStockNum = 0; item.CostPrice = 0; item.CostMoney = 0;
                item.AddBy = _memberShip.Current;
                item.AddTime = DateTime.Now;
            };
            #endregion

            #region 表格导入单元格值自定义设置
            tab.SetMember += (sender, arg) =>
            {
                var member = arg.Member as string;
                var item = sender as Product;
                switch (member)
                {
                    case "State":
                        // The cell text is compared with ProductState.在售.Name. An equal value
                        // gives 2, and anything else, an empty cell included, gives 1.
                        item.State = arg.StrVal == ProductState.在售.Name ? 2 : 1;
                        break;
                    case "Brand": {
                        var m = arg.StrVal;
                        // The brand is kept by name only when a brand with exactly that name
                        // exists. An unknown or blank brand sets Brand to null instead of failing
                        // the row.
                        var brand = brands.Find(d => d.Name == m);
                        item.Brand = brand == null ? null : brand.Name;
                        break;
                    }
                    case "Category": {
                        var m = arg.StrVal;
                        // An empty cell, or a name that matches no category, leaves CategoryId as
                        // it was.
                        if (!string.IsNullOrEmpty(m))
                        {
                            var category = categorys.Find(d => d.Name == m);
                            if (category != null)
                            {
                                item.CategoryId = category.Id;
                            }
                        }
                        break;
                    }
                    default:
                        // Any other column falls back to the helper's default mapping by setting
                        // UseDefault.
                        arg.UseDefault = true;
                        break;
                }
            };
            #endregion

            #region 表格导入--行处理设置
            tab.SetEachRow+= (sender, args) =>
            {
                var item = sender as Product;
                if (item != null)
                {
                    // The name is trimmed before the emptiness test. A cell of only spaces
                    // therefore becomes empty and is reported as missing rather than kept as a
                    // blank name.
                    if (item.Name != null)
                    {
                        item.Name = item.Name.Trim();
                    }
                    if (!string.IsNullOrEmpty(item.Name))
                    {
                        item.Name = item.Name.Trim();
                        names.Add(item.Name);
                    }
                    else {
                        // RowIndex is shifted by one in the message, so RowIndex 0 is reported as
                        // row 1.
                        errors.Add(string.Format("第【{0}】行 产品名不能为空", args.RowIndex + 1)); 
                    }
                }
            };
            #endregion

            using (var m = new DevPubNhibernateHelper())
            {
                m.Insert(tab.List);
            }
            // OnParseUser("AddBy") is attached to the result's property parsing before ToContent
            // renders Obj. Obj holds the products whose AddBy was set in SetArg.
            ret.OnParseProp += OnParseUser("AddBy");
            ret.Obj = tab.List;
            ret.Result = true;
            return ret.ToContent();
        }
        #region 模糊查询
        /// <summary>
        /// Autocomplete source: returns at most ten customers of the CD belong whose name contains
        /// the key. An empty or null key returns an empty list without querying.
        /// </summary>
        public ActionResult QueryCustomers(string key)
        {
            var items = new List<MD.Entity.CustomerListItem>();

            if (!string.IsNullOrEmpty(key))
            {
                var customers = Query<Customer>(d => d.Belong==MELVABEX.Models.Entity.Customer.CustomerBelong.CD && d.Name.Contains(key));
                foreach (var c in customers)
                {
                    if (c != null)
                    {
                        items.Add(new MD.Entity.CustomerListItem { Value = c.Id, Label = c.Name });
                    }
                    // Null entries are skipped and not counted. The loop stops as soon as ten
                    // items have been collected.
                    if (items.Count >= 10) { break; }
                }
            }
            return this.ToJsonContentResult(new { data = items });
        }
        #endregion

        #region 客户联系人查询
        /// <summary>
        /// Returns the contacts of customer id as Value/Label pairs, filtered by a name substring
        /// when key is non-empty. An id of 0 yields an empty list.
        /// </summary>
        public ActionResult QueryCustomerContacters(long id, string key, int order = 0, int offset = 0, int limit = 10)
        {
            var items = new List<MD.Entity.CustomerContacter>();
            if (id != 0)
            {
                items.AddRange(from c in Query<Contacts>(d => d.Customer.Id == id)
                               where string.IsNullOrEmpty(key) || c.Name.Contains(key)
                               select new MD.Entity.CustomerContacter { Value = c.Id, Label = c.Name });
            }
            // Paging runs in memory after all matching contacts are loaded. For example, offset 10
            // and limit 10 return the 11th to 20th match.
            return this.ToJsonContentResult(new { data = items.Skip(offset).Take(limit) });
        }

        public ActionResult LoadCustomerContacter(long id) 
        {
            var ret = new SysActionResult();
            // Only the office phone and the first mobile number of the contact with this id are
            // returned.
            var obj = Query<Contacts>(d => d.Id == id).FirstOrDefault();
            ret.Obj = new { Tel = obj.OfficeTel, Mobile = obj.MobileNumber1 };
            ret.Result = true;
            return ret.ToContent();
        }


        /// <summary>
        /// 一键创建联系人
        /// </summary>
        /// <returns></returns>
        public ActionResult CreateContactObj(Contacts item)
        {
            // A contact is reused when it belongs to the same customer and has the same name after
            // trimming both sides. In that case its id and name come back with a message and
            // nothing is saved.
            var ret = new SysActionResult();
            if (item.Customer != null)
            {
                var con = Query<Contacts>(d=>d.Customer.Id==item.Customer.Id && d.Name.Trim() == item.Name.Trim()).FirstOrDefault();
                if (con != null) {
                    ret.Data = new {Id=con.Id,Name=con.Name };
                    ret.Message = ("已经存在的客户了");
                }
                else
                {
                    item.Name = item.Name.Trim();
                    // Null phone, fax and email values become empty strings before trimming, so
                    // these fields reach AddContactLogic as non-null strings.
                    item.MobileNumber1 = (item.MobileNumber1 ?? "").Trim();
                    item.OfficeTel = (item.OfficeTel ?? "").Trim();
                    item.Fax = (item.Fax ?? "").Trim();
                    item.Email = (item.Email ?? "").Trim();

                    item.AddBy = _memberShip.Current;
                    item.Delete();
                    // A customer that is the Parent of other customers sets a warning message, but
                    // the contact is still added by the next call.
                    if (Query<Customer>(d => d.Parent.Id == item.Customer.Id).Count > 0)
                    {
                        ret.Message = ("客户已有子公司，不能修改为公司");
                    }
                    ContactBLL.AddContactLogic(item);
                    // Id is read after AddContactLogic, so it reflects whatever id that call
                    // assigned.
                    ret.Data = new { Id = item.Id, Name = item.Name };
                }
            }
            else
            {
                ret.Message = ("该客户尚未录入系统");
            }
            return ret.ToContent();
        }
        #endregion
        /// <summary>
        /// 收文栏目选项加载
        /// </summary>
        /// <returns></returns>
        public ActionResult Sendfile_list()
        {
            // Every ReceiptFiles.Type item becomes a Value/Label pair for a select list. Value is
            // the item's Pro and Label its Name.
            var enumData = new
            {
                data = EnumBase.GetItems<ReceiptFiles.Type>().Select(d => new { Value = d.Pro, Label = d.Name }).ToList()
            };
            return this.ToJsonContentResult(enumData);
        }


        [HttpPost, HttpPut, HttpGet]
        public ActionResult DictionaryType_list()
        {
            // Takes the top-level dictionary entries (ParentId null) and returns the distinct Data
            // of their Dictionary. Entries without a Dictionary contribute a single null.
            var items = Query<DictionaryData>(d => d.ParentId == null);
            var dicCate = items.Select(d=>d.Dictionary?.Data).ToList().Distinct();
            return this.ToJsonContentResult(new {res=dicCate});
        }
        public ActionResult WorkType_list()
        {
            // Every WorkType row is returned, with no filter or paging.
            var items = MELVABEXAppContext.GetQueryFactory().NRepository.Queryable<WorkType>().ToList();
            return this.ToJsonContentResult(new { res = items });
        }
    

        /// <summary>
        /// 删除客户
        /// </summary>
        /// <param name="id"></param>
        /// <param name="codes"></param>
        /// <returns></returns>
        public ActionResult DestroyCustomer(int id,string codes)
        {
            // A positive id is deleted first, then each id listed in codes. The first exception
            // returns its message with Result not set to true.
            var ret = new SysActionResult();
            if (id > 0) {
                try
                {
                    // First throws when no customer has this id, and the catch turns that into the
                    // returned message.
                    Query<Customer>(d => d.Id == id).First().Delete();
                }
                catch (Exception ex)
                {
                    ret.Message = (ex.Message);
                    return ret.ToContent();
                }
            }
            if (!string.IsNullOrEmpty(codes)) {
                var ids = codes.Split(',').ToList();
                var idsLong = new List<long>();
                // A value like "3,5" becomes [3, 5]. An empty or non-numeric part, as in "3,,5",
                // makes Convert.ToInt64 throw outside the try blocks.
                foreach (var item in ids) { idsLong.Add(Convert.ToInt64(item)); }
                var customers = Query<Customer>(d => d.Id.In(idsLong));
                // Customers are deleted one at a time. A failure returns at once, so customers
                // after it are not attempted.
                foreach (var item in customers) {
                    try
                    {
                        item.Delete();
                    }
                    catch (Exception ex)
                    {
                        ret.Message = (ex.Message);
                        return ret.ToContent();
                    }
                }
            }
            ret.Result = true;
            return ret.ToContent();
        }


        #region 产品管理

        /// <summary>
        /// 物料管理 - 导入物料
        /// </summary>
        /// <param name="file"></param>
        /// <returns></returns>
        [HttpPost]
        public ActionResult ProductImp(HttpPostedFileBase file)
        {
            var ret = new SysActionResult();
            if (file == null)
            {
                ret.Message = ("未选择文件");
                return ret.ToContent();
            }
            var tab = NPOIHelper.Import<Product>(file.InputStream, file.ContentType);
            if (tab == null)
            {
                ret.Message = ("文件解析出错");
                return ret.ToContent();
            }
            var brands = MELVABEXAppContext.GetQueryFactory().NRepository.Queryable<Brand>().ToList();
            var errors = new List<string>();
            var names = new HashSet<string>();
            var categorys = MELVABEXAppContext.GetQueryFactory().NRepository.Queryable<Category>().ToList();
            #region 表格导入模板数据设置
            // Defaults for each new row: zero stock and cost figures, State 1, the current member
            // as AddBy and the current time. A State cell, when present, overrides the State
            // default.
            tab.SetArg += (sender, arg) =>
            {
                var item = sender as Product;
                item.CurrentStockNum = 0; 
                item.InitStockNum = 0; 
                item.CostPrice = 0; 
                item.CostMoney = 0;
                item.AddBy = _memberShip.Current;
                item.AddTime = DateTime.Now;
                item.State = 1;
                item.InitStockNum = 0; 
                item.CostPrice = 0; 
                item.CostMoney = 0;
            };
            #endregion

            #region 表格导入单元格值自定义设置
            tab.SetMember += (sender, arg) =>
            {
                var member = arg.Member as string;
                var item = sender as Product;
                switch (member)
                {
                    case "State":
                        // Here the text 在售 maps to 0 and any other value to 1. Product2Excel uses
                        // the same convention, exporting 1 as 停售 and everything else as 在售.
                        item.State = arg.StrVal == "在售" ? 0 : 1;
                        break;
                    case "Brand":
                        {
                            var m = arg.StrVal;
                            var brand = brands.Find(d => d.Name == m);
                            item.Brand = brand == null ? null : brand.Name;
                            break;
                        }
                    case "Category":
                        {
                            // Unlike ProductImp2, an empty cell is still looked up. A miss leaves
                            // CategoryId unchanged.
                            string m=arg.StrVal;
                            var category = categorys.Find(d => d.Name == m);
                            if (category != null)
                            {
                                item.CategoryId = category.Id;
                            }
                            break;
                        }
                    case "IsDate":
                        {
                            string m = arg.StrVal;
                            // Only the exact text 是 sets IsDate to true. Any other value, a blank
                            // cell included, gives false.
                            item.IsDate = m == "是";
                            break;
                        }
                    case "Supplier":
                        {
                            string m = arg.StrVal;

                            // The full supplier list is reloaded for every Supplier cell, so a
                            // sheet of N rows runs N supplier queries.
                            var suppliers = MELVABEXAppContext.GetQueryFactory().NRepository.Queryable<Supplier>().ToList();
                            var supplier = suppliers.Find(d => d.Name == m);
                            if (supplier != null)
                            {
                                item.Supplier = supplier;
                            }
                            else if (!string.IsNullOrEmpty(m))
                            {
                                errors.Add(string.Format("第【{0}】行 供应商【{1}】不存在", arg.RowIndex + 1, m));
                            }
                            break;
                        }
                }
            };
            #endregion

            #region 表格导入--行处理设置
            tab.SetEachRow+= (sender, args) =>
            {
                var item = sender as Product;
                if (item != null)
                {
                    // EnableDate comes from the raw source value of the 有效期 column, not from a
                    // mapped member.
                    item.EnableDate = args.GetSourceValue("有效期");
                    if (item.Name != null)
                    {
                        item.Name = item.Name.Trim();
                        // names holds every trimmed name seen so far. With rows "X", "Y", "X",
                        // only the third row is reported, and the first occurrence is not.
                        if (names.Contains(item.Name))
                        {
                            errors.Add(string.Format("第【{0}】行 名称【{1}】已重复", args.RowIndex + 1, item.Name)); 
                        }
                        names.Add(item.Name);
                    }
                    else {
                        errors.Add(string.Format("第【{0}】行 产品名不能为空", args.RowIndex + 1)); 
                    }
                }
            };
            #endregion

            using (var m = new DevPubNhibernateHelper())
            {
                m.Insert(tab.List);
            }
            ret.OnParseProp += OnParseUser("AddBy");
            ret.Obj = tab.List;
            ret.Result = true;
            return ret.ToContent();
        }

        /// <summary>
        /// 物料管理 - 导入物料
        /// </summary>
        /// <param name="file"></param>
        /// <returns></returns>
        [HttpPost]
        public ActionResult ProductImp20170127(HttpPostedFileBase file)
        {
            // Same flow as ProductImp without the Supplier column and the 有效期 read. State, Brand,
            // Category and IsDate follow the same rules, and duplicate names are detected the same
            // way.
            var ret = new SysActionResult();
            if (file == null)
            {
                ret.Message = ("未选择文件");
                return ret.ToContent();
            }
            var tab = NPOIHelper.Import<Product>(file.InputStream, file.ContentType);
            if (tab == null)
            {
                ret.Message = ("文件解析出错");
                return ret.ToContent();
            }
            var brands = MELVABEXAppContext.GetQueryFactory().NRepository.Queryable<Brand>().ToList();
            var errors = new List<string>();
            var names = new HashSet<string>();
            var categorys = MELVABEXAppContext.GetQueryFactory().NRepository.Queryable<Category>().ToList();
            #region 表格导入模板数据设置
            tab.SetArg += (sender, arg) =>
            {
                var item = sender as Product;
                item.CurrentStockNum = 0; item.InitStockNum = 0; item.CostPrice = 0; item.CostMoney = 0;
                item.AddBy = _memberShip.Current;
                item.AddTime = DateTime.Now;
                item.State = 1;
                item.InitStockNum = 0; item.CostPrice = 0; item.CostMoney = 0;
            };
            #endregion

            #region 表格导入单元格值自定义设置
            tab.SetMember += (sender, arg) =>
            {
                var member = arg.Member as string;
                var item = sender as Product;
                switch (member)
                {
                    case "State":
                        item.State = arg.StrVal == "在售" ? 0 : 1;
                        break;
                    case "Brand":
                        {
                            var m = arg.StrVal;
                            var brand = brands.Find(d => d.Name == m);
                            item.Brand = brand == null ? null : brand.Name;
                            break;
                        }
                    case "Category":
                        {
                            var m = arg.StrVal;
                            var category = categorys.Find(d => d.Name == m);
                            if (category != null)
                            {
                                item.CategoryId = category.Id;
                            }
                            break;
                        }
                    case "IsDate":
                        {
                            var m = arg.StrVal;
                            item.IsDate = m == "是";
                            break;
                        }
                }
            };
            #endregion

            #region 表格导入--行处理设置
            tab.SetEachRow += (sender, args) =>
            {
                var item = sender as Product;
                if (item != null)
                {
                    if (item.Name != null)
                    {
                        item.Name = item.Name.Trim();
                        if (names.Contains(item.Name))
                        {
                            errors.Add(string.Format("第【{0}】行 名是犯重复{1}", args.RowIndex + 1, item.Name));
                        }
                        names.Add(item.Name);
                    }
                    else
                    {
                        errors.Add(string.Format("第【{0}】行 产品名不能为空", args.RowIndex + 1));
                    }
                }
            };
            #endregion


            using (var m = new DevPubNhibernateHelper())
            {
                m.Insert(tab.List);
            }
            ret.OnParseProp += OnParseUser("AddBy");
            ret.Obj = tab.List;
            ret.Result = true;
            return ret.ToContent();
        }
        #endregion


        /// <summary>
        /// 客户 - 导入客户
        /// </summary>
        /// <param name="file"></param>
        /// <returns></returns>
        [HttpPost]
        public ActionResult CustomerImp(HttpPostedFileBase file)
        {
            var ret = new SysActionResult();
            if (file == null)
            {
                ret.Message = ("未选择文件");
                return ret.ToContent();
            }
            var tab = NPOIHelper.Import<Customer>(file.InputStream, file.ContentType);
            if (tab == null)
            {
                ret.Message = ("文件解析出错");
                return ret.ToContent();
            }
            var errors = new List<string>();
            #region 表格导入模板数据设置
            // Every imported customer gets the CD belong, the current member as AddBy and the
            // current time.
            tab.SetArg += (sender, arg) =>
            {
                var item = sender as Customer;
                item.Belong = MELVABEX.Models.Entity.Customer.CustomerBelong.CD;
                item.AddBy = _memberShip.Current;
                item.AddTime = DateTime.Now;
            };
            #endregion

            #region 表格导入单元格值自定义设置
            tab.SetMember += (sender, arg) =>
            {
                var member = arg.Member as string;
                var item = sender as Customer;
                switch (member)
                {
                    case "Name":
                       {
                            // One query runs for each Name cell, using the untrimmed cell text. An
                            // existing exact name is only recorded in errors, and the row stays in
                            // tab.List.
                            var tmp = Query<Customer>(d => d.Name == arg.StrVal).FirstOrDefault();
                            if (tmp != null)
                            {
                                errors.Add(string.Format("第【{0}】行 客户名【{1}】已存在", arg.RowIndex + 1, arg.StrVal));
                            }
                            break;
                        }
                }
            }; 
            #endregion

            #region 表格导入--行处理设置
            tab.SetEachRow += (sender, args) =>
            {
                var item = sender as Customer;
                if (item != null)
                {
                    if (item.Name != null)
                    {
                        // A null name is reported, while a present name is trimmed in place.
                        item.Name = item.Name.Trim();
                    }
                    else
                    {
                        errors.Add(string.Format("第【{0}】行 客户名不能为空", args.RowIndex + 1));
                    }
                }
            };
            #endregion

            using (var m = new DevPubNhibernateHelper())
            {
                m.Insert(tab.List);
            }
            ret.OnParseProp += OnParseUser("AddBy");
            ret.Obj = tab.List;
            ret.Result = true;
            return ret.ToContent();
        }

        /// <summary>
        /// 客户 - 导入联系人
        /// </summary>
        /// <param name="file"></param>
        /// <returns></returns>
        [HttpPost]
        public ActionResult ContactImp(HttpPostedFileBase file)
        {
            var ret = new SysActionResult();
            if (file == null)
            {
                ret.Message = ("未选择文件");
                return ret.ToContent();
            }
            var tab = NPOIHelper.Import<Contacts>(file.InputStream, file.ContentType);
            if (tab == null)
            {
                ret.Message = ("文件解析出错");
                return ret.ToContent();
            }
            var errors = new List<string>();
            // Customers and existing contacts are loaded once. The Customer cell lookup and the
            // insert loop below then work against these lists in memory.
            var customers = MELVABEXAppContext.GetQueryFactory().NRepository.Queryable<Customer>().ToList();
            var contacts = MELVABEXAppContext.GetQueryFactory().NRepository.Queryable<Contacts>().ToList();

            tab.SetArg += (sender, arg) =>
            {
                var item = sender as Contacts;
                item.AddBy = _memberShip.Current;
            };

            #region 表格导入单元格值自定义设置
            tab.SetMember += (sender, arg) =>
            {
                var member = arg.Member as string;
                var item = sender as Contacts;
                switch (member)
                {
                    case "Customer":
                        {
                            // The customer is matched by exact name. When none matches, Customer
                            // becomes null and the insert loop skips the row.
                            var tmp = customers.Find(d => d.Name == arg.StrVal);
                            if (tmp == null)
                            {
                                errors.Add(string.Format("第【{0}】行 客户不存在", arg.RowIndex + 1, arg.StrVal));
                            }
                            item.Customer = tmp;
                            break;
                        }
                }
            };
            #endregion

            #region 表格导入--行处理设置
            tab.SetEachRow += (sender, args) =>
            {
                var item = sender as Contacts;
                if (item != null)
                {
                    if (item.Name != null)
                    {
                        item.Name = item.Name.Trim();
                    }
                    else
                    {
                        errors.Add(string.Format("第【{0}】行 客户名不能为空", args.RowIndex + 1));
                    }
                }
            };
            #endregion

            // Rows are inserted one at a time, each in its own helper scope. A row without a
            // customer, or one whose customer already has a contact with the same name, is
            // skipped.
            foreach (var item in tab.List)
            {
                var flag = false;
                if (item != null)
                {
                    if (item.Customer != null)
                    {
                        var contact = contacts.Find(d => d.Customer.Id == item.Customer.Id && d.Name == item.Name);
                        if (contact != null)
                        {
                            errors.Add(string.Format("客户【{0}】已有联系人【{1}】", contact.Customer.Name, contact.Name));
                            flag = true;
                        }
                        if (!flag)
                        {
                            using (var m = new DevPubNhibernateHelper())
                            {
                                if (contact == null)
                                {
                                    m.Insert(new[] { item });
                                    // The inserted contact is added to contacts, so a later row
                                    // with the same customer and name counts as a duplicate of it.
                                    contacts.Add(item);
                                }
                            }
                        }
                    }
                }
            }
            ret.OnParseProp += OnParseUser("AddBy");
            ret.Obj = tab.List;
            ret.Result = true;
            return ret.ToContent();
        }

        

        /// <summary>
        /// Exports every product. SetEach replaces the numeric State with text, 1 becoming 停售 and
        /// any other value 在售. ret.Obj holds whatever Exports returns.
        /// </summary>
        public ActionResult Product2Excel()
        {
            var ret = new SysActionResult();
            var list = MELVABEXAppContext.GetQueryFactory().NRepository.Queryable<Product>().ToList();
            var tab = new NPOIHelper<Product>();
            tab.SetEach += (sender, args) =>
            {
                var item = sender as Product;
                if (item!=null) {
                    args.SetMember("State",item.State==1?"停售":"在售");
                }
            };
            var file = tab.Exports(list);
            ret.Obj = file;
            ret.Result = true;
            return ret.ToContent();
        }

        /// <summary>
        /// 医院入库
        /// </summary>
        /// <returns></returns>
        public ActionResult HospitalCustomerImp()
        {
            var ret = new SysActionResult();
            // Reads a fixed workbook under /Doc/File on the server instead of an uploaded file.
            var str = Server.MapPath("/Doc/File/积压库存清理 - 医院人员.xlsx");
            var file = new FileInfo(str);
            var tab = NPOIHelper.Import<HospitalCustomer>(file.OpenRead());
            var hospitals = MELVABEXAppContext.GetQueryFactory().NRepository.Queryable<Hospital>().ToList();
            var customers = MELVABEXAppContext.GetQueryFactory().NRepository.Queryable<Customer>().ToList();

            // Each row gets the current member as AddBy and the current time as AddTime.
            tab.SetArg += (sender, arg) =>
            {
                var item = sender as HospitalCustomer;
                item.AddBy = _memberShip.Current;
                item.AddTime = DateTime.Now;
            };

            var errors = new List<string>();
            var ridlist = new Dictionary<string, HospitalCustomer>();
            tab.SetMember += (sender, arg) =>
            {
                var item = sender as HospitalCustomer;
                switch (arg.Member as string)
                {
                    case "Hospital":
                        {
                            var m = arg.StrVal;
                            // Hospitals are matched by exact Hospital_Name and customers by exact
                            // Name. A miss leaves the reference unset and adds a message to
                            // errors.
                            var obj = hospitals.Find(d => d.Hospital_Name == m);
                            if (obj != null)
                            {
                                item.Hospital = obj;
                            }
                            else 
                            {
                                errors.Add(string.Format("医院{0}不存在",m));
                            }
                            break;
                        }
                    case "Customer":
                        {
                            var m = arg.StrVal;
                            var obj = customers.Find(d => d.Name == m);
                            if (obj != null)
                            {
                                item.Customer = obj;
                            }
                            else
                            {
                                errors.Add(string.Format("客户{0}不存在", m));
                            }
                            break;
                        }
                    case "ReductionScale":
                        {
                            var m = arg.StrVal;
                            var obj = customers.Find(d => d.Name == m);
                            if (obj != null)
                            {
                                item.Customer = obj;
                            }
                            else
                            {
                                errors.Add(string.Format("客户{0}不存在", m));
                            }
                            break;
                        }
                    case "Rid":
                        {
                            var m = arg.StrVal;
                            // A Rid already held by a stored item sets arg.Handled. Otherwise the
                            // cell text becomes a key in ridlist pointing at this item, and
                            // Dictionary.Add throws if that key is already present.
                            if (ridlist.Values.Any(d => d.Rid == m))
                            {
                                arg.Handled = true;
                            }
                            else
                            {
                                ridlist.Add(m, item);
                            }
                            break;
                        }
                }
            };
            // Insert receives tab.List as it stands after the handlers above have been attached.
            using (var m = new DevPubNhibernateHelper())
            {
                m.Insert(tab.List);
            }
            ret.Result = true;
            return ret.ToContent();
        }

        public ActionResult ProductStock()
        {
            var ret = new SysActionResult();
            var file = @"E:\Works\3qgit\melvabex\CBCRMV3\DataBak\初始化.xlsx";
            // Reads a fixed local workbook. Rows with RequsetNum of zero or less are skipped, and
            // rows for the same location and product are merged.
            var tab = NPOIHelper.Import<ProductStock>(new FileStream(file, FileMode.Open, FileAccess.Read));
            var products = MELVABEXAppContext.GetQueryFactory().NRepository.Queryable<Product>().ToList();
            tab.SetMember += (sender, arg) =>
            {
                var item = sender as ProductStock;
                switch (arg.Member as string) { 
                    case "Product":
                        // The product is matched by exact name. A miss leaves Product unset on the
                        // row.
                        var m=products.Find(d=>d.Name==arg.StrVal);
                        if (m != null)
                        {
                            item.Product = m;
                        }
                        break;
                }
            };
            var list = tab.List;
            var keys = new Dictionary<string, ProductStock>();

            foreach (var item in list) {
                if (item.RequsetNum <= 0) { continue; }
                // The key joins LocNo and the product id, so LocNo A1 and product 7 give "A1_7".
                var key = string.Format("{0}_{1}",item.LocNo,item.Product.Id);
                if (keys.ContainsKey(key))
                {
                    // Later rows add into the first row seen for the key. Rows (A1, 7, 3) and (A1,
                    // 7, 5) leave one row with RequsetNum 8.
                    keys[key].RequsetNum += item.RequsetNum;
                }
                else {
                    keys.Add(key,item);
                }
            }
            // Only one row per location and product key is inserted.
            new DevPubNhibernateHelper().Insert(keys.Values.ToList());
            ret.Result = true;
            return ret.ToContent();
        }

        public ActionResult Send2Midelin()
        {
            var ret = new SysActionResult();
            // Every file directly inside this fixed local folder is sent. Subfolders are not read.
            var path = @"C:\MIDELIN-XML\Order\POUpdate\DataReceived";
            var di = new DirectoryInfo(path);
            var files = di.GetFiles();
            var midelinService = new MELVABEX.Concretes.MIDELINServiceBLL();
            // The Orders and FactOrders cache entries are cleared before the orders are pushed.
            midelinService.SetClearCache("Orders", "FactOrders");
            midelinService.LogicHandler(emHandler =>
            {
                foreach (var item in files)
                {
                    var xml = item.OpenText().ReadToEnd();
                    // FileData carries the UTF-8 bytes of the file text, and XmlFilePath carries
                    // the text itself rather than a path.
                    emHandler.Logic.BeginUpdateOrder(new PORequest
                    {
                        FileName = item.Name,
                        FileData = Encoding.UTF8.GetBytes(xml),
                        XmlFilePath = xml
                    });
                }
            });
            ret.Result = true;
            return ret.ToContent();
        }

        public ActionResult ExectNotify(string fpath, int limit, int offset, Ordering[] orderings)
        {
            var ret = new SysActionResult();
            // fpath must resolve inside the site root. ResolveSitePath returns null otherwise, and
            // the action stops with a message.
            fpath = ResolveSitePath(fpath);
            if (fpath == null)
            {
                ret.Message = ("路径无效");
                return ret.ToContent();
            }
            var et = new ExcuteTool(fpath);
            // ExcuteTool processes the file with limit and offset before the same file is read
            // again below as XML.
            et.ExcuteLines(limit, offset);

            XDocument xdoc = XDocument.Load(fpath);

            // Id and No are random five-digit values from 10000 to 99998. They change on every
            // call and can repeat within one call.
            Random rom = new Random();
            var items = new List<object>();
            // Only the direct children of DataWebSite/Data are read. A missing DataWebSite or Data
            // element makes Element return null and the chain throw.
            var xels = xdoc.Element("DataWebSite").Element("Data").Elements().ToList();

            foreach (var xel in xels)
            {
                var attrs = xel.Attributes().Where(d => true);
                var item = new FileAttribute
                {
                    Id = rom.Next(10000, 99999),
                    No = rom.Next(10000, 99999).ToString()
                };
                // An element without attributes is skipped, and the random values drawn for it are
                // dropped.
                if (!attrs.Any())
                    continue;
                foreach (var attr in attrs)
                {
                    switch (attr.Name.LocalName)
                    {
                        case "Title":
                            item.Name = attr.Value;
                            // Block comes from the SubjectName attribute and is null when that
                            // attribute is absent.
                            item.Block = xel.Attribute("SubjectName")?.Value;
                            break;
                        case "Subject":
                            item.Client = attr.Value;
                            break;
                        case "SubjectCompany":
                            item.Agency = attr.Value;
                            break;

                        case "IsMail":
                            break;
                        case "NotifyType":
                            // Dates are read only when NotifyType is exactly "301". A missing
                            // PostedDate, or either date failing to parse, leaves both dates null.
                            if (string.Compare(attr.Value, "301") == 0)
                            {
                                try
                                {
                                    item.PostDate = DateTime.Parse(xel.Attribute("PostedDate").Value);
                                    item.LastDate = DateTime.Parse(xel.Attribute("AnswerExpiredDate")?.Value);
                                }
                                catch
                                {
                                    item.PostDate = null;
                                    item.LastDate = null;
                                }
                            }
                            break;
                        default:
                            break;
                    }
                }
                items.Add(item);
            }
            ret.Obj = items;
            ret.Result = true;
            return ret.ToContent();
        }

        public ActionResult LoadDoc(string path)
        {
            var ret = new SysActionResult();
            path = ResolveSitePath(path);
            if (path == null)
            {
                ret.Message = ("路径无效");
                return ret.ToContent();
            }
            // Subdirectories are listed first and files after them. Both use the name, extension
            // and timestamps from the file system.
            var di = new DirectoryInfo(path);
            var files = di.GetDirectories();
            var items = new List<FileItemWrapper>();
            foreach (var file in files)
            {
                var item = new FileItemWrapper
                {
                    Type = file.Extension,
                    Name = file.Name,
                    Created = file.CreationTime,
                    Modified = file.LastWriteTime
                };
                // Only entries whose Extension equals 文件夹 get a javascript Url that opens the
                // sub-path.
                if (file.Extension == "文件夹")
                {
                    item.Url = string.Format("javascript:openSubPath('{0}')", file.FullName);
                }
                items.Add(item);
            }
            // File entries follow the folders and carry no Url.
            var files2 = di.GetFiles();
            foreach (var file in files2)
            {
                items.Add(new FileItemWrapper
                {
                    Type = file.Extension,
                    Name = file.Name,
                    Created = file.CreationTime,
                    Modified = file.LastWriteTime
                });
            }
            ret.Obj = items;
            ret.Result = true;
            return ret.ToContent();
        }

        public ActionResult Files(string path) 
        {
            var ret = new SysActionResult();
            path = ResolveSitePath(path);
            if (path == null)
            {
                ret.Message = ("路径无效");
                return ret.ToContent();
            }
            var info = new DirectoryInfo(path);
            // Returns the name, extension and last write time of the files directly in the folder.
            // Subfolders are not included.
            ret.Obj = info.GetFiles().Select(d => new { Name=d.Name,Type=d.Extension,Modified=d.LastWriteTime}).ToList();
            ret.Result = true;
            return ret.ToContent();
        }

        /// <summary>
        /// Maps a client path to a full path under the site root, or to null when it resolves
        /// outside. A null or empty path gives the root itself.
        /// </summary>
        private string ResolveSitePath(string path)
        {
            var root = Server.MapPath("/");
            if (string.IsNullOrEmpty(path))
            {
                return root;
            }
            var rootFull = Path.GetFullPath(root).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            // GetFullPath collapses ".." segments, so "a/../../x" resolves above the root and
            // fails the test below. An absolute path replaces the root inside Combine and is
            // tested the same way.
            var full = Path.GetFullPath(Path.Combine(rootFull + Path.DirectorySeparatorChar, path));
            var trimmed = full.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            // The root itself passes, as does anything starting with the root plus a separator.
            // The separator stops a sibling like "site2" from matching the root "site". Case is
            // ignored.
            if (string.Equals(trimmed, rootFull, StringComparison.OrdinalIgnoreCase)
                || full.StartsWith(rootFull + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
            {
                return full;
            }
            return null;
        }


        public ActionResult Repair(int id, string path = null)
        {
            var ret = new SysActionResult();
            // An empty path falls back to a fixed folder under the site root. A given path must
            // resolve inside the root.
            path = string.IsNullOrEmpty(path) ? Server.MapPath("/ÕÅÀÏ°å·þÎñÆ÷µ¥/¹«Ë¾¸öÈËÉÌ±êµÇ¼ÇÐÅÏ¢/") : ResolveSitePath(path);
            if (path == null)
            {
                ret.Message = ("路径无效");
                return ret.ToContent();
            }
            var et = new ExcuteTool(path, id);
            var single = false;
            // Ids 40 to 48 each run one ExcuteTool step and return.
            switch (id)
            {
                case 40:
                    et.ExcuteUsers();
                    break;
                case 41:
                    et.ExcuteCompanys();
                    break;
                case 42:
                    et.ExcuteDeparts();
                    break;
                case 43:
                    et.ExcuteApplys();
                    break;
                case 44:
                    et.ExcuteApplyProcess();
                    break;
                case 45:
                    et.ExecutePo();
                    break;
                case 46:
                    et.ExecuteSubApply();
                    break;
                case 47:
                    et.ExecutePN();
                    break;
                case 48:
                    et.ExecuteRe();
                    break;
                default:
                    single = true;
                    break;
            }
            if (!single)
            {
                ret.Result = true;
                return ret.ToContent();
            }
            // Any other id runs the notify, agent, paper, file and fee steps in this order on the
            // same tool.
            et.ExecuteNotifys();
            et.ExecuteAgents();
            et.ExecutePapers();
            et.ExecuteFiles();
            et.ExecuteFees();
            ret.Result = true;
            return ret.ToContent();
        }



        public ActionResult HomeCounsel()
        {


            var ret = new SysActionResult();
            // Returns fixed rows as anonymous objects. The first row holds the column headings A
            // to G, and rows holding only B are blank spacer rows.
            List<object> items = new List<object>
            {
                new {A="咨询主题",B="节点",C="目标",D="间隔周期",E="执行情况",F="是否继续",G="备注"},
                new {A="家居、建材、技术流程设备及家居配套：陶瓷、轻钢龙骨、瓷砖、运动护膝、足球、镜面、甲壁纸、乙涂料等",B="10月",C="确认合作模式，满足双方需求",D="",E="发送资料，微信/电话沟通沟通；与同事商议产品入驻星河智能平台的合作模式，调整合作模式需求，微信/电话，发送资料。目前暂搁浅。",F="是",G=""},
                new {A="供应链采购系统",B="10月",C="确认合作模式，满足双方需求",D="",E="对方问询我们示例采购系统的状况，是否需要，已发送RP，询问是否需要试用。",F="否",G=""},
                new {A="服装：甲品牌、乙品牌、丙品牌、丁品牌、、市场部王小明推荐",B="10月",C="对市场进行了解，帮助这些品牌对接终端市场，寻求合作机会",D="",E="还没沟通",F="否",G=""},
                new {A="珠宝行业",B="10月",C="确认合作模式，满足双方需求",D="",E="戊品牌、己品牌等多家品牌对接终端等",F="否",G=""},
                new {A="服装行业--示例制衣",B="11月8日",C="讨论合作模式，满足双方需求",D="",E="市场部对接的优质客户，寻求合作模式、发资料",F="否",G=""},
                new {A="鞋业",B="",C="确认合作模式，满足双方需求",D="",E="发送资料",F="是",G="微信/电话沟通；目前暂搁浅。"},
                new {A="教培行业--示例教育",B="11月8日",C="讨论合作模式，满足双方需求",D="",E="市场部对接的优质客户，寻求合作模式、发资料",F="否",G=""},
                new {A="陶瓷+、建材行业、卫浴",B="",C="对市场进行了解，帮助这些品牌对接终端市场，寻求合作机会",D="",E="没有客户资料，沟通不了",F="是",G=""},
                new {A="体验馆+",B="10月",C="对市场进行了解，帮助这些品牌对接终端市场，寻求合作机会",D="",E="发送资料",F="是",G=""},
                new {A="培训机构+-示例编程",B="10月",C="讨论合作模式，满足双方需求",D="",E="市场部对接的优质客户，专为3-16岁孩子量身打造独创信息编程课程，致力于打造国内知名的全面知识科技教育品牌。",F="是",G="但更看重的是产品的盈利模式，暂时无法提供线下资源"},
                new {A="培训机构对口--示例编程",B="10月",C="确认合作模式，满足双方需求",D="",E="线上+线下的营销模式进行培训机构招生，/微信/电话，发送资料",F="是",G=""},
                new {A="服装行业--乙品牌品牌",B="10月",C="确认合作模式，满足双方需求",D="",E="市场部对接的优质客户，中国男装乙品牌高定领导品牌创始人，精准实现鞋服品牌智能化营销、精准化管理",F="否",G=""},
                new {B=""},
                new {B=""},
                new {A="结婚",B="",C="求婚，准备婚礼",D="",E="婚礼的流程，求婚",F="",G=""},
                new {B=""},
                new {B=""},
                new {B=""}
            };
            ret.Obj = items;
            ret.Result = true;
            return ret.ToContent();
        }


        public ActionResult HardwareManger()
        {

            var ret = new SysActionResult();
            // Fixed rows with columns A to D, where the first row holds the headings. Later rows
            // may omit D.
            List<object> items = new List<object>
            {
                new {A="咨询主题",B="节点",C="目标",D="间隔周期"},
                new {A="星河智能科技有限公司",B="10月5日",C="讨论合作模式，满足双方需求"},
                new {A="庚品牌-建材/陶瓷",B="10月",C="确认合作模式，满足双方需求"},
                new {A="XYZ供应链、供销平台",B="10月",C="对市场进行了解，帮助这些品牌对接终端市场，寻求合作机会"},
                new {A="辛公司-服装（甲品牌、乙品牌、丙品牌、丁品牌、）",B="10月11日",C="讨论合作模式，满足双方需求"},
                new {A="壬品牌",B="10月",C="对市场进行了解，帮助这些品牌对接终端市场，寻求合作机会"},
                new {A="癸公司-体验馆+",B="10月8日",C="确认合作模式，满足双方需求"},
                new {A="示例培训-培训",B="10月",C="讨论合作模式，满足双方需求"},
                new {A="培训机构-示例编程",B="10月",C="对市场进行了解，帮助这些品牌对接终端市场，寻求合作机会"},
                new {A="鞋业",B="11月8日",C="对市场进行了解，帮助这些品牌对接终端市场，寻求合作机会"},
                new {A="结婚",B="",C="对市场进行了解，帮助这些品牌对接终端市场，寻求合作机会"},
                new {A="K99-服装",B="10月",C="对市场进行了解，帮助这些品牌对接终端市场，寻求合作机会"},
                new {A="珠宝行业",B="10月12日",C="对市场进行了解，帮助这些品牌对接终端市场，寻求合作机会"},
                new {A="宏图科技-物业",B="10月",C="对市场进行了解，帮助这些品牌对接终端市场，寻求合作机会"},
                new {A="教培行业-示例教育",B="10月",C="对市场进行了解，帮助这些品牌对接终端市场，寻求合作机会"},
                new {A="明远-人脸识别",B="11月8日",C="对市场进行了解，帮助这些品牌对接终端市场，寻求合作机会"},
                new {A="示例服装-人脸识别",B="10月",C="对市场进行了解，帮助这些品牌对接终端市场，寻求合作机会"},
                new {A="恒信-面料",B="10月",C="对市场进行了解，帮助这些品牌对接终端市场，寻求合作机会"},
                new {A="成为母亲-女性服务-APP",B="10月",C="对市场进行了解，帮助这些品牌对接终端市场，寻求合作机会"},
                new {A="生活方式-营销",B="",C="帮助这些品牌对接居家类型"},
                new {A="卫浴",B="",C="对市场进行了解，帮助这些品牌对接终端市场，寻求合作机会"},
                new {A="法律",B="11月",C="对市场进行了解，帮助这些品牌对接终端市场，寻求合作机会"},
                new {A="化妆品",B="",C="对市场进行了解，帮助这些品牌对接终端市场，寻求合作机会"}
            };
            ret.Obj = items;
            ret.Result = true;
            return ret.ToContent();
        }

        public ActionResult MarketManger()
        {

            var ret = new SysActionResult();
            // Fixed rows in which each section starts with its own heading row repeating the
            // column labels.
            List<object> items = new List<object>
            {
                new {A="营销方面",B="节点",C="目标",D="间隔周期"},
                new {A="市场宣传（官网建立，源码研发市场网站）",B="10月",C="对市场进行了解，市场需要，加强度官网宣传力度，市场研发的网站配置要求",D=""},
                new {A="专业营销团队搭建，分区域划分，区域销售计划",B="11月",C="对市场进行了解，市场需要，加强度官网宣传力度，市场研发的网站配置要求",D=""},
                new {A="电销（准备国庆后开展）",B="",C="对市场进行了解，市场需要，加强度官网宣传力度，市场研发的网站配置要求",D=""},
                new {A="市场开发方案（若有需要进行方案的亲自上阵）",B="",C="对市场进行了解，市场需要，加强度官网宣传力度，市场研发的网站配置要求",D=""},
                new {A="商务领域：",B="节点",C="目标",D="间隔周期"},
                new {A="法务制度和流程建议（风控体制，合同制度）",B="10月",C="对市场进行了解，市场需要，加强度官网宣传力度，市场研发的网站配置要求",D=""},
                new {A="意向商务谈判（核心是对市场和产品的了解，沿用之前成功的谈判经验）",B="10月",C="对市场进行了解，市场需要，加强度官网宣传力度，市场研发的网站配置要求",D=""},
                new {A="项目落地规范（应对专项类项目的要求）",B="10月",C="对市场进行了解，市场需要，加强度官网宣传力度，市场研发的网站配置要求",D=""},
                new {A="商务拜访（首先梳理所在平台的社会资源，借非常规人之手，建立平台资源）",B="10月",C="对市场进行了解，市场需要，加强度官网宣传力度，市场研发的网站配置要求",D=""},
                new {A="设计研发类：",B="节点",C="目标",D="间隔周期"},
                new {A="产品视觉优化（根据市场反馈，从较少流程化为主要环节）",B="",C="对市场进行了解，市场需要，加强度官网宣传力度，市场研发的网站配置要求",D=""},
                new {A="新产品研发（沉淀一部分有市场需求价值的模块）",B="",C="对市场进行了解，市场需要，加强度官网宣传力度，市场研发的网站配置要求",D=""}
            };
            ret.Obj = items;
            ret.Result = true;
            return ret.ToContent();
        }

        public ActionResult ProductManger()
        {

            var ret = new SysActionResult();
            // Fixed rows with columns A to D. The middle rows are blank.
            List<object> items = new List<object>
            {
                new {A="新零售",B="10月",C="确认合作模式，满足双方需求",D=""},
                new {A="",B="",C="",D=""},
                new {A="",B="",C="",D=""},
                new {A="",B="",C="",D=""},
                new {A="教培行业--示例教育",B="11月8日",C="讨论合作模式，满足双方需求",D=""}
            };
            ret.Obj = items;
            ret.Result = true;
            return ret.ToContent();
        }

        public ActionResult HospitalCalcOriginNew(int offset,int length) 
        {
            var ret = new SysActionResult();
            // Processes one page of hospitals, chosen by offset and length. An empty page returns
            // Result false, which marks the end of the rows.
            var list = MELVABEXAppContext.GetQueryFactory().NRepository.Queryable<Hospital>().Skip(offset).Take(length).ToList();
            if (!list.Any()) { ret.Result = false; return ret.ToContent(); }
            foreach (var item in list)
            {
                // OriginCustomer takes Customer, else Cus, else the controller's customer member.
                // Each hospital is saved with its own Update.
                if (item.Customer != null)
                {
                    item.OriginCustomer = item.Customer;
                    item.Update();
                }
                else if (item.Cus != null)
                {
                    item.OriginCustomer = item.Cus;
                    item.Update();
                }
                else
                {
                    item.OriginCustomer = customer;
                    item.Update();
                }
            }
            ret.Result = true;
            return ret.ToContent();
        }

        /// <summary>
        /// 安装
        /// </summary>
        /// <returns></returns>
        public ActionResult HospitalInstall()
        {
            var ret = new SysActionResult();
            // Returns five fixed rows in which B is empty and C holds the same text each time.
            List<object> items = new List<object>
            {
                new {A="临床心电工作站", B="",C="falase"},
                new {A="临床心电工作站", B="",C="falase"},
                new {A="医用回旋计数器(流式)", B="",C="falase"},
                new {A="医用回旋计数器(流式)", B="",C="falase"},
                new {A="第二医院妇科二[5656]、静53[9677]", B="",C="falase"}
            };
            ret.Obj = items;
            ret.Result = true;
            return ret.ToContent();
        }


        /// <summary>
        /// 工程师和医院中间表
        /// </summary>
        /// <returns></returns>
        public ActionResult HospitalEngineerCalcOmsId()
        {
            // Reads a fixed JSON file under /Download/image/1111 and hands JsonToInsert two
            // lambdas. The first loads the hospital whose id is the record's OMS系统Id and sets
            // Customer from the 客户名 text through ToCustomer. The second writes cus_id with a raw
            // SQL update.
            string jsonPath = System.Web.HttpContext.Current.Request.MapPath("/Download/image/1111/示例工程师和医院中间表.json");
            JsonToInsert(jsonPath, d =>
            {
                var item = Query<Hospital>(h => h.Id == Convert.ToInt64(d["OMS系统Id"])).FirstOrDefault();
                item.Customer = (d["客户名"] as string).ToCustomer();
                return item;
            }, m => m.Commit(d => d.BySql(string.Format("update hospital set cus_id={0} where id={1}", d.Customer.Id, d.Id))));
            return Content("OK" + DateTime.Now.ToString());
        }

        /// <summary>
        /// 客户名和联系人复制为医院的客户和联系人
        /// </summary>
        /// <returns></returns>
        public ActionResult HospitalContactCalcOmsid()
        {
            string jsonPath = System.Web.HttpContext.Current.Request.MapPath("/Download/image/1111/客户名和联系人复制为医院的客户和联系人.json");
            JsonToInsert(jsonPath, d =>
            {
                var item = Query<Hospital>(h => h.Id == Convert.ToInt64(d["OMS系统Id"])).FirstOrDefault();
                item.Customer = (d["客户名"] as string).ToCustomer();
                // In this variant the first lambda commits the update itself, calling ToCustomer a
                // second time for the id, and returns what Commit returns.
                return item.Commit(m => m.BySql(string.Format("update hospital set cus_id={0} where id={1}", (d["客户名"] as string).ToCustomer().Id, item.Id)));
            }, m => m.Commit(d => d.BySql(string.Format("update hospital set cus_id={0} where id={1}", d.Customer.Id, d.Id))));

            return Content("OK" + DateTime.Now.ToString());
        }

        /// <summary>
        /// 医院表的客户可以更改为新的客户 
        /// </summary>
        /// <returns></returns>
        public ActionResult HospitalCalcOmsid() 
        {
            string jsonPath = System.Web.HttpContext.Current.Request.MapPath("/Download/image/1111/医院表的客户可以更改为新的客户.json");
            // Same steps as HospitalContactCalcOmsid, reading a different fixed JSON file.
            JsonToInsert(jsonPath, d =>
            {
                var item = Query<Hospital>(h => h.Id == Convert.ToInt64(d["OMS系统Id"])).FirstOrDefault();
                item.Customer = (d["客户名"] as string).ToCustomer();
                return item.Commit(m => m.BySql(string.Format("update hospital set cus_id={0} where id={1}", (d["客户名"] as string).ToCustomer().Id, item.Id)));
            },m=> m.Commit(d => d.BySql(string.Format("update hospital set cus_id={0} where id={1}", d.Customer.Id, d.Id))));
            return Content("OK"+DateTime.Now.ToString());
        }

        public ActionResult HospitalApplyPaperCalc()
        {
            // page is the number of calls made to each helper, not a page size.
            int page = 20;
            int size = MELVABEXAppContext.GetQueryFactory().NRepository.Queryable<Hospital>().ToList().Count;
            // Call o skips o rows and takes up to 1000, so it covers rows o to o+999. With o from
            // 0 to 19, the calls together reach at most row 1018.
            for (int i = 0; i < page; i++)
            {
                HospitalCommit(i);
            }
            size=MELVABEXAppContext.GetQueryFactory().NRepository.Queryable<Applyproduct>().ToList().Count;
            for (int i = 0; i < page; i++)
            {
                ApplyPaperCommit(i);
            }
            return Content("OK" + DateTime.Now.ToString());
        }

        /// <summary>
        /// Writes each hospital's OriginCustomer id into cus_id with raw SQL. A hospital without
        /// one first gets the controller's customer member.
        /// </summary>
        static void HospitalCommit(int o)
        {
            var list = MELVABEXAppContext.GetQueryFactory().Query<Hospital>().Skip(o).Take(1000).ToList();
            foreach(var item in list)
            {
                if (item.OriginCustomer != null)
                {
                    item.Commit(d => d.BySql(string.Format("update hospital set cus_id={0} where id={1}", d.OriginCustomer.Id, d.Id)));
                }
                else 
                {
                    item.OriginCustomer = customer;
                    item.Commit(d => d.BySql(string.Format("update hospital set cus_id={0} where id={1}", d.OriginCustomer.Id, d.Id)));
                }
            }
        }
        /// <summary>
        /// Rewrites Remark "15" to "15号" and "26" to "26号" in replenishapplyproduct. Other remarks,
        /// including converted ones, are left alone, so a rerun changes nothing already converted.
        /// </summary>
        static void ApplyPaperCommit(int o)
        {
            var list = MELVABEXAppContext.GetQueryFactory().Query<Applyproduct>().Skip(o).Take(1000).ToList();
            foreach (var item in list)
            {
                if (item.Remark == "15")
                {
                    item.Commit(d => d.BySql(string.Format("update replenishapplyproduct set remark='15号' where id={0}", d.Id)));
                }
                else if (item.Remark == "26")
                {
                    item.Commit(d => d.BySql(string.Format("update replenishapplyproduct set remark='26号' where id={0}", d.Id)));
                }
            }
        }
    }
}
