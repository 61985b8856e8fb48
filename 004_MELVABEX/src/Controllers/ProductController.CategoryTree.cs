/*
 * Shapes category and brand data for JSON output and writes category rows back to storage. Two
 * event handlers add properties to a JObject when a parse event fires: a nested Product object
 * built from a Category, a Brand object built from a User, and, for category entities, a parent
 * id, flags and three authorization booleans. AfterQuery tags each queried category with
 * comma-joined ids and names of the brands that list it. ProcessCategoryIdName moves parentless or
 * self-parented categories under a given root, while InitProductTree and UpdateProvinceTree update
 * every category through the repository.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Spring.Data.NHibernate;
using Brivenex.QDF.Core;
using NHibernate;
using NHibernate.Criterion;
using MELVABEX.Models;
using MELVABEX.Models.Entity;
using MELVABEX.Utils;

namespace MELVABEX.Controllers
{
    public partial class ProductController : BaseController
    {
        protected void ParsePropEvent(object sender, MELVABEX.Utils.ParsePropEventArgs args)
        {
            if (args.PropName.Equals("Product"))
            {
                var category = args.Val as Category;

                JObject prop = new JObject();
                if (category != null)
                {
                    prop.Add(new JProperty("Id", category.Id));
                    prop.Add(new JProperty("Category", category.Name));
                }
                else
                {
                    // When Val is null or not a Category, the Product object still appears, with
                    // empty Id and Category, so the JSON shape stays the same.
                    prop.Add(new JProperty("Id", ""));
                    prop.Add(new JProperty("Category", ""));
                }
                args.JObject.Add(new JProperty("Product", prop));

                // Handled is set whenever PropName is Product, whichever branch ran.
                args.Handled = true;
            }
            else if (args.PropName.Equals("Brand"))
            {
                var curr = args.Val as User;
                // If Val is not a User, nothing is added, but the property is still marked
                // handled.
                if (curr != null)
                {
                    JObject prod = new JObject();
                    prod.Add("Name", curr.UserName);
                    prod.Add("FullName", curr.FullName);
                    prod.Add("Id", curr.Id);

                    args.JObject.Add(args.PropName, prod);
                }
                args.Handled = true;
            }
        }

        protected void ParseEntity(object sender, ParseEntityEventArgs args)
        {
            var curr = MELVABEXSessionManager.Identity(null);
            if (args.PropName.Equals("Category"))
            {
                var c = args.Entity as Category;
                if (c != null)
                {
                    // Pid is the parent's Id as text, or an empty string for a top-level category;
                    // a parent with Id 12 gives "12".
                    args.JObject.Add(new JProperty("Pid", (c.Parent == null) ? "" : c.Parent.Id + ""));
                    args.JObject.Add(new JProperty("IsParent", true));

                    // Every Category entity gets IsParent, but only the one whose Id is 1 also
                    // gets IsAdminParent.
                    if (c.Id == 1)
                    {
                        args.JObject.Add(new JProperty("IsAdminParent", true));
                    }
                }

                // Each flag is HasAuthorize's answer for one permission code with
                // AuthCheckBehavior.Return; all three are added for any Category property, even
                // when Entity is not a Category.
                args.JObject.Add("AuthEdit", curr.HasAuthorize(5020002L, 0L, AuthCheckBehavior.Return));
                args.JObject.Add("AuthDelete", curr.HasAuthorize(5020003L, 0L, AuthCheckBehavior.Return));
                args.JObject.Add("AuthAdd", curr.HasAuthorize(5020004L, 0L, AuthCheckBehavior.Return));
            }
        }

        /// <summary>
        /// 没有有效父节点的分类挂到根节点下
        /// </summary>
        /// <param name="m"></param>
        /// <param name="rootcategory"></param>
        private void ProcessCategoryIdName(Category m,Category rootcategory)
        {
            // Three cases move the category under the root: no parent, a parent Id below 1, or a
            // category that is its own parent, so Id 7 with Parent.Id 7 ends up under
            // rootcategory.
            if (m.Parent == null)
            {
                m.Parent = rootcategory;
            }
            else if (m.Parent.Id < 1)
            {
                m.Parent = rootcategory;
            }
            else if (m.Id == m.Parent.Id)
            {
                m.Parent = rootcategory;
            }
        }

        /// <summary>
        /// 把关联品牌的名称和ID附到分类上
        /// </summary>
        /// <param name="queryData"></param>
        protected void AfterQuery(IList queryData)
        {
            // All brands are loaded once and then scanned for every category, so the work grows
            // with brands times categories.
            var brands = MELVABEXAppContext.GetQueryFactory().Query<Brand>().ToList();
            foreach (var m in queryData)
            {
                var bnames = new List<string>();
                var bids = new List<long>();
                // A brand matches when one of its comma-separated CategoryIds equals this category's
                // Id as text; brands with null CategoryIds never match.
                brands.Where(b => {
                    if (b.CategoryIds != null)
                        return b.CategoryIds.Split(',').Any(x => x.Trim() == ((Category)m).Id + "");
                    return false;
                }).ToList().ForEach(b => {
                    bnames.Add(b.Name);
                    bids.Add(b.Id);
                });

                var category = (Category)m;
                // Ids and names are added in the same brand order, so both strings line up by
                // position; no matches gives two empty strings.
                category.BrandIds = string.Join(",", bids);
                category.BrandNames = string.Join(",", bnames);
            }
        }

        public ActionResult InitProductTree()
        {
            var result = new SysActionResult();

            var factory = MELVABEXAppContext.GetQueryFactory();

            var ids = new List<long>();
            var list = factory.Query<Category>().ToList();
            // The full category list becomes Data before the loop below updates each entry.
            result.Data = list;

            list.ForEach(m => {
                ids.Add(m.Id);
            });

            list.ForEach(m => {
                // The lookup finds the entry with the same Id, whose Sort is copied onto m before
                // the row is updated through the repository.
                var rootcategory = list.First(im => im.Id == m.Id);
                if (rootcategory != null)
                {
                    m.Sort = rootcategory.Sort;
                    factory.Repository.Update(m);
                }
            });

            return result;
        }

        //更新产品树
        private static void UpdateProvinceTree(List<MELVABEX.Models.Entity.Category> categorys, ICBCRMQueryFactory factory)
        {
            // Each category is enabled and updated one at a time; an empty list writes nothing.
            categorys.ForEach(m =>
            {
                m.Enabled = true;
                factory.Repository.Update(m);
            });
        }
    }
}
