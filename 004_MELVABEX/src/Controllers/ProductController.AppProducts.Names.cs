// The answer helpers, services and small types ProductController.AppProducts's actions call.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.Mvc;
using MELVABEX.Models.Entity;
using MELVABEX.Utils;
using Newtonsoft.Json;

namespace MELVABEX.Controllers
{
    public partial class ProductController
    {
        public delegate void RetFunction(ref SysActionResult ret);

        /// <summary>Runs the action's body with the signed-in member's user as ret.item and answers with what it set.</summary>
        private JsonResult InvokeFunction(RetFunction function)
        {
            var member = memberShip;
            var user = member == null ? null : member.Current;
            if (user != null)
            {
                user.RoleId = member.CurrRole == null ? 0 : member.CurrRole.Id;
                user.DeptId = user.Group == null ? 0 : user.Group.Id;
                user.CompanyId = user.OrganizationId ?? 0;
                user.FunIds = (member.Auths ?? Enumerable.Empty<RoleAuths>()).Select(a => a.Auth).ToList();
            }
            var ret = new SysActionResult { Result = true, item = user };
            function(ref ret);
            if (ret.back_args != null || ret.ViewBag != null)
                ret.Data = new { result = ret.Data, back_args = ret.back_args, ViewBag = ret.ViewBag };
            return Json(ret);
        }

        /// <summary>An answer of failure with its message.</summary>
        private JsonResult JsonGFmt(object data, string message, string[] args)
        {
            return Json(new SysActionResult { Result = false, Message = message, Data = data, back_args = args });
        }

        /// <summary>The department's parent (itself at the top), 0 when there is no such department.</summary>
        private long GetPrincipalDeptParent(long deptid)
        {
            var dept = SysOrgan.Department(deptid);
            return dept == null ? 0 : dept.ParentId > 0 ? dept.ParentId.Value : dept.Id;
        }

        private static void SetRetEvent(EventHandler<ParsePropEventArgs> handler, ref SysActionResult ret) { ret.OnParseProp += handler; }

        /// <summary>The member-valued "User" property written as its id and name.</summary>
        private EventHandler<ParsePropEventArgs> RetIsUserProp(int mode) { return OnParseUser("User"); }

        private static int RetLogic(LOGICID logic) { return (int)logic; }
    }

    public static class BaseCinfo
    {
        public const string FormMap_List = "FormMap_List";
    }

    /// <summary>Role ids the actions compare with (市场专员 7 as .AppProducts's comments say; the others chosen here).</summary>
    public static class ROLEID
    {
        public const long 市场专员 = 7;
        public const long 市场副经理 = 244;
        public const long 总经理 = 30;
    }

    /// <summary>Audit flows (the competitor-price audit's number chosen here).</summary>
    public enum LOGICID
    {
        SLA_竞争价格审核 = 1
    }

    public class BrandProductRow<TA, TB, TC>
    {
        public BrandProductRow(TA id, TB name, TC providerIds) { this.id = id; this.name = name; ProviderIds = providerIds; }
        public TA id { get; private set; }
        public TB name { get; private set; }
        public TC ProviderIds { get; private set; }
    }

    /// <summary>One level of a product's menu route.</summary>
    public class Prod2MenuFormat
    {
        public Prod2MenuFormat(string name, int index) { Name = name; }
        public string Name { get; private set; }
        public object ProductQueryOutput(object excel, string route, bool standard, long deptId) { throw new NotSupportedException(); }
        public object Parse(Product product, string route, bool standard, long deptId) { throw new NotSupportedException(); }
    }

    public class ProductStandardParameter
    {
        public object Serialize(Product product, string route, bool all) { throw new NotSupportedException(); }
    }

    public class ProductparsTree
    {
        public object Serialize() { throw new NotSupportedException(); }
    }

    public class BCFilterModel
    {
        public long DeptId { get; set; }
    }

    /// <summary>A page of records with the size of the whole list.</summary>
    public class RecordPage<T>
    {
        public int total { get; set; }
        public List<T> Data { get; set; }
    }

    public static class BaseCommonHelper
    {
        public static string UrlDecodeByUTF8(string text) { return HttpUtility.UrlDecode(text, Encoding.UTF8); }
    }

    public static class ProductTextExtensions
    {
        public static bool IsNotNullOrEmpty(this string text) { return !string.IsNullOrEmpty(text); }
        public static T JsonCast<T>(this string json) { return JsonConvert.DeserializeObject<T>(json); }
        public static T Deserialize<T>(this string json) { return JsonConvert.DeserializeObject<T>(json); }
    }

    /// <summary>Products, brands and competitor prices; what needs data no file describes (channel products, standard parameters, cities, supplier scopes) answers the program's error.</summary>
    public static class SysProduct
    {
        private static ICBCRMQueryFactory Factory { get { return MELVABEXAppContext.GetQueryFactory(); } }

        public static List<T> LstBasic<T>() where T : Basic<long> { return Factory.Query<T>().Where(x => x.InRecycleBin == false).ToList(); }

        public static Product Product(long pid) { return Factory.Query<Product>().Where(p => p.Id == pid).FirstOrDefault(); }

        /// <summary>The brand's products (of the given categories when named), a page of them.</summary>
        public static IEnumerable<Product> ProductListByBrand(long userId, long brandId, int pageIndex, int len, string cateids, long deptid)
        {
            var brand = Factory.Query<Brand>().Where(b => b.Id == brandId).FirstOrDefault();
            if (brand == null) return new List<Product>();
            var cates = Ids(cateids);
            return LstBasic<Product>().Where(p => p.Brand == brand.Name && (cates.Count == 0 || (p.CategoryId.HasValue && cates.Contains(p.CategoryId.Value))))
                .OrderBy(p => p.Id).Skip(Math.Max(pageIndex - 1, 0) * len).Take(len).ToList();
        }

        /// <summary>Adds the product's categories, from its own up to the root, to the route.</summary>
        public static int RecursionProdRoute(long prodId, List<Prod2MenuFormat> route, int level)
        {
            var product = Product(prodId);
            var ids = new HashSet<long>();
            for (var cate = product == null || product.CategoryId == null ? null : Category(product.CategoryId.Value); cate != null && ids.Add(cate.Id); cate = cate.ParentId.HasValue ? Category(cate.ParentId.Value) : null)
                route.Add(new Prod2MenuFormat(cate.Name, route.Count));
            return route.Count;
        }

        /// <summary>The category's depth (1 for a root).</summary>
        public static int GetProdLevel(long? categoryId, int first, int last, long root)
        {
            var cate = categoryId.HasValue ? Category(categoryId.Value) : null;
            var level = 0;
            var ids = new HashSet<long>();
            for (; cate != null && ids.Add(cate.Id); cate = cate.ParentId.HasValue ? Category(cate.ParentId.Value) : null) level++;
            return level;
        }

        private static Category Category(long id) { return Factory.Query<Category>().Where(c => c.Id == id).FirstOrDefault(); }

        /// <summary>The brands (when categories are named, those whose CategoryIds hold one of them, as .StatSqlCategories and .CategoryTree match them).</summary>
        public static List<Brand> Brands(long userId, string categoryIds)
        {
            var cates = Ids(categoryIds);
            return Factory.Query<Brand>().Where(b => b.InRecycleBin == false).ToList()
                .Where(b => cates.Count == 0 || Ids(b.CategoryIds).Intersect(cates).Any()).ToList();
        }

        /// <summary>The members whose superior is the user.</summary>
        public static object GetMyUserNames(long userId)
        {
            return Factory.Query<User>().Where(u => u.Parent.Id == userId && u.InRecycleBin == false).ToList().Select(u => new { u.Id, u.FullName }).ToList();
        }

        /// <summary>The members of the department.</summary>
        public static object GetMaintainsUserNames(long userId, long did)
        {
            return Factory.Query<User>().Where(u => u.Group.Id == did && u.InRecycleBin == false).ToList().Select(u => new { u.Id, u.FullName }).ToList();
        }

        /// <summary>The number of competitor prices of each of the products (ids separated by commas).</summary>
        public static object CompetitorList(string productIds)
        {
            return Ids(productIds).Select(id => new { ProductId = id, Count = Competitor(id) }).ToList();
        }

        public static int Competitor(long pid) { return LstBasic<CompetitorPrice>().Count(c => c.ProductId == pid); }

        public static CompetitorPrice CompetitorPriceAdd(long userId, string productName, decimal money, decimal actual, DateTime date)
        {
            return SavePrice(new CompetitorPrice { UserId = userId, ProductName = productName, Money = money, ActualMoney = actual, Date = date });
        }

        public static CompetitorPrice CompetitorPriceAdd(long userId, string name, string spec, decimal money, decimal actual, DateTime date)
        {
            return SavePrice(new CompetitorPrice { UserId = userId, Name = name, ProductSpec = spec, Money = money, ActualMoney = actual, Date = date });
        }

        private static CompetitorPrice SavePrice(CompetitorPrice price)
        {
            var product = price.ProductName == null ? null : LstBasic<Product>().FirstOrDefault(p => p.Name != null && p.Name.Trim() == price.ProductName.Trim());
            price.ProductId = product == null ? 0 : product.Id;
            price.AddTime = DateTime.Now;
            var factory = Factory;
            factory.Repository.Save(price);
            factory.Repository.SubmitChange();
            return price;
        }

        /// <summary>The user's competitor prices of the category's or the product's (-1: any) in the period, newest first, a page of them.</summary>
        public static RecordPage<CompetitorPrice> CompetitorPrice(long userId, long categoryId, long productId, DateTime? begin, DateTime? end, int pageIndex, int len, string dostr)
        {
            var products = categoryId == -1 ? null : new HashSet<long>(LstBasic<Product>().Where(p => p.CategoryId == categoryId).Select(p => p.Id));
            var list = LstBasic<CompetitorPrice>().Where(c => c.UserId == userId && (productId == -1 || c.ProductId == productId) && (products == null || products.Contains(c.ProductId))
                && (begin == null || c.Date >= begin) && (end == null || c.Date <= end)).OrderByDescending(c => c.Date).ThenByDescending(c => c.Id).ToList();
            return new RecordPage<CompetitorPrice> { total = list.Count, Data = list.Skip(Math.Max(pageIndex - 1, 0) * len).Take(len).ToList() };
        }

        public static RecordPage<CompetitorPrice> GetCompetitorPrice(long userId, int pageIndex) { return CompetitorPrice(userId, -1, -1, null, null, pageIndex, 30, ""); }

        /// <summary>Sets the buying and actual price of the user's competitor prices of the product on that day; the number changed.</summary>
        public static int CompetitorPriceUpdate(long userId, string prodname, decimal money, decimal actual, DateTime date)
        {
            var factory = Factory;
            var prices = LstBasic<CompetitorPrice>().Where(c => c.UserId == userId && c.ProductName == prodname && c.Date.Date == date.Date).ToList();
            foreach (var price in prices)
            {
                price.Money = money;
                price.ActualMoney = actual;
                factory.Repository.Update(price);
            }
            factory.Repository.SubmitChange();
            return prices.Count;
        }

        private static List<long> Ids(string ids)
        {
            return (ids ?? "").Split(',').Select(s => s.Trim()).Where(s => s != "").Select(long.Parse).ToList();
        }

        public static object ProdSupportts(long providerid, List<long> deptIds, long id, string prodname, int type, int pageIndex, int len, bool a, bool b, bool c, bool d) { throw new NotSupportedException(); }
        public static dynamic GetExcelProductInfoById(long pid) { throw new NotSupportedException(); }
        public static int RecursionExcelProdRoute(long id, List<Prod2MenuFormat> route, int level) { throw new NotSupportedException(); }
        public static bool IsMarketStandar(long userId) { throw new NotSupportedException(); }
        public static object ProductTable(User user, int pageIndex, int len, BCFilterModel filter, string sortItem, bool desc) { throw new NotSupportedException(); }
        public static string RelatStandParams(long cateid) { throw new NotSupportedException(); }
        public static object CityListByUser(long userId) { throw new NotSupportedException(); }
        public static object DepartmentListByUser(long userId) { throw new NotSupportedException(); }
        public static dynamic ProductShow(long userId, long pid, string pbjCatgs) { throw new NotSupportedException(); }
        public static object Supportts(int categoryId, int deptid) { throw new NotSupportedException(); }
        public static object ScrapProduct(long userId, long pid, bool auto) { throw new NotSupportedException(); }
        public static object GetPersonalProductNum(long userId, DateTime date) { throw new NotSupportedException(); }
        public static object OtherCompetitorPrice(long userId, long deptId, long prodid, long minDip, long maxDip, DateTime date, int pageIndex) { throw new NotSupportedException(); }
    }

    /// <summary>Departments (the project's groups); cities and areas of departments no file describes answer the program's error.</summary>
    public static class SysOrgan
    {
        private static ICBCRMQueryFactory Factory { get { return MELVABEXAppContext.GetQueryFactory(); } }

        public static Group Department(long id) { return Factory.Query<Group>().Where(g => g.Id == id).FirstOrDefault(); }

        public static List<Group> Organ(long companyId) { return Factory.Query<Group>().Where(g => g.InRecycleBin == false).ToList(); }

        /// <summary>The departments under the parent (-1: the top ones), but the one left out.</summary>
        public static List<Group> GetDeptByParentId(long companyId, long? parentId, long except = 0)
        {
            return Organ(companyId).Where(g => (parentId == -1 ? (g.ParentId ?? 0) == 0 : g.ParentId == parentId) && g.Id != except).ToList();
        }

        public static long GetPDeptIdById(long deptId) { var dept = Department(deptId); return dept == null ? 0 : dept.ParentId ?? 0; }

        /// <summary>The department and the departments above it.</summary>
        public static List<long> GetDeptParentIdById(long deptId)
        {
            var ids = new List<long>();
            for (var dept = Department(deptId); dept != null && !ids.Contains(dept.Id); dept = dept.ParentId.HasValue ? Department(dept.ParentId.Value) : null) ids.Add(dept.Id);
            return ids;
        }

        /// <summary>The member's role id when the member belongs to the department, else 0.</summary>
        public static long GetUserRoleIdByDeptId(long userId, long deptId)
        {
            var user = Factory.Query<User>().Where(u => u.Id == userId).FirstOrDefault();
            return user != null && user.Group != null && user.Group.Id == deptId && user.Role != null ? user.Role.Id : 0;
        }

        public static IEnumerable<dynamic> GetCitysByDeptId(long deptId) { throw new NotSupportedException(); }
        public static IEnumerable<dynamic> GetCitys(long deptId, long exceptId = 0) { throw new NotSupportedException(); }
        public static IEnumerable<dynamic> GetAreaByCompanyId(long companyId) { throw new NotSupportedException(); }
        public static IEnumerable<dynamic> GetAreaByBeneUsrId(long userId) { throw new NotSupportedException(); }
    }

    public static class SysDepartment
    {
        /// <summary>The department and every department under it.</summary>
        public static List<Group> GetDeptTreeById(long companyId, long deptId)
        {
            var all = SysOrgan.Organ(companyId);
            var tree = all.Where(g => g.Id == deptId).ToList();
            for (var i = 0; i < tree.Count; i++)
                tree.AddRange(all.Where(g => g.ParentId == tree[i].Id && !tree.Contains(g)));
            return tree;
        }
    }

    /// <summary>The contract side's members and records: the customers a member is linked to no file gives (the program's error).</summary>
    public static class ServiceContract
    {
        public static dynamic Users(long userId) { throw new NotSupportedException(); }

        public static List<T> GetLstBasic<T>(Func<T, bool> predicate) { return MELVABEXAppContext.GetQueryFactory().Query<T>().ToList().Where(predicate).ToList(); }
    }

    /// <summary>Atom-cost and profit ratios of products, which no file holds (the program's error).</summary>
    public class ProvGats
    {
        public IEnumerable<dynamic> GetProdAtomCostData(long companyId, List<long> productIds, int type) { throw new NotSupportedException(); }
        public IEnumerable<dynamic> GetProdTotalProfitRatio(long companyId, List<long> productIds, int type) { throw new NotSupportedException(); }
    }
}
