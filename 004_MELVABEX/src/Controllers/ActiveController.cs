/*
 * Declares plain data shapes for products, storage entries and their spaces, plus equality
 * comparers that decide when two product or storage entries count as the same, for use with LINQ
 * Distinct or hash-based collections. It also defines a chart series whose data points are
 * prefilled with zeros by a numeric state, and a model that groups dynamic product entries under a
 * date label and week text.
 */
using MELVABEX.Utility;
using Brivenex.QDF.LinqToHqlProvider;
using Newtonsoft.Json;
using Spring.Context;
using Spring.Context.Support;
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Mvc;

namespace MELVABEX.Controllers
{
    public class ProductList
    {
        public virtual string Name { get; set; }
        public virtual long? Id { get; set; }
        public virtual string Standard { get; set; }
    }
    public class StorageList
    {
        public virtual string Name { get; set; }
        public virtual long? Id { get; set; }
        public virtual int? Numder { get; set; }
        public virtual bool MultipleSpace { get; set; }
        public virtual List<SpaceList> SpaceLists { get; set; }
    }
    public class SpaceList
    {
        public virtual string Name { get; set; }
        public virtual long? Id { get; set; }
        public virtual int? Numder { get; set; }
    }
    /// <summary>
    /// Two products are equal only when both Name and Id match, and a null Id matches another null
    /// Id because nullable equality compares missing values as equal.
    /// </summary>
    public class ProductListComparer : EqualityComparer<ProductList>
    {
        /// <summary>
        /// 重写EqualityComparer<ProductList>中的Equals方法
        /// </summary>
        public override bool Equals(ProductList x, ProductList y)
        {
            if (x.Name == y.Name && x.Id == y.Id)
            {
                return true;
            }
            else
                return false;
        }
        public override int GetHashCode(ProductList obj)
        {
            if (obj == null)
                return 0;
            // Hashes Id and Name with XOR, so objects that are equal under Equals always get the
            // same hash; a null Id hashes to 0.
            return obj.Id.GetHashCode() ^ (obj.Name == null ? 0 : obj.Name.GetHashCode());
        }
    }
    /// <summary>
    /// Storage entries are compared by Id alone, so Name, Numder, MultipleSpace and SpaceLists are
    /// ignored. Two entries with the same Id but different spaces count as one.
    /// </summary>
    public class StorageListComparer : EqualityComparer<StorageList>
    {
        /// <summary>
        /// 重写EqualityComparer<StorageList>中的Equals方法
        /// </summary>
        public override bool Equals(StorageList x, StorageList y)
        {
            if (x.Id == y.Id)
            {
                return true;
            }
            else
                return false;
        }
        public override int GetHashCode(StorageList obj)
        {
            if (obj == null)
                return 0;
            return obj.Id.GetHashCode();
        }
    }
    public class ProductSaleGrowUpLine
    {
        public string seriesname { get; set; }
        public string color { get; set; }
        public List<object> data { get; set; }
        /// <summary>
        /// The state sets how many zero points the series starts with. 0 gives 31 points (2 to 32),
        /// 1 gives 23, 2 gives 7 (6 down to 0), 3 gives 30 and 4 gives 12. Any other value leaves
        /// data empty. The loop counters only count and are never used.
        /// </summary>
        public ProductSaleGrowUpLine(int state)
        {
            data = new List<object>();
            switch (state)
            {
                case 0:
                    for (int i = 2; i <= 32; i++)
                    {
                        // Each point is an anonymous object whose only member, value, is 0.
                        data.Add(new { value = 0 });
                    }
                    break;
                case 1:
                    for (int i = 1; i <= 23; i++)
                    {
                        data.Add(new { value = 0 });
                    }
                    break;
                case 2:
                    for (int i = 6; i >= 0; i--)
                    {
                        data.Add(new { value = 0 });
                    }
                    break;
                case 3:
                    for (int i = 30; i >= 1; i--)
                    {
                        data.Add(new { value = 0 });
                    }
                    break;
                case 4:
                    for (int i = 1; i <= 12; i++)
                    {
                        data.Add(new { value = 0 });
                    }
                    break;
                default:
                    break;
            }
        }
    }
    /// <summary>
    /// Pairs the display text dataTimes with DataTimeSort, a DateTime that can be ordered by date,
    /// unlike the text.
    /// </summary>
    public class ProductDynamicModel
    {
        public string dataTimes { get; set; }
        public DateTime DataTimeSort { get; set; }
        public string week { get; set; }
        public List<ProductMsgList> DynamicList { get; set; }
    }
}
