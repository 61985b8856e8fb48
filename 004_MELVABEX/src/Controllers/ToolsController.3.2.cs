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
            var ret = new SysActionResult();
            if (file == null)
            {
                ret.Error("未选择文件");
                return ret.ToContent();
            }
            var tab = NPOIHelper.Import(file.InputStream, file.ContentType);
            if (tab == null)
            {
                ret.Error("文件解析出错");
                return ret.ToContent();
            }
            using (var m = new DevPubNhibernateHelper())
            {
                m.Insert(tab.List);
            }
            ret.Obj = tab.List;
            return ret.ToContent();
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
                ret.Error("未选择文件");
                return ret.ToContent();
            }
            var tab = NPOIHelper.Import(file.InputStream, file.ContentType);
            if (tab == null)
            {
                ret.Error("文件解析出错");
                return ret.ToContent();
            }
            using (var m = new DevPubNhibernateHelper())
            {
                m.Insert(tab.List);
            }
            ret.Obj = tab.List;
            return ret.ToContent();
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
                ret.Error("未选择文件");
                return ret.ToContent();
            }
            var errors = new List<string>();
            var tab = NPOIHelper.Import(file.InputStream, file.ContentType);
            if (tab == null)
            {
                ret.Error("文件解析出错");
                return ret.ToContent();
            }
            var list = Supplier.List().ToList();
            foreach (var item in tab.List.ToList()) {
                if (list.Exists(d=>d.Name==item.Name)) {
                    errors.Add(string.Format("【{0}】供应商已存在",item.Name));
                    tab.List.Remove(item);
                }
            }
            using (var m = new DevPubNhibernateHelper())
            {
                m.Insert(tab.List);
            }
            ret.Obj = tab.List;
            return ret.ToContent();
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
                ret.Error("未选择文件");
                return ret.ToContent();
            }
            var errors = new List<string>();
            var tab = NPOIHelper.Import(file.InputStream, file.ContentType);
            if (tab == null)
            {
                ret.Error("文件解析出错");
                return ret.ToContent();
            }
            var clist = CustomerSupplier.List().ToList();
            var customers = Customer.List().ToList();
            var suppliers = Supplier.List().ToList();
            var list = tab.List;
            var blist = new List<CustomerSupplier>();
            foreach (var item in list)
            {
                var index = list.IndexOf(item);
                var slist = item.Suppliers.Split(',').ToList();
                foreach (var s in slist)
                {
                    var index2 = slist.IndexOf(s);
                    if (clist.Exists(d => d.Customer.Name == item.Customer.Name && d.Supplier.Name == s && d.Supplier.Name != item.Customer.Name))
                    {
                        errors.Add(string.Format("行号为{0}，第{1}的数据已存在", index, index2));
                    }
                    else if(customers.Exists(d => d.Name == item.Customer.Name && !suppliers.Exists(f=>f.Name==s) && d.Name != s))
                    {
                        blist.Add(new CustomerSupplier
                        {
                            Customer = item.Customer,
                            Supplier = new Supplier { Name = s },
                        });
                    }
                }
            }
            using (var m = new DevPubNhibernateHelper())
            {
                m.Insert(blist);
            }
            ret.Obj = blist;
            return ret.ToContent();
        }
    }
}
