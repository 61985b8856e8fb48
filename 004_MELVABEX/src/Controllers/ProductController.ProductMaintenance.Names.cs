// ProductController.ProductMaintenance's names: its parameter bag, HQL conditions, services and mail task, written from the piece's calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web.Mvc;
using Newtonsoft.Json.Linq;
using Brivenex.QDF.LinqToHqlProvider;
using MELVABEX.Models.Entity;
using MELVABEX.Utils;

namespace MELVABEX.Controllers
{
    public partial class ProductController
    {
        private const int DEF_PAGE_LIMIT = 20;
        private readonly ProductService productService = new ProductService();
        private readonly SpecialPriceService specialPriceService = new SpecialPriceService();
        private readonly SpecialPriceApplyService specialPriceApplyService = new SpecialPriceApplyService();
        private readonly ProductPackageLinkService productPackageLinkService = new ProductPackageLinkService();

        private static ParameterBag BuildServerParameterBag(ParameterBag bag)
        {
            var ret = new ParameterBag();
            foreach (var item in bag)
            {
                long number;
                ret.Add(item.Key, item.Value is ParameterBag ? BuildServerParameterBag((ParameterBag)item.Value)
                    : item.Value is string && long.TryParse((string)item.Value, out number) ? number : item.Value);
            }
            return ret;
        }

        private MELVABEX.Models.Entity.Department QueryParentDepartment(MELVABEX.Models.Entity.Department department)
        {
            throw new NotSupportedException();
        }

        private void UpdateProductTime(long productId, DateTime? planDate, TaskContents task)
        {
            throw new NotSupportedException();
        }
    }

    [ModelBinder(typeof(ParameterBagBinder))]
    public class ParameterBag : Dictionary<string, object>
    {
        public new dynamic this[string key]
        {
            get { object value; return TryGetValue(key, out value) ? value : null; }
            set { base[key] = value; }
        }
    }

    public class ParameterBagBinder : IModelBinder
    {
        public object BindModel(ControllerContext controllerContext, ModelBindingContext bindingContext)
        {
            var request = controllerContext.HttpContext.Request;
            var bag = new ParameterBag();
            foreach (var values in new[] { request.QueryString, request.Form })
            {
                foreach (var key in values.AllKeys.Where(k => k != null))
                {
                    var names = key.Replace("]", "").Split('[', '.');
                    var target = bag;
                    for (int i = 0; i < names.Length - 1; i++)
                    {
                        object inner;
                        if (!target.TryGetValue(names[i], out inner) || !(inner is ParameterBag))
                            target[names[i]] = inner = new ParameterBag();
                        target = (ParameterBag)inner;
                    }
                    target[names[names.Length - 1]] = values[key];
                }
            }
            return bag;
        }
    }

    public class HqlCondition
    {
        public string Property;
        public string Operator;
        public object[] Values;
    }

    public static class Base
    {
        public static HqlCondition Equal(string property, object value)
        {
            return new HqlCondition { Property = property, Operator = "=", Values = new[] { value } };
        }

        public static HqlCondition Between(string property, object[] values)
        {
            return new HqlCondition { Property = property, Operator = "between", Values = values };
        }

        public static HqlCondition InsensitiveLike(string property, object value)
        {
            return new HqlCondition { Property = property, Operator = "like", Values = new[] { value } };
        }

        public static bool Any(object value)
        {
            return value != null && value.ToString().Length > 0;
        }
    }

    public static class HqlMk
    {
        public static string BuildByParams(ParameterBag query, Action<ParsePropEventArgs> handler, IDictionary<string, object> parameters)
        {
            var hql = new StringBuilder();
            foreach (var item in query ?? new ParameterBag())
            {
                var conditions = new List<HqlCondition>();
                var args = new ParsePropEventArgs(null, null, item.Value, item.Key, null) { Action = c => conditions.Add((HqlCondition)c) };
                handler(args);
                if (!args.Handled) continue;
                foreach (var c in conditions)
                {
                    var names = c.Values.Select(v => { var name = "p" + parameters.Count; parameters[name] = v; return ":" + name; }).ToList();
                    hql.Append(" and ").Append(c.Operator == "like" ? "lower(" + c.Property + ") like lower(" + names[0] + ")"
                        : c.Property + " " + c.Operator + " " + string.Join(" and ", names));
                }
            }
            return hql.ToString();
        }
    }

    public static class ProductQueryResults
    {
        public static SysActionResult Succeed(this SysActionResult ret, IEnumerable list = null, long count = 0)
        {
            ret.Result = true;
            if (list == null) return ret;
            ret.Data = list;
            ret.Count = (int)count;
            ret.OnParseProp += (s, e) => { if (e.Entity is Basic<long> && e.Val is IEnumerable && !(e.Val is string)) e.Handled = true; };
            return ret.OnParsePropVal((s, e) => e.JObject[e.PropName] = (JToken)e.Val);
        }
    }

    public class SpecialPriceService
    {
        public IList<SpecialPrice> QueryGradePriceByCustomer(long customerId)
        {
            var customer = new EntityBiz<Customer>().FindById(customerId);
            if (customer == null || customer.MemberGrade == null) return new List<SpecialPrice>();
            var grade = customer.MemberGrade;
            return MELVABEXAppContext.GetQueryFactory().Query<SpecialPrice>().Where(m => m.InRecycleBin == false && m.Type == 1 && m.MemberGrade == grade).ToList();
        }

        public IList<SpecialPrice> queryByProducts(long customerId, long[] productIds)
        {
            if (productIds.Length == 0) return new List<SpecialPrice>();
            return MELVABEXAppContext.GetQueryFactory().Query<SpecialPrice>().Where(m => m.InRecycleBin == false && m.Type == 0 && m.CustomerId == customerId && m.ProductId.In(productIds)).ToList();
        }
    }

    public class SpecialPriceApplyService
    {
        public IList<SpecialPriceApply> QueryByProduct(long productId)
        {
            return MELVABEXAppContext.GetQueryFactory().Query<SpecialPriceApply>().Where(m => m.InRecycleBin == false && m.ProductId == productId).ToList();
        }

        public void Update(SpecialPriceApply apply)
        {
            new EntityBiz<SpecialPriceApply>().SaveOrUpdate(apply);
        }
    }

    public class ProductPackageLinkService
    {
        public ProductPackageLink QueryByProId(long productId)
        {
            return MELVABEXAppContext.GetQueryFactory().Query<ProductPackageLink>().Where(m => m.InRecycleBin == false && m.Product.Id == productId).ToList().FirstOrDefault();
        }
    }

    public class QueryLinkService
    {
        public IList<DepartmentPro> getProDepartmentLink()
        {
            return new EntityBiz<DepartmentPro>().FindAll();
        }

        public IList<DepartmentCus> getCustomerDepartmentLink()
        {
            return new EntityBiz<DepartmentCus>().FindAll();
        }
    }

    public static class SpringConfig
    {
        public static T GetObject<T>() where T : new()
        {
            return new T();
        }
    }

    public static class ContextHolder
    {
        public static CompanyInfo GetCurrentCompany()
        {
            return new EntityBiz<CompanyInfo>().FindAll().FirstOrDefault();
        }
    }

    public class TaskContents
    {
        public string TaskKey { get; set; }
        public string SendMode { get; set; }
        public string Token { get; set; }
    }

    public class MailTasker
    {
        public string SelectMode { get { return ""; } }

        public TaskContents CreateNewTask(string template)
        {
            return new TaskContents { TaskKey = template };
        }

        public void ExecuteTask(TaskContents task)
        {
            throw new NotSupportedException();
        }

        public void AddTaskToQueue(string token)
        {
            throw new NotSupportedException();
        }
    }

    public static class ApplicationContainer
    {
        public static readonly MailTasker MailTasker = new MailTasker();
    }

    public static class SubProductTaskHelper
    {
        public const string TaskTemplate = "SubProduct";

        public static string RefreshTaskKey(string taskKey, long productId)
        {
            throw new NotSupportedException();
        }
    }
}
