/*
 * Serves the product maintenance actions: paged HQL listings of products by status, stock level or
 * customer, plus creating, editing, deleting and changing the status of products. Each listing
 * action takes the same path. BuildServerParameterBag normalises the request, Start and Limit fill
 * a PageInfo, and an HQL string gets a filter and an ORDER BY whose property passes through
 * SortProperty. productService.QueryByHQL then fills the page, which SysActionResult.Succeed
 * returns. Query also hands BuildComplexQuery to HqlMk as a callback and adds customer price
 * fields to each product, while Create and Modify may start a mail task routed by
 * strGlobalMailMode.
 */
using NHibernate;
using NHibernate.Criterion;
using Spring.Context;
using Spring.Context.Support;
using MELVABEX.Utils;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Mvc;
using System.Web.UI;
using System.IO;
using MELVABEX.Models.Entity;
using Ionic.Zip;
using MELVABEX.Models;

namespace MELVABEX.Controllers
{
    public partial class ProductController : BaseController
    {
        /// <summary>
        /// 添加复杂查询条件
        /// </summary>
        /// <param name="args"></param>
        private void BuildComplexQuery(ParsePropEventArgs args)
        {
            // Callback for HqlMk.BuildByParams in Query: for each recognised property name it sets
            // Handled and passes one criterion to args.Action, mapping request keys onto entity
            // paths such as Brand.Id or CategoryId; unrecognised names are left unhandled.
            if (args.PropName == "Brand")
            {
                args.Handled = true;
                args.Action(Base.Equal("Brand.Id", args.Val));
            }
            else if (args.PropName == "Category")
            {
                args.Handled = true;
                args.Action(Base.Equal("CategoryId", args.Val));
            }
            else if (args.PropName == "Supplier")
            {
                args.Handled = true;
                args.Action(Base.Equal("Supplier.Id", args.Val));
            }
            else if (args.PropName == "ProductProperty")
            {
                args.Handled = true;
                args.Action(Base.Equal("ProductProperty", args.Val));
            }
            else if (args.PropName == "productdate")  //产品资料发布日期查询
            {
                args.Handled = true;

                // The value must hold two comma-separated parts, start then end; with fewer parts
                // dates[1] throws. A part that fails to parse leaves its variable at
                // DateTime.MinValue.
                string[] dates = args.Val.ToString().Split(',');
                DateTime start, end;
                DateTime.TryParse(dates[0], out start);
                DateTime.TryParse(dates[1], out end);
                // Moving the end forward one day makes the range cover the whole end date: an end
                // of day D gives an upper bound of midnight starting D+1, so records added any
                // time on D fall inside Between.
                end = end.AddDays(1);
                args.Action(Base.Between("AddTime", new object[] { start, end }));
            }
            else if (args.PropName == "ProName")
            {
                args.Handled = true;
                // Case-insensitive like on Name, with args.Val used as the pattern as given.
                args.Action(Base.InsensitiveLike("Name", args.Val));
            }
        }

        /// <summary>
        /// 查询产品
        /// </summary>
        public ActionResult Query(ParameterBag Params)
        {
            // Main product search; ProductStatus 3 rows are excluded here, and QueryTry is the
            // listing that selects them.
            Params = BuildServerParameterBag(Params);
            SysActionResult ret = new SysActionResult();
            PageInfo<Product> pageInfo = new PageInfo<Product>();

            string hql = string.Empty;
            // The same dictionary goes to the builder and to QueryByHQL, so the named parameters
            // collected while building the HQL are bound when it runs.
            var hqlParams = new Dictionary<string, object>();

            if (Params["Query"] != null && Base.Any(Params["Query"]["Name"]))
            {
                // The name text is wrapped in % so it matches anywhere inside either Name or
                // ProductSn, e.g. "abc" becomes "%abc%".
                hqlParams["productName"] = "%" + Params["Query"]["Name"] + "%";
                hql = "from Product where ProductStatus!=3 and  (Name like :productName or ProductSn like :productName) " + HqlMk.BuildByParams((ParameterBag)Params["Query"], this.BuildComplexQuery, hqlParams);
            }
            else
            {
                hql = "from Product where ProductStatus!=3  " + HqlMk.BuildByParams((ParameterBag)Params["Query"], this.BuildComplexQuery, hqlParams);
            }


            // Paging defaults: start at row 0 and take DEF_PAGE_LIMIT rows when the client sends
            // no Start or Limit.
            pageInfo.Start = Params["Start"] == null ? 0 : (int)Params["Start"];
            pageInfo.Limit = Params["Limit"] == null ? DEF_PAGE_LIMIT : (int)Params["Limit"];
            // Only the exact values "desc" and "asc" give a client-chosen order; anything else,
            // including null, falls back to newest ModifyTime first.
            if (Params["order"] == "desc") { hql += " order by " + SortProperty(Params["property"]) + " desc"; }
            else if (Params["order"] == "asc") { hql += " order by " + SortProperty(Params["property"]) + " asc"; }
            else { hql += " order by ModifyTime desc"; }

            pageInfo = productService.QueryByHQL(hql, pageInfo, hqlParams);
            var proList = pageInfo.List;
            // Ids of the products on this page only, used below to load just their special prices.
            List<long> pids = proList.Select((p) => { return p.Id; }).ToList();

            //显示客户对应产品售价,组装客户信息
            List<MemberGrade> memberGrade = gradeService.GetAllGradesList();
            // A missing customerId leaves customerId null, which later stops the price fields from
            // being added at all.
            long? customerId = Params["customerId"] == null ? (long?)null : (long)Params["customerId"];
            // When no customer is found or none is requested, a blank Customer stands in; its Id
            // of 0 is what the following lines test to mean "no customer".
            Customer customer = (customerId.HasValue ? new EntityBiz<Customer>().FindById(customerId) : null) ?? new Customer();
            Dictionary<long, string> grades = new Dictionary<long, string>();

            // Id-to-name lookup for member grades; Dictionary.Add throws if two grades share an
            // Id.
            memberGrade.ForEach((m) =>
            {
                grades.Add(m.Id, m.Name);
            });
            var isMember = memberGrade.Any((m) =>
            {
                return m.Id == customer.MemberGrade;
            });
            // Anonymous projection of the customer fields the per-product handler reads.
            var cu = new { customer.Id, customer.Name, customer.MemberGrade, customer.MemberGradeDisplay };


            // Both price lists stay empty without a real customer, so every lookup in the handler
            // then yields its default value.
            List<SpecialPrice> gradePriceList = customer.Id == 0 ? new List<SpecialPrice>() : specialPriceService.QueryGradePriceByCustomer(customer.Id).ToList();
            List<SpecialPrice> specialPriceList = customer.Id == 0 ? new List<SpecialPrice>() : specialPriceService.queryByProducts(customer.Id, pids.ToArray()).ToList();

            gradePriceList.ForEach((m) =>
            {
                // Fills the display name of each grade price from the lookup, or an empty string
                // for an unknown grade; MemberGrade must be set on every row because .Value is
                // read.
                m.MemberGradeDisplay = grades.ContainsKey(m.MemberGrade.Value) ? grades[m.MemberGrade.Value] : "";
            });

            // Handler attached before Succeed so it can add fields to each serialized entity; it
            // only acts on Product entities and only when a customerId was supplied, even if that
            // customer was not found.
            ret.OnParseEntity += (sender, args) =>
            {
                if (customerId.HasValue && args.EntityId == "Product")
                {
                    // Falls back to -1 for the grade when there is no customer or the customer has
                    // no grade, and to -1 for the customer id when there is no customer.
                    long mid = (customer.Id != 0 && customer.MemberGrade.HasValue) ? customer.MemberGrade.Value : -1;
                    long cid = customer.Id == 0 ? -1 : customer.Id;
                    var product = args.Entity as Product;

                    if (product != null)
                    {
                        // First grade price row for the customer's grade; if none matches,
                        // FirstOrDefault gives the default value and that is what goes under "现价".
                        var retPrice = gradePriceList.Where((p) => { return p.MemberGrade == mid; }).Select((p) => { return p.Prints; }).FirstOrDefault();
                        args.JObject.Add("现价", retPrice);
                        args.JObject.Add("彩标售价", cu.MemberGradeDisplay);
                        // Special price matched on both customer and product id, so each product
                        // gets its own row under "成本价", or the default when none exists.
                        var speprice = specialPriceList.Where((p) => { return p.CustomerId == cid && p.Product.Id == product.Id; }).Select((p) => { return p.Prints; }).FirstOrDefault();
                        args.JObject.Add("成本价", speprice);
                    }
                }
            };

            // The total count from the page drives client paging, while only the current page's
            // products are serialized.
            return ret.Succeed(pageInfo.List, (long)pageInfo.TotalCount);
        }

        /// <summary>
        /// 检查是否有当前产品授权
        /// </summary>
        /// <param name="dp"></param>
        /// <param name="dc"></param>
        public bool IsProductPermit(DepartmentPro dp, DepartmentCus dc)
        {

            // Result starts false and only ever flips to true; nothing resets it once set.
            bool b = false;
            var linkservice = SpringConfig.GetObject<QueryLinkService>();
            IList<DepartmentPro> lproducts = linkservice.getProDepartmentLink();
            IList<DepartmentCus> lcustomers = linkservice.getCustomerDepartmentLink();
            if (lproducts != null)
            {
                // Keeps only links whose department IDPath contains the given id as a substring of
                // the string form.
                lproducts = (from lp in lproducts where lp.Department.IDPath.Contains(dp.Id.ToString()) select lp).ToList();
                lcustomers = (from lc in lcustomers where lc.Department.IDPath.Contains(dc.Id.ToString()) select lc).ToList();
                // Both filtered lists must be non-empty with a non-null first element before any
                // link is examined; otherwise the result stays false.
                if (lproducts != null && lproducts.Count > 0 && lproducts[0] != null && lcustomers != null && lcustomers.Count > 0 && lcustomers[0] != null)
                {
                    foreach (DepartmentPro o1 in lproducts)
                    {
                        foreach (DepartmentCus o2 in lcustomers)
                        {
                            // The customer loop only repeats this scan once per customer link; the
                            // test itself reads dp and the product link's LEId.
                            foreach (LinkEntitys l in o1.LEId)
                            {
                                if (l.DpWId != null)
                                {
                                    if (l.DpWId.DcId != null)
                                    {
                                        // True as soon as any link's DcId text contains the id of
                                        // dp's department; later iterations cannot turn it back to
                                        // false.
                                        if (l.DpWId.DcId.Contains(dp.Department.Id.ToString()))
                                        {
                                            b = true;
                                        }
                                    }
                                }
                            }
                        }

                    }
                }
            }
            return b;
        }

        /// <summary>
        /// 查询客户单位产品
        /// </summary>
        public ActionResult QueryCustomer(ParameterBag Params)
        {
            // Lists products tied directly to one customer through Customer.Id.
            Params = BuildServerParameterBag(Params);
            SysActionResult ret = new SysActionResult();
            PageInfo<Product> pageInfo = new PageInfo<Product>();
            string hql = string.Empty;
            pageInfo.Start = Params["Start"] == null ? 0 : (int)Params["Start"];
            pageInfo.Limit = Params["Limit"] == null ? DEF_PAGE_LIMIT : (int)Params["Limit"];
            long customerId;
            // A missing or non-numeric customerId parses to 0, so the query then filters on
            // Customer.Id=0.
            long.TryParse(Convert.ToString((object)Params["customerId"]), out customerId);
            // The id is a parsed long before it is concatenated, so only digits and an optional
            // sign reach the HQL.
            hql = "from Product where ProductStatus!=3 and Customer.Id=" + customerId;
            // Without "desc" or "asc" no ORDER BY is appended here, so row order is left to the
            // database.
            if (Params["order"] != null && Params["order"] == "desc") { hql += " order by " + SortProperty(Params["property"]) + " desc"; }
            else if (Params["order"] != null && Params["order"] == "asc") { hql += " order by " + SortProperty(Params["property"]) + " asc"; }
            pageInfo = productService.QueryByHQL(hql, pageInfo);
            return ret.Succeed(pageInfo.List, pageInfo.TotalCount);
        }

        /// <summary>
        /// 查询客户协议产品
        /// </summary>
        public ActionResult QueryCustomerAgreement(ParameterBag Params)
        {
            // The raw customerId is read before BuildServerParameterBag replaces Params.
            string cus = Params["customerId"];
            Params = BuildServerParameterBag(Params);
            SysActionResult ret = new SysActionResult();
            PageInfo<Product> pageInfo = new PageInfo<Product>();
            string hql = string.Empty;
            pageInfo.Start = Params["Start"] == null ? 0 : (int)Params["Start"];
            pageInfo.Limit = Params["Limit"] == null ? DEF_PAGE_LIMIT : (int)Params["Limit"];
            long cusId;
            long.TryParse(cus, out cusId);
            // The subquery selects products linked to the customer through CustomerPorStruct rows;
            // an unparsable id becomes 0.
            hql = "from Product where ProductStatus!=3 and Id in(select Product.Id from CustomerPorStruct where Customer.Id=" + cusId + ")";
            if (Params["order"] != null && Params["order"] == "desc") { hql += " order by " + SortProperty(Params["property"]) + " desc"; }
            else if (Params["order"] != null && Params["order"] == "asc") { hql += " order by " + SortProperty(Params["property"]) + " asc"; }
            pageInfo = productService.QueryByHQL(hql, pageInfo);
            return ret.Succeed(pageInfo.List, pageInfo.TotalCount);
        }

        /// <summary>
        /// 查询未使用的产品
        /// </summary>
        public ActionResult QueryUnused(ParameterBag Params)
        {
            Params = BuildServerParameterBag(Params);
            SysActionResult ret = new SysActionResult();
            PageInfo<Product> pageInfo = new PageInfo<Product>();
            string hql = string.Empty;
            pageInfo.Start = Params["Start"] == null ? 0 : (int)Params["Start"];
            pageInfo.Limit = Params["Limit"] == null ? DEF_PAGE_LIMIT : (int)Params["Limit"];
            // Filters on ProductStatus=0, defaulting to ascending Id order.
            hql = "from Product where ProductStatus=0 ";
            if (Params["order"] != null && Params["order"] == "desc") { hql += " order by " + SortProperty(Params["property"]) + " desc"; }
            else if (Params["order"] != null && Params["order"] == "asc") { hql += " order by " + SortProperty(Params["property"]) + " asc"; }
            else { hql += " order by Id asc"; }
            pageInfo = productService.QueryByHQL(hql, pageInfo);
            return ret.Succeed(pageInfo.List, pageInfo.TotalCount);
        }

        /// <summary>
        /// 查询试销产品
        /// </summary>
        public ActionResult QueryTry(ParameterBag Params)
        {
            Params = BuildServerParameterBag(Params);
            SysActionResult ret = new SysActionResult();
            PageInfo<Product> pageInfo = new PageInfo<Product>();
            string hql = string.Empty;
            pageInfo.Start = Params["Start"] == null ? 0 : (int)Params["Start"];
            pageInfo.Limit = Params["Limit"] == null ? DEF_PAGE_LIMIT : (int)Params["Limit"];
            // Filters on ProductStatus=3, the status Query excludes; newest AddTime first by
            // default.
            hql = "from Product where ProductStatus=3 ";
            if (Params["order"] != null && Params["order"] == "desc") { hql += " order by " + SortProperty(Params["property"]) + " desc"; }
            else if (Params["order"] != null && Params["order"] == "asc") { hql += " order by " + SortProperty(Params["property"]) + " asc"; }
            else { hql += " order by AddTime desc"; }
            pageInfo = productService.QueryByHQL(hql, pageInfo);
            return ret.Succeed(pageInfo.List, pageInfo.TotalCount);
        }

        /// <summary>
        /// 查询在售产品
        /// </summary>
        public ActionResult QueryForsale(ParameterBag Params)
        {
            Params = BuildServerParameterBag(Params);
            SysActionResult ret = new SysActionResult();
            PageInfo<Product> pageInfo = new PageInfo<Product>();
            string hql = string.Empty;
            pageInfo.Start = Params["Start"] == null ? 0 : (int)Params["Start"];
            pageInfo.Limit = Params["Limit"] == null ? DEF_PAGE_LIMIT : (int)Params["Limit"];
            // Filters on ProductStatus=1, ascending Id by default.
            hql = "from Product where ProductStatus=1 ";
            if (Params["order"] != null && Params["order"] == "desc") { hql += " order by " + SortProperty(Params["property"]) + " desc"; }
            else if (Params["order"] != null && Params["order"] == "asc") { hql += " order by " + SortProperty(Params["property"]) + " asc"; }
            else { hql += " order by Id asc"; }
            pageInfo = productService.QueryByHQL(hql, pageInfo);
            return ret.Succeed(pageInfo.List, pageInfo.TotalCount);
        }

        /// <summary>
        /// 查询停售商品
        /// </summary>
        public ActionResult QueryStop(ParameterBag Params)
        {
            Params = BuildServerParameterBag(Params);
            SysActionResult ret = new SysActionResult();
            PageInfo<Product> pageInfo = new PageInfo<Product>();
            string hql = string.Empty;
            pageInfo.Start = Params["Start"] == null ? 0 : (int)Params["Start"];
            pageInfo.Limit = Params["Limit"] == null ? DEF_PAGE_LIMIT : (int)Params["Limit"];
            // Filters on ProductStatus=5, newest AddTime first by default.
            hql = "from Product where ProductStatus=5 ";
            if (Params["order"] != null && Params["order"] == "desc") { hql += " order by " + SortProperty(Params["property"]) + " desc"; }
            else if (Params["order"] != null && Params["order"] == "asc") { hql += " order by " + SortProperty(Params["property"]) + " asc"; }
            else { hql += " order by AddTime desc"; }
            pageInfo = productService.QueryByHQL(hql, pageInfo);
            return ret.Succeed(pageInfo.List, pageInfo.TotalCount);
        }

        /// <summary>
        /// 查询库存不足产品 in 或 out
        /// </summary>
        public ActionResult QueryAlert(ParameterBag Params)
        {
            Params = BuildServerParameterBag(Params);
            SysActionResult ret = new SysActionResult();
            PageInfo<Product> pageInfo = new PageInfo<Product>();
            string wLower = "";
            // alertType picks the bound. With AlertLessStockSetup 10 and AlertMoreStockSetup 50,
            // "all" keeps UseStock 0 to 60, "in" keeps 0 to 10 and "out" keeps 50 and above.
            string type = Params["alertType"];
            if (type == "all") { wLower = " UseStock>=0 and UseStock<=(AlertLessStockSetup+AlertMoreStockSetup) "; }
            if (type == "in") { wLower = " UseStock>=0 and UseStock<=AlertLessStockSetup "; }
            if (type == "out") { wLower = " UseStock>=0 and UseStock>=AlertMoreStockSetup "; }
            // Only products with ProductStatus=1 are checked, and the UseStock>=0 term in every
            // branch keeps negative stock out.
            string hql = "from Product where ProductStatus=1 and (" + wLower + ")";
            pageInfo.Start = Params["Start"] == null ? 0 : (int)Params["Start"];
            pageInfo.Limit = Params["Limit"] == null ? DEF_PAGE_LIMIT : (int)Params["Limit"];
            if (Params["order"] == "desc") { hql += " order by " + SortProperty(Params["property"]) + " desc"; }
            else if (Params["order"] == "asc") { hql += " order by " + SortProperty(Params["property"]) + " asc"; }
            else { hql += " order by AddTime desc"; }
            pageInfo = productService.QueryByHQL(hql, pageInfo);
            return ret.Succeed(pageInfo.List, (long)pageInfo.TotalCount);
        }

        /// <summary>
        /// 查询可用库存等于0的产品
        /// </summary>
        public ActionResult QueryLowTKAlert(ParameterBag Params)
        {
            Params = BuildServerParameterBag(Params);
            SysActionResult ret = new SysActionResult();
            PageInfo<Product> pageInfo = new PageInfo<Product>();
            // Same status filter as QueryAlert, but it matches only products whose UseStock is
            // exactly zero.
            string hql = "from Product where ProductStatus=1 and  UseStock=0 ";
            pageInfo.Start = Params["Start"] == null ? 0 : (int)Params["Start"];
            pageInfo.Limit = Params["Limit"] == null ? DEF_PAGE_LIMIT : (int)Params["Limit"];
            if (Params["order"] == "desc") { hql += " order by " + SortProperty(Params["property"]) + " desc"; }
            else if (Params["order"] == "asc") { hql += " order by " + SortProperty(Params["property"]) + " asc"; }
            else { hql += " order by AddTime desc"; }
            pageInfo = productService.QueryByHQL(hql, pageInfo);
            return ret.Succeed(pageInfo.List, (long)pageInfo.TotalCount);
        }

        /// <summary>
        /// 修改产品上下架状态
        /// </summary>
        public ActionResult UpdateState(string ids, string state)
        {
            SysActionResult ret = new SysActionResult();
            Product c = null;
            // ids is either one id or a comma-separated list; each entry goes through
            // Convert.ToInt32, so a value outside int range throws OverflowException.
            if (!ids.Contains(","))
            {
                long id = Convert.ToInt32(ids);
                c = productService.Query(id);
                c.ProductStatus = Convert.ToInt32(state);
                productService.Update(c);
            }
            else
            {
                var iids = ids.Split(',');
                // Each product is loaded, given the new status and saved one at a time, so a
                // failure partway leaves earlier entries already updated.
                foreach (string i in iids)
                {
                    c = productService.Query(Convert.ToInt32(i));
                    c.ProductStatus = Convert.ToInt32(state);
                    productService.Update(c);
                }
            }
            return ret.Succeed();
        }

        /// <summary>
        /// 删除产品
        /// </summary>
        public ActionResult Del(long id)
        {
            SysActionResult ret = new SysActionResult();
            Product c = productService.Query(id);
            // Package links are loaded first so deletion can be refused while any exist.
            IList<ProductPackageLink> pack = productService.StructPackage(id);
            // A product is deleted only when it exists and has no Project entries and no package
            // links.
            if (c != null && c.Project.Count == 0 && pack.Count == 0)
            {
                productService.Del(c);
            }
            else
            {
                // A refusal still returns Succeed; the client has to look at Code, which names the
                // script to run, to tell it apart from a deletion.
                ret.Code = @"DelTips();"; //返回错误描述
            }
            return ret.Succeed();
        }

        /// <summary>
        /// 新增产品信息
        /// </summary>
        public ActionResult Create(Product p, string productProperty)
        {
            SysActionResult ret = new SysActionResult();
            // First duplicate check: same ProductSn within the current user's department.
            IList<Product> pro = productService.QueryBy("ProductSn", p.ProductSn, memberShip.Current.Depart.Id);
            if (pro.Count == 0)
            {
                // Second check across every product, comparing codes with ToUpper so "ab1" and
                // "AB1" count as the same.
                IList<Product> list = productService.QueryAll();     //查找数据库中编号列表
                bool exit = true;
                foreach (Product pv in list)
                {
                    if (pv.ProductSn.ToUpper() == p.ProductSn.ToUpper())
                    {
                        exit = false;
                        break;
                    }
                }
                if (exit)
                {
                    // Stock, capacity, volume and market price must all be non-negative; otherwise
                    // Code "BooTip();" goes back with a Succeed result.
                    if (p.UseStock >= 0 && p.UseCapacity >= 0 && p.Volume >= 0 && p.MarketPrice >= 0)
                    {
                        p.ModifyTime = DateTime.Now;
                        // Package links are looked up with the current company's id.
                        p.ProductPackageLink = productPackageLinkService.QueryByProId(ContextHolder.GetCurrentCompany().Id);
                        LinkEntitys l = new LinkEntitys();
                        l.PCName = p.ModifyPerson.Name + "创建产品";
                        // The link is added to the incoming p.DProId before that reference is
                        // replaced below, so p must arrive with DProId set.
                        p.DProId.LEId.Add(l);
                        // New department link for the creator's department with PW 1, carrying the
                        // same LinkEntitys entry.
                        DepartmentPro d = new DepartmentPro();
                        d.Department = memberShip.Current.Depart;
                        d.PW = 1;
                        d.LEId.Add(l);
                        IList<DepartmentPro> dp = new List<DepartmentPro>().ToList();
                        dp.Add(d);
                        // The list holds exactly one item, so this assigns d.
                        p.DProId = dp[0];
                        productService.Create(p);

                        // Mail follows only when the product is saved with ProductStatus 2 and
                        // UseCapacity above zero.
                        if (p.ProductStatus == 2)//预上架
                        {
                            //判断是否有订阅的客户，库存充足则发送邮件
                            if (p.UseCapacity > 0)
                            {
                                TaskContents task = ApplicationContainer.MailTasker.CreateNewTask(SubProductTaskHelper.TaskTemplate);

                                task.SendMode = ApplicationContainer.MailTasker.SelectMode;

                                if (IsNormalMailSend)
                                {
                                    // The key is refreshed after productService.Create, so it uses
                                    // the id the save gave p.
                                    task.TaskKey = SubProductTaskHelper.RefreshTaskKey(task.TaskKey, p.Id);
                                    // strGlobalMailMode holds one value, so at most one of the two
                                    // branches runs: "Normal" runs the task at once, "ActiveMQ"
                                    // queues it by token.
                                    ApplicationContainer.MailTasker.ExecuteTask(task);
                                }
                                if (IsActiveMQSend)
                                {
                                    task.TaskKey = SubProductTaskHelper.RefreshTaskKey(task.TaskKey, p.Id);
                                    ApplicationContainer.MailTasker.AddTaskToQueue(task.Token);
                                }
                            }
                        }
                        return ret.Succeed();
                    }
                    else
                    {
                        ret.Code = @"BooTip();";
                        return ret.Succeed();
                    }  //返回错误描述
                }
                else
                {
                    // A duplicate code found by the case-insensitive scan returns the same message
                    // and Code as the department check below.
                    ret.Message = "编号已被使用";
                    ret.Code = @"Akey();";  //返回错误描述
                    return ret.Succeed();
                }
            }
            else
            {
                ret.Message = "编号已被使用";
                ret.Code = @"Akey();";
                return ret.Succeed();
            }
        }

        /// <summary>
        /// 编辑产品信息
        /// </summary>
        public ActionResult Modify(Product p, string productProperty)
        {

            SysActionResult ret = new SysActionResult();
            // The stored entity is loaded and changed field by field below; properties not copied
            // keep their stored values.
            Product old = productService.Query(p.Id);
            if (memberShip.Current == null)
            {
                // With no current user, p takes its department from the stored row.
                p.Department = old.Department;
            }

            //判断预计上架时间候，库存是否保证超标
            if (p.ProductStatus == 2)
            {
                // For status 2 the stored UseCapacity, not the submitted one, is checked; a
                // negative value stops the edit before anything is saved.
                if (old.UseCapacity < 0)
                {
                    ret.Code = @"NoCapacity()";
                    return ret.Succeed();
                }
                //发生修改时，更新
                TaskContents task = ApplicationContainer.MailTasker.CreateNewTask(SubProductTaskHelper.TaskTemplate);
                task.SendMode = ApplicationContainer.MailTasker.SelectMode;
                // Runs before the validation below, so it happens even when the edit is then
                // rejected with BooTip.
                UpdateProductTime(p.Id, p.PlanProductDate, task);
            }

            // Adds two conditions to those in Create: MarketPrice must not be below CringePrice,
            // and BasePrice must be non-negative.
            if (p.UseStock >= 0 && p.UseCapacity >= 0 && p.Volume >= 0 && p.MarketPrice >= 0 && p.MarketPrice >= p.CringePrice && p.BasePrice >= 0)
            {
                if (old.BasePrice != p.BasePrice)
                {
                    // A BasePrice change is pushed into every SpecialPriceApply record of the
                    // product before the product itself is saved.
                    IList<SpecialPriceApply> list = specialPriceApplyService.QueryByProduct(p.Id);
                    if (list.Count > 0)
                    {
                        foreach (var s in list)
                        {
                            s.BasePrice = p.BasePrice;
                            old.BasePrice = p.BasePrice;
                            specialPriceApplyService.Update(s);

                        }
                    }
                }
                // Compared before the image fields are overwritten below; moving this check later
                // would always see equal values.
                if (old.ProductImg != p.ProductImg || old.MaxImg != p.MaxImg)//如果修改产品的图片或展示的图片，状态重置
                {
                    old.MaxImgFlag = 0;
                    old.MinImgFlag = 0;
                }
                old.MarketPrice = p.MarketPrice;
                old.CringePrice = p.CringePrice;
                old.ProductProperty = p.ProductProperty;
                old.Name = p.Name;
                old.ProductSn = p.ProductSn;
                old.ProductImg = p.ProductImg;
                old.MaxImg = p.MaxImg;
                old.CategoryId = p.CategoryId;
                old.Brand = p.Brand;
                old.Supplier = p.Supplier;
                old.Spec = p.Spec;
                old.UseStock = p.UseStock;
                old.UseCapacity = p.UseCapacity;
                old.Volume = p.Volume;
                old.PackageLinkRel = p.PackageLinkRel;
                old.ProductStatus = p.ProductStatus;
                old.Desc = p.Desc;
                old.AddTime = p.AddTime;
                old.ModifyTime = DateTime.Now;
                old.PlanProductDate = p.PlanProductDate;
                old.ModifyPerson = p.ModifyPerson;
                old.Units = p.Units;
                old.ProductProperty = p.ProductProperty;
                old.SearchKeyWords = p.SearchKeyWords;
                old.BasePrice = p.BasePrice;
                old.StockType = p.StockType;
                // Saves the stored entity with the copied values, so the Product object bound from
                // the request is never passed to Update.
                productService.Update(old);
                // Mail goes out after the save, using the saved UseCapacity, and only for
                // ProductStatus 2.
                if (p.ProductStatus == 2)//预上架
                {
                    //判断是否有订阅的客户，库存充足则发送邮件
                    if (old.UseCapacity > 0)
                    {
                        if (IsNormalMailSend)
                        {
                            TaskContents task = ApplicationContainer.MailTasker.CreateNewTask(SubProductTaskHelper.TaskTemplate);
                            task.TaskKey = SubProductTaskHelper.RefreshTaskKey(task.TaskKey, p.Id);
                            ApplicationContainer.MailTasker.ExecuteTask(task);
                        }
                        if (IsActiveMQSend)
                        {
                            TaskContents task = ApplicationContainer.MailTasker.CreateNewTask(SubProductTaskHelper.TaskTemplate);
                            task.SendMode = ApplicationContainer.MailTasker.SelectMode;
                            task.TaskKey = SubProductTaskHelper.RefreshTaskKey(task.TaskKey, p.Id);
                            ApplicationContainer.MailTasker.AddTaskToQueue(task.Token);
                        }
                    }

                }
                return ret.Succeed();
            }
            else
            {
                ret.Code = @"BooTip();";
                return ret.Succeed();
            }  //返回错误描述,库存数量不能为负

        }
        /// <summary>
        /// modify 循环修改部门
        /// </summary>
        /// <param name="Department"></param>
        public MELVABEX.Models.Entity.Department ForeachQueryDepartmentP(MELVABEX.Models.Entity.Department Department)
        {
            // Climbs parent departments through QueryParentDepartment until it reaches one whose
            // Type is 0, and returns that one.
            if (Department.Type != 0)
            {
                MELVABEX.Models.Entity.Department i = ForeachQueryDepartmentP(QueryParentDepartment(Department));
                if (i != null)
                {
                    // The recursive climb runs a second time here; the result of the first call is
                    // used only for the null check.
                    return ForeachQueryDepartmentP(QueryParentDepartment(Department));
                }
            }
            return Department;
        }
        private long UpdateIDPath(MELVABEX.Models.Entity.Department Dep)
        {
            // Rebuilds IDPath up the parent chain: each non-root department gets its QZ id and a
            // dot put in front of its existing IDPath, and the Type 0 root gets just its own QZ
            // id.
            if (Dep.Type != 0)
            {
                Dep.IDPath = StringHelper.QZ(Dep.Id.ToString()) + "." + Dep.IDPath;
                UpdateIDPath(QueryParentDepartment(Dep));
            }
            else
            {
                Dep.IDPath = StringHelper.QZ(Dep.Id.ToString());
            }
            // Returns the id of the department passed in, not of the root reached.
            return Dep.Id;
        }

        /// <summary>
        /// 产品邮件订阅
        /// </summary>
        /// <param name="id">产品id</param>
        /// <param name="email">邮箱地址</param>
        public ActionResult Subscribe(long id, string email)
        {

            SysActionResult ret = new SysActionResult(); //声明一个返回Json

            // Only an empty string is rejected; null and any other text get the "订阅成功" message,
            // and both cases return Succeed.
            if (email == "")
            {

                ret.Message = "邮箱地址不能为空";
                return ret.Succeed();

            }

            ret.Message = "订阅成功";

            return ret.Succeed();
        }

        /// <summary>
        /// 排序字段校验
        /// </summary>
        private static string SortProperty(object property)
        {
            // Sort names come from the request and are pasted into HQL, so only names matching the
            // pattern pass.
            string name = property == null ? string.Empty : property.ToString();
            // The first character must be a letter or underscore, and the rest letters, digits,
            // underscores or dots: "Brand.Name" passes, while "Name desc" or null falls back to
            // "Id".
            return Regex.IsMatch(name, @"^[A-Za-z_][A-Za-z0-9_.]*$") ? name : "Id";
        }

        private bool IsNormalMailSend
        {
            get
            {
                // True only when strGlobalMailMode is exactly "Normal"; in that mode mail tasks
                // run at once.
                return "Normal".Equals(strGlobalMailMode);
            }
        }

        private bool IsActiveMQSend
        {
            get
            {
                // True only when strGlobalMailMode is exactly "ActiveMQ"; in that mode mail tasks
                // are queued by token.
                return "ActiveMQ".Equals(strGlobalMailMode);
            }
        }
        /// <summary>
        /// Starts empty, which makes both mail mode properties false until it holds one of the two
        /// names.
        /// </summary>
        string strGlobalMailMode = "";
    }
}
