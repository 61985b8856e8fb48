using System.Collections.Generic;
using System.Linq;
using MELVABEX.Models;
using MELVABEX.Models.Entity;
using MELVABEX.Utils;
using Brivenex.QDF.LinqToHqlProvider;

namespace MELVABEX.Controllers
{
    /// <summary>
    /// The products of the special-price lists (ProductController.PriceListExcel), read through the application's
    /// query factory: the products not in the recycle bin that hold a special price, named like
    /// name and in the category productGroup when given.
    /// </summary>
    public class ProductService
    {
        /// <summary>
        /// The products with a grade price (SpecialPrice of Type 1; of the grade gradeId when given,
        /// 0 being none); each product's PriceList is the whole list of those prices.
        /// </summary>
        public ICollection<Product> GetSpecialProductsForExcel(string name, long? productGroup, long? gradeId)
        {
            return GetSpecialProducts(name, productGroup, gradeId, null);
        }

        /// <summary>
        /// As GetSpecialProductsForExcel, the customer's special prices (Type 0) counted too; cpriceList
        /// gives those as customer prices (product, price type, price), not yet handled.
        /// </summary>
        public ICollection<Product> GetSpecialProductsForExcelByCustomer(string name, long? productGroup, long? gradeId, long? customerId, out List<CustomerPrice> cpriceList)
        {
            var products = GetSpecialProducts(name, productGroup, gradeId, customerId);
            cpriceList = new List<CustomerPrice>();
            foreach (var p in products)
            {
                foreach (var sp in p.PriceList.Where(m => m.Type == 0 && m.ProductId == p.Id))
                {
                    cpriceList.Add(new CustomerPrice { ProductId = p.Id, PriceType = sp.Type, Price = sp.Prints, Product = p });
                }
            }
            return products;
        }

        /// <summary>The page (Start, Limit) of the HQL's products with the count of all of them (ProductController.ProductMaintenance); parameters are its named values.</summary>
        public PageInfo<Product> QueryByHQL(string hql, PageInfo<Product> page, IDictionary<string, object> parameters = null)
        {
            var repository = MELVABEXAppContext.GetQueryFactory().NRepository;
            parameters = parameters ?? new Dictionary<string, object>();
            int order = hql.LastIndexOf(" order by ", System.StringComparison.Ordinal);
            page.TotalCount = (int)repository.Find<long>("select count(*) " + (order < 0 ? hql : hql.Substring(0, order)), parameters).First();
            page.List = repository.Find<Product>(hql, parameters, page.Start / page.Limit + 1, page.Limit).ToList();
            return page;
        }

        public Product Query(long id)
        {
            return new EntityBiz<Product>().FindById(id);
        }

        public IList<Product> QueryAll()
        {
            return new EntityBiz<Product>().FindAll();
        }

        /// <summary>The products of the department whose property of that name holds the value.</summary>
        public IList<Product> QueryBy(string property, string value, long departmentId)
        {
            return MELVABEXAppContext.GetQueryFactory().NRepository.Find<Product>("from Product where " + property + " = :value and Department.Id = :department",
                new Dictionary<string, object> { { "value", value }, { "department", departmentId } }).ToList();
        }

        /// <summary>The package links the product stands in.</summary>
        public IList<ProductPackageLink> StructPackage(long id)
        {
            return MELVABEXAppContext.GetQueryFactory().Query<ProductPackageLink>().Where(m => m.InRecycleBin == false && m.Product.Id == id).ToList();
        }

        /// <summary>Saves a new product with its department link and that link's records.</summary>
        public void Create(Product product)
        {
            var factory = MELVABEXAppContext.GetQueryFactory();
            if (product.DProId != null)
            {
                foreach (var link in product.DProId.LEId)
                    factory.Repository.Save(link);
                factory.Repository.Save(product.DProId);
            }
            factory.Repository.Save(product);
            factory.Repository.SubmitChange();
        }

        public void Update(Product product)
        {
            new EntityBiz<Product>().SaveOrUpdate(product);
        }

        /// <summary>Deletes the product for good.</summary>
        public void Del(Product product)
        {
            var factory = MELVABEXAppContext.GetQueryFactory();
            factory.Repository.Delete(product);
            factory.Repository.SubmitChange();
        }

        private ICollection<Product> GetSpecialProducts(string name, long? productGroup, long? gradeId, long? customerId)
        {
            var factory = MELVABEXAppContext.GetQueryFactory();
            var query = factory.Query<Product>().Where(p => p.InRecycleBin == false);
            if (!string.IsNullOrEmpty(name))
                query = query.Where(p => p.Name.Contains(name));
            if (productGroup.HasValue && productGroup.Value != 0)
                query = query.Where(p => p.CategoryId == productGroup.Value);
            var products = query.ToList();
            var ids = products.Select(p => p.Id).ToList();
            var prices = ids.Count == 0 ? new List<SpecialPrice>() : factory.Query<SpecialPrice>().Where(m => m.InRecycleBin == false && m.ProductId.In(ids)).ToList();
            bool byGrade = gradeId.HasValue && gradeId.Value != 0;
            prices = prices.Where(m => (m.Type == 1 && (!byGrade || m.MemberGrade == gradeId))
                || (customerId.HasValue && m.Type == 0 && m.CustomerId == customerId)).ToList();
            products = products.Where(p => prices.Any(m => m.ProductId == p.Id)).ToList();
            foreach (var p in products)
            {
                p.PriceList = prices;
                p.SalePrice = new List<SalePrice> { new SalePrice { Price = p.GeneralCustomerPrice } };
                p.SalePrice.AddRange(prices.Where(m => m.Type == 1 && m.ProductId == p.Id && m.MemberGrade != null)
                    .Select(m => new SalePrice { MemberId = m.MemberGrade, AreaOrMemberGrade = m.MemberGrade, Price = m.Prints ?? p.GeneralCustomerPrice }));
                p.SpecialPrice = new List<SalePrice>();
            }
            return products;
        }
    }

    /// <summary>The member grades of the special-price lists, through the application's query factory.</summary>
    public class MemberGradeService
    {
        /// <summary>Every member grade in its order.</summary>
        public List<MemberGrade> GetAllGradesList()
        {
            return MELVABEXAppContext.GetQueryFactory().Query<MemberGrade>().OrderBy(m => m.Sort).ToList();
        }

        /// <summary>The grade of that id, null when there is none.</summary>
        public MemberGrade Get(long id)
        {
            return MELVABEXAppContext.GetQueryFactory().Query<MemberGrade>().Where(m => m.Id == id).FirstOrDefault();
        }
    }
}
