/*
 * Turns uploaded spreadsheets into Brand, Category, Supplier and customer-supplier link records.
 * Each action rejects a missing upload, parses the stream into the entity type with
 * NPOIHelper.Import, and treats a null table as a parse failure. The supplier and link imports
 * then check the rows against records already loaded from the repository, dropping or expanding
 * rows before saving. The rows left are written by one Insert call inside a DevPubNhibernateHelper
 * using block. The SysActionResult comes back with Data holding that list, and an early return
 * carries only a message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using MELVABEX.Utility;
using MELVABEX.Utils;
using NHibernate.Criterion;
using Spring.Transaction.Interceptor;
using System.Linq.Expressions;
using Spring.Data.NHibernate;
using NHibernate.SqlCommand;
using NHibernate.Transform;
using NPOI.SS.UserModel;
using System.Net.Mail;
using Ionic.Zip;
using MELVABEX.Models.Entity;

namespace MELVABEX.Controllers
{
    /// <summary>
    /// 业务工具
    /// </summary>
    public partial class ToolsController : BaseController
    {
        /// <summary>
        /// 导入品牌
        /// </summary>
        /// <param name="file"></param>
        /// <returns></returns>
        [HttpPost]
        public ActionResult BrandImp(HttpPostedFileBase file)
        {
            // These actions return the SysActionResult itself as the ActionResult, while the
            // imports in the other controller file call ToContent. Result is set to true only
            // after Insert has run.
            var ret = new SysActionResult();
            if (file == null)
            {
                ret.Message = "未选择文件";
                return ret;
            }
            // Import takes the raw stream together with the browser-supplied content type. A null
            // table is the only parse failure checked, and it returns before anything is written.
            var tab = NPOIHelper.Import<Brand>(file.InputStream, file.ContentType);
            if (tab == null)
            {
                ret.Message = "文件解析出错";
                return ret;
            }
            // Every parsed row goes to Insert unchanged, and the helper's scope ends with this
            // using block.
            using (var m = new DevPubNhibernateHelper())
            {
                m.Insert(tab.List);
            }
            ret.Result = true;
            ret.Data = tab.List;
            return ret;
        }

        /// <summary>
        /// 导入品类
        /// </summary>
        /// <param name="file"></param>
        /// <returns></returns>
        [HttpPost]
        public ActionResult CategoryImp(HttpPostedFileBase file)
        {
            var ret = new SysActionResult();
            if (file == null)
            {
                ret.Message = "未选择文件";
                return ret;
            }
            var tab = NPOIHelper.Import<Category>(file.InputStream, file.ContentType);
            if (tab == null)
            {
                ret.Message = "文件解析出错";
                return ret;
            }
            using (var m = new DevPubNhibernateHelper())
            {
                m.Insert(tab.List);
            }
            ret.Result = true;
            ret.Data = tab.List;
            return ret;
        }

        /// <summary>
        /// 导入供应商
        /// </summary>
        /// <param name="file"></param>
        /// <returns></returns>
        [HttpPost]
        public ActionResult SupplierImp(HttpPostedFileBase file)
        {
            var ret = new SysActionResult();
            if (file == null)
            {
                ret.Message = "未选择文件";
                return ret;
            }
            var errors = new List<string>();
            var tab = NPOIHelper.Import<Supplier>(file.InputStream, file.ContentType);
            if (tab == null)
            {
                ret.Message = "文件解析出错";
                return ret;
            }
            // Every existing supplier is loaded once, so the name check below runs in memory
            // instead of one query per row.
            var list = MELVABEXAppContext.GetQueryFactory().NRepository.Queryable<Supplier>().ToList();
            // The loop runs over a ToList copy because rows are removed from tab.List inside it.
            // Removing from the list being enumerated would make List's enumerator throw.
            foreach (var item in tab.List.ToList()) {
                // The name match is exact and case-sensitive. For example, an existing "ABC" drops
                // a row "ABC" but keeps "abc" or "ABC ".
                if (list.Exists(d=>d.Name==item.Name)) {
                    errors.Add(string.Format("【{0}】供应商已存在",item.Name));
                    tab.List.Remove(item);
                }
            }
            using (var m = new DevPubNhibernateHelper())
            {
                m.Insert(tab.List);
            }
            ret.Result = true;
            ret.Data = tab.List;
            return ret;
        }

        /// <summary>
        /// 导入供应商客户关系表
        /// </summary>
        /// <param name="file"></param>
        /// <returns></returns>
        [HttpPost]
        public ActionResult SupplierCustomerImp(HttpPostedFileBase file)
        {
            var ret = new SysActionResult();
            if (file == null)
            {
                ret.Message = "未选择文件";
                return ret;
            }
            var errors = new List<string>();
            var tab = NPOIHelper.Import<CustomerSupplier>(file.InputStream, file.ContentType);
            if (tab == null)
            {
                ret.Message = "文件解析出错";
                return ret;
            }
            // Existing links, customers and suppliers are each loaded once, and every check in the
            // loop below runs against these in-memory lists.
            var clist = MELVABEXAppContext.GetQueryFactory().NRepository.Queryable<CustomerSupplier>().ToList();
            var customers = MELVABEXAppContext.GetQueryFactory().NRepository.Queryable<Customer>().ToList();
            var suppliers = MELVABEXAppContext.GetQueryFactory().NRepository.Queryable<Supplier>().ToList();
            var list = tab.List;
            var blist = new List<CustomerSupplier>();
            foreach (var item in list)
            {
                // IndexOf gives the zero-based position of the first equal row, so the first data
                // row is reported as 0. It only labels the duplicate message.
                var index = list.IndexOf(item);
                // The Suppliers cell holds comma-separated names, so "S1,S2" gives two candidate
                // links for this row's customer. Split keeps spaces, so "S1, S2" yields " S2" as
                // the second name.
                var slist = item.Suppliers.Split(',').ToList();
                foreach (var s in slist)
                {
                    var index2 = slist.IndexOf(s);
                    // A pair counts as existing when a stored link has the same customer name and
                    // supplier name, and that supplier name differs from the customer name.
                    if (clist.Exists(d => d.Customer.Name == item.Customer.Name && d.Supplier.Name == s && d.Supplier.Name != item.Customer.Name))
                    {
                        errors.Add(string.Format("行号为{0}，第{1}的数据已存在", index, index2));
                    }
                    else if(customers.Exists(d => d.Name == item.Customer.Name && d.Name != s))
                    {
                        // This branch runs only when the row's customer name is a known customer
                        // and differs from the supplier name. A supplier name found in suppliers
                        // reuses that entity. Any other name gets a new Supplier object carrying
                        // just that name.
                        blist.Add(new CustomerSupplier
                        {
                            Customer = item.Customer,
                            Supplier = suppliers.Find(f => f.Name == s) ?? new Supplier { Name = s },
                        });
                    }
                }
            }
            // All collected links are written by one Insert after both loops have finished.
            using (var m = new DevPubNhibernateHelper())
            {
                m.Insert(blist);
            }
            ret.Result = true;
            ret.Data = blist;
            return ret;
        }
    }
}
